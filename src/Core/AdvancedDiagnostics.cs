/*
 * Measures how much processor time goes to deferred procedure calls by sampling the system-wide "%
 * DPC Time" counter on a worker thread for about three seconds. It averages the samples and turns
 * the average into a German rating and advice. Failures while sampling are returned in the
 * result's Error text rather than thrown. Also declares DriverInfo, a settable record of one
 * driver's name, version, vendor, date, device ids, status and flags.
 */
using System.Diagnostics;

namespace GamingOptimizer.Core;

// ── DPC LATENCY CHECK ────────────────────────────────────────────────────────

public class DpcResult
{
    public double AveragePercent { get; set; }
    public double MaxPercent { get; set; }
    /// <summary>
    /// Rating stays "–" whenever Error is set, because the error paths fill in only Error.
    /// </summary>
    public string Rating { get; set; } = "–";   // Sehr gut / Gut / Erhöht / Kritisch
    public string Advice { get; set; } = "";
    public string Error { get; set; } = "";
}

public static class DpcChecker
{
    /// <summary>
    /// Samples "% DPC Time" for a few seconds and returns an average + rating.
    /// Hohe DPC-Latenz → Audio-Knackser / Input-Lag.
    /// </summary>
    public static async Task<DpcResult> MeasureAsync(IProgress<string> progress, CancellationToken ct = default)
    {
        // Task.Run receives ct, so a token that is already cancelled before the work starts
        // cancels the task, and the await throws instead of returning a result.
        return await Task.Run(() =>
        {
            try
            {
                progress.Report("Messe DPC-Latenz (3 Sekunden)...");
                using var counter = new PerformanceCounter("Processor", "% DPC Time", "_Total");
                // The first NextValue call always returns 0
                _ = counter.NextValue();
                var samples = new List<float>();
                var sw = Stopwatch.StartNew();
                // With 300 ms sleeps over 3 s, this collects about ten samples. Cancelling ends
                // the loop early, and the average then uses whatever samples were gathered.
                while (sw.Elapsed.TotalSeconds < 3 && !ct.IsCancellationRequested)
                {
                    Thread.Sleep(300);
                    try { samples.Add(counter.NextValue()); } catch { }
                }
                if (samples.Count == 0)
                    return new DpcResult { Error = "Keine Samples gesammelt." };

                double avg = 0, max = 0;
                foreach (var v in samples) { avg += v; if (v > max) max = v; }
                avg /= samples.Count;

                // Thresholds apply to the average in percent. An average of 1.2 gives "Gut" with
                // no advice. An average of 3.0 gives "Erhöht" plus the advice text, because advice
                // starts at 2.
                string rating = avg < 0.5 ? "Sehr gut" : avg < 2 ? "Gut" : avg < 5 ? "Erhöht" : "Kritisch";
                string advice = avg >= 2 ? "Hohe DPC-Latenz verursacht Audio-Ruckler und Input-Lag. Häufige Ursachen: Audio-Treiber, Netzwerk-Treiber, ältere Grafiktreiber. Tipp: LatencyMon für detaillierte Treiber-Analyse nutzen." : "";

                return new DpcResult
                {
                    AveragePercent = Math.Round(avg, 2),
                    MaxPercent = Math.Round(max, 2),
                    Rating = rating,
                    Advice = advice,
                };
            }
            catch (Exception ex)
            {
                return new DpcResult { Error = "Fehler: " + ex.Message };
            }
        }, ct);
    }
}

// ── DRIVER STATUS ────────────────────────────────────────────────────────────

public class DriverInfo
{
    public string Name { get; set; } = "";
    public string Version { get; set; } = "–";
    public string Manufacturer { get; set; } = "–";
    public DateTime? Date { get; set; }
    public string DeviceClass { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public string InfName { get; set; } = "";
    public DriverStatus Status { get; set; }
    public bool IsCritical { get; set; }
    /// <summary>
    /// IsPresent starts true and Date stays null until set. Version and Manufacturer show "–" until
    /// they are filled in.
    /// </summary>
    public bool IsPresent { get; set; } = true;
}
