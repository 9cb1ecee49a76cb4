/*
 * The privacy and speed settings that Sweepwise can switch. Each is a registry value that it sets,
 * or the High performance power plan, which it makes active through powercfg. Apply keeps the value
 * it replaces in State, and Revert puts that value back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Sweepwise
{
    public class TweakItem : INotifyPropertyChanged
    {
        private bool applied;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// "Privacy", or "Speed" for the speed list.
        /// </summary>
        public string Category { get; set; }
        public bool CanChange { get; set; }
        public bool NeedsAdmin { get; set; }
        public bool IsPowerPlan { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// The registry value that the tweak sets (not used by the power plan).
        /// </summary>
        public RegistryKey Hive { get; set; }
        public string Key { get; set; }
        public string ValueName { get; set; }
        public int Value { get; set; }

        public bool Applied
        {
            get { return applied; }
            set
            {
                applied = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Applied"));
            }
        }
    }

    public static class Tweaks
    {
        private const string HighPerformance = "8c5e7fda-e8bf-4a96-9a85-cf48a0b0be98";
        private const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";
        private static readonly Regex Guid = new Regex("[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}");

        private static TweakItem Reg(string id, string title, string category, RegistryKey hive, string key, string valueName, int value)
        {
            return new TweakItem { Id = id, Title = title, Category = category, Hive = hive, Key = key, ValueName = valueName, Value = value };
        }

        /// <summary>
        /// Applied is read from the system. A setting that needs admin can't be changed without it,
        /// and the power plan can't be changed where this PC has no High performance plan.
        /// </summary>
        public static List<TweakItem> Catalog(bool admin)
        {
            TweakItem telemetry = Reg("telemetry", "Send only required diagnostic data", "Privacy", Registry.LocalMachine,
                @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 1);
            telemetry.NeedsAdmin = true;
            var list = new List<TweakItem>
            {
                Reg("adid", "Turn off the advertising ID", "Privacy", Registry.CurrentUser,
                    @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0),
                telemetry,
                Reg("transparency", "Turn off transparency effects", "Speed", Registry.CurrentUser,
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "EnableTransparency", 0),
                new TweakItem { Id = "powerplan", Title = "Use the High performance power plan", Category = "Speed", IsPowerPlan = true }
            };
            foreach (TweakItem t in list)
            {
                t.CanChange = !t.NeedsAdmin || admin;
                if (!t.CanChange) t.Note = "Needs admin";
                if (t.IsPowerPlan && !PowerCfg("/list").ToLowerInvariant().Contains(HighPerformance))
                {
                    t.CanChange = false;
                    t.Note = "This PC has no High performance plan";
                }
                t.Applied = IsApplied(t);
            }
            return list;
        }

        public static void Apply(TweakItem t, State state)
        {
            string old;
            if (t.IsPowerPlan)
            {
                old = ActivePlan();
                PowerCfg("/setactive " + HighPerformance);
            }
            else
            {
                using (RegistryKey key = t.Hive.CreateSubKey(t.Key))
                {
                    object value = key.GetValue(t.ValueName);
                    old = value == null ? null : Convert.ToString(value);
                    key.SetValue(t.ValueName, t.Value, RegistryValueKind.DWord);
                }
            }
            state.Kept.RemoveAll(k => k.Id == t.Id);
            state.Kept.Add(new KeptValue { Id = t.Id, Value = old });
        }

        /// <summary>
        /// Puts back the kept value. With none kept, the registry value is deleted and the power
        /// plan goes back to Balanced, as Windows starts out.
        /// </summary>
        public static void Revert(TweakItem t, State state)
        {
            KeptValue kept = state.Kept.FirstOrDefault(k => k.Id == t.Id);
            string old = kept == null ? null : kept.Value;
            if (t.IsPowerPlan)
            {
                PowerCfg("/setactive " + (old ?? Balanced));
            }
            else
            {
                using (RegistryKey key = t.Hive.CreateSubKey(t.Key))
                {
                    if (old == null) key.DeleteValue(t.ValueName, false);
                    else key.SetValue(t.ValueName, int.Parse(old), RegistryValueKind.DWord);
                }
            }
            state.Kept.Remove(kept);
        }

        public static bool IsApplied(TweakItem t)
        {
            if (t.IsPowerPlan) return ActivePlan() == HighPerformance;
            using (RegistryKey key = t.Hive.OpenSubKey(t.Key))
            {
                object value = key == null ? null : key.GetValue(t.ValueName);
                return value is int && (int)value == t.Value;
            }
        }

        private static string ActivePlan()
        {
            Match m = Guid.Match(PowerCfg("/getactivescheme"));
            return m.Success ? m.Value.ToLowerInvariant() : null;
        }

        /// <summary>
        /// powercfg prints its errors to standard output too; a failure throws with that text.
        /// </summary>
        private static string PowerCfg(string arguments)
        {
            string output, error;
            if (Sys.Run("powercfg.exe", arguments, out output, out error) != 0)
                throw new InvalidOperationException((output + " " + error).Trim());
            return output;
        }
    }
}
