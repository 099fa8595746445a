using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GamingOptimizer.Core
{
    /// <summary>
    /// Reads, lists and closes processes. Names here are Process.ProcessName values, which carry no
    /// ".exe".
    /// </summary>
    public static class ProcessManager
    {
        /// <summary>
        /// Matched case-insensitively against ProcessName. Only these names are closed by
        /// GamingCleanup.
        /// </summary>
        private static readonly HashSet<string> GamingKillable = new(StringComparer.OrdinalIgnoreCase)
        {
            "chrome", "firefox", "msedge", "opera", "brave", "vivaldi", "iexplore",
            "spotify", "itunes", "vlc", "wmplayer",
            "discord", "slack", "teams", "msteams", "skype", "zoom", "webex",
            "onedrive", "dropbox", "googledrivefs", "box", "icloudservices",
            "outlook", "thunderbird", "onenote", "winword", "excel", "powerpnt",
            "steam", "epicgameslauncher", "upc", "ubisoft connect", "origin", "eacoreserver", "battle.net"
        };

        /// <summary>
        /// A name here is never flagged killable and KillProcess refuses to close it.
        /// </summary>
        private static readonly HashSet<string> SystemProcesses = new(StringComparer.OrdinalIgnoreCase)
        {
            "system", "smss", "csrss", "wininit", "winlogon", "lsass", "services", "svchost",
            "explorer", "dwm", "taskmgr", "conhost", "registry", "fontdrvhost",
            "sihost", "runtimebroker", "searchhost", "startmenuexperiencehost", "gamingoptimizer"
        };

        public static async Task<List<ProcessInfo>> GetProcessesAsync()
        {
            return await Task.Run(() =>
            {
                var snapshot = new Dictionary<int, (Process Proc, TimeSpan Cpu)>();
                foreach (var p in Process.GetProcesses())
                {
                    // Processes that exit or deny access while being read are left out of the
                    // snapshot.
                    try { snapshot[p.Id] = (p, p.TotalProcessorTime); } catch { p.Dispose(); }
                }
                // CPU is sampled over this pause, and it must match `elapsed` below.
                Thread.Sleep(800);

                double elapsed = 0.8;
                int cores = Math.Max(1, Environment.ProcessorCount);

                var list = new List<ProcessInfo>();
                foreach (var (proc, startCpu) in snapshot.Values)
                {
                    try
                    {
                        double cpu = 0;
                        try
                        {
                            var curCpu = proc.TotalProcessorTime;
                            // The CPU delta is spread over all cores. Example: 0.4 s of CPU in 0.8
                            // s on 4 cores gives 0.4 / (0.8 * 4) * 100 = 12.5 %.
                            cpu = (curCpu - startCpu).TotalSeconds / (elapsed * cores) * 100.0;
                            cpu = Math.Min(100.0, Math.Round(cpu, 1));
                        }
                        catch { }

                        bool isSys = SystemProcesses.Contains(proc.ProcessName);
                        // RamMb is the working set in whole MiB, rounded down.
                        list.Add(new ProcessInfo
                        {
                            Name          = proc.ProcessName,
                            Pid           = proc.Id,
                            RamMb         = proc.WorkingSet64 / 1_048_576,
                            CpuPercent    = cpu,
                            IsSystem      = isSys,
                            IsGamingKillable = !isSys && GamingKillable.Contains(proc.ProcessName),
                        });
                    }
                    catch { }
                    finally { proc.Dispose(); }
                }
                return list.OrderByDescending(x => x.RamMb).ToList();
            });
        }

        public static List<string> GamingCleanup()
        {
            var killed = new List<string>();
            foreach (var p in Process.GetProcesses())
            {
                try
                {
                    if (!GamingKillable.Contains(p.ProcessName)) continue;
                    p.Kill();
                    killed.Add(p.ProcessName);
                }
                catch { }
            }
            // Several instances with one name are each closed, but the name is listed once.
            return killed.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static (bool ok, string msg) KillProcess(int pid)
        {
            try
            {
                // A pid that no longer exists throws, and its message is returned.
                var proc = Process.GetProcessById(pid);
                if (SystemProcesses.Contains(proc.ProcessName))
                    return (false, $"'{proc.ProcessName}' ist ein Systemprozess und kann nicht beendet werden.");
                proc.Kill();
                return (true, $"'{proc.ProcessName}' wurde beendet.");
            }
            catch (Exception ex) { return (false, ex.Message); }
        }
    }
}
