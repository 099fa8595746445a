/*
 * Tests the driver tab against the device data from Stubs.TestPc, which each test disposes
 * afterwards. The constructor clears Stubs.Log, so each test sees only its own commands. Scanned
 * opens the tab and waits for one scan to finish, which is the starting point for the list and
 * uninstall tests.
 */
namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class DriverTests : IDisposable
{
    private readonly IDisposable _wmi = Stubs.TestPc();

    public DriverTests() => Stubs.ClearLog();

    public void Dispose() => _wmi.Dispose();

    private static List<string> Names(Forms.MainForm form) =>
        form.dgvDrivers.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToList();

    private static Forms.MainForm Scanned()
    {
        var form = Ui.Open("Treiber");
        Ui.ClickAndWait(form.btnScanDrivers);
        return form;
    }

    [Fact]
    public void Scan_SortsPresentThenCriticalAndFiltersCritical()
    {
        using var form = Scanned();
        Assert.Equal(new[] { "Alpha Audio", "Beta Display", "Zeta Mouse", "Gone Adapter", "Never Installed" }, Names(form));
        Assert.Equal("5 Treiber gefunden", form.lblDriverStatus.Text);

        form.btnOnlyCritical.PerformClick();
        // Pump waits until the rescan has finished and Zeta Mouse, the only non-critical entry,
        // has left the list.
        Assert.True(Ui.Pump(() => form.btnScanDrivers.Enabled && !Names(form).Contains("Zeta Mouse")));
        Assert.Equal(new[] { "Alpha Audio", "Beta Display", "Gone Adapter", "Never Installed" }, Names(form));
    }

    [Fact]
    public void Ghosts_ShowAbsentDevicesAndUninstallThroughPnputil()
    {
        using var form = Scanned();
        form.btnShowGhost.PerformClick();
        Assert.Equal(new[] { "Gone Adapter", "Never Installed" }, Names(form));

        foreach (DataGridViewRow row in form.dgvDrivers.Rows) row.Selected = true;
        // Two message boxes appear: Yes answers the confirmation, and the second box holds the
        // summary for each driver.
        var boxes = Ui.Click(form.btnUninstallDrv, DialogResult.Yes, boxes: 2);

        Assert.Contains("✓ Gone Adapter: 'Gone Adapter' wurde erfolgreich deinstalliert.", boxes[1]);
        Assert.Contains("✗ Never Installed: Kein INF-Name bekannt", boxes[1]);
        // Only one pnputil call is logged, because the entry without an INF name fails before any
        // command runs.
        Assert.Equal("pnputil /delete-driver oem99.inf /uninstall /force\n", Stubs.Log);
    }

    [Fact]
    public void ScanDevicesWindowsUpdateAndDeviceManager_StartTheirPrograms()
    {
        using var form = Ui.Open("Treiber");
        Ui.ClickAndWait(form.btnScanPnp);
        Assert.StartsWith("Windows hat alle Geräte", form.lblDriverStatus.Text);

        form.btnUpdateWU.PerformClick();
        form.btnDevMgr.PerformClick();
        Assert.True(Ui.Pump(() => Stubs.Log.Contains("ms-settings:windowsupdate") && Stubs.Log.Contains("devmgmt.msc")));
        Assert.Contains("pnputil /scan-devices", Stubs.Log);
    }
}
