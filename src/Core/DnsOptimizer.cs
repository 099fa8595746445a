/*
 * Times a fixed list of public DNS resolvers and switches a network adapter's DNS settings.
 * TestAllAsync measures each server's primary address in turn with a hand-built UDP A-record
 * query, reports each result as it arrives and returns them sorted by latency. GetAdapters lists
 * active adapters under the names that SetDns and ResetDns pass to netsh, after IsSafeInput has
 * checked the name and addresses. Run starts netsh hidden, waits for it and turns a nonzero exit
 * code into an exception, which the callers convert into a (false, message) pair.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GamingOptimizer.Core;

// ── DNS OPTIMIZER ─────────────────────────────────────────────────────────────

public class DnsServer
{
    public string Name { get; set; } = "";
    public string Primary { get; set; } = "";
    public string Secondary { get; set; } = "";
}

public class DnsResult
{
    public DnsServer Server { get; set; } = null!;
    public long LatencyMs { get; set; } = -1;
    public string Rating { get; set; } = "–";
}

public class NetworkAdapter
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string CurrentDns { get; set; } = "";
    public override string ToString() => Description + " — " + CurrentDns;
}

public static class DnsOptimizer
{
    /// <summary>
    /// TestAllAsync times only Primary.
    /// </summary>
    public static readonly DnsServer[] Servers =
    [
        new() { Name = "Cloudflare",              Primary = "1.1.1.1",        Secondary = "1.0.0.1" },
        new() { Name = "Cloudflare (Malware-Schutz)", Primary = "1.1.1.2",    Secondary = "1.0.0.2" },
        new() { Name = "Google",                  Primary = "8.8.8.8",        Secondary = "8.8.4.4" },
        new() { Name = "Quad9",                   Primary = "9.9.9.9",        Secondary = "149.112.112.112" },
        new() { Name = "OpenDNS",                 Primary = "208.67.222.222", Secondary = "208.67.220.220" },
        new() { Name = "AdGuard",                 Primary = "94.140.14.14",   Secondary = "94.140.15.15" },
    ];

    public static async Task<List<DnsResult>> TestAllAsync(IProgress<DnsResult> progress, CancellationToken ct = default)
    {
        var results = new List<DnsResult>();
        foreach (var server in Servers)
        {
            // Cancellation stops before the next server, so the returned list holds only the
            // servers already tested, still sorted.
            if (ct.IsCancellationRequested) break;
            long latency = await MeasureAsync(server.Primary, ct);
            var r = new DnsResult { Server = server, LatencyMs = latency, Rating = RateLatency(latency) };
            results.Add(r);
            progress.Report(r);
        }
        // Servers that failed (-1) sort after all that answered. For example, latencies 12, -1, 35
        // are ordered 12, 35, -1.
        results.Sort((a, b) => a.LatencyMs < 0 ? 1 : b.LatencyMs < 0 ? -1 : a.LatencyMs.CompareTo(b.LatencyMs));
        return results;
    }

    public static List<NetworkAdapter> GetAdapters()
    {
        var list = new List<NetworkAdapter>();
        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.OperationalStatus != OperationalStatus.Up) continue;
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
            var dns = ni.GetIPProperties().DnsAddresses;
            // Only the first configured DNS address is shown, or "–" when there is none.
            string curDns = dns.Count > 0 ? dns[0].ToString() : "–";
            list.Add(new NetworkAdapter { Name = ni.Name, Description = ni.Description, CurrentDns = curDns });
        }
        return list;
    }

    public static (bool ok, string msg) SetDns(string adapterName, string primary, string secondary)
    {
        try
        {
            if (!IsSafeInput(adapterName, primary, secondary))
                return (false, "Fehler: Ungültige Eingabe.");
            // "set dns ... static" replaces the adapter's list with the primary address, and "add
            // ... index=2" then places the secondary behind it. If the first call throws, the
            // second never runs.
            Run("netsh", $"interface ip set dns name=\"{adapterName}\" static {primary}");
            if (!string.IsNullOrWhiteSpace(secondary))
                Run("netsh", $"interface ip add dns name=\"{adapterName}\" {secondary} index=2");
            return (true, $"DNS für '{adapterName}' auf {primary} / {secondary} gesetzt.");
        }
        catch (Exception ex) { return (false, "Fehler: " + ex.Message); }
    }

    public static (bool ok, string msg) ResetDns(string adapterName)
    {
        try
        {
            if (!IsSafeInput(adapterName))
                return (false, "Fehler: Ungültige Eingabe.");
            Run("netsh", $"interface ip set dns name=\"{adapterName}\" dhcp");
            return (true, $"DNS für '{adapterName}' auf automatisch (DHCP) zurückgesetzt.");
        }
        catch (Exception ex) { return (false, "Fehler: " + ex.Message); }
    }

    private static bool IsSafeInput(string adapterName, params string[] addresses)
    {
        if ((adapterName?.IndexOfAny(['"', '\r', '\n']) ?? -1) >= 0) return false;
        foreach (var a in addresses)
            if (!string.IsNullOrWhiteSpace(a) && !System.Net.IPAddress.TryParse(a, out _)) return false;
        return true;
    }

    private static async Task<long> MeasureAsync(string serverIp, CancellationToken ct)
    {
        const int Port = 53;
        byte[] query = BuildDnsQuery("cloudflare.com");
        // DNS_TEST_SERVER, where set, is asked in place of the server itself.
        var ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(Environment.GetEnvironmentVariable("DNS_TEST_SERVER") ?? serverIp), Port);

        // Keeps the best of three attempts, each with a new socket and a 2 s limit. It returns -1
        // only when no attempt got a reply of at least two bytes.
        long best = long.MaxValue;
        for (int i = 0; i < 3; i++)
        {
            if (ct.IsCancellationRequested) break;
            try
            {
                using var udp = new UdpClient();
                // Timing starts before the send, so the figure covers the send call plus the round
                // trip.
                var sw = Stopwatch.StartNew();
                await udp.SendAsync(query, query.Length, ep);
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
                linked.CancelAfter(2000);
                // net48 has no ReceiveAsync(CancellationToken): the delay ends the wait at the limit.
                var receive = udp.ReceiveAsync();
                // On timeout, the attempt is skipped and the next one starts. Cancelling ct also
                // ends the wait, through the linked token.
                if (await Task.WhenAny(receive, Task.Delay(Timeout.Infinite, linked.Token)) != receive) continue;
                var resp = await receive;
                sw.Stop();
                // The reply's content is not checked beyond its length.
                if (resp.Buffer.Length >= 2) best = Math.Min(best, sw.ElapsedMilliseconds);
            }
            catch { }
        }
        return best == long.MaxValue ? -1 : best;
    }

    private static byte[] BuildDnsQuery(string domain)
    {
        // Minimal DNS A-record query (no framing — UDP DNS uses no prefix length)
        var b = new List<byte>
        {
            0xAB, 0xCD,         // Transaction ID
            0x01, 0x00,         // Flags: standard query
            0x00, 0x01,         // QDCOUNT = 1
            0x00, 0x00,         // ANCOUNT = 0
            0x00, 0x00,         // NSCOUNT = 0
            0x00, 0x00,         // ARCOUNT = 0
        };
        // Each label is written as its length byte followed by its characters, so "cloudflare.com"
        // becomes 10 "cloudflare" 3 "com" 0.
        foreach (var label in domain.Split('.'))
        {
            b.Add((byte)label.Length);
            foreach (char c in label) b.Add((byte)c);
        }
        b.Add(0);               // end of name
        b.AddRange([0x00, 0x01]); // QTYPE = A
        b.AddRange([0x00, 0x01]); // QCLASS = IN
        return b.ToArray();
    }

    /// <summary>
    /// For example, 35 ms rates "Sehr gut", 150 ms rates "Mittel" and -1 rates "Keine Antwort".
    /// </summary>
    private static string RateLatency(long ms) => ms switch
    {
        < 0   => "Keine Antwort",
        <= 20 => "Ausgezeichnet",
        <= 40 => "Sehr gut",
        <= 80 => "Gut",
        <= 150 => "Mittel",
        _     => "Langsam"
    };

    private static void Run(string file, string args)
    {
        var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
        // Blocks the caller for up to 10 s per netsh call. A nonzero exit code throws with netsh's
        // own message, so the caller reports the failure.
        using var p = Process.Start(psi)!;
        p.WaitForExit(10000);
        // If netsh is still running after the 10 s wait, reading ExitCode also throws, and the
        // caller reports that the same way.
        if (p.ExitCode != 0) throw new Exception(p.StandardOutput.ReadToEnd().Trim());
    }
}
