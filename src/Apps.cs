/*
 * The preinstalled apps that Sweepwise offers to remove, each tied to its AppX package. Scan and
 * Remove ask Windows PowerShell about the current user's packages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Sweepwise
{
    public class AppItem : INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Description { get; set; }
        public bool Caution { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// The AppX package name, such as "Microsoft.BingNews".
        /// </summary>
        public string Package { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Selected"));
            }
        }
    }

    public static class Apps
    {
        private static AppItem App(string name, string package, string description)
        {
            return new AppItem { Name = name, Package = package, Description = description };
        }

        private static List<AppItem> Catalog()
        {
            return new List<AppItem>
            {
                App("Clipchamp", "Clipchamp.Clipchamp", "Video editor that works best online."),
                App("Microsoft News", "Microsoft.BingNews", "News headlines app with ads."),
                App("Solitaire & Casual Games", "Microsoft.MicrosoftSolitaireCollection", "Card games with ads and an optional subscription."),
                App("Tips", "Microsoft.Getstarted", "Windows tips and tutorials."),
                App("Feedback Hub", "Microsoft.WindowsFeedbackHub", "Sends feedback and bug reports to Microsoft."),
                App("Microsoft 365 app", "Microsoft.MicrosoftOfficeHub", "A launcher that promotes Microsoft 365. Installed Office apps keep working without it."),
                App("Weather", "Microsoft.BingWeather", "MSN Weather app. The weather on your taskbar is separate."),
                new AppItem { Name = "Xbox", Package = "Microsoft.GamingApp", Description = "Xbox app for PC Game Pass. Keep it if you play PC games.", Caution = true, Note = "Check first" },
                new AppItem { Name = "Phone Link", Package = "Microsoft.YourPhone", Description = "Connects your phone to your PC.", Caution = true, Note = "Check first" }
            };
        }

        /// <summary>
        /// A fresh item for each catalog app that the current user has installed. Throws when
        /// PowerShell fails, which stops the scan with its message.
        /// </summary>
        public static List<AppItem> Scan()
        {
            string output, error;
            if (Sys.PowerShell("Get-AppxPackage | ForEach-Object { $_.Name }", out output, out error) != 0)
                throw new InvalidOperationException(error);
            var installed = new HashSet<string>(output.Split('\r', '\n').Select(l => l.Trim()), StringComparer.OrdinalIgnoreCase);
            return Catalog().Where(a => installed.Contains(a.Package)).ToList();
        }

        /// <summary>
        /// Removes each app's package for the current user. The result maps the name of each app
        /// that wasn't removed to the reason PowerShell gave; an app that isn't installed fails.
        /// </summary>
        public static Dictionary<string, string> Remove(List<AppItem> items)
        {
            var errors = new Dictionary<string, string>();
            foreach (AppItem app in items)
            {
                string output, error;
                string command = "$p = Get-AppxPackage -Name '" + app.Package + "'; if (-not $p) { throw '" + app.Name.Replace("'", "''") +
                    " is not installed.' }; $p | Remove-AppxPackage -ErrorAction Stop";
                if (Sys.PowerShell(command, out output, out error) != 0)
                    errors[app.Name] = error.Length > 0 ? error : "PowerShell could not remove it.";
            }
            return errors;
        }
    }
}
