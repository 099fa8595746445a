/*
 * Holds one driver update offered by Windows Update for a selectable list, with display texts
 * defaulting to a dash and the raw update object kept internally.
 */
namespace GamingOptimizer.Core;

public class WuDriverUpdate
{
    public bool   Selected    { get; set; } = true;
    public string Title       { get; set; } = "";
    public string Provider    { get; set; } = "–";
    public string DriverDate  { get; set; } = "–";
    public string SizeText    { get; set; } = "–";

    // internes IUpdate-Objekt — wird für Download/Install gebraucht
    internal object? WuaUpdate { get; set; }
}
