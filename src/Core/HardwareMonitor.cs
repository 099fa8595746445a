/*
 * Collects a snapshot of machine load and temperatures. CPU and GPU names and total VRAM are read
 * once in the constructor. Read polls performance counters, the physical-memory status and the
 * temperature sources on every call and fills a HardwareStats. GPU temperature comes from vendor
 * driver libraries loaded at runtime: the constructor binds their entry points to delegates and
 * keeps the library handles, context and logging session in fields, so that Read can query them
 * and Dispose can stop, destroy and unload them in turn. Each probe swallows its exceptions and
 * falls back to zero, a dash or a cached value, so a missing driver or counter only leaves its
 * field empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace GamingOptimizer.Core;

/// <summary>
/// Owns native library handles, a driver context and driver-returned buffers, so callers must
/// Dispose it; a second Dispose returns early through _disposed.
/// </summary>
public sealed class HardwareMonitor : IDisposable
{
    // ADL
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate nint ADL_MALLOC_CB(int sz);
    /// <summary>
    /// These delegates mirror Cdecl entry points of ADL and are bound at runtime from
    /// GetProcAddress; a return of 0 is treated as success wherever they are called.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_Create(ADL_MALLOC_CB cb, int en, ref nint ctx);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_Destroy(nint ctx);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_GetNumAdapters(nint ctx, ref int n);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_OD6Temp(nint ctx, int adapter, ref int temp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_PMLogStart(nint ctx, int adapter, nint pInput, ref nint ppData, uint device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_PMLogStop(nint ctx, int adapter, nint pData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_OD5Temp(nint ctx, int adapter, int thermalCtrl, ref ADLTemperature temp);
    /// <summary>
    /// iSize must hold the struct size before the call, as ReadGpuTemp sets it; iTemperature is
    /// read back and scaled like the other sources.
    /// </summary>
    private struct ADLTemperature { public int iSize; public int iTemperature; }
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_PMLogDeviceCreate(nint ctx, int adapter, ref uint device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int ADL_PMLogDeviceDestroy(nint ctx, uint device);

    /// <summary>
    /// Runtime loading lets the class start on machines without either vendor driver: a zero handle
    /// simply disables that temperature source.
    /// </summary>
    [DllImport("kernel32.dll")] private static extern nint LoadLibrary(string p);
    [DllImport("kernel32.dll")] private static extern nint GetProcAddress(nint h, string n);
    [DllImport("kernel32.dll")] private static extern bool FreeLibrary(nint h);

    // NVAPI
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate nint NvAPI_QueryInterface_t(uint id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int NvAPI_Initialize_t();
    /// <summary>
    /// The caller passes a 64-element array; SizeConst makes the marshaller copy that many handles
    /// back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int NvAPI_EnumGPUs_t([Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 64)] nint[] h, out int count);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int NvAPI_GPU_GetThermalSettings(nint gpu, uint index, nint pData);
    /// <summary>
    /// Sequential layout matches the native struct; dwLength must hold its size before
    /// GlobalMemoryStatusEx is called, which Read sets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
    {
        public uint dwLength, dwMemoryLoad;
        public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
    }
    [DllImport("kernel32.dll")] private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX m);

    private readonly PerformanceCounter _cpuCounter;
    /// <summary>
    /// Not readonly because RebuildGpuCounters replaces its contents, also from Read when sampling
    /// throws.
    /// </summary>
    private List<PerformanceCounter> _gpuEngineCounters = new();
    private PerformanceCounter? _gpuMemCounter;
    private bool _disposed;

    private readonly string _cpuName, _gpuName;
    /// <summary>
    /// In megabytes; 0 when no registry size was found.
    /// </summary>
    private readonly float _gpuVramTotalMb;

    // ADL — AMD
    private readonly nint _adlLib, _adlCtx;
    private readonly ADL_MALLOC_CB? _adlMalloc;
    private readonly int _adlNumAdapters;
    private readonly ADL_PMLogStop? _adlPmStop;
    private readonly ADL_PMLogDeviceDestroy? _adlDevDestroy;
    /// <summary>
    /// Driver buffer filled while PM logging runs; nonzero only after a successful start, and it
    /// enables the first path in ReadGpuTemp.
    /// </summary>
    private nint _adlPmData;
    /// <summary>
    /// -1 means logging started on no adapter.
    /// </summary>
    private int _adlPmAdapter = -1;
    private uint _adlDevice;
    private readonly ADL_OD6Temp? _adlOD6Temp;
    private readonly ADL_OD5Temp? _adlOD5Temp;
    /// <summary>
    /// Space-separated trace of InitAdl steps, e.g. "n=2 dev[0]=0 start[0]=0 PM-OK ", or a single
    /// token such as "no dll" when setup stops early.
    /// </summary>
    public string AdlDiag { get; private set; } = "";

    // NVAPI — Nvidia
    private readonly nint _nvapiLib, _nvGpuHandle;
    private readonly NvAPI_GPU_GetThermalSettings? _nvGetTemp;

    public HardwareMonitor()
    {
        _cpuName = ReadWmiString("Win32_Processor", "Name");
        _gpuName = ReadGpuName();
        _gpuVramTotalMb = ReadGpuVramTotalMb();

        _cpuCounter = new PerformanceCounter("Processor Information", "% Processor Time", "_Total", true);
        // A rate counter's first NextValue has no earlier sample and returns 0, so this call
        // primes it and the first Read yields a real load.
        _cpuCounter.NextValue();

        RebuildGpuCounters();

        // NVAPI and ADL setup return through out parameters because the fields they fill are
        // readonly and can only be assigned in the constructor.
        InitNvapi(out _nvapiLib, out _nvGpuHandle, out _nvGetTemp);

        var diag = new StringBuilder();
        InitAdl(diag, out _adlLib, out _adlCtx, out _adlMalloc, out _adlNumAdapters,
                out _adlPmStop, out _adlDevDestroy, out _adlPmData, out _adlPmAdapter, out _adlDevice,
                out _adlOD6Temp, out _adlOD5Temp);
        AdlDiag = diag.ToString();
    }

    /// <summary>
    /// Loads NVAPI and resolves each function by numeric ID through its query-interface export. Any
    /// failure before a GPU handle is obtained frees the library and leaves every output zero or
    /// null.
    /// </summary>
    private static void InitNvapi(out nint lib, out nint gpuHandle, out NvAPI_GPU_GetThermalSettings? getTemp)
    {
        lib = IntPtr.Zero; gpuHandle = IntPtr.Zero; getTemp = null;
        try
        {
            lib = LoadLibrary("nvapi64.dll");
            if (lib == IntPtr.Zero) return;
            nint qiPtr = GetProcAddress(lib, "nvapi_QueryInterface");
            if (qiPtr == IntPtr.Zero) { FreeLibrary(lib); lib = IntPtr.Zero; return; }
            var qi = Marshal.GetDelegateForFunctionPointer<NvAPI_QueryInterface_t>(qiPtr);
            nint initPtr = qi(0x0150E828u);
            // Initialization must return 0 before any other call; a null pointer or nonzero result
            // unloads the library.
            if (initPtr == IntPtr.Zero || Marshal.GetDelegateForFunctionPointer<NvAPI_Initialize_t>(initPtr)() != 0)
            { FreeLibrary(lib); lib = IntPtr.Zero; return; }
            nint enumPtr = qi(0xE5AC921Fu);
            if (enumPtr == IntPtr.Zero) { FreeLibrary(lib); lib = IntPtr.Zero; return; }
            var handles = new nint[64];
            if (Marshal.GetDelegateForFunctionPointer<NvAPI_EnumGPUs_t>(enumPtr)(handles, out int cnt) != 0 || cnt <= 0)
            { FreeLibrary(lib); lib = IntPtr.Zero; return; }
            // Only the first enumerated GPU is watched; further GPUs are ignored.
            gpuHandle = handles[0];
            nint tsPtr = qi(0xE3640A56u);
            // A missing thermal function leaves getTemp null but keeps the library loaded, so
            // ReadGpuTemp skips this source and Dispose still frees it.
            if (tsPtr != IntPtr.Zero) getTemp = Marshal.GetDelegateForFunctionPointer<NvAPI_GPU_GetThermalSettings>(tsPtr);
        }
        catch
        {
            // An exception also unloads the library and zeroes lib.
            if (lib != IntPtr.Zero) { FreeLibrary(lib); lib = IntPtr.Zero; }
        }
    }

    /// <summary>
    /// Sensor IDs requested from PM logging, in priority order; a sensor's index here also picks
    /// the buffer slot ReadGpuTemp reads, so order matters.
    /// </summary>
    private static readonly int[] TempSensors = { 8, 26, 24, 27, 25 };

    /// <summary>
    /// Creates an ADL context, gets the adapter count, binds both overdrive temperature functions,
    /// then tries to start PM logging on each adapter until one succeeds, appending a token per
    /// step to log. Failing before the context exists unloads the library; later failures keep the
    /// context, so the overdrive paths still work.
    /// </summary>
    private static void InitAdl(StringBuilder log,
        out nint lib, out nint ctx, out ADL_MALLOC_CB? malloc, out int numAdapters,
        out ADL_PMLogStop? pmStop, out ADL_PMLogDeviceDestroy? devDestroy,
        out nint pmData, out int pmAdapter, out uint pmDevice,
        out ADL_OD6Temp? od6, out ADL_OD5Temp? od5)
    {
        lib = IntPtr.Zero; ctx = IntPtr.Zero; malloc = null; numAdapters = 0;
        pmStop = null; devDestroy = null; pmData = IntPtr.Zero; pmAdapter = -1; pmDevice = 0; od6 = null; od5 = null;
        try
        {
            lib = LoadLibrary("atiadlxx.dll");
            if (lib == IntPtr.Zero) { log.Append("no dll"); return; }
            nint createPtr = GetProcAddress(lib, "ADL2_Main_Control_Create");
            if (createPtr == IntPtr.Zero) { FreeLibrary(lib); lib = IntPtr.Zero; log.Append("no create"); return; }

            // Allocation callback handed to ADL; it is returned through malloc into _adlMalloc, so
            // the delegate stays referenced as long as the monitor exists.
            malloc = (sz) => Marshal.AllocHGlobal(sz);
            var create = Marshal.GetDelegateForFunctionPointer<ADL_Create>(createPtr);
            if (create(malloc, 1, ref ctx) != 0 || ctx == IntPtr.Zero) { FreeLibrary(lib); lib = IntPtr.Zero; malloc = null; log.Append("ctx fail"); return; }

            nint numPtr = GetProcAddress(lib, "ADL2_Adapter_NumberOfAdapters_Get");
            if (numPtr != IntPtr.Zero)
                Marshal.GetDelegateForFunctionPointer<ADL_GetNumAdapters>(numPtr)(ctx, ref numAdapters);
            // A missing count function or a count of 0 makes the loops try adapter indexes 0 to 7
            // instead.
            if (numAdapters <= 0) numAdapters = 8;
            log.Append($"n={numAdapters} ");

            // OD6 current GPU temp
            nint od6Ptr = GetProcAddress(lib, "ADL2_Overdrive6_Temperature_Get");
            if (od6Ptr != IntPtr.Zero) od6 = Marshal.GetDelegateForFunctionPointer<ADL_OD6Temp>(od6Ptr);

            // OD5 fallback temperature
            nint od5Ptr = GetProcAddress(lib, "ADL2_Overdrive5_Temperature_Get");
            if (od5Ptr != IntPtr.Zero) od5 = Marshal.GetDelegateForFunctionPointer<ADL_OD5Temp>(od5Ptr);

            nint pmCreatePtr = GetProcAddress(lib, "ADL2_Device_PMLog_Device_Create");
            nint pmDestroyPtr = GetProcAddress(lib, "ADL2_Device_PMLog_Device_Destroy");
            nint pmStartPtr = GetProcAddress(lib, "ADL2_Adapter_PMLog_Start");
            nint pmStopPtr = GetProcAddress(lib, "ADL2_Adapter_PMLog_Stop");
            // PM logging needs all four functions; if any is missing, only the overdrive paths
            // remain.
            if (pmStartPtr != IntPtr.Zero && pmStopPtr != IntPtr.Zero && pmCreatePtr != IntPtr.Zero && pmDestroyPtr != IntPtr.Zero)
            {
                pmStop = Marshal.GetDelegateForFunctionPointer<ADL_PMLogStop>(pmStopPtr);
                devDestroy = Marshal.GetDelegateForFunctionPointer<ADL_PMLogDeviceDestroy>(pmDestroyPtr);
                var pmDeviceCreate = Marshal.GetDelegateForFunctionPointer<ADL_PMLogDeviceCreate>(pmCreatePtr);
                var pmStart = Marshal.GetDelegateForFunctionPointer<ADL_PMLogStart>(pmStartPtr);

                // Input layout: 1032 zeroed bytes, sensor IDs as 32-bit ints from offset 0, and a
                // 64-bit value at offset 1024.
                nint input = Marshal.AllocHGlobal(1032);
                for (int b = 0; b < 1032; b++) Marshal.WriteByte(input, b, 0);
                {
                    int j = 0;
                    // With five IDs they land at offsets 0, 4, 8, 12 and 16; the rest stays zero.
                    foreach (int s in TempSensors) Marshal.WriteInt32(input, j++ * 4, s);
                }
                Marshal.WriteInt64(input, 1024, 250_000); // 250 ms interval

                for (int a = 0; a < numAdapters; a++)
                {
                    uint dev = 0;
                    // Each adapter gets its own logging device; a device whose start fails is
                    // destroyed before the next adapter, so at most one device survives, kept in
                    // pmDevice.
                    int cd = pmDeviceCreate(ctx, a, ref dev);
                    log.Append($"dev[{a}]={cd} ");
                    if (cd != 0) continue;
                    nint outData = IntPtr.Zero;
                    int c = pmStart(ctx, a, input, ref outData, dev);
                    log.Append($"start[{a}]={c} ");
                    if (c == 0 && outData != IntPtr.Zero)
                    { pmData = outData; pmAdapter = a; pmDevice = dev; log.Append("PM-OK "); break; }
                    devDestroy(ctx, dev);
                }
                // The input buffer is freed after the start attempts; only the output pointer from
                // the driver is kept.
                Marshal.FreeHGlobal(input);
            }
        }
        catch (Exception ex)
        {
            // The exception text ends the diagnostic trace; outputs assigned before the throw keep
            // their values.
            log.Append($"ex:{ex.Message}");
        }
    }


    /// <summary>
    /// Disposes and recreates every GPU counter; runs at construction and again from Read when
    /// summing the engine counters throws. New counters are primed with NextValue, like the CPU
    /// counter.
    /// </summary>
    private void RebuildGpuCounters()
    {
        foreach (var c in _gpuEngineCounters) c.Dispose();
        _gpuEngineCounters.Clear();
        _gpuMemCounter?.Dispose();
        _gpuMemCounter = null;
        try
        {
            var cat = new PerformanceCounterCategory("GPU Engine");
            // alle 3D-Engines — in Summe gekappt auf 100 %
            foreach (var inst in cat.GetInstanceNames().Where(i => i.Contains("engtype_3D")))
            {
                // One counter per matching instance; with none found, GpuLoad sums to 0.
                var c = new PerformanceCounter("GPU Engine", "Utilization Percentage", inst, true);
                c.NextValue();
                _gpuEngineCounters.Add(c);
            }
        }
        catch { }
        try
        {
            if (PerformanceCounterCategory.Exists("GPU Adapter Memory"))
            {
                var cat = new PerformanceCounterCategory("GPU Adapter Memory");
                // Only the first listed instance is used, so with several adapters the value
                // belongs to that one.
                var inst = cat.GetInstanceNames().FirstOrDefault();
                if (inst != null)
                {
                    _gpuMemCounter = new PerformanceCounter("GPU Adapter Memory", "Dedicated Usage", inst, true);
                    _gpuMemCounter.NextValue();
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Rate counters report the average since the previous call, so the caller's polling interval
    /// sets their time window.
    /// </summary>
    public HardwareStats Read()
    {
        var s = new HardwareStats { CpuName = _cpuName, CpuCores = Environment.ProcessorCount, GpuName = _gpuName, GpuVramTotal = _gpuVramTotalMb };
        s.CpuLoad = _cpuCounter.NextValue();
        s.CpuTemp = ReadCpuTempWmi();
        var mem = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        if (GlobalMemoryStatusEx(ref mem))
        {
            // Bytes to GiB with 2^30: 17179869184 bytes gives 16.
            s.RamTotal = mem.ullTotalPhys / 1_073_741_824f;
            s.RamUsed = (mem.ullTotalPhys - mem.ullAvailPhys) / 1_073_741_824f;
            s.RamLoad = mem.dwMemoryLoad;
        }
        // Several 3D engines can be busy at once, so their sum is clamped, e.g. 70 + 45 reports
        // 100. If a counter throws, the list is rebuilt and GpuLoad stays 0 for this sample.
        try { s.GpuLoad = Math.Min(_gpuEngineCounters.Sum(c => c.NextValue()), 100f); }
        catch { RebuildGpuCounters(); }
        // Dedicated usage arrives in bytes and is turned into MB, the same unit as GpuVramTotal.
        try { if (_gpuMemCounter != null) s.GpuVramUsed = _gpuMemCounter.NextValue() / 1_048_576f; }
        catch { }
        s.GpuTemp = ReadGpuTemp();
        return s;
    }

    // Reihenfolge: ADL PM-Logging → ADL OD6 → ADL OD5 → NVAPI
    private float ReadGpuTemp()
    {
        // 1) ADL PM logging — first valid temperature sensor
        if (_adlPmData != IntPtr.Zero)
        {
            // Each source returns its first reading strictly between 10 and 130 °C; values outside
            // that range fall through to the next source.
            try
            {
                for (int i = 0; i < TempSensors.Length; i++)
                {
                    // Slot i holds the reading for TempSensors[i], 4 bytes apart after the 16-byte
                    // header; for i = 2 the offset is 24.
                    int raw = Marshal.ReadInt32(_adlPmData, PMHdr + i * 4);
                    if (raw > 0)
                    {
                        // E.g. raw 45000 becomes 45.0 and raw 62 stays 62.
                        float v = raw > 300 ? raw / 1000f : raw; // millidegree fallback
                        if (v > 10f && v < 130f) return v;
                    }
                }
            }
            catch { }
        }
        // 2) OD6: current GPU temp
        if (_adlOD6Temp != null && _adlCtx != IntPtr.Zero)
        {
            // Adapters are tried from index 0 and the first plausible value wins.
            for (int a = 0; a < _adlNumAdapters; a++)
            {
                int t = 0;
                try
                {
                    if (_adlOD6Temp(_adlCtx, a, ref t) == 0 && t > 0)
                    {
                        float v = t > 300 ? t / 1000f : t; // millidegree fallback
                        if (v > 10f && v < 130f) return v;
                    }
                }
                catch { }
            }
        }
        // 3) OD5, Thermal-Controller 0
        if (_adlOD5Temp != null && _adlCtx != IntPtr.Zero)
        {
            for (int a = 0; a < _adlNumAdapters; a++)
            {
                // Recreated per adapter with iSize set, so a value left by an earlier call is not
                // reused.
                var tt = new ADLTemperature { iSize = Marshal.SizeOf<ADLTemperature>() };
                try
                {
                    if (_adlOD5Temp(_adlCtx, a, 0, ref tt) == 0 && tt.iTemperature > 0)
                    {
                        float v = tt.iTemperature > 300 ? tt.iTemperature / 1000f : tt.iTemperature;
                        if (v > 10f && v < 130f) return v;
                    }
                }
                catch { }
            }
        }
        // 4) NVAPI (Nvidia) — Fallback wenn kein AMD-ADL verfügbar
        if (_nvGetTemp != null && _nvGpuHandle != IntPtr.Zero)
        {
            const int thermSize = 80;
            // Freed in finally on every path, including the early return.
            nint pData = Marshal.AllocHGlobal(thermSize);
            try
            {
                for (int b = 0; b < thermSize; b++) Marshal.WriteByte(pData, b, 0);
                Marshal.WriteInt32(pData, 0, 0x00010044); // NV_GPU_THERMAL_SETTINGS_VER = (1<<16)|68
                if (_nvGetTemp(_nvGpuHandle, 0, pData) == 0)
                {
                    int t = Marshal.ReadInt32(pData, 20); // Sensor[0].currentTemp
                    if (t > 10 && t < 130) return t;
                }
            }
            catch { }
            finally { Marshal.FreeHGlobal(pData); }
        }
        // 0 means no source gave a plausible reading.
        return 0f;
    }

    // Start der Sensorwerte im PM-Logging-Buffer
    private const int PMHdr = 16;
    private const int PMStride = 8;

    // ====================================================================
    // CPU-Temperatur
    // ====================================================================

    private static readonly string RyzenMasterCli = @"C:\Program Files\AMD\RyzenMasterSDK\AMDRyzenMasterCLI\bin-prebuilt\AMDRyzenMasterCLI.exe";

    /// <summary>
    /// Fallback cache: last value, earliest time of the next refresh, and whether a refresh is
    /// running.
    /// </summary>
    private float _cpuTempCache;
    private DateTime _cpuTempNext;
    private bool _cpuTempRunning;

    // CPU-Temperatur via WMI: höchster Wert der ACPI-Thermal-Zonen.
    // Liefert keine Zone einen Wert: Ryzen Master SDK als Fallback.
    private float ReadCpuTempWmi()
    {
        try
        {
            using var s = new ManagementObjectSearcher(@"root\wmi", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature");
            float max = 0f;
            foreach (var o in s.Get())
            {
                // tenths of Kelvin → °C
                float c = Convert.ToSingle(((ManagementObject)o)["CurrentTemperature"]) / 10f - 273.15f;
                // E.g. 3232 gives 323.2 − 273.15 = 50.05 °C; the hottest zone wins.
                if (c > max) max = c;
            }
            // A maximum of 0 or below, as with no zones, falls through to the external tool.
            if (max > 0f) return max;
        }
        catch { }
        // Fallback Ryzen Master SDK (cached, max 1 Tasks-run parallel)
        if (DateTime.UtcNow < _cpuTempNext) return _cpuTempCache;
        if (_cpuTempRunning) return _cpuTempCache;
        _cpuTempRunning = true;
        _cpuTempNext = DateTime.UtcNow.AddSeconds(8);
        // The tool runs on a pool thread so Read never waits for it; its value only appears in a
        // later call.
        Task.Run(() =>
        {
            try
            {
                if (!File.Exists(RyzenMasterCli)) return;
                var psi = new ProcessStartInfo { FileName = RyzenMasterCli, Arguments = "--api GetPMTableData", RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
                using var p = Process.Start(psi);
                if (p == null) return;
                string o = p.StandardOutput.ReadToEnd();
                p.WaitForExit(8000);
                // Matches a line such as "cHTC Current Value: 72.5 celsius"; invariant culture
                // keeps the dot as the decimal separator.
                var m = Regex.Match(o, @"cHTC Current Value:\s*([\d.]+)\s*celsius");
                if (m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && v > 0f)
                    _cpuTempCache = v;
            }
            catch { }
            finally { _cpuTempRunning = false; }
        });
        return _cpuTempCache;
    }

    /// <summary>
    /// Returns the trimmed property of the first instance, or a dash when there is none, the value
    /// is null or the query fails.
    /// </summary>
    private static string ReadWmiString(string wmiClass, string property)
    {
        try
        {
            using var s = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass);
            foreach (var o in s.Get()) return ((ManagementObject)o)[property]?.ToString()?.Trim() ?? "–";
        }
        catch { }
        return "–";
    }

    private static string ReadGpuName()
    {
        // Karten bekannter Hersteller (AMD, Nvidia, Intel) per PNP-Vendor zuerst;
        // sonst der erste Adapter, der nicht virtuell ist (Parsec, RDP, Meta Link usw.).
        try
        {
            using var s = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_VideoController");
            string? fallback = null;
            foreach (ManagementObject o in s.Get())
            {
                string name = o["Name"]?.ToString()?.Trim() ?? "";
                string pnp = o["PNPDeviceID"]?.ToString()?.ToUpperInvariant() ?? "";
                if (string.IsNullOrEmpty(name)) continue;
                // A listed vendor ID returns at once, even if a fallback name was found earlier.
                if (pnp.Contains("VEN_1002") || pnp.Contains("VEN_10DE") || pnp.Contains("VEN_8086")) return name;
                var nl = name.ToLowerInvariant();
                // Only the first name passing the filter is kept.
                if (!nl.Contains("virtual") && !nl.Contains("remote") && !nl.Contains("indirect") &&
                    !nl.Contains("basic display") && !nl.Contains("parsec") && !nl.Contains("meta ") && fallback == null)
                    fallback = name;
            }
            return fallback ?? "–";
        }
        catch { return "–"; }
    }

    // Dedicated VRAM: Registry HardwareInformation.qwMemorySize (WMI AdapterRAM ist auf >4 GB 32-Bit-gesättigt)
    private static float ReadGpuVramTotalMb()
    {
        try
        {
            using var root = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            // A missing class key gives 0 MB.
            if (root == null) return 0f;
            foreach (var key in root.GetSubKeyNames())
            {
                using var sub = root.OpenSubKey(key);
                // Takes the first subkey holding a QWORD or a binary value of at least 8 bytes, read
                // as a byte count. For example, 8589934592 bytes gives 8192 MB.
                var qw = sub?.GetValue("HardwareInformation.qwMemorySize");
                if (qw is long q) return q / 1_048_576f;
                if (qw is byte[] b && b.Length >= 8)
                    return BitConverter.ToInt64(b, 0) / 1_048_576f;
            }
        }
        catch { }
        return 0f;
    }

    /// <summary>
    /// Releases in reverse of setup: counters, stop logging, destroy the logging device, destroy
    /// the context, then unload both libraries. Each native call is guarded so one failure does not
    /// block the rest.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _cpuCounter.Dispose();
        foreach (var c in _gpuEngineCounters) c.Dispose();
        _gpuMemCounter?.Dispose();
        if (_adlPmData != IntPtr.Zero && _adlPmStop != null && _adlCtx != IntPtr.Zero)
        {
            try { _adlPmStop(_adlCtx, _adlPmAdapter, _adlPmData); } catch { }
        }
        if (_adlDevice != 0 && _adlDevDestroy != null && _adlCtx != IntPtr.Zero)
        {
            try { _adlDevDestroy(_adlCtx, _adlDevice); } catch { }
        }
        if (_adlCtx != IntPtr.Zero && _adlLib != IntPtr.Zero)
        {
            // The destroy function is resolved only here, its one use.
            var destroyPtr = GetProcAddress(_adlLib, "ADL2_Main_Control_Destroy");
            if (destroyPtr != IntPtr.Zero)
                try { Marshal.GetDelegateForFunctionPointer<ADL_Destroy>(destroyPtr)(_adlCtx); } catch { }
        }
        if (_adlLib != IntPtr.Zero) FreeLibrary(_adlLib);
        if (_nvapiLib != IntPtr.Zero) FreeLibrary(_nvapiLib);
    }
}
