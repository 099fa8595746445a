using System.Diagnostics;

namespace GamingOptimizer.Tests;

/// <summary>What the stand-ins in stubs/ were asked to do, and their state.</summary>
internal static class Stubs
{
    public static string Log => File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";

    private static string LogPath => Environment.GetEnvironmentVariable("STUB_LOG") ?? "";

    public static void ClearLog() { if (File.Exists(LogPath)) File.Delete(LogPath); }

    /// <summary>Points the WMI stand-in at Data/pc.xml until disposed.</summary>
    public static IDisposable TestPc() =>
        Setting("WMI_DATA", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "pc.xml"));

    /// <summary>Sets an environment setting until disposed, then puts back the old value.</summary>
    public static IDisposable Setting(string name, string value)
    {
        var old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        return new Restore(() => Environment.SetEnvironmentVariable(name, old));
    }

    private sealed class Restore(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }

    public static string Run(string file, string args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true })!;
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>Starts a copy of sleep under the given process name.</summary>
    public static Process StartNamed(string name)
    {
        var dir = Path.Combine(Path.GetTempPath(), "go-tests");
        Directory.CreateDirectory(dir);
        var exe = Path.Combine(dir, name);
        if (!File.Exists(exe)) File.Copy("/bin/sleep", exe);
        var p = Process.Start(new ProcessStartInfo(exe, "120") { UseShellExecute = false })!;
        Thread.Sleep(200);
        return p;
    }
}
