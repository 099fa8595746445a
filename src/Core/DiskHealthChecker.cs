/*
 * Builds one health record per physical disk from three WMI sources, queried in a fixed order.
 * First come bus and media types from the storage namespace, keyed by friendly name. Next come
 * Win32_DiskDrive rows, keyed by PNP device id. Last come failure-prediction status and
 * vendor-specific SMART data from root\wmi. The SMART pass relies on the drive dictionary filled
 * before it and matches rows to drives by normalized instance names. Each stage swallows its own
 * errors, so a failed stage leaves its fields at their defaults. Disks that were never matched to
 * SMART data are marked unsupported at the end.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace GamingOptimizer.Core;

// ── DISK HEALTH ──────────────────────────────────────────────────────────────

public class DiskHealth
{
    public string Model { get; set; } = "–";
    public string SerialNumber { get; set; } = "–";
    public string SizeText { get; set; } = "–";
    public string Interface { get; set; } = "–";
    /// <summary>
    /// A value of -1 in Temperature, PowerOnHours or ReallocSectors means nothing was read.
    /// DetermineHealth's tests (&gt; 0, &gt; 60) let -1 fall through to "Gut".
    /// </summary>
    public int Temperature { get; set; } = -1;
    public int PowerOnHours { get; set; } = -1;
    public int ReallocSectors { get; set; } = -1;
    public bool SmartSupported { get; set; }
    public bool PredictFailure { get; set; }
    public string Health { get; set; } = "–";
    public string HealthNote { get; set; } = "";
}

public static class DiskHealthChecker
{
    public static List<DiskHealth> GetDisks()
    {
        // bus type: USB/NVMe per friendly name
        var busTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var s = new ManagementObjectSearcher(
                @"root\microsoft\windows\storage",
                "SELECT FriendlyName, BusType, MediaType FROM MSFT_PhysicalDisk");
            foreach (ManagementObject mo in s.Get())
            {
                var name  = mo["FriendlyName"]?.ToString()?.Trim() ?? "";
                int bt    = mo["BusType"] is ushort b ? b : 0;
                int mt    = mo["MediaType"] is ushort m ? m : 0;
                // Values that don't arrive as ushort count as 0 and map to "–". For example,
                // BusType 17 with MediaType 4 gives the label "NVMe (SSD)", while an unlisted
                // media type leaves just "NVMe".
                string bus = bt switch { 3 => "ATA", 7 => "USB", 11 => "SATA", 17 => "NVMe", _ => "–" };
                string media = mt switch { 3 => "HDD", 4 => "SSD", _ => "" };
                var label = media != "" ? bus + " (" + media + ")" : bus;
                if (name != "") busTypes[name] = label;
            }
        }
        catch { }

        // Disk model and size
        var drives = new Dictionary<string, DiskHealth>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var s = new ManagementObjectSearcher(
                "SELECT Model, SerialNumber, Size, PNPDeviceID FROM Win32_DiskDrive");
            foreach (ManagementObject mo in s.Get())
            {
                var model  = mo["Model"]?.ToString()?.Trim() ?? "Unbekannt";
                var serial = mo["SerialNumber"]?.ToString()?.Trim() ?? "–";
                var pnp    = mo["PNPDeviceID"]?.ToString() ?? "";
                var size   = mo["Size"] is ulong sv ? sv : 0UL;
                // Uses decimal units. 2,000,398,934,016 bytes is at least 1e12 and gives "2.00
                // TB". 500,107,862,016 bytes gives "500 GB". A missing or zero size gives "–".
                string sizeText = size > 0 ? (size >= (ulong)1e12
                    ? $"{size / 1e12:F2} TB" : $"{size / 1e9:F0} GB") : "–";

                string ifaceType = "–";
                // A model and a friendly name match if either one begins with the other, ignoring
                // case. The first such entry in dictionary order wins.
                foreach (var kv in busTypes)
                    if (kv.Key.StartsWith(model, StringComparison.OrdinalIgnoreCase) ||
                        model.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                    { ifaceType = kv.Value; break; }

                // Keyed by PNP device id, so a later row with the same id, or another empty id,
                // replaces the earlier disk.
                drives[pnp] = new DiskHealth { Model = model, SerialNumber = serial, SizeText = sizeText, Interface = ifaceType };
            }
        }
        catch { }

        // S.M.A.R.T. data per disk
        try
        {
            // Built before the data pass so that each SMART row can look up its failure flag under
            // the same normalized instance name.
            var predictMap = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            using (var ps = new ManagementObjectSearcher(
                @"root\wmi",
                "SELECT InstanceName, PredictFailure FROM MSStorageDriver_FailurePredictStatus"))
            {
                foreach (ManagementObject mo in ps.Get())
                {
                    var inst = NormPnp(mo["InstanceName"]?.ToString() ?? "");
                    predictMap[inst] = mo["PredictFailure"] is true;
                }
            }

            using var ss = new ManagementObjectSearcher(
                @"root\wmi",
                "SELECT InstanceName, VendorSpecific FROM MSStorageDriver_FailurePredictData");

            foreach (ManagementObject mo in ss.Get())
            {
                var smartInst = NormPnp(mo["InstanceName"]?.ToString() ?? "");
                var disk = FindDisk(drives, smartInst);
                if (disk == null) continue;

                disk.SmartSupported = true;
                if (predictMap.TryGetValue(smartInst, out var pred)) disk.PredictFailure = pred;

                var vs = mo["VendorSpecific"] as byte[];
                // 362 = 2 + 30 × 12. Attribute i starts at 2 + 12i (14 for the second one). Its id
                // is at offset 0 and its six raw bytes sit little-endian at offsets 5 to 10.
                if (vs != null && vs.Length >= 362)
                {
                    // structure: 2 byte version, then 30 attributes × 12 bytes
                    for (int i = 0; i < 30; i++)
                    {
                        int off = 2 + i * 12;
                        byte id = vs[off];
                        if (id == 0) continue;
                        long raw6 = vs[off + 5] | ((long)vs[off + 6] << 8) | ((long)vs[off + 7] << 16) | ((long)vs[off + 8] << 24) | ((long)vs[off + 9] << 32) | ((long)vs[off + 10] << 40);
                        switch (id)
                        {
                            // Temperature is set only by the first of these two ids whose low byte
                            // lies between 1 and 119. Later matches are ignored.
                            case 0xBE or 0xC2: if (disk.Temperature < 0) { int tv = (int)(raw6 & 0xFF); if (tv > 0 && tv < 120) disk.Temperature = tv; } break;
                            // The low 32 bits hold the hours, so 70,000 hours reads as 70,000.
                            case 0x09: disk.PowerOnHours = (int)(raw6 & 0xFFFFFFFF); break;
                            // Only the low 16 bits of the raw value count as ReallocSectors.
                            case 0x05: disk.ReallocSectors = (int)(raw6 & 0xFFFF); break;
                        }
                    }
                }
                // Runs once for each matched SMART row. A disk matched by several rows is re-rated
                // each time, keeping the fields set by earlier rows.
                DetermineHealth(disk);
            }
        }
        catch { }

        foreach (var d in drives.Values)
            if (!d.SmartSupported)
            {
                d.Health = "Nicht unterstützt";
                d.HealthNote = "S.M.A.R.T. nicht verfügbar (NVMe oder Zugriffsrechte).";
            }

        return new List<DiskHealth>(drives.Values);
    }

    /// <summary>
    /// Checks run in priority order: predicted failure, then any reallocated sectors, then a
    /// temperature above 60 °C. For example, 3 reallocated sectors at 70 °C reports only the sector
    /// warning.
    /// </summary>
    private static void DetermineHealth(DiskHealth d)
    {
        if (d.PredictFailure)
        {
            d.Health = "Kritisch";
            d.HealthNote = "S.M.A.R.T. meldet bevorstehenden Defekt — sofort Backup erstellen!";
        }
        else if (d.ReallocSectors > 0)
        {
            d.Health = "Warnung";
            d.HealthNote = $"{d.ReallocSectors} umgeleitete Sektoren — Festplatte prüfen.";
        }
        else if (d.Temperature > 60)
        {
            d.Health = "Warnung";
            d.HealthNote = $"Hohe Temperatur ({d.Temperature}°C). Belüftung prüfen.";
        }
        else
        {
            d.Health = "Gut";
            d.HealthNote = "Keine Probleme erkannt.";
        }
    }

    /// <summary>
    /// Removes spaces, strips trailing '_' and '0' characters, and uppercases, so "ide\disk_0"
    /// becomes "IDE\DISK".
    /// </summary>
    private static string NormPnp(string s) => s.Replace(" ", "").TrimEnd('_', '0').ToUpperInvariant();

    /// <summary>
    /// A drive matches if either normalized id contains the other. An empty instance name is
    /// contained in every key, so it matches the first drive. With no match, it falls back to the
    /// first drive not yet marked SmartSupported. It returns null only when every drive is already
    /// marked.
    /// </summary>
    private static DiskHealth? FindDisk(Dictionary<string, DiskHealth> drives, string smartInst)
    {
        foreach (var kv in drives)
            if (NormPnp(kv.Key).Contains(smartInst) || smartInst.Contains(NormPnp(kv.Key)))
                return kv.Value;
        foreach (var d in drives.Values)
            if (!d.SmartSupported) return d; // first disk not yet matched
        return null;
    }
}
