/*
 * Tests the RAM cleanup button and disabling and re-enabling an autostart entry in the current
 * user's Run key.
 */
using Microsoft.Win32;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class ToolsTests
{
    const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

    [Fact]
    public void FreeRam_FinishesWithItsLabelAndSystemRam()
    {
        using var form = Ui.Open("System");
        Ui.Find<Button>(form, "Tools").PerformClick();

        form.btnFreeRam.PerformClick();

        Assert.True(Ui.Pump(() => form.btnFreeRam.Enabled));
        // The freed amount may be negative or replaced by a completion message, so the pattern
        // only fixes the label's shape and a nonzero total RAM.
        Assert.Matches(@"^(Freigegeben: ca\. -?\d+ MB|Bereinigung abgeschlossen).*System RAM: \d+[.,]\d/[1-9]\d*[.,]\d GB$", form.lblRamFree.Text);
    }

    [Fact]
    public void Autostart_DisableAndEnableRoundTrip()
    {
        // A disabled entry is kept under DisabledStartup as hive|name, here HKCU|GoTest|App, so
        // that value is tracked as well.
        using var reg = new RegistryScope()
            .Set(Registry.CurrentUser, RunKey, "GoTest|App", "/usr/bin/true --tray")
            .Track(Registry.CurrentUser, @"SOFTWARE\GamingOptimizer\DisabledStartup", "HKCU|GoTest|App");
        using var form = Ui.Open("Tools");
        ListViewItem Item() => form.lvStartup.Items.Cast<ListViewItem>().Single(i => i.Text == "GoTest|App");
        Assert.True(Item().Checked);

        Item().Selected = true;
        Assert.Contains("deaktiviert", Assert.Single(Ui.Click(form.btnDisable)));
        Assert.False(Item().Checked);
        using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
            Assert.Null(run!.GetValue("GoTest|App"));

        Item().Selected = true;
        Assert.Contains("aktiviert", Assert.Single(Ui.Click(form.btnEnable)));
        Assert.True(Item().Checked);
        // Enabling must write back the exact command string that disabling removed.
        using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
            Assert.Equal("/usr/bin/true --tray", run!.GetValue("GoTest|App"));
    }
}
