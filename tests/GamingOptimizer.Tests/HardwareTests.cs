/*
 * Tests the DPC measurement, the GPU temperature readout and the FPS overlay through the main
 * form, polling with Ui.Pump because each of these updates after the click.
 */
namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class HardwareTests
{
    [Fact]
    public void Dpc_MeasuresAndRates()
    {
        using var form = Ui.Open("Hardware");
        form.btnMeasureDpc.PerformClick();

        Assert.True(Ui.Pump(() => form.btnMeasureDpc.Enabled));
        // The character class accepts a dot or a comma, so the pattern holds under either decimal
        // separator.
        Assert.Matches(@"^Durchschnitt: \d+[.,]\d\d%   Max: \d+[.,]\d\d%   Bewertung: (Sehr gut|Gut|Erhöht|Kritisch)", form.lblDpcResult.Text);
    }

    [Fact]
    public void SystemTab_ShowsNvidiaGpuTemperature()
    {
        using var gpu  = Stubs.Setting("GPU_TEMP", "64");
        using var form = Ui.Open("System");
        Assert.True(Ui.Pump(() => form.lblGpuStats.Text.Contains("Temp: 64°C"), 5000), form.lblGpuStats.Text);
    }

    [Fact]
    public void Overlay_OpensShowsRamAndCloses()
    {
        using var form = Ui.Open("Check");
        var button = Ui.Find<Button>(form, "FPS Overlay  ▶");
        button.PerformClick();
        var overlay = Application.OpenForms.OfType<Forms.OverlayForm>().Single();

        // The label reads "--" until the overlay's first update, so the test waits up to five
        // seconds for a value.
        Assert.True(Ui.Pump(() => overlay.lblRam.Text != "--", 5000));
        Assert.Matches(@"^\d+[.,]\d GB$", overlay.lblRam.Text);
        Assert.NotEqual("0.0 GB", overlay.lblRam.Text);

        button.PerformClick();
        Assert.True(overlay.IsDisposed);
        Assert.Equal("FPS Overlay  ▶", button.Text);
    }
}
