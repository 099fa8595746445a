/*
 * Plain data for one process row: id, name, memory in MB, CPU share and two flags.
 */
namespace GamingOptimizer.Core;

public class ProcessInfo
{
    public int Pid { get; set; }
    public string Name { get; set; } = "";
    public long RamMb { get; set; }
    public double CpuPercent { get; set; }
    public bool IsSystem { get; set; }
    public bool IsGamingKillable { get; set; }
}
