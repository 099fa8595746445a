/*
 * Collects a snapshot of the hardware and OS into one HardwareInfo by running WMI queries and
 * registry reads one after another. Each section runs inside Try, so a failing query or key leaves
 * only its own fields unset while the later sections still fill in. Str turns missing properties
 * into a dash, which also serves as the display placeholder for unknown numbers. GPU memory
 * prefers per-adapter values from the registry, matched by adapter name, over WMI's AdapterRAM.
 * Read keeps no shared state, and each call builds a fresh object.
 */
using System.Management;
using Microsoft.Win32;

namespace GamingOptimizer.Core;

public static class SystemInfoReader
{
    public static HardwareInfo Read()
    {
        var info = new HardwareInfo();

        // Only the first operating system row is used, and the break stops after it.
        Try(() =>
        {
            using var os = Query("SELECT Caption, Version, OSArchitecture, InstallDate FROM Win32_OperatingSystem");
            foreach (ManagementObject o in os.Get())
            {
                info.OsName  = Str(o, "Caption");
                info.OsBuild = Str(o, "Version");
                info.OsArch  = Str(o, "OSArchitecture");
                var raw = Str(o, "InstallDate");
                // The length check skips values too short to hold a date, and a conversion failure
                // leaves OsInstall as it was.
                if (raw.Length >= 8)
                    try { info.OsInstall = ManagementDateTimeConverter.ToDateTime(raw).ToString("dd.MM.yyyy"); } catch { }
                break;
            }
        });

        Try(() =>
        {
            using var bb = Query("SELECT Manufacturer, Product, Version FROM Win32_BaseBoard");
            foreach (ManagementObject o in bb.Get())
            {
                info.BoardMaker   = Str(o, "Manufacturer");
                info.BoardModel   = Str(o, "Product");
                info.BoardVersion = Str(o, "Version");
                break;
            }
        });

        Try(() =>
        {
            using var bios = Query("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS");
            foreach (ManagementObject o in bios.Get())
            {
                info.BiosVendor  = Str(o, "Manufacturer");
                info.BiosVersion = Str(o, "SMBIOSBIOSVersion");
                var raw = Str(o, "ReleaseDate");
                // Same guard and dd.MM.yyyy formatting as the install date.
                if (raw.Length >= 8)
                    try { info.BiosDate = ManagementDateTimeConverter.ToDateTime(raw).ToString("dd.MM.yyyy"); } catch { }
                break;
            }
        });

        Try(() =>
        {
            // Only the first processor row is read, so on a multi-socket machine the fields
            // describe one CPU.
            using var cpu = Query("SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, SocketDesignation, VirtualizationFirmwareEnabled FROM Win32_Processor");
            foreach (ManagementObject o in cpu.Get())
            {
                info.CpuName    = Str(o, "Name").Trim();
                info.CpuCores   = Str(o, "NumberOfCores");
                info.CpuThreads = Str(o, "NumberOfLogicalProcessors");
                // MaxClockSpeed is in MHz, so 3600 becomes "3.60 GHz"; a missing or non-uint value
                // gives 0 and the dash.
                uint mhz = o["MaxClockSpeed"] is uint u ? u : 0u;
                info.CpuSpeed   = mhz > 0 ? $"{mhz / 1000.0:F2} GHz" : "–";
                info.CpuSocket  = Str(o, "SocketDesignation");
                // The `is true` pattern treats null and false alike as not enabled.
                info.CpuVirt    = o["VirtualizationFirmwareEnabled"] is true ? "Aktiviert" : "–";
                break;
            }
        });

        Try(() =>
        {
            // The registry map is built once, before the adapters are walked.
            var vramReg = GetVramFromRegistry();

            using var vc = Query("SELECT Name, AdapterRAM, DriverVersion FROM Win32_VideoController WHERE PNPDeviceID IS NOT NULL");
            foreach (ManagementObject o in vc.Get())
            {
                var name = Str(o, "Name");
                if (string.IsNullOrWhiteSpace(name)) continue;

                long vram = 0;
                // The registry value wins because AdapterRAM is read here as a uint and cannot
                // exceed 4 GiB; it is only the fallback when no positive registry entry matched
                // this adapter name.
                if (vramReg.TryGetValue(name, out long regVal))
                    vram = regVal;

                if (vram <= 0)
                    vram = o["AdapterRAM"] is uint u ? u : 0u;

                // Integer division to MiB and then floating division to GiB, formatted with F0:
                // 8589934592 bytes gives 8192 MiB and then "8 GB".
                var vramStr = vram > 0 ? $"{vram / 1024 / 1024 / 1024.0:F0} GB" : "–";
                var drv     = Str(o, "DriverVersion");
                info.Gpus.Add(new GpuEntry(name, vramStr, drv));
            }
        });

        Try(() =>
        {
            long sumBytes = 0;
            using var memory = Query("SELECT Capacity, Speed, MemoryType, SMBIOSMemoryType, DeviceLocator FROM Win32_PhysicalMemory");
            foreach (ManagementObject o in memory.Get())
            {
                // A Capacity that is not a ulong counts as 0 but still adds a slot, shown with a
                // dash.
                long cap = o["Capacity"] is ulong ul ? (long)ul : 0;
                sumBytes += cap;
                uint  spd  = o["Speed"] is uint sp ? sp : 0u;
                // A missing or non-uint SMBIOS type becomes 0, which SmbiosMemType maps to the
                // dash.
                int   smb  = o["SMBIOSMemoryType"] is uint u ? (int)u : 0;
                var   type = SmbiosMemType(smb);
                string locator = Str(o, "DeviceLocator");
                // Per-slot capacity uses integer division, so 8589934592 bytes shows as "8 GB" and
                // anything under 1 GiB shows as "0 GB".
                info.RamSlots.Add(new RamSlot(locator,
                    cap > 0 ? $"{cap / 1024 / 1024 / 1024} GB" : "–",
                    spd > 0 ? $"{spd} MHz" : "–",
                    type));
            }
            // Summing bytes before the division keeps the fractions of each slot that the per-slot
            // strings drop.
            info.RamTotal = sumBytes > 0 ? $"{sumBytes / 1024 / 1024 / 1024} GB" : "–";
        });

        Try(() =>
        {
            using var dd = Query("SELECT Model, Size, InterfaceType FROM Win32_DiskDrive");
            foreach (ManagementObject o in dd.Get())
            {
                var model = Str(o, "Model");
                if (string.IsNullOrWhiteSpace(model)) continue;
                ulong size = o["Size"] is ulong us ? us : 0UL;
                // Disk sizes use decimal units: 2000398934016 bytes is about 2000.4 GB, which
                // crosses 1000 and shows as "2.00 TB", while 512110190592 shows as "512 GB".
                double gb = size / 1_000_000_000.0;
                string gbStr = gb >= 1000 ? $"{gb / 1000:F2} TB" : $"{gb:F0} GB";
                var iface = Str(o, "InterfaceType");
                info.Disks.Add(new DiskEntry(model, size > 0 ? gbStr : "–", iface));
            }
        });

        Try(() =>
        {
            using var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DirectX");
            string dxVer = k?.GetValue("Version")?.ToString() ?? "";
            // The OS major version picks the label; on 10 or higher DirectX 12 is assumed, and the
            // registry build is appended only when present.
            int win = Environment.OSVersion.Version.Major;
            info.DirectXVersion = win >= 10
                ? "DirectX 12" + (dxVer != "" ? $"  (Build {dxVer})" : "")
                : (dxVer != "" ? dxVer : "DirectX 11 oder älter");
        });

        Try(() =>
        {
            using var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Khronos\Vulkan\Drivers");
            // Each value name under the Drivers key counts as one ICD, and a missing key counts as
            // 0.
            int drivers = k?.GetValueNames().Length ?? 0;
            info.VulkanInfo = drivers > 0 ? $"Unterstützt  ({drivers} ICD-Treiber)" : "Nicht gefunden";
        });

        return info;
    }

    /// <summary>
    /// Builds a case-insensitive map from driver description to video memory bytes by walking the
    /// subkeys of a device class key. An exception ends the walk and returns whatever was
    /// collected. A later subkey with the same description overwrites an earlier one.
    /// </summary>
    private static Dictionary<string, long> GetVramFromRegistry()
    {
        var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        try
        {
            const string basePath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
            using var baseKey = Registry.LocalMachine.OpenSubKey(basePath);
            if (baseKey == null) return map;
            foreach (var sub in baseKey.GetSubKeyNames())
            {
                using var k = baseKey.OpenSubKey(sub);
                if (k == null) continue;
                var desc = k.GetValue("DriverDesc")?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(desc)) continue;
                long vram = 0;
                var qw = k.GetValue("HardwareInformation.qwMemorySize");
                // The 64-bit size is accepted either as an 8-byte binary value or as a QWORD; any
                // other shape leaves 0.
                if (qw is byte[] arr && arr.Length == 8) vram = BitConverter.ToInt64(arr, 0);
                else if (qw is long lval) vram = lval;
                if (vram <= 0)
                {
                    var dw = k.GetValue("HardwareInformation.MemorySize");
                    // The signed DWORD is reinterpreted as unsigned, so a value with the top bit
                    // set reads as up to 4 GiB instead of as a negative number.
                    vram = dw is int iv ? (uint)iv : dw is uint uv ? uv : 0;
                }
                // Entries without a usable size are left out, so Read falls back to AdapterRAM for
                // those adapters.
                if (vram > 0) map[desc] = vram;
            }
        }
        catch { }
        return map;
    }

    private static ManagementObjectSearcher Query(string wql) => new(wql);

    /// <summary>
    /// A null property becomes the dash, and present values are trimmed.
    /// </summary>
    private static string Str(ManagementObject o, string key) =>
        o[key]?.ToString()?.Trim() ?? "–";

    /// <summary>
    /// Swallows every exception so that one failing section cannot abort Read.
    /// </summary>
    private static void Try(Action a) { try { a(); } catch { } }

    /// <summary>
    /// Any code not listed, including 0 from a missing value, maps to the dash.
    /// </summary>
    private static string SmbiosMemType(int t) => t switch
    {
        18 => "DDR",
        19 => "DDR2",
        24 => "DDR3",
        26 => "DDR4",
        34 => "DDR5",
        _  => "–"
    };
}
