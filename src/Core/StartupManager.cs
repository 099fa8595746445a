using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GamingOptimizer.Core
{
    public class StartupEntry
    {
        public string Name      { get; set; } = "";
        public string Command   { get; set; } = "";
        public bool   IsEnabled { get; set; }
        public string Source    { get; set; } = "";
    }

    public static class StartupManager
    {
        const string RunKey      = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Holds disabled entries from both hives under HKCU. The value name is "Source|Name" and
        /// the data is the original command.
        /// </summary>
        const string DisabledKey = @"SOFTWARE\GamingOptimizer\DisabledStartup";

        public static List<StartupEntry> GetAll()
        {
            var list = new List<StartupEntry>();
            ReadFrom(Registry.CurrentUser,  RunKey, "HKCU", list);
            ReadFrom(Registry.LocalMachine, RunKey, "HKLM", list);
            // Resulting order: HKCU Run entries, then HKLM Run entries, then disabled entries.
            ReadDisabled(list);
            return list;
        }

        public static (bool ok, string msg) Disable(StartupEntry entry)
        {
            try
            {
                // The command is saved before the Run value is deleted, so a failed delete cannot
                // lose it.
                using (var store = Registry.CurrentUser.CreateSubKey(DisabledKey)!)
                    store.SetValue($"{entry.Source}|{entry.Name}", entry.Command, RegistryValueKind.String);

                var hive = entry.Source == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser;
                // Opening HKLM for writing without administrator rights throws, and that message
                // is returned.
                using (var run = hive.OpenSubKey(RunKey, writable: true))
                    run?.DeleteValue(entry.Name, throwOnMissingValue: false);

                return (true, $"'{entry.Name}' deaktiviert.");
            }
            catch (Exception ex)
            {
                // The entry stays enabled, so its stored copy is taken back.
                try
                {
                    using (var store = Registry.CurrentUser.OpenSubKey(DisabledKey, writable: true))
                        store?.DeleteValue($"{entry.Source}|{entry.Name}", throwOnMissingValue: false);
                }
                catch { }
                return (false, ex.Message);
            }
        }

        public static (bool ok, string msg) Enable(StartupEntry entry)
        {
            try
            {
                var hive = entry.Source == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser;
                using (var run = hive.OpenSubKey(RunKey, writable: true))
                    run?.SetValue(entry.Name, entry.Command, RegistryValueKind.String);

                // The stored copy is removed only after the Run value has been written back.
                using (var store = Registry.CurrentUser.OpenSubKey(DisabledKey, writable: true))
                    store?.DeleteValue($"{entry.Source}|{entry.Name}", throwOnMissingValue: false);

                return (true, $"'{entry.Name}' aktiviert.");
            }
            catch (Exception ex) { return (false, ex.Message); }
        }

        static void ReadFrom(RegistryKey hive, string path, string source, List<StartupEntry> list)
        {
            try
            {
                using var key = hive.OpenSubKey(path);
                if (key == null) return;
                foreach (var name in key.GetValueNames())
                    list.Add(new StartupEntry { Name = name, Command = key.GetValue(name)?.ToString() ?? "", IsEnabled = true, Source = source });
            }
            catch { }
        }

        static void ReadDisabled(List<StartupEntry> list)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(DisabledKey);
                if (key == null) return;
                foreach (var stored in key.GetValueNames())
                {
                    // A split count of 2 keeps any '|' inside the name. Stored values with no '|'
                    // are skipped.
                    var parts = stored.Split(new[] { '|' }, 2);
                    if (parts.Length == 2)
                        list.Add(new StartupEntry { Source = parts[0], Name = parts[1], Command = key.GetValue(stored)?.ToString() ?? "", IsEnabled = false });
                }
            }
            catch { }
        }
    }
}
