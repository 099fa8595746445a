/*
 * Tests the check tab and SystemChecker against registry values and a power plan set up for each
 * test. The constructor writes a known mix of good and bad settings through a RegistryScope and
 * switches to the power-saver plan. Dispose disposes the scope and switches back to the plan that
 * was active before, and the expected statuses follow from that setup.
 */
using System.Reflection;
using GamingOptimizer.Core;
using Microsoft.Win32;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class CheckTests : IDisposable
{
    const string Interface = SystemChecker.InterfacesKey + @"\{go-test}";
    private readonly RegistryScope _reg = new();
    /// <summary>
    /// The fourth space-separated word of the powercfg output is taken as the active scheme and
    /// passed back to /setactive in Dispose; for output like "Power Scheme GUID: &lt;guid&gt;
    /// (Balanced)" that word is the GUID.
    /// </summary>
    private readonly string _plan = Stubs.Run("powercfg", "/getactivescheme").Split(' ')[3];

    public CheckTests()
    {
        var hkcu = Registry.CurrentUser;
        // A missing AutoGameModeEnabled and FSE mode 2 rate OK, HwSchMode 1 rates Warnung, and the
        // new interface key without TCPNoDelay gives the Nagle check a Warnung.
        _reg.Set(hkcu, SystemChecker.GameBarKey, "AutoGameModeEnabled", null)
            .Set(Registry.LocalMachine, SystemChecker.GraphicsKey, "HwSchMode", 1)
            .Set(hkcu, SystemChecker.GameConfigKey, "GameDVR_FSEBehaviorMode", 2)
            .Track(hkcu, SystemChecker.GameConfigKey, "GameDVR_Enabled")
            .Track(hkcu, SystemChecker.GameDvrKey, "AppCaptureEnabled")
            .Track(hkcu, SystemChecker.VisualFxKey, "VisualFXSetting")
            .NewKey(Registry.LocalMachine, Interface)
            .Set(Registry.LocalMachine, Interface, "IPAddress", "10.0.0.2");
        Stubs.Run("powercfg", "/setactive " + SystemChecker.PowerSaver);
    }

    public void Dispose()
    {
        _reg.Dispose();
        Stubs.Run("powercfg", "/setactive " + _plan);
    }

    /// <summary>
    /// First throws when no row has that name, so a renamed check fails the test here rather than
    /// yielding a wrong status.
    /// </summary>
    private static string Status(Forms.MainForm form, string check) =>
        form.dgvChecks.Rows.Cast<DataGridViewRow>()
            .First(r => (string)r.Cells["colName"].Value == check).Cells["colStatus"].Value.ToString();

    [Fact]
    public void RunCheck_RatesTheRegistryAndPowerPlan()
    {
        using var form = Ui.Open("Check");
        form.btnRunCheck.PerformClick();

        Assert.Equal(7, form.dgvChecks.Rows.Count);
        Assert.Equal("OK",       Status(form, "Game Mode"));
        Assert.Equal("Warnung",  Status(form, "Hardware-GPU-Planung (HAGS)"));
        Assert.Equal("Schlecht", Status(form, "Energieplan"));
        Assert.Equal("OK",       Status(form, "Vollbild-Optimierungen (FSE)"));
        Assert.Equal("Warnung",  Status(form, "Nagle-Algorithmus"));
        Assert.StartsWith("Ergebnis: ", form.lblScore.Text);
    }

    [Fact]
    public void AutoFix_FixesEveryCheckAndRechecks()
    {
        using var form = Ui.Open("Check");
        var boxes = Ui.Click(form.btnAutoFix);

        Assert.Contains("Behoben:", Assert.Single(boxes));
        Assert.DoesNotContain("Fehler:", boxes[0]);
        Assert.Equal("Ergebnis: 7/7 Checks optimal", form.lblScore.Text);
        using var k = Registry.LocalMachine.OpenSubKey(Interface);
        // The fix reached the test interface key, which shows that the interfaces enumerated for
        // the fix include keys created under InterfacesKey.
        Assert.Equal(1, k!.GetValue("TCPNoDelay"));
    }

    [Fact]
    public void MarkSolved_TurnsTheSelectedRowOkAndRecountsTheScore()
    {
        using var form = Ui.Open("Check");
        form.btnRunCheck.PerformClick();
        var before = form.lblScore.Text;
        var row = form.dgvChecks.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["colStatus"].Value != "OK");

        // A right-click on the row opens the menu with the row selected.
        typeof(DataGridView).GetMethod("OnCellMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form.dgvChecks,
            new object[] { new DataGridViewCellMouseEventArgs(1, row.Index, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)) });
        Assert.True(form.ctxChecks.Visible);
        Assert.Equal(new[] { row }, form.dgvChecks.SelectedRows.Cast<DataGridViewRow>());
        // The first menu item is the one that marks the selected row as solved.
        form.ctxChecks.Items[0].PerformClick();

        Assert.Equal("OK", row.Cells["colStatus"].Value);
        Assert.Equal("Manuell als gelöst markiert", row.Cells["colRec"].Value);
        Assert.NotEqual(before, form.lblScore.Text);
    }

    [Fact]
    public void Checks_RateEachPowerPlanAndRejectUnknownFixes()
    {
        string Plan(string guid)
        {
            Stubs.Run("powercfg", "/setactive " + guid);
            // Status.ToString gives the enum name, so these asserts use OK and Warning instead of
            // the German labels the grid shows.
            return SystemChecker.RunAllChecks().First(r => r.FixKey == "power").Status.ToString();
        }
        Assert.Equal("OK",      Plan(SystemChecker.Ultimate));
        Assert.Equal("Warning", Plan(SystemChecker.Balanced));

        _reg.Set(Registry.CurrentUser, SystemChecker.GameBarKey, "AutoGameModeEnabled", 0);
        // Index 0 is the Game Mode check, which rates Bad once AutoGameModeEnabled is explicitly
        // 0.
        Assert.Equal(CheckStatus.Bad, SystemChecker.RunAllChecks()[0].Status);

        var (ok, msg) = SystemChecker.ApplyFix("gibtsnicht");
        Assert.False(ok);
        Assert.Contains("gibtsnicht", msg);
    }
}
