/*
 * Tests the hardware, system, services and disk tabs against the device data from Stubs.TestPc. A
 * GPU class key is also written to the local-machine registry, and it supplies the GPU name and
 * memory size that both the hardware and system tabs show. Rows turns a grid into a label-to-value
 * map for direct asserts.
 */
using System.Drawing;
using Microsoft.Win32;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class WmiTests : IDisposable
{
    const string Gpu = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000";
    private readonly IDisposable _wmi = Stubs.TestPc();
    /// <summary>
    /// 12L &lt;&lt; 30 is 12,884,901,888 bytes, which shows as 12 GB VRAM on the hardware tab and
    /// as 12288 MB on the system tab.
    /// </summary>
    private readonly RegistryScope _reg = new RegistryScope()
        .Set(Registry.LocalMachine, Gpu, "DriverDesc", "Test GPU 7700")
        .Set(Registry.LocalMachine, Gpu, "HardwareInformation.qwMemorySize", 12L << 30);

    public void Dispose()
    {
        _reg.Dispose();
        _wmi.Dispose();
    }

    /// <summary>
    /// Labels can repeat across sections of the grid, so duplicates are grouped and the last row
    /// wins; a null cell becomes an empty string.
    /// </summary>
    private static Dictionary<string, string> Rows(DataGridView grid, int key, int value) =>
        grid.Rows.Cast<DataGridViewRow>().GroupBy(r => r.Cells[key].Value.ToString())
            .ToDictionary(g => g.Key, g => g.Last().Cells[value].Value?.ToString() ?? "");

    [Fact]
    public void HardwareInfo_ShowsWmiAndRegistryValues()
    {
        using var form = Ui.Open("Hardware");
        Ui.ClickAndWait(form.btnRefreshHw);

        var rows = Rows(form.dgvHardware, 0, 1);
        Assert.Equal("05.04.2023", rows["Datum"]);
        Assert.Equal("6 Kerne / 12 Threads", rows["Kerne / Threads"]);
        // Commas are replaced so the check holds under a culture that uses a decimal comma.
        Assert.Equal("3.60 GHz", rows["Maximaler Takt"].Replace(',', '.'));
        Assert.Equal("12 GB", rows["VRAM"]);
        Assert.Equal("16 GB", rows["Gesamt"]);
        Assert.Equal("8 GB  3200 MHz  DDR4", rows["Slot DIMM_B1"]);
        Assert.Equal("1.00 TB   IDE", rows["Old HDD 1TB"].Replace(',', '.'));
    }

    [Fact]
    public void SystemTab_ShowsNamesTemperatureAndVram()
    {
        using var form = Ui.Open("System");

        Assert.Equal("Test CPU 9000", form.lblCpuName.Text);
        Assert.Equal("Test GPU 7700", form.lblGpuName.Text);
        Assert.EndsWith("Temp: 50°C", form.lblCpuStats.Text);
        Assert.EndsWith("VRAM: 0/12288 MB", form.lblGpuStats.Text);

        // The next tick adds a second sample, and the graph draws the CPU line.
        Ui.Pump(() => false, 2500);
        using var graph = new Bitmap(form.pnlTempGraph.Width, form.pnlTempGraph.Height);
        form.pnlTempGraph.DrawToBitmap(graph, new Rectangle(Point.Empty, graph.Size));
        var cpuBlue = Color.FromArgb(80, 160, 255).ToArgb();
        // The test passes if any pixel of the graph has the CPU line colour.
        Assert.Contains(Enumerable.Range(0, graph.Width * graph.Height),
            i => graph.GetPixel(i % graph.Width, i / graph.Width).ToArgb() == cpuBlue);
    }

    [Fact]
    public void Services_ShowStateAndStopThroughPowerShell()
    {
        Stubs.ClearLog();
        using var form = Ui.Open("Dienste");
        Ui.ClickAndWait(form.btnLoadServices);

        var state = Rows(form.dgvServices, 0, 1);
        Assert.Equal("Stopped", state["Druckwarteschlange"]);
        Assert.Equal("Nicht gefunden", state["Fax-Dienst"]);
        Assert.Equal("Manual", Rows(form.dgvServices, 0, 2)["Druckwarteschlange"]);

        form.dgvServices.ClearSelection();
        form.dgvServices.Rows[0].Selected = true;
        form.btnSvcStop.PerformClick();
        // Either status text ends the wait, and the log check below then confirms which PowerShell
        // command was issued.
        Assert.True(Ui.Pump(() => form.lblSvcStatus.Text == "'SysMain' gestoppt." || form.lblSvcStatus.Text.StartsWith("15 ")));
        Assert.Contains("command: Stop-Service -Name 'SysMain' -Force -ErrorAction Stop", Stubs.Log);
    }

    [Fact]
    public void DiskHealth_ReadsFullHoursAndWarnsOnReallocatedSectors()
    {
        using var form = Ui.Open("Datenträger");
        Ui.ClickAndWait(form.btnScanDisks);

        var cells = form.dgvDisks.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value.ToString()).ToArray();
        // The row shows the full 70000 hours, and 12 reallocated sectors go with the Warnung
        // status that the label counts.
        Assert.Equal(new[] { "Old HDD 1TB", "1.00 TB", "–", "41°C", "70000 h", "12", "Warnung" }, cells);
        Assert.Equal("1 Laufwerke — 1 mit Warnung/Problem!", form.lblDiskStatus.Text);
    }
}
