/*
 * Finds and installs pending driver updates through the Windows Update Agent COM objects, called
 * late-bound through dynamic. SearchAsync and InstallAsync run the blocking COM calls on the
 * thread pool and report German status text through the caller's progress object. Search wraps
 * each pending driver update in a WuDriverUpdate that holds display strings plus the live COM
 * update object. Install takes those objects back, so its input comes from an earlier search.
 * Errors inside either worker are caught and returned as message text instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GamingOptimizer.Core
{
    /// <summary>
    /// Treiber-Update via Windows Update COM API (kein MdmClient, kein ms-settings).
    /// Sucht Driver-Updates direkt über Microsoft.Update.Session COM-Objekt.
    /// </summary>
    public static class DriverUpdater
    {
        /// <summary>Sucht verfügbare Treiber-Updates via Windows Update COM</summary>
        public static Task<(List<WuDriverUpdate> updates, string error)> SearchAsync(
            IProgress<string> progress)
            => Task.Run(() => Search(progress));

        /// <summary>Installiert ausgewählte Treiber-Updates</summary>
        public static Task<(int installed, int failed, string msg)> InstallAsync(
            IEnumerable<WuDriverUpdate> updates,
            IProgress<string> progress)
            => Task.Run(() => Install(updates, progress));

        /// <summary>
        /// Returns an empty error string on success, including when nothing is found; after an
        /// exception it returns the entries collected so far together with the error text.
        /// </summary>
        private static (List<WuDriverUpdate> updates, string error) Search(
            IProgress<string> progress)
        {
            var result = new List<WuDriverUpdate>();
            try
            {
                progress.Report("Verbinde mit Windows Update...");

                // The ProgID lookup yields null when the class is not registered, so this check
                // avoids an exception from CreateInstance.
                var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session");
                if (sessionType == null)
                    return (result, "Windows Update Session nicht gefunden.");

                dynamic session = Activator.CreateInstance(sessionType)!;
                session.ClientApplicationID = "GamingOptimizer";

                dynamic searcher = session.CreateUpdateSearcher();
                // With Online set, the search asks the update service instead of relying only on
                // locally cached data.
                searcher.Online = true;

                progress.Report("Suche nach Treiber-Updates (kann bis zu 60 Sek. dauern)...");

                // IsInstalled=0 = nicht installiert, Type='Driver' = Treiber
                dynamic searchResult = searcher.Search("IsInstalled=0 AND Type='Driver'");
                dynamic wuaUpdates = searchResult.Updates;
                // Count is read once and used as the loop bound for indexing the collection.
                int count = (int)wuaUpdates.Count;

                if (count == 0)
                {
                    progress.Report("Keine Treiber-Updates verfügbar — alles aktuell.");
                    return (result, "");
                }

                progress.Report($"{count} Update(s) gefunden — verarbeite...");

                for (int i = 0; i < count; i++)
                {
                    dynamic update = wuaUpdates[i];
                    string title = update.Title ?? "–";

                    // Driver-Informationen aus DriverInfo lesen
                    string provider = "–";
                    string driverDate = "–";
                    string sizeText = "–";

                    // Each property is read in its own try so that a missing or unconvertible
                    // value leaves only that field as "–" and the update is still listed.
                    try
                    {
                        provider = (string)(update.DriverInfo.DriverProvider ?? "–");
                    }
                    catch { }

                    try
                    {
                        driverDate = ((DateTime)update.DriverInfo.DriverVerDate).ToString("dd.MM.yyyy");
                    }
                    catch { }

                    try
                    {
                        long bytes = (long)update.MaxDownloadSize;
                        // Example: 5,242,880 bytes is above 1 MiB and shows as "5.0 MB", with the
                        // decimal separator taken from the current culture. 524,288 bytes uses
                        // integer division and shows as "512 KB". Exactly 1,048,576 bytes is not
                        // greater than the limit, so it shows as "1024 KB".
                        sizeText = bytes > 1024 * 1024
                            ? $"{bytes / (1024.0 * 1024):F1} MB"
                            : $"{bytes / 1024} KB";
                    }
                    catch { }

                    // WuaUpdate keeps the COM object so that Install can add it to a collection
                    // without searching again.
                    result.Add(new WuDriverUpdate
                    {
                        Title      = title,
                        Provider   = provider,
                        DriverDate = driverDate,
                        SizeText   = sizeText,
                        WuaUpdate  = update
                    });
                }

                return (result, "");
            }
            catch (Exception ex)
            {
                return (result, $"Fehler: {ex.Message}");
            }
        }

        private static (int installed, int failed, string msg) Install(
            IEnumerable<WuDriverUpdate> updates,
            IProgress<string> progress)
        {
            int installed = 0, failed = 0;
            try
            {
                var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session");
                if (sessionType == null)
                    return (0, 0, "Windows Update Session nicht gefunden.");

                dynamic session = Activator.CreateInstance(sessionType)!;
                session.ClientApplicationID = "GamingOptimizer";

                // UpdateCollection aufbauen
                var collectionType = Type.GetTypeFromProgID("Microsoft.Update.UpdateColl");
                if (collectionType == null)
                    return (0, 0, "UpdateColl COM-Klasse nicht gefunden.");

                dynamic toInstall = Activator.CreateInstance(collectionType)!;

                foreach (var upd in updates)
                {
                    // Entries without a COM object are skipped without notice, so cnt counts only
                    // the updates that were actually added.
                    if (upd.WuaUpdate != null)
                        toInstall.Add(upd.WuaUpdate);
                }

                int cnt = (int)toInstall.Count;
                if (cnt == 0) return (0, 0, "Keine Updates zum Installieren ausgewählt.");

                progress.Report($"Lade {cnt} Treiber herunter...");

                // Download
                dynamic downloader = session.CreateUpdateDownloader();
                downloader.Updates = toInstall;
                // Download runs synchronously and must finish before the installer runs on the
                // same collection.
                downloader.Download();

                progress.Report($"Installiere Treiber — bitte warten...");

                // Install
                dynamic installer = session.CreateUpdateInstaller();
                installer.Updates = toInstall;
                dynamic installResult = installer.Install();

                // Ergebnisse auswerten
                for (int i = 0; i < cnt; i++)
                {
                    // GetUpdateResult(i) follows the order of toInstall. Every code other than 2
                    // or 3, such as failed or aborted, counts as failed. Example: codes 2, 3 and 4
                    // give "2 Treiber erfolgreich installiert, 1 fehlgeschlagen".
                    int code = (int)installResult.GetUpdateResult(i).ResultCode;
                    // 2 = erfolgreich, 3 = erfolgreich mit Fehlern
                    if (code == 2 || code == 3) installed++;
                    else failed++;
                }

                string msg = $"{installed} Treiber erfolgreich installiert";
                if (failed > 0) msg += $", {failed} fehlgeschlagen";

                // Neustart
                try
                {
                    // The reboot flag is read in its own try so that a failure here keeps the
                    // result message already built.
                    bool reboot = (bool)installResult.RebootRequired;
                    if (reboot) msg += " — Neustart erforderlich!";
                }
                catch { }

                return (installed, failed, msg);
            }
            catch (Exception ex)
            {
                // Counting only starts after Install returns, so an exception during download or
                // install reports 0 installed and 0 failed.
                return (installed, failed, $"Fehler: {ex.Message}");
            }
        }
    }
}
