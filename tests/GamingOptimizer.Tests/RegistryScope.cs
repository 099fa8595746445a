using Microsoft.Win32;

namespace GamingOptimizer.Tests;

/// <summary>
/// Remembers the registry values and keys a test touches and puts them back on Dispose.
/// </summary>
internal sealed class RegistryScope : IDisposable
{
    private readonly List<(RegistryKey Hive, string Path, string Name, object? Old)> _values = new();
    private readonly List<(RegistryKey Hive, string Path)> _keys = new();

    public RegistryScope Track(RegistryKey hive, string path, params string[] names)
    {
        foreach (var name in names)
        {
            using var k = hive.OpenSubKey(path);
            _values.Add((hive, path, name, k?.GetValue(name)));
        }
        return this;
    }

    public RegistryScope Set(RegistryKey hive, string path, string name, object? value)
    {
        Track(hive, path, name);
        using var k = hive.CreateSubKey(path)!;
        Write(k, name, value);
        return this;
    }

    /// <summary>Writes an int as DWORD and a long as QWORD, or deletes the value when null.</summary>
    private static void Write(RegistryKey k, string name, object? value)
    {
        if (value == null) k.DeleteValue(name, false);
        else if (value is long) k.SetValue(name, value, RegistryValueKind.QWord);
        else k.SetValue(name, value);
    }

    /// <summary>A key that the test creates and that is deleted afterwards.</summary>
    public RegistryScope NewKey(RegistryKey hive, string path)
    {
        hive.CreateSubKey(path)!.Dispose();
        _keys.Add((hive, path));
        return this;
    }

    public void Dispose()
    {
        for (int i = _values.Count - 1; i >= 0; i--)
        {
            var (hive, path, name, old) = _values[i];
            using var k = hive.CreateSubKey(path)!;
            Write(k, name, old);
        }
        foreach (var (hive, path) in _keys) hive.DeleteSubKeyTree(path, false);
    }
}
