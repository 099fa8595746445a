using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace GamingOptimizer.Core
{
    public class SpeedProgress
    {
        public string Phase       { get; set; } = "";
        public double CurrentMbps { get; set; }
        public long   Bytes       { get; set; }
        public string Label       { get; set; } = "";
    }

    public class SpeedResult
    {
        /// <summary>
        /// -1 means the value was not measured: it was skipped, it failed, or the run was cancelled
        /// first.
        /// </summary>
        public double LatencyMs   { get; set; } = -1;
        public double DownloadMbps { get; set; } = -1;
        public double UploadMbps   { get; set; } = -1;
        public string Error        { get; set; } = "";
    }

    public static class SpeedTester
    {
        /// <summary>
        /// SPEEDTEST_URL, where set, replaces the server.
        /// </summary>
        static readonly string BaseUrl = Environment.GetEnvironmentVariable("SPEEDTEST_URL") ?? "https://speed.cloudflare.com";
        /// <summary>
        /// Requests 25,000,000 bytes, which matches the "25 MB" in the progress labels.
        /// </summary>
        static readonly string DownUrl = BaseUrl + "/__down?bytes=25000000";
        static readonly string UpUrl   = BaseUrl + "/__up";
        static readonly string PingUrl = BaseUrl + "/__down?bytes=1";
        const long   UpBytes = 10_000_000;

        // Handler requests no decompression so the byte count reflects what is actually transferred.
        static readonly HttpClient _http = new(new HttpClientHandler
        {
            AutomaticDecompression = System.Net.DecompressionMethods.None,
        })
        {
            // Applies to every request sent through the shared client.
            Timeout = TimeSpan.FromSeconds(90),
        };

        public static async Task<SpeedResult> RunAsync(IProgress<SpeedProgress> progress, CancellationToken ct = default)
        {
            var result = new SpeedResult();

            // ── Latency ────────────────────────────────────────────────────────
            progress.Report(new SpeedProgress { Phase = "Latenz", Label = "Messe Latenz zu Cloudflare..." });
            result.LatencyMs = await MeasureLatencyAsync(ct);
            // Cancellation returns the partial result, and the later fields stay -1.
            if (ct.IsCancellationRequested) return result;

            // ── Download ───────────────────────────────────────────────────────
            progress.Report(new SpeedProgress { Phase = "Download", Label = "Download-Test läuft (25 MB)..." });
            // TaskCanceledException, including an HttpClient timeout, derives from
            // OperationCanceledException. It therefore passes the filter and propagates out of
            // RunAsync instead of being stored in Error.
            try { result.DownloadMbps = await MeasureDownloadAsync(progress, ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { result.Error = $"Download-Fehler: {ex.Message}"; return result; }
            if (ct.IsCancellationRequested) return result;

            // ── Upload ─────────────────────────────────────────────────────────
            progress.Report(new SpeedProgress { Phase = "Upload", Label = "Upload-Test läuft (10 MB)..." });
            try { result.UploadMbps = await MeasureUploadAsync(progress, ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { result.Error = $"Upload-Fehler: {ex.Message}"; }

            return result;
        }

        // 4 probes, keep best round-trip time.
        static async Task<double> MeasureLatencyAsync(CancellationToken ct)
        {
            double best = double.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    var sw = Stopwatch.StartNew();
                    using var req  = new HttpRequestMessage(HttpMethod.Head, PingUrl);
                    // Timing stops when the headers arrive, so the one-byte body is never awaited.
                    using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
                    sw.Stop();
                    // Any status below 500 still proves a round trip, so 4xx responses count as
                    // well.
                    if ((int)resp.StatusCode < 500)
                        best = Math.Min(best, sw.Elapsed.TotalMilliseconds);
                }
                catch { }
            }
            // Returns -1 when all four probes threw or returned a 5xx status.
            return best == double.MaxValue ? -1 : Math.Round(best, 1);
        }

        static async Task<double> MeasureDownloadAsync(IProgress<SpeedProgress> progress, CancellationToken ct)
        {
            // The timer starts before the request, so connection setup and time to first byte are
            // included.
            var sw   = Stopwatch.StartNew();
            long bytes = 0;

            using var resp   = await _http.GetAsync(DownUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();
            using var stream = await resp.Content.ReadAsStreamAsync();
            var buf          = new byte[81_920];
            int n;
            while ((n = await stream.ReadAsync(buf, 0, buf.Length, ct)) > 0)
            {
                bytes += n;
                // Rate in decimal megabits. Example: 10,000,000 bytes after 2 s gives 80,000,000 /
                // 2,000,000 = 40 Mbps.
                double mbps = sw.Elapsed.TotalSeconds > 0 ? (bytes * 8.0) / (sw.Elapsed.TotalSeconds * 1_000_000) : 0;
                progress.Report(new SpeedProgress
                {
                    Phase       = "Download",
                    CurrentMbps = Math.Round(mbps, 2),
                    Bytes       = bytes,
                    Label       = $"Download: {mbps:F1} Mbps  ({bytes / 1_000_000.0:F1} / 25 MB)",
                });
            }
            sw.Stop();
            double dlElapsed = sw.Elapsed.TotalSeconds;
            return dlElapsed > 0 ? Math.Round((bytes * 8.0) / (dlElapsed * 1_000_000), 2) : 0;
        }

        static async Task<double> MeasureUploadAsync(IProgress<SpeedProgress> progress, CancellationToken ct)
        {
            var data = new byte[UpBytes];
            // Random bytes are not compressible, so the counted size matches what is sent.
            new Random().NextBytes(data);

            var sw = Stopwatch.StartNew();
            progress.Report(new SpeedProgress { Phase = "Upload", Label = $"Upload: sende {UpBytes / 1_000_000} MB..." });

            using var content = new ByteArrayContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using var resp = await _http.PostAsync(UpUrl, content, ct);
            // The time includes waiting for the server's response, not just sending.
            sw.Stop();

            // One rate for the whole upload. No intermediate progress is reported.
            double mbps = sw.Elapsed.TotalSeconds > 0 ? (data.Length * 8.0) / (sw.Elapsed.TotalSeconds * 1_000_000) : 0;
            progress.Report(new SpeedProgress { Phase = "Upload", CurrentMbps = Math.Round(mbps, 2), Bytes = data.Length, Label = $"Upload: {mbps:F1} Mbps" });
            return Math.Round(mbps, 2);
        }
    }
}
