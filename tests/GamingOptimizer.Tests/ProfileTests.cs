/*
 * Tests the gaming profile through the Profil tab and through GamingProfile directly. The
 * constructor tracks every registry value the profile touches and removes the GamingProfileActive
 * flag, so each test starts with the profile off. Dispose disposes the scope and restores the
 * power plan read at construction. Value reads a current-user value, or null when the key or value
 * is missing.
 */
using GamingOptimizer.Core;
using Microsoft.Win32;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class ProfileTests : IDisposable
{
    private readonly RegistryScope _reg = new();
    private readonly string _plan = Stubs.Run("powercfg", "/getactivescheme").Split(' ')[3];

    public ProfileTests()
    {
        var hkcu = Registry.CurrentUser;
        _reg.Track(hkcu, SystemChecker.GameBarKey, "AutoGameModeEnabled")
            .Track(Registry.LocalMachine, SystemChecker.GraphicsKey, "HwSchMode")
            .Track(hkcu, SystemChecker.GameConfigKey, "GameDVR_Enabled", "GameDVR_FSEBehaviorMode")
            .Track(hkcu, SystemChecker.GameDvrKey, "AppCaptureEnabled")
            .Track(hkcu, SystemChecker.VisualFxKey, "VisualFXSetting")
            .Set(hkcu, @"SOFTWARE\GamingOptimizer", "GamingProfileActive", null);
        Stubs.ClearLog();
    }

    public void Dispose()
    {
        _reg.Dispose();
        Stubs.Run("powercfg", "/setactive " + _plan);
    }

    private static object? Value(string path, string name)
    {
        using var k = Registry.CurrentUser.OpenSubKey(path);
        return k?.GetValue(name);
    }

    [Fact]
    public void Profile_OnSurvivesARestartAndOffRestoresDefaults()
    {
        // The form is disposed between the two halves, so the second form can show AN only from
        // the flag stored in the registry.
        using (var form = Ui.Open("Profil"))
        {
            Assert.Equal("GAMING PROFIL: AUS", form.btnToggleProfil.Text);
            Ui.Click(form.btnToggleProfil);
            Assert.Equal("GAMING PROFIL: AN ✓", form.btnToggleProfil.Text);
        }
        Assert.Contains(SystemChecker.HighPerformance, Stubs.Run("powercfg", "/getactivescheme"));
        // FSE mode 2 comes from the fix, and the second half checks that deactivation deletes this
        // value rather than writing a default.
        Assert.Equal(2, Value(SystemChecker.GameConfigKey, "GameDVR_FSEBehaviorMode"));

        using (var form = Ui.Open("Profil"))
        {
            Assert.Equal("GAMING PROFIL: AN ✓", form.btnToggleProfil.Text);
            Assert.Contains("deaktiviert", Assert.Single(Ui.Click(form.btnToggleProfil)));
            Assert.Equal("GAMING PROFIL: AUS", form.btnToggleProfil.Text);
        }
        Assert.False(GamingProfile.IsActive());
        Assert.Contains(SystemChecker.Balanced, Stubs.Run("powercfg", "/getactivescheme"));
        Assert.Equal(1, Value(SystemChecker.GameConfigKey, "GameDVR_Enabled"));
        Assert.Null(Value(SystemChecker.GameConfigKey, "GameDVR_FSEBehaviorMode"));
    }

    [Fact]
    public void Profile_NamesAFailedFixAndStillRestoresTheRest()
    {
        // With PATH pointing nowhere, powercfg cannot start, so only the power plan fix fails and
        // Activate names it as Energieplan.
        using var path = Stubs.Setting("PATH", "/nonexistent");
        var (ok, msg) = GamingProfile.Activate();
        Assert.False(ok);
        Assert.Equal("Gaming Profil aktiviert, fehlgeschlagen: Energieplan", msg);
        Assert.True(GamingProfile.IsActive());

        // Deactivate throws at its final powercfg call, yet the flag and the GameDVR value were
        // already written back before that.
        Assert.StartsWith("Fehler: ", GamingProfile.Deactivate().msg);
        Assert.False(GamingProfile.IsActive());
        Assert.Equal(1, Value(SystemChecker.GameConfigKey, "GameDVR_Enabled"));
    }

    [Fact]
    public void VisualEffects_WriteTheSettingAndTellWindows()
    {
        using var form = Ui.Open("Profil");

        form.btnVisualPerf.PerformClick();
        Assert.Equal(2, Value(SystemChecker.VisualFxKey, "VisualFXSetting"));
        // Stubs.Log must show iMinAnimate=0 for best performance and iMinAnimate=1 for best
        // appearance.
        Assert.Contains("iMinAnimate=0", Stubs.Log);

        form.btnVisualOptik.PerformClick();
        Assert.Equal(1, Value(SystemChecker.VisualFxKey, "VisualFXSetting"));
        Assert.Contains("iMinAnimate=1", Stubs.Log);
        Assert.Equal("Beste Darstellung eingestellt.", form.lblVisualStatus.Text);
    }
}
