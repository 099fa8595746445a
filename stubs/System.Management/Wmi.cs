// Stand-in for the parts of System.Management (WMI) that GamingOptimizer calls, for running it
// under Mono, whose own copy throws NotImplementedException for every query. stubs/run builds it
// and puts it on MONO_PATH, so Mono loads it before its own.
//
// Rows come from the XML file that WMI_DATA names, read at each Get(): the root holds one element
// per instance, named after its class, and the class after FROM picks the rows (WHERE and the
// scope are not evaluated). Each child element is a property, a string unless its type attribute
// names a CIM type: uint8, uint16, uint32, uint64, sint32, boolean, or uint8[] written as hex.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management;

public class ManagementObjectSearcher : IDisposable
{
    private readonly string _query;

    public ManagementObjectSearcher(string queryString) { _query = queryString; }

    public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

    public ManagementObjectCollection Get()
    {
        var from = Regex.Match(_query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
        if (!from.Success) throw new ArgumentException("Ungültige Abfrage: " + _query);
        var path = Environment.GetEnvironmentVariable("WMI_DATA");
        if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("WMI_DATA ist nicht gesetzt.");

        var rows = XDocument.Load(path).Root!.Elements()
            .Where(e => string.Equals(e.Name.LocalName, from.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
            .Select(e => (ManagementBaseObject)new ManagementObject(e))
            .ToList();
        return new ManagementObjectCollection(rows);
    }

    public void Dispose() { }
}

public class ManagementObjectCollection : IEnumerable
{
    private readonly List<ManagementBaseObject> _rows;

    internal ManagementObjectCollection(List<ManagementBaseObject> rows) { _rows = rows; }

    public ManagementObjectEnumerator GetEnumerator() => new(_rows);

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public class ManagementObjectEnumerator : IEnumerator, IDisposable
    {
        private readonly List<ManagementBaseObject> _rows;
        private int _index = -1;

        internal ManagementObjectEnumerator(List<ManagementBaseObject> rows) { _rows = rows; }

        public ManagementBaseObject Current => _rows[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _rows.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }
}

public class ManagementBaseObject
{
    private readonly Dictionary<string, object?> _properties = new(StringComparer.OrdinalIgnoreCase);

    internal ManagementBaseObject(XElement instance)
    {
        foreach (var p in instance.Elements())
            _properties[p.Name.LocalName] = Parse((string?)p.Attribute("type"), p.Value.Trim());
    }

    /// <summary>A property the data does not hold is null.</summary>
    public object? this[string propertyName] => _properties.TryGetValue(propertyName, out var v) ? v : null;

    private static object Parse(string? type, string text)
    {
        var inv = CultureInfo.InvariantCulture;
        return type switch
        {
            null or "string" => text,
            "uint8"   => byte.Parse(text, inv),
            "uint16"  => ushort.Parse(text, inv),
            "uint32"  => uint.Parse(text, inv),
            "uint64"  => ulong.Parse(text, inv),
            "sint32"  => int.Parse(text, inv),
            "boolean" => bool.Parse(text),
            "uint8[]" => Hex(Regex.Replace(text, @"\s+", "")),
            _ => throw new FormatException("Unbekannter CIM-Typ: " + type),
        };
    }

    private static byte[] Hex(string hex)
    {
        var bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return bytes;
    }
}

public class ManagementObject : ManagementBaseObject
{
    internal ManagementObject(XElement instance) : base(instance) { }
}

public static class ManagementDateTimeConverter
{
    /// <summary>
    /// Parses a DMTF date, "yyyyMMddHHmmss.ffffff+UUU" with UUU the offset from UTC in minutes,
    /// into local time. A field of asterisks is not given and counts as its lowest value.
    /// </summary>
    public static DateTime ToDateTime(string dmtfDate)
    {
        var m = Regex.Match(dmtfDate ?? "", @"^(\d{4}|\*{4})(\d{2}|\*{2})(\d{2}|\*{2})(\d{2}|\*{2})(\d{2}|\*{2})(\d{2}|\*{2})\.(\d{6}|\*{6})([+-])(\d{3}|\*{3})$");
        if (!m.Success) throw new ArgumentOutOfRangeException(nameof(dmtfDate));
        int Field(int group, int unset) => int.TryParse(m.Groups[group].Value, out var v) ? v : unset;

        var utcOffset = TimeSpan.FromMinutes((m.Groups[8].Value == "-" ? -1 : 1) * Field(9, 0));
        var local = new DateTime(Field(1, 1), Field(2, 1), Field(3, 1), Field(4, 0), Field(5, 0), Field(6, 0))
            .AddTicks(Field(7, 0) * 10L);
        return new DateTimeOffset(local, utcOffset).LocalDateTime;
    }
}
