/*
 * The programs that start with Windows from the Run keys of the current user and of the machine.
 * Whether each one is on is kept where Task Manager keeps it: a StartupApproved\Run value of the
 * same name, whose first byte is even while the program is on. No value means on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;

namespace Sweepwise
{
    public class StartupItem : INotifyPropertyChanged
    {
        private bool enabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Detail { get; set; }
        public string Note { get; set; }
        public bool CanChange { get; set; }

        /// <summary>
        /// The entry lives in the machine's Run key (HKLM) rather than the user's (HKCU).
        /// </summary>
        public bool AllUsers { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Enabled"));
            }
        }
    }

    public static class Startup
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

        /// <summary>
        /// The machine's entries can be switched only with admin rights.
        /// </summary>
        public static List<StartupItem> Scan(bool admin)
        {
            var list = new List<StartupItem>();
            Read(Registry.CurrentUser, false, true, list);
            Read(Registry.LocalMachine, true, admin, list);
            return list;
        }

        private static void Read(RegistryKey hive, bool allUsers, bool canChange, List<StartupItem> list)
        {
            using (RegistryKey run = hive.OpenSubKey(RunKey))
            using (RegistryKey approved = hive.OpenSubKey(ApprovedKey))
            {
                if (run == null) return;
                foreach (string name in run.GetValueNames())
                {
                    var state = approved == null ? null : approved.GetValue(name) as byte[];
                    list.Add(new StartupItem
                    {
                        Name = name,
                        Detail = Describe(Convert.ToString(run.GetValue(name))),
                        Note = allUsers ? "All users" : "Just you",
                        Enabled = state == null || state.Length == 0 || (state[0] & 1) == 0,
                        CanChange = canChange,
                        AllUsers = allUsers
                    });
                }
            }
        }

        /// <summary>
        /// "Publisher  ·  file and arguments", the publisher read from the program's version
        /// information and left out where it can't be read.
        /// </summary>
        private static string Describe(string command)
        {
            command = command.Trim();
            int end;
            string file;
            if (command.StartsWith("\""))
            {
                end = command.IndexOf('"', 1);
                if (end < 0) end = command.Length;
                file = command.Substring(1, end - 1);
                end = Math.Min(end + 1, command.Length);
            }
            else
            {
                end = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                end = end >= 0 ? end + 4 : command.IndexOf(' ');
                if (end < 0) end = command.Length;
                file = command.Substring(0, end);
            }
            string shown = (file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1) + " " + command.Substring(end).Trim()).Trim();
            string publisher = null;
            try { publisher = FileVersionInfo.GetVersionInfo(Environment.ExpandEnvironmentVariables(file)).CompanyName; }
            catch { }
            return string.IsNullOrEmpty(publisher) ? shown : publisher + "  ·  " + shown;
        }

        /// <summary>
        /// Writes the StartupApproved value as Task Manager does: 2 for on; 3 and the time it was
        /// turned off for off. Throws where Windows refuses the write.
        /// </summary>
        public static void SetEnabled(StartupItem item, bool on)
        {
            var state = new byte[12];
            state[0] = (byte)(on ? 2 : 3);
            if (!on) BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()).CopyTo(state, 4);
            using (RegistryKey approved = (item.AllUsers ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(ApprovedKey))
                approved.SetValue(item.Name, state, RegistryValueKind.Binary);
        }
    }
}
