using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text;

namespace GamingOptimizer.Core
{
    /// <summary>
    /// "–" marks a state or start mode that could not be read.
    /// </summary>
    public class GameServiceInfo
    {
        public string ServiceName  { get; set; } = "";
        public string DisplayName  { get; set; } = "";
        public string State        { get; set; } = "–";
        public string StartMode    { get; set; } = "–";
        public string Description  { get; set; } = "";
        public string Recommendation { get; set; } = "";
        public bool   IsCritical   { get; set; } = false;
    }

    public static class ServiceOptimizer
    {
        /// <summary>
        /// Fixed catalogue that defines which services are shown and in what order. IsCritical
        /// marks entries whose recommendation is conditional.
        /// </summary>
        static readonly GameServiceInfo[] KnownServices =
        {
            new() { ServiceName="SysMain",      DisplayName="SysMain (Superfetch)",       Description="Lädt häufig genutzte Programme vorab in den RAM.", Recommendation="Für SSDs deaktivieren — SSD braucht kein Prefetch.", IsCritical=false },
            new() { ServiceName="WSearch",      DisplayName="Windows-Suche",               Description="Indiziert Dateien für schnelle Suche.",             Recommendation="Deaktivieren für weniger Festplatten- und CPU-Last während des Spielens.", IsCritical=false },
            new() { ServiceName="DiagTrack",    DisplayName="Telemetrie (DiagTrack)",      Description="Sendet Diagnosedaten an Microsoft.",               Recommendation="Deaktivieren — kein Nutzen fürs Gaming, spart Netzwerk.", IsCritical=false },
            new() { ServiceName="WerSvc",       DisplayName="Windows-Fehlerberichterstattung", Description="Sendet Absturzberichte an Microsoft.",           Recommendation="Auf Manuell setzen — wird nur bei Bedarf gestartet.", IsCritical=false },
            new() { ServiceName="DoSvc",        DisplayName="Delivery Optimization",       Description="Verteilt Windows-Updates per P2P im Netzwerk.",    Recommendation="Auf Manuell setzen — spart Bandbreite.", IsCritical=false },
            new() { ServiceName="MapsBroker",   DisplayName="Karten-Manager",              Description="Hält Offline-Karten der Windows Maps App aktuell.", Recommendation="Deaktivieren wenn Windows Maps nicht genutzt wird.", IsCritical=false },
            new() { ServiceName="lfsvc",        DisplayName="Ortungsdienst",               Description="Stellt Standortdaten bereit.",                    Recommendation="Deaktivieren wenn kein Standortzugriff benötigt wird.", IsCritical=false },
            new() { ServiceName="Fax",          DisplayName="Fax-Dienst",                  Description="Sende- und Empfangsdienst für Faxe.",             Recommendation="Deaktivieren — kein moderner PC braucht Fax.", IsCritical=false },
            new() { ServiceName="RemoteRegistry", DisplayName="Remote-Registrierung",      Description="Ermöglicht Remotezugriff auf die Registry.",     Recommendation="Deaktivieren — Sicherheitsrisiko.", IsCritical=false },
            new() { ServiceName="XblAuthManager", DisplayName="Xbox Live Auth Manager",    Description="Authentifizierung für Xbox Live.",                Recommendation="Nur deaktivieren wenn keine Xbox/Game-Pass Spiele gespielt werden.", IsCritical=true },
            new() { ServiceName="XblGameSave",  DisplayName="Xbox Live Game Save",         Description="Synchronisiert Spielstände mit der Xbox Cloud.",  Recommendation="Nur deaktivieren wenn keine Xbox Cloud Saves genutzt werden.", IsCritical=true },
            new() { ServiceName="XboxNetApiSvc",DisplayName="Xbox Live Netzwerk",          Description="Netzwerkfunktionen für Xbox Live-Dienste.",       Recommendation="Nur deaktivieren wenn keine Xbox-Dienste benötigt werden.", IsCritical=true },
            new() { ServiceName="TabletInputService", DisplayName="Tablet-PC-Eingabe",    Description="Unterstützung für Stifteingabe.",                 Recommendation="Deaktivieren wenn kein Touchscreen/Stift vorhanden.", IsCritical=false },
            new() { ServiceName="WbioSrvc",     DisplayName="Windows-Biometrie",           Description="Fingerabdruck / Gesichtserkennung (Windows Hello).",Recommendation="Nur deaktivieren wenn Windows Hello nicht genutzt wird.", IsCritical=true },
            new() { ServiceName="Spooler",      DisplayName="Druckwarteschlange",          Description="Verwaltet Druckaufträge.",                        Recommendation="Stoppen wenn kein Drucker angeschlossen ist.", IsCritical=false },
        };

        public static List<GameServiceInfo> GetServices()
        {
            var result = new List<GameServiceInfo>(KnownServices.Length);
            // Einzelne Abfrage pro Dienst vermeiden — eine batch-WMI-Abfrage für alle
            var names = string.Join(",", Array.ConvertAll(KnownServices, s => $"'{s.ServiceName}'"));
            // Keys are case-insensitive, so a casing difference in the WMI result still matches.
            var infos = new Dictionary<string, (string state, string mode)>(StringComparer.OrdinalIgnoreCase);

            // If WMI fails, `infos` stays empty and every service is shown as "Nicht gefunden".
            try
            {
                using var s = new ManagementObjectSearcher(
                    $"SELECT Name, State, StartMode FROM Win32_Service WHERE Name IN ({names})");
                foreach (ManagementObject o in s.Get())
                {
                    var name = o["Name"]?.ToString() ?? "";
                    var state = o["State"]?.ToString() ?? "–";
                    var mode  = o["StartMode"]?.ToString() ?? "–";
                    infos[name] = (state, mode);
                }
            }
            catch { }

            foreach (var known in KnownServices)
            {
                var info = new GameServiceInfo
                {
                    ServiceName = known.ServiceName,
                    DisplayName = known.DisplayName,
                    Description = known.Description,
                    Recommendation = known.Recommendation,
                    IsCritical = known.IsCritical,
                };
                if (infos.TryGetValue(known.ServiceName, out var si))
                {
                    info.State = si.state;
                    info.StartMode = si.mode;
                }
                else
                {
                    // Reached when WMI returned no row for the name, or when the query failed.
                    info.State = "Nicht gefunden";
                    info.StartMode = "–";
                }
                result.Add(info);
            }
            return result;
        }

        public static (bool ok, string msg) Start(string serviceName)
        {
            // A single quote is doubled because the name is placed inside a PowerShell
            // single-quoted string.
            var escaped = serviceName.Replace("'", "''");
            return RunPS($"Start-Service -Name '{escaped}' -ErrorAction Stop", $"'{serviceName}' gestartet.");
        }

        public static (bool ok, string msg) Stop(string serviceName)
        {
            var escaped = serviceName.Replace("'", "''");
            return RunPS($"Stop-Service -Name '{escaped}' -Force -ErrorAction Stop", $"'{serviceName}' gestoppt.");
        }

        public static (bool ok, string msg) SetStartMode(string serviceName, string mode)
        {
            var escaped = serviceName.Replace("'", "''");
            // Maps the lowercase keys "auto", "demand" and "disabled" to Set-Service StartupType
            // values. Matching is case-sensitive, and any other value is passed through unchanged.
            string startup = mode switch { "auto" => "Automatic", "demand" => "Manual", "disabled" => "Disabled", _ => mode };
            return RunPS($"Set-Service -Name '{escaped}' -StartupType '{startup.Replace("'", "''")}' -ErrorAction Stop",
                $"Start-Typ von '{serviceName}' auf {startup} gesetzt.");
        }

        /// <summary>
        /// Runs one PowerShell command hidden. It succeeds only when the exit code is 0.
        /// </summary>
        private static (bool ok, string msg) RunPS(string command, string successMsg)
        {
            try
            {
                // -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode
                // produces. This keeps quotes in the command away from command-line parsing.
                var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
                var psi = new ProcessStartInfo("powershell.exe",
                    $"-NoProfile -NonInteractive -EncodedCommand {encoded}")
                {
                    UseShellExecute = false, CreateNoWindow = true,
                    RedirectStandardOutput = true, RedirectStandardError = true,
                };
                using var proc = Process.Start(psi)!;
                // Both streams are read to the end before waiting.
                var outp = proc.StandardOutput.ReadToEnd();
                var err = proc.StandardError.ReadToEnd();
                // The WaitForExit result is ignored. If the process is still running after 15 s,
                // reading ExitCode throws, and the catch returns that message.
                proc.WaitForExit(15000);
                // On failure, stderr text is preferred and stdout is the fallback.
                return proc.ExitCode == 0
                    ? (true, successMsg)
                    : (false, "Fehler: " + (err != "" ? err : outp).Trim());
            }
            catch (Exception ex) { return (false, ex.Message); }
        }
    }
}
