/*
 * Tests the network tab and DnsOptimizer: pinging the game servers, the speed test and its cancel,
 * DNS timing, and setting or resetting DNS through netsh. Ui.ClickAndWait gets up to a minute
 * because these runs take far longer than a click. Column reads one grid column as strings for the
 * per-row asserts.
 */
using GamingOptimizer.Core;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class NetworkTests
{
    private static List<string> Column(DataGridView grid, int column) =>
        grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value.ToString()).ToList();

    [Fact]
    public void PingAll_PingsEveryServerAtPingHost()
    {
        using var form = Ui.Open("Netzwerk");
        Ui.ClickAndWait(form.btnPingAll, 60000);

        Assert.Equal(8, form.dgvPing.Rows.Count);
        Assert.All(Column(form.dgvPing, 1), a => Assert.Equal("127.0.0.1", a));
        Assert.All(Column(form.dgvPing, 3), s => Assert.Equal("Ausgezeichnet", s));
    }

    [Fact]
    public void SpeedTest_MeasuresLatencyDownloadAndUpload()
    {
        using var form = Ui.Open("Netzwerk");
        Ui.ClickAndWait(form.btnSpeedTest, 60000);

        Assert.Matches(@"^\d+ ms$", form.lblSpeedPing.Text);
        Assert.Matches(@"^[1-9]\d*[.,]\d Mbps$", form.lblSpeedDown.Text);
        Assert.Matches(@"^[1-9]\d*[.,]\d Mbps$", form.lblSpeedUp.Text);
        Assert.DoesNotContain("Fehler", form.lblSpeedStatus.Text);
    }

    [Fact]
    public void SpeedTest_CancelLeavesTheLaterValuesUnmeasured()
    {
        using var form = Ui.Open("Netzwerk");
        form.btnSpeedTest.PerformClick();
        // Stop follows start at once, so the run ends before download and upload report, and both
        // labels keep their dash.
        form.btnSpeedStop.PerformClick();
        Assert.True(Ui.Pump(() => form.btnSpeedTest.Enabled));

        Assert.Equal("– Mbps", form.lblSpeedDown.Text);
        Assert.Equal("– Mbps", form.lblSpeedUp.Text);
    }

    [Fact]
    public void DnsTest_RatesEveryServer()
    {
        using var form = Ui.Open("Netzwerk");
        Ui.ClickAndWait(form.btnTestDns, 60000);

        // The address column must list each server's primary address, in the order of
        // DnsOptimizer.Servers.
        Assert.Equal(DnsOptimizer.Servers.Select(s => s.Primary), Column(form.dgvDns, 1));
        Assert.All(Column(form.dgvDns, 2), ms => Assert.Matches(@"^\d+ ms$", ms));
    }

    [Fact]
    public void DnsTest_WithoutAnswerRatesKeineAntwort()
    {
        using var server = Stubs.Setting("DNS_TEST_SERVER", "127.0.0.2");
        using var cts    = new CancellationTokenSource();
        // Cancelling in the first report stops the run after one server, which is why Single
        // holds.
        var results = DnsOptimizer.TestAllAsync(new SyncProgress(_ => cts.Cancel()), cts.Token).Result;
        Assert.Equal("Keine Antwort", Assert.Single(results).Rating);
    }

    [Fact]
    public void ApplyAndResetDns_RunNetshForTheAdapter()
    {
        Stubs.ClearLog();
        using var form = Ui.Open("Netzwerk");
        Ui.ClickAndWait(form.btnTestDns, 60000);
        var adapter = (NetworkAdapter)form.cmbAdapters.SelectedItem;
        form.dgvDns.ClearSelection();
        form.dgvDns.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "Quad9").Selected = true;

        Ui.Click(form.btnApplyDns, DialogResult.Yes);
        Assert.Equal($"DNS für '{adapter.Name}' auf 9.9.9.9 / 149.112.112.112 gesetzt.", form.lblDnsStatus.Text);
        Ui.Click(form.btnResetDns, DialogResult.Yes);
        Assert.Equal(
            $"netsh interface ip set dns name={adapter.Name} static 9.9.9.9\n" +
            $"netsh interface ip add dns name={adapter.Name} 149.112.112.112 index=2\n" +
            $"netsh interface ip set dns name={adapter.Name} dhcp\n", Stubs.Log);

        // The quote and ampersand in the name are rejected before netsh runs, which the next line
        // checks in Stubs.Log.
        Assert.Equal((false, "Fehler: Ungültige Eingabe."), DnsOptimizer.ResetDns("eth\" & calc"));
        Assert.DoesNotContain("calc", Stubs.Log);
        // The error text netsh gives for an unknown adapter is passed through after "Fehler: ".
        Assert.Equal((false, "Fehler: Element not found."), DnsOptimizer.SetDns("kein-adapter", "9.9.9.9", ""));
    }

    /// <summary>
    /// Report runs the callback inline on the reporting thread, while Progress&lt;T&gt; posts it to
    /// a captured synchronization context. Running it inline makes the cancel happen at the first
    /// result.
    /// </summary>
    private sealed class SyncProgress(Action<DnsResult> report) : IProgress<DnsResult>
    {
        public void Report(DnsResult value) => report(value);
    }
}
