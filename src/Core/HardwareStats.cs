namespace GamingOptimizer.Core;

/// <summary>
/// One snapshot from HardwareMonitor.Read. Loads are percent, temperatures °C, VRAM MB, RAM GB.
/// </summary>
public class HardwareStats
{
    public string CpuName      { get; set; } = "–";
    public int    CpuCores     { get; set; }
    public float  CpuLoad      { get; set; }
    public float  CpuTemp      { get; set; }
    public string GpuName      { get; set; } = "–";
    public float  GpuLoad      { get; set; }
    public float  GpuTemp      { get; set; }
    public float  GpuVramUsed  { get; set; }
    public float  GpuVramTotal { get; set; }
    public float  RamTotal     { get; set; }
    public float  RamUsed      { get; set; }
    public uint   RamLoad      { get; set; }
}
