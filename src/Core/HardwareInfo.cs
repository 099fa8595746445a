/*
 * Holds the OS and hardware details as text that is ready to display, plus lists of GPUs, memory
 * slots and disks.
 */
namespace GamingOptimizer.Core;

/// <summary>
/// These records carry text that is already formatted, so nothing here converts units.
/// </summary>
public record GpuEntry(string Name, string Vram, string Driver);
public record RamSlot(string Slot, string Size, string Speed, string Type);
public record DiskEntry(string Model, string Size, string Interface);

/// <summary>
/// Filled by SystemInfoReader.Read. A value that could not be read stays "–".
/// </summary>
public class HardwareInfo
{
    public string OsName         { get; set; } = "–";
    public string OsBuild        { get; set; } = "–";
    public string OsArch         { get; set; } = "–";
    public string OsInstall      { get; set; } = "–";
    public string BoardMaker     { get; set; } = "–";
    public string BoardModel     { get; set; } = "–";
    public string BoardVersion   { get; set; } = "–";
    public string BiosVendor     { get; set; } = "–";
    public string BiosVersion    { get; set; } = "–";
    public string BiosDate       { get; set; } = "–";
    public string CpuName        { get; set; } = "–";
    public string CpuCores       { get; set; } = "–";
    public string CpuThreads     { get; set; } = "–";
    public string CpuSpeed       { get; set; } = "–";
    public string CpuSocket      { get; set; } = "–";
    public string CpuVirt        { get; set; } = "–";
    public string RamTotal       { get; set; } = "–";
    public string DirectXVersion { get; set; } = "–";
    public string VulkanInfo     { get; set; } = "–";

    /// <summary>
    /// The lists are get-only and start empty, so a reader adds entries to them; an empty list
    /// means no item was found.
    /// </summary>
    public List<GpuEntry>  Gpus     { get; } = new();
    public List<RamSlot>   RamSlots { get; } = new();
    public List<DiskEntry> Disks    { get; } = new();
}
