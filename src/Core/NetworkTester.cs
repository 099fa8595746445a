/*
 * Pings a fixed list of named hosts in parallel and rates each round-trip time with a status
 * label. Each result goes to an optional progress callback as soon as it finishes, and all results
 * come back as a list once every ping is done.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GamingOptimizer.Core;

public class PingResult
{
    public string Server { get; set; } = "";
    public string Address { get; set; } = "";
    /// <summary>
    /// -1 means no reply.
    /// </summary>
    public long Ms { get; set; } = -1;
    public string Status { get; set; } = "–";
}

public static class NetworkTester
{
    private static readonly (string Name, string Host)[] Servers =
    {
        ("Steam", "steamcommunity.com"),
        ("EA / Origin", "ea.com"),
        ("Riot Games", "riotgames.com"),
        ("Blizzard", "battle.net"),
        ("Epic Games", "epicgames.com"),
        ("PlayStation", "playstation.com"),
        ("Xbox / MS", "xbox.com"),
        ("Google DNS", "8.8.8.8"),
    };

    /// <summary>
    /// Result order follows completion, not the server list, because each task adds its result when
    /// done.
    /// </summary>
    public static async Task<List<PingResult>> PingAllAsync(IProgress<PingResult>? progress = null)
    {
        var results = new List<PingResult>();
        var tasks = new List<Task>();
        foreach (var (name, host) in Servers)
        {
            // PING_HOST, where set, takes the place of every server's host.
            var n = name; var h = Environment.GetEnvironmentVariable("PING_HOST") ?? host;
            tasks.Add(Task.Run(async () =>
            {
                var pr = await PingOneAsync(n, h);
                // Tasks run on pool threads, so adding to the shared list is locked.
                lock (results) results.Add(pr);
                progress?.Report(pr);
            }));
        }
        await Task.WhenAll(tasks);
        return results;
    }

    public static async Task<PingResult> PingOneAsync(string name, string host)
    {
        try
        {
            using var ping = new Ping();
            // 3000 ms timeout; any status other than success gives -1.
            var reply = await ping.SendPingAsync(host, 3000);
            long ms = reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
            return new PingResult
            {
                Server = name,
                Address = host,
                Ms = ms,
                Status = GetStatus(ms),
            };
        }
        catch { return new PingResult { Server = name, Address = host, Ms = -1, Status = "Fehler" }; }
    }

    /// <summary>
    /// E.g. 45 ms gives "Gut", 150 gives "Erhöht" and 151 gives "Schlecht".
    /// </summary>
    private static string GetStatus(long ms) => ms switch
    {
        < 0 => "Keine Verbindung",
        <= 30 => "Ausgezeichnet",
        <= 60 => "Gut",
        <= 100 => "OK",
        <= 150 => "Erhöht",
        _ => "Schlecht",
    };
}
