/*
 * Reads Plug and Play devices and signed drivers through WMI, keeps only a fixed set of device
 * classes, and returns them as DriverInfo records with an age-based status and a presence flag.
 * GetDrivers first builds a presence map from Win32_PnPEntity error codes, then reads
 * Win32_PnPSignedDriver and looks up each driver's DeviceID in that map. A failure in either query
 * is swallowed, so the result may be partial or empty. The remaining methods launch external
 * tools: pnputil to rescan devices or delete a driver package by INF name, and the shell for the
 * Windows Update settings page and Device Manager.
 */
using System.Diagnostics;
using System.Management;

namespace GamingOptimizer.Core;

public static class DriverChecker
{
    // Geräteklassen, die relevant für Gaming-Performance sind
    private static readonly HashSet<string> AllowedClasses = new(StringComparer.OrdinalIgnoreCase)
    {
        "Display", "Net", "Media", "AudioEndpoint", "MEDIA", "USB", "HDC", "DiskDrive",
        "Bluetooth", "System", "Processor", "HIDClass", "Keyboard", "Mouse",
        "Monitor", "SCSIAdapter", "1394", "Infrared", "SmartCardReader"
    };

    // Nur diese sind als "kritisch" klassifiziert (für den Schnellcheck)
    private static readonly HashSet<string> CriticalClasses = new(StringComparer.OrdinalIgnoreCase)
    {
        "Display", "Net", "Media", "AudioEndpoint", "MEDIA", "HDC"
    };

    // onlyCritical = true → nur kritische Klassen (schnell), false → alle aktiven Treiber
    public static List<DriverInfo> GetDrivers(bool onlyCritical = false)
    {
        // Schritt 1: Gerätestatus ermitteln (Geräte mit "code 45" oder "code 24" zählen als nicht vorhanden)
        var presenceMap = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        // If this query fails, presenceMap stays empty, so every driver is later treated as
        // present.
        try
        {
            using var selStatus = new ManagementObjectSearcher("SELECT DeviceID, ConfigManagerErrorCode FROM Win32_PnPEntity");
            foreach (ManagementObject obj in selStatus.Get())
            {
                string id   = obj["DeviceID"]?.ToString() ?? "";
                // Values that are not a uint, including null, fall back to 0, which counts as
                // present.
                int    code = obj["ConfigManagerErrorCode"] is uint u ? (int)u : 0;
                // code 45 = Gerät nicht vorhanden, code 24 = nicht installiert
                bool present = code != 45 && code != 24;
                // Empty IDs are skipped; when an ID repeats, the last status read wins.
                if (id != "") presenceMap[id] = present;
            }
        }
        catch { }

        // Schritt 2: Alle installierten Treiber lesen
        var results = new List<DriverInfo>();
        try
        {
            using var sel = new ManagementObjectSearcher(
                "SELECT DeviceName, DriverVersion, DriverDate, Manufacturer, DeviceClass, DeviceID, InfName " +
                "FROM Win32_PnPSignedDriver WHERE DeviceName IS NOT NULL AND DriverVersion IS NOT NULL");
            foreach (ManagementObject d in sel.Get())
            {
                string cls = d["DeviceClass"]?.ToString() ?? "";
                // The allowed-class filter runs first, so onlyCritical can only narrow that set;
                // drivers with an empty or unlisted class are always dropped.
                if (!AllowedClasses.Contains(cls))  continue;
                if (onlyCritical && !CriticalClasses.Contains(cls)) continue;

                string name    = d["DeviceName"]?.ToString()  ?? "Unbekannt";
                string version = d["DriverVersion"]?.ToString() ?? "–";
                string mfr     = d["Manufacturer"]?.ToString() ?? "–";
                string devId   = d["DeviceID"]?.ToString()     ?? "";
                string infName = d["InfName"]?.ToString()      ?? "";
                DateTime? date = null;
                string raw = d["DriverDate"]?.ToString();
                // A string shorter than 8 characters, or one the converter rejects, leaves Date
                // null, which CalcStatus rates as OK.
                if (raw != null && raw.Length >= 8)
                    try { date = ManagementDateTimeConverter.ToDateTime(raw); } catch { }

                // A device missing from the map, for example because step 1 failed, defaults to
                // present; only an explicit code 45 or 24 marks it absent.
                bool isPresent = !presenceMap.TryGetValue(devId, out bool p) || p;

                results.Add(new DriverInfo
                {
                    Name        = name,
                    Version     = version,
                    Date        = date,
                    Manufacturer= mfr,
                    DeviceClass = cls,
                    DeviceId    = devId,
                    InfName     = infName,
                    Status      = CalcStatus(date),
                    IsCritical  = CriticalClasses.Contains(cls),
                    IsPresent   = isPresent
                });
            }
        }
        catch { }

        // Anwesende Treiber zuerst, dann nach Klasse und Name sortieren
        results.Sort((a, b) =>
        {
            // Comparing b to a puts true before false, so present drivers come before absent ones,
            // then critical before non-critical, then names A to Z ignoring case.
            int p = b.IsPresent.CompareTo(a.IsPresent);
            if (p != 0) return p;
            int c = b.IsCritical.CompareTo(a.IsCritical);
            if (c != 0) return c;
            return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
        });

        return results;
    }

    private static DriverStatus CalcStatus(DateTime? date)
    {
        if (date == null) return DriverStatus.OK;
        // Counts whole elapsed days in local time; a date in the future gives a negative count and
        // stays OK.
        int days = (DateTime.Now - date.Value).Days;
        // Both bounds are strict: a driver dated 800 days ago is VeryOld, 400 days ago is Old, and
        // exactly 365 days ago is still OK.
        if (days > 730) return DriverStatus.VeryOld;
        if (days > 365) return DriverStatus.Old;
        return DriverStatus.OK;
    }

    // ============================================================
    // Treiber aktualisieren (öffnet Windows Update)
    // ============================================================
    public static (bool, string) ScanWithPnpUtil()
    {
        try
        {
            // Process.Start may return null, which is why the calls below are null-conditional.
            using var proc = Process.Start(new ProcessStartInfo
            {
                FileName               = "pnputil",
                Arguments              = "/scan-devices",
                UseShellExecute        = false,
                CreateNoWindow         = true,
                RedirectStandardOutput = true,
                RedirectStandardError  = true
            });
            // Waits up to 15 seconds and never reads the exit code; any run that starts without
            // throwing returns true with the fixed message.
            proc?.WaitForExit(15000);
            return (true,
                "Windows hat alle Geräte auf Treiber-Updates gescannt.\n" +
                "Neu verfügbare Treiber werden über Windows Update angeboten.");
        }
        catch (Exception ex)
        {
            return (false, "pnputil Fehler: " + ex.Message);
        }
    }

    public static void OpenWindowsUpdate()
    {
        // UseShellExecute lets the shell resolve the ms-settings URI instead of treating it as an
        // executable path.
        Process.Start(new ProcessStartInfo("ms-settings:windowsupdate") { UseShellExecute = true });
    }

    // ============================================================
    // Geräte-Manager öffnen
    // ============================================================
    public static void OpenDeviceManager()
    {
        // The .msc file is opened through its shell association, which requires UseShellExecute.
        Process.Start(new ProcessStartInfo("devmgmt.msc") { UseShellExecute = true });
    }

    // ============================================================
    // Treiber deinstallieren (pnputil /delete-driver /uninstall /force)
    // ============================================================
    public static (bool Success, string Message) Uninstall(DriverInfo driver)
    {
        // Without an INF name pnputil has nothing to target, so the method returns before starting
        // any process.
        if (string.IsNullOrWhiteSpace(driver.InfName))
            return (false, $"Kein INF-Name bekannt für '{driver.Name}' — bitte manuell über den Geräte-Manager entfernen.");

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName               = "pnputil",
                Arguments              = $"/delete-driver \"{driver.InfName}\" /uninstall /force",
                UseShellExecute        = false,
                CreateNoWindow         = true,
                RedirectStandardOutput = true,
                RedirectStandardError  = true
            };
            using var proc = Process.Start(psi);
            // Standard output is read to the end first, then standard error, and only then does
            // the wait start, so these calls block until pnputil closes its streams.
            string output = proc?.StandardOutput.ReadToEnd() ?? "";
            string err  = proc?.StandardError.ReadToEnd()  ?? "";
            proc?.WaitForExit(20000);

            // If no process was started, the exit code becomes -1 and is reported as a failure.
            int exitCode = proc?.ExitCode ?? -1;
            if (exitCode == 0)
                return (true, $"'{driver.Name}' wurde erfolgreich deinstalliert.");
            else
                return (false, $"pnputil Fehler (Exit {exitCode}): {(string.IsNullOrWhiteSpace(err) ? output : err).Trim()}");
        }
        catch (Exception ex)
        {
            // Start-up failures, such as pnputil not being found, end up here as a failed result.
            return (false, "Fehler: " + ex.Message);
        }
    }
}
