/*
 * Applies the fixes for every system check as one gaming profile, and undoes them again. The
 * profile's on/off flag is kept in the current user's registry. Activate runs each check's fix and
 * then sets the flag. Deactivate writes default values back, deletes the values the profile added,
 * clears the flag, and only then switches to the Balanced plan. Each public method catches its own
 * exceptions and returns an (ok, msg) pair with a German message.
 */
using Microsoft.Win32;

namespace GamingOptimizer.Core;

/// <summary>
/// Switches the seven checked settings on as one profile and back to Windows' defaults. The state
/// is kept under HKCU\SOFTWARE\GamingOptimizer, so it survives a restart.
/// </summary>
public static class GamingProfile
{
    const string AppKey      = @"SOFTWARE\GamingOptimizer";
    const string ActiveValue = "GamingProfileActive";

    public static bool IsActive()
    {
        try
        {
            using var k = Registry.CurrentUser.OpenSubKey(AppKey);
            // Only a stored DWORD of 1 counts as active. A missing key or value yields null, and
            // any other value or type fails the pattern.
            return k?.GetValue(ActiveValue) is 1;
        }
        catch { return false; }
    }

    public static (bool ok, string msg) Activate()
    {
        try
        {
            var failed = new List<string>();
            // Every check's fix is applied, whatever the check's current status. A failing fix is
            // only noted by name, so the remaining fixes still run.
            foreach (var check in SystemChecker.RunAllChecks())
                if (!SystemChecker.ApplyFix(check.FixKey).ok) failed.Add(check.Name);

            // The flag is set even when some fixes failed, so a partly applied profile still reads
            // as active and can be deactivated.
            SystemChecker.SetDword(Registry.CurrentUser, AppKey, ActiveValue, 1);
            return failed.Count == 0
                ? (true, "Gaming Profil aktiviert. HAGS wirkt erst nach einem Neustart.")
                : (false, "Gaming Profil aktiviert, fehlgeschlagen: " + string.Join(", ", failed));
        }
        catch (Exception ex) { return (false, "Fehler: " + ex.Message); }
    }

    public static (bool ok, string msg) Deactivate()
    {
        try
        {
            // Game Mode and HAGS stay as they are. The power plan comes last, so that a failing
            // powercfg leaves nothing else unrestored.
            SystemChecker.SetDword(Registry.CurrentUser, SystemChecker.GameConfigKey, "GameDVR_Enabled", 1);
            SystemChecker.SetDword(Registry.CurrentUser, SystemChecker.GameDvrKey, "AppCaptureEnabled", 1);
            // The result is kept and only reported at the end, so a failure here does not stop the
            // restores that follow.
            var (visualOk, visualMsg) = SetVisualEffects(false);
            using (var k = Registry.CurrentUser.OpenSubKey(SystemChecker.GameConfigKey, writable: true))
                k?.DeleteValue("GameDVR_FSEBehaviorMode", throwOnMissingValue: false);
            foreach (var path in SystemChecker.IpInterfaces())
            {
                using var k = Registry.LocalMachine.OpenSubKey(path, writable: true);
                k?.DeleteValue("TcpAckFrequency", throwOnMissingValue: false);
                k?.DeleteValue("TCPNoDelay", throwOnMissingValue: false);
            }
            // The flag is cleared before the power plan call, so a powercfg that throws still
            // leaves the profile marked off.
            using (var k = Registry.CurrentUser.OpenSubKey(AppKey, writable: true))
                k?.DeleteValue(ActiveValue, throwOnMissingValue: false);
            var (exit, output) = SystemChecker.Powercfg("/setactive " + SystemChecker.Balanced);

            // A power plan failure is reported ahead of a visual-effects failure; when both fail,
            // only the power plan message is returned.
            if (exit != 0) return (false, $"Gaming Profil deaktiviert, Energieplan nicht gesetzt: {output.Trim()}");
            if (!visualOk) return (false, "Gaming Profil deaktiviert, " + visualMsg);
            return (true, "Gaming Profil deaktiviert — Windows-Standardwerte wiederhergestellt.");
        }
        catch (Exception ex) { return (false, "Fehler: " + ex.Message); }
    }

    /// <summary>
    /// VisualFXSetting 2 is "best performance", 1 "best appearance".
    /// </summary>
    public static (bool ok, string msg) SetVisualEffects(bool performance)
    {
        try
        {
            SystemChecker.SetDword(Registry.CurrentUser, SystemChecker.VisualFxKey, "VisualFXSetting", performance ? 2 : 1);
            if (performance) SystemParametersHelper.SetBestPerformance();
            else             SystemParametersHelper.SetBestAppearance();
            return (true, performance ? "Beste Leistung eingestellt." : "Beste Darstellung eingestellt.");
        }
        catch (Exception ex) { return (false, "Fehler: " + ex.Message); }
    }
}
