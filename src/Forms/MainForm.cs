/*
 * Runs the optimizer's interactive features behind the controls that InitializeComponent builds,
 * so the constructor attaches every handler only after those controls exist. Each handler calls a
 * Core service and turns its result into colour-coded grid rows, labels or message boxes. Slow
 * work runs on the thread pool, through Task.Run or the services' async methods, and is awaited,
 * so the code after each await touches controls on the UI thread again; Progress<T> callbacks
 * stream partial results to the UI. Shared state links the handlers: the hardware monitor and its
 * timer feed the temperature queues that the graph paints, the last driver scan and two flags
 * drive the driver views, and two cancellation sources stop the speed and DNS tests. OnFormClosed
 * stops and releases these in a fixed order.
 */
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using GamingOptimizer.Core;

namespace GamingOptimizer.Forms;

public partial class MainForm : Form
{
    // -------------------------------------------------------------------------
    // Win32 — trim working set (-1/-1)
    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, nint dwMinimumWorkingSetSize, nint dwMaximumWorkingSetSize);

    // -------------------------------------------------------------------------
    // State
    private HardwareMonitor? _hw;
    /// <summary>
    /// Stays null until EnsureHardwareMonitor first runs, despite the null! initialiser, so
    /// OnFormClosed reaches it through ?. in case the System tab was never opened.
    /// </summary>
    private System.Windows.Forms.Timer _sysTimer    = null!;
    /// <summary>
    /// Null until the first overlay toggle; OnToggleOverlay creates a new form whenever this one is
    /// null or already disposed.
    /// </summary>
    private OverlayForm?  _overlay;
    /// <summary>
    /// The update list from the last successful search. It is cleared when a new search starts, and
    /// OnUpdateSelectionChanged enables installing only while it holds entries.
    /// </summary>
    private List<WuDriverUpdate>  _wuUpdates = new();
    /// <summary>
    /// The full list from the last driver scan, kept so that the ghost filter can switch views
    /// without scanning again.
    /// </summary>
    private List<DriverInfo>      _lastScan  = new();
    /// <summary>
    /// True while the driver grid shows only devices that are not present. Each new scan resets it,
    /// and the grid's selection handler allows uninstalling only in this mode.
    /// </summary>
    private bool     _ghostMode;
    /// <summary>
    /// Passed to DriverChecker.GetDrivers at the next scan; toggling it does not filter the rows
    /// already shown.
    /// </summary>
    private bool     _onlyCritical;
    /// <summary>
    /// Replaced at the start of each speed test; the stop button cancels whichever source is
    /// current.
    /// </summary>
    private CancellationTokenSource? _speedCts;
    /// <summary>
    /// Replaced at the start of each DNS test after the previous one is cancelled.
    /// </summary>
    private CancellationTokenSource? _dnsCts;
    /// <summary>
    /// DrawTempLine spreads the history over one interval less than this value.
    /// </summary>
    private const int TempHistoryMax = 60;
    /// <summary>
    /// Rolling CPU temperature history, capped at TempHistoryMax samples by Enqueue.
    /// RefreshSystemStats writes it on each Windows Forms timer tick and the Paint handler reads a
    /// ToArray snapshot, both on the UI thread.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentQueue<float> _cpuTemps = new();
    /// <summary>
    /// GPU counterpart of _cpuTemps, fed and drawn the same way.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentQueue<float> _gpuTemps = new();

    // -------------------------------------------------------------------------
    public MainForm()
    {
        // Must come first: every field used in the subscriptions below is null until
        // InitializeComponent assigns it.
        InitializeComponent();

        // Set application icon from embedded logo
        try
        {
            // Reads the same embedded PNG the sidebar logo uses; the surrounding catch leaves the
            // default icon if the resource is missing or cannot be decoded.
            var asm = Assembly.GetExecutingAssembly();
            using var stream = asm.GetManifestResourceStream("GamingOptimizer.Resources.logo.png");
            // GetManifestResourceStream returns null when no resource has this name, and the icon
            // then stays unchanged.
            if (stream != null)
            {
                using var bmp = new Bitmap(stream);
                // GetHicon builds a GDI icon handle from the bitmap, and Icon.FromHandle wraps
                // that handle as the window icon.
                this.Icon = Icon.FromHandle(bmp.GetHicon());
            }
        }
        catch { }

        // The sidebar buttons already have navigation handlers from InitializeComponent; the
        // handlers here add the feature actions.
        btnRunCheck.Click  += OnRunCheck;
        btnAutoFix.Click   += OnAutoFix;
        btnNavOverlay.Click += OnToggleOverlay;
        btnToggleProfil.Click  += OnToggleProfil;
        // true selects the performance preset and false the appearance preset in
        // GamingProfile.SetVisualEffects.
        btnVisualPerf.Click    += (_, _) => ApplyVisual(true);
        btnVisualOptik.Click   += (_, _) => ApplyVisual(false);
        btnFreeRam.Click   += OnFreeRam;
        btnDisable.Click   += OnDisableStartup;
        btnEnable.Click    += OnEnableStartup;
        btnPingAll.Click      += OnPingAll;
        btnScanDrivers.Click  += OnScanDrivers;
        btnOnlyCritical.Click += OnToggleCriticalFilter;
        btnShowGhost.Click    += OnToggleGhostFilter;
        btnUninstallDrv.Click += OnUninstallSelected;
        // Uninstalling is offered only in ghost mode, so selecting a row in the normal or update
        // view never enables the button.
        dgvDrivers.SelectionChanged += (_, _) =>
            btnUninstallDrv.Enabled = _ghostMode && dgvDrivers.SelectedRows.Count > 0;
        // These two buttons call DriverChecker directly and change no form state.
        btnUpdateWU.Click     += (_, _) => DriverChecker.OpenWindowsUpdate();
        btnScanPnp.Click      += OnScanPnp;
        btnDevMgr.Click       += (_, _) => DriverChecker.OpenDeviceManager();
        btnSearchUpdates.Click  += OnSearchDriverUpdates;
        btnInstallUpdates.Click += OnInstallDriverUpdates;

        // Hardware tab
        btnRefreshHw.Click += OnRefreshHardware;
        // The DPC measurement shares the Hardware panel with the hardware table but has its own
        // handler and result label.
        btnMeasureDpc.Click += OnMeasureDpc;

        // Speedtest
        btnSpeedTest.Click += OnSpeedTest;
        // Before the first speed test _speedCts is null, and ?. makes the click do nothing.
        btnSpeedStop.Click += (_, _) => _speedCts?.Cancel();

        // DNS
        btnTestDns.Click       += OnTestDns;
        btnApplyDns.Click      += OnApplyDns;
        btnResetDns.Click      += OnResetDns;
        // The same condition sits in both handlers, so the apply button needs a DNS row and an
        // adapter no matter which of the two changed last.
        dgvDns.SelectionChanged += (_, _) =>
            btnApplyDns.Enabled = dgvDns.SelectedRows.Count > 0 &&
                                  cmbAdapters.SelectedIndex >= 0;
        // LoadDnsAdapters selects index 0, which raises this event and re-evaluates the button
        // after each adapter reload.
        cmbAdapters.SelectedIndexChanged += (_, _) =>
            btnApplyDns.Enabled = dgvDns.SelectedRows.Count > 0 &&
                                  cmbAdapters.SelectedIndex >= 0;

        // Prozesse
        btnScanProc.Click    += OnScanProcesses;
        // Cleanup and single-process kill both reload the process list afterwards through
        // OnScanProcesses.
        btnGamingClean.Click += OnGamingCleanup;
        btnKillProc.Click    += OnKillProcess;
        // OnScanProcesses also disables this button when it clears the grid, because clearing may
        // not raise SelectionChanged in every case.
        dgvProcesses.SelectionChanged += (_, _) =>
            btnKillProc.Enabled = dgvProcesses.SelectedRows.Count > 0;

        // Dienste
        btnLoadServices.Click += OnLoadServices;
        // These strings are matched by the switch in OnServiceAction; an unmatched string produces
        // its "Unbekannte Aktion" result.
        btnSvcStart.Click  += (_, _) => OnServiceAction("start");
        btnSvcStop.Click   += (_, _) => OnServiceAction("stop");
        btnSvcManual.Click += (_, _) => OnServiceAction("manual");
        btnSvcDisable.Click+= (_, _) => OnServiceAction("disable");
        dgvServices.SelectionChanged += (_, _) =>
        {
            // All four service actions turn on together for any selected row; whether a service is
            // already running or disabled is not considered here.
            bool sel = dgvServices.SelectedRows.Count > 0;
            btnSvcStart.Enabled = btnSvcStop.Enabled =
            btnSvcManual.Enabled = btnSvcDisable.Enabled = sel;
        };

        // Datenträger
        btnScanDisks.Click += OnScanDisks;

        // Check: "Als gelöst markieren" via right-click context menu
        ctxChecks.Items[0].Click += OnMarkCheckSolved;
        // A right-click selects the clicked row, so OnMarkCheckSolved acts on it. Header clicks
        // (RowIndex -1) get no menu. CellContextMenuStripNeeded would fire only for a bound or
        // virtual grid, so the menu is shown here.
        dgvChecks.CellMouseDown += (_, e) =>
        {
            if (e.RowIndex >= 0 && e.Button == MouseButtons.Right)
            {
                dgvChecks.ClearSelection();
                dgvChecks.Rows[e.RowIndex].Selected = true;
                // Cursor.Position is in screen coordinates, which is what
                // ContextMenuStrip.Show(Point) expects.
                ctxChecks.Show(Cursor.Position);
            }
        };
        // RefreshSystemStats invalidates this panel on each tick, so the graph repaints from the
        // queues every two seconds once monitoring runs.
        pnlTempGraph.Paint += OnPaintTempGraph;

        // Adapters laden
        LoadDnsAdapters();
        // CellValueChanged fires only after an edit is committed, which is why the next handler
        // commits checkbox edits at once.
        dgvDriverUpdates.CellValueChanged += OnUpdateSelectionChanged;
        // A checkbox click first only marks the cell dirty; committing here raises
        // CellValueChanged right away, so the install button follows each click instead of waiting
        // until the cell loses focus.
        dgvDriverUpdates.CurrentCellDirtyStateChanged += (_, _) =>
        {
            if (dgvDriverUpdates.IsCurrentCellDirty)
                dgvDriverUpdates.CommitEdit(DataGridViewDataErrorContexts.Commit);
        };

        // Sidebar nav
        btnNavSystem.Click   += (_, _) => { EnsureHardwareMonitor(); };
        // Reloads the list on every visit to the Tools tab, so any unsaved checkbox state in the
        // list view is discarded.
        btnNavTools.Click    += (_, _) => { LoadStartupList(); };

        // Sets the profile button from the system's current state at startup instead of the
        // Designer's fixed "AUS" text.
        RefreshProfilButton();
        // Replaces the Designer's placeholder score text.
        lblScore.Text = "Klicke auf 'Jetzt prüfen' um zu starten";
    }

    // =========================================================================
    // Check-Logik

    private void OnRunCheck(object? sender, EventArgs e)
    {
        // The checks run synchronously on the UI thread below; the grid is cleared first so it
        // holds only rows from this run.
        btnRunCheck.Enabled = false;
        btnRunCheck.Text = "Prüfe...";
        dgvChecks.Rows.Clear();

        // Runs every check in one synchronous call; the returned list sets both the rows and the
        // score total.
        var results = SystemChecker.RunAllChecks();

        int ok = 0;
        foreach (var r in results)
        {
            // Any status other than OK or Warning is shown as "Schlecht". OnMarkCheckSolved later
            // counts cells whose text is exactly "OK", so this text is what the score reads.
            string statusText = r.Status switch
            {
                CheckStatus.OK      => "OK",
                CheckStatus.Warning => "Warnung",
                _                   => "Schlecht",
            };

            // The value order must match the Designer's columns: status, check name, details,
            // recommendation.
            int idx = dgvChecks.Rows.Add(statusText, r.Name, r.StatusText, r.Recommendation);
            var row = dgvChecks.Rows[idx];

            var (bg, fg) = r.Status switch
            {
                CheckStatus.OK      => (Color.FromArgb(0, 60, 22),   Color.FromArgb(80, 230, 120)),
                CheckStatus.Warning => (Color.FromArgb(75, 52, 0),    Color.FromArgb(255, 200, 60)),
                _                   => (Color.FromArgb(85, 12, 12),   Color.FromArgb(255, 90, 90)),
            };

            row.DefaultCellStyle.BackColor          = bg;
            row.DefaultCellStyle.ForeColor          = Color.FromArgb(220, 220, 240);
            // The selection colour is the row colour raised by 25 per channel and capped at 255;
            // for OK, (0,60,22) becomes (25,85,47).
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(
                Math.Min(bg.R + 25, 255), Math.Min(bg.G + 25, 255), Math.Min(bg.B + 25, 255));

            // Only the status cell gets the strong status colour; the other cells keep the light
            // default text.
            row.Cells["colStatus"].Style.ForeColor = fg;
            row.Cells["colStatus"].Style.Font      = new Font("Segoe UI", 9f, FontStyle.Bold);

            if (r.Status == CheckStatus.OK) ok++;
        }

        // The colour thresholds use integer division: with 7 checks, 3 OK gives 3 >= 3 and amber,
        // while 2 OK gives red. With no checks, 0 == 0 and the score shows green.
        int total = results.Count;
        lblScore.Text = $"Ergebnis: {ok}/{total} Checks optimal";
        lblScore.ForeColor = ok == total ? Color.FromArgb(80, 230, 120)
                           : ok >= total / 2 ? Color.FromArgb(255, 190, 60)
                           : Color.FromArgb(255, 80, 80);

        // The button comes back with "Nochmal prüfen" text after the first run.
        btnRunCheck.Enabled = true;
        btnRunCheck.Text = "▶  Nochmal prüfen";
    }

    private void OnAutoFix(object? sender, EventArgs e)
    {
        // Runs the checks again instead of reading the grid, so rows marked as solved by hand
        // still count with their real status.
        var results = SystemChecker.RunAllChecks();
        var sbFixed = new System.Text.StringBuilder();
        var sbErr   = new System.Text.StringBuilder();

        foreach (var r in results)
        {
            // Checks that are already OK or have CanAutoFix false are skipped and appear in
            // neither list.
            if (!r.CanAutoFix || r.Status == CheckStatus.OK) continue;
            // Each check's FixKey is passed to SystemChecker.ApplyFix, which returns success and a
            // message line.
            var (success, msg) = SystemChecker.ApplyFix(r.FixKey);
            if (success) sbFixed.AppendLine($"✓ {r.Name}: {msg}");
            else         sbErr.AppendLine($"✗ {r.Name}: {msg}");
        }

        string result = "";
        // Successes are listed first, then errors under their own heading.
        if (sbFixed.Length > 0) result += "Behoben:\n" + sbFixed;
        if (sbErr.Length   > 0) result += "\nFehler:\n"  + sbErr;
        // The result stays empty when nothing was attempted. That happens both when every check is
        // OK and when none of the failing checks allows automatic repair, and either case shows
        // this text.
        if (result == "") result = "Alle Checks sind bereits optimal!";

        // The modal box blocks until closed; the grid and score are then rebuilt by running the
        // checks again.
        MessageBox.Show(result, "Auto-Fix Ergebnis", MessageBoxButtons.OK, MessageBoxIcon.Information);
        // Neu prüfen
        OnRunCheck(null, EventArgs.Empty);
    }

    // =========================================================================
    // Check als gelöst markieren

    private void OnMarkCheckSolved(object? sender, EventArgs e)
    {
        // The right-click handler in the constructor selects the clicked row, so this normally
        // acts on the row under the cursor.
        if (dgvChecks.SelectedRows.Count == 0) return;
        var row = dgvChecks.SelectedRows[0];
        // Changes only the grid; SystemChecker is not told, so the next run shows the real status
        // again.
        row.Cells["colStatus"].Value = "OK";
        row.Cells["colRec"].Value    = "Manuell als gelöst markiert";

        Color bg = Color.FromArgb(0, 60, 22);
        row.DefaultCellStyle.BackColor          = bg;
        row.DefaultCellStyle.ForeColor          = Color.FromArgb(220, 220, 240);
        row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0, 85, 32);
        row.Cells["colStatus"].Style.ForeColor  = Color.FromArgb(80, 230, 120);
        row.Cells["colStatus"].Style.Font       = new Font("Segoe UI", 9f, FontStyle.Bold);

        // Score neu berechnen
        int ok = 0, total = dgvChecks.Rows.Count;
        // Recounts all rows by their status text, so a manual mark counts the same as a real pass.
        // With 5 rows and 3 "OK", the score reads 3/5 and turns amber because 3 >= 5/2, which is
        // 2.
        foreach (DataGridViewRow r in dgvChecks.Rows)
            if (r.Cells["colStatus"].Value?.ToString() == "OK") ok++;
        lblScore.Text = $"Ergebnis: {ok}/{total} Checks optimal";
        lblScore.ForeColor = ok == total ? Color.FromArgb(80, 230, 120)
                           : ok >= total / 2 ? Color.FromArgb(255, 190, 60)
                           : Color.FromArgb(255, 80, 80);
    }

    // =========================================================================
    // System

    private void EnsureHardwareMonitor()
    {
        // Creates the monitor and timer only once; later clicks on the System tab return here at
        // once.
        if (_hw != null) return;
        try
        {
            // If the constructor throws, _hw stays null and the next visit to the System tab tries
            // again; the error text goes to the CPU label.
            _hw = new HardwareMonitor();
            // A two-second Windows Forms timer; its ticks run on the UI thread, so
            // RefreshSystemStats can set labels directly.
            _sysTimer = new System.Windows.Forms.Timer { Interval = 2000 };
            _sysTimer.Tick += (_, _) => RefreshSystemStats();
            _sysTimer.Start();
            // Refreshes once at once so the labels fill before the first tick.
            RefreshSystemStats();
        }
        catch (Exception ex) { lblCpuStats.Text = "Fehler: " + ex.Message; }
    }

    private void RefreshSystemStats()
    {
        // Guards ticks and calls made before the monitor exists.
        if (_hw == null) return;
        try
        {
            // One Read call supplies every value shown in this pass.
            var s = _hw.Read();
            lblCpuName.Text  = s.CpuName;
            // A temperature of 0 or below counts as no reading and is shown as "–".
            lblCpuStats.Text = $"Kerne: {s.CpuCores}  |  Last: {s.CpuLoad:F0}%  |  Temp: {(s.CpuTemp > 0 ? s.CpuTemp.ToString("F0") + "°C" : "–")}";
            lblGpuName.Text  = s.GpuName;
            // When the total VRAM is unknown the VRAM part is empty and the line ends after the
            // last separator.
            string vram      = s.GpuVramTotal > 0 ? $"VRAM: {s.GpuVramUsed:F0}/{s.GpuVramTotal:F0} MB" : "";
            lblGpuStats.Text = $"Last: {s.GpuLoad:F0}%  |  Temp: {(s.GpuTemp > 0 ? s.GpuTemp.ToString("F0") + "°C" : "–")}  |  {vram}";
            lblRamStats.Text = s.RamTotal > 0 ? $"Benutzt: {s.RamUsed:F1} GB / {s.RamTotal:F1} GB  ({s.RamLoad:F0}%)" : "–";
            // ProgressBar accepts values 0 to 100 with its default range; Math.Min caps the top,
            // and any exception in this block is swallowed by the catch below.
            pbRam.Value = Math.Min(100, (int)s.RamLoad);
            // Readings of 0 are queued too, and DrawTempLine clamps them onto the bottom of the
            // graph.
            Enqueue(_cpuTemps, s.CpuTemp);
            Enqueue(_gpuTemps, s.GpuTemp);
            // Invalidate only schedules a repaint; OnPaintTempGraph draws the new queue contents.
            pnlTempGraph.Invalidate();
        }
        catch { }
    }

    private static void Enqueue(System.Collections.Concurrent.ConcurrentQueue<float> q, float value)
    {
        // Adds the new sample and then drops the oldest until TempHistoryMax remain; the 61st
        // sample pushes out the first.
        q.Enqueue(value);
        while (q.Count > TempHistoryMax) q.TryDequeue(out _);
    }

    // =========================================================================
    // Profil

    private void OnToggleProfil(object? sender, EventArgs e)
    {
        // Whether to activate or deactivate is decided from GamingProfile.IsActive at click time,
        // not from the button's text.
        var (success, msg) = GamingProfile.IsActive()
            ? GamingProfile.Deactivate()
            : GamingProfile.Activate();
        MessageBox.Show(msg, "Gaming Profil", MessageBoxButtons.OK,
            success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        // The button is set again from IsActive, so it shows the real state even after a failed
        // toggle.
        RefreshProfilButton();
    }

    private void RefreshProfilButton()
    {
        // Reads the live profile state; both the constructor and OnToggleProfil rely on it.
        bool active = GamingProfile.IsActive();
        btnToggleProfil.Text = active ? "GAMING PROFIL: AN ✓" : "GAMING PROFIL: AUS";
        btnToggleProfil.BackColor = active ? Color.FromArgb(0, 150, 70) : Color.FromArgb(200, 60, 60);
    }

    private void ApplyVisual(bool performance)
    {
        // The result goes to the status label instead of a dialog, green on success and red
        // otherwise.
        var (success, msg) = GamingProfile.SetVisualEffects(performance);
        lblVisualStatus.Text = msg;
        lblVisualStatus.ForeColor = success ? Color.FromArgb(80, 230, 120) : Color.FromArgb(255, 80, 80);
    }

    // =========================================================================
    // Tools

    private void OnFreeRam(object? sender, EventArgs e)
    {
        // The button is disabled until the BeginInvoke callback below turns it back on.
        btnFreeRam.Enabled = false;
        btnFreeRam.Text = "Wird bereinigt...";

        // The collection and trimming run on a pool thread; every control update goes through
        // BeginInvoke.
        Task.Run(() =>
        {
            // GC.GetTotalMemory covers only this process's managed heap, which the result label
            // calls "Prozessspeicher".
            long before = GC.GetTotalMemory(false);

            // Garbage collect managed heap
            GC.Collect();
            // Finalizers run between the two collections, so the second one can reclaim objects
            // they released.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Passing true lets GetTotalMemory wait for collection to finish before measuring.
            long after = GC.GetTotalMemory(true);
            // Can be negative when the heap grew between the two measurements.
            long freedBytes = before - after;

            // Try to trim the working set of this process (the app itself)
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);

            // Integer division truncates toward zero: 1.5 MB freed shows 1 MB, and a growth of 100
            // KB (-102400 bytes) gives 0, which still shows "ca. 0 MB". Only a drop of at least a
            // full megabyte leads to the plain completion text.
            long freedMb = freedBytes / (1024 * 1024);
            // BeginInvoke posts the update to the UI thread without waiting for it.
            BeginInvoke(() =>
            {
                lblRamFree.Text = freedMb >= 0
                    ? $"Freigegeben: ca. {freedMb} MB (Prozessspeicher)"
                    : "Bereinigung abgeschlossen.";
                lblRamFree.ForeColor = Color.FromArgb(80, 230, 120);
                btnFreeRam.Enabled = true;
                btnFreeRam.Text = "🧹  RAM freigeben";
                // System RAM is shown only when the hardware monitor exists, that is, after the
                // System tab was opened; otherwise pbRamTools keeps its value.
                if (_hw != null)
                {
                    var st = _hw.Read();
                    pbRamTools.Value = Math.Min(100, (int)st.RamLoad);
                    lblRamFree.Text += $"  |  System RAM: {st.RamUsed:F1}/{st.RamTotal:F1} GB";
                }
            });
        });
    }

    private void LoadStartupList()
    {
        // Rebuilds the whole list from StartupManager on each call.
        lvStartup.Items.Clear();
        var entries = StartupManager.GetAll();
        foreach (var entry in entries)
        {
            // Checked mirrors IsEnabled at load time, and the Tag holds the entry the enable and
            // disable handlers use. Those handlers act on the selected item, not on the checkbox.
            var lvi = new ListViewItem(entry.Name) { Checked = entry.IsEnabled, Tag = entry };
            lvi.SubItems.Add(entry.Source);
            // Commands longer than 80 characters are shortened for display with an ellipsis; the
            // full command stays on the entry in the Tag.
            lvi.SubItems.Add(entry.Command.Length > 80 ? entry.Command.Substring(0, 80) + "…" : entry.Command);
            lvStartup.Items.Add(lvi);
        }
    }

    private void OnDisableStartup(object? sender, EventArgs e)
    {
        // Only the first selected item is acted on.
        if (lvStartup.SelectedItems.Count == 0) return;
        // The Tag was set by LoadStartupList, so each item carries its StartupEntry.
        var entry = (StartupEntry)lvStartup.SelectedItems[0].Tag!;
        // Uses IsEnabled as read at the last load; the list reloads after each change, so it
        // matches the last action.
        if (!entry.IsEnabled) { MessageBox.Show("Bereits deaktiviert."); return; }
        var (success, msg) = StartupManager.Disable(entry);
        MessageBox.Show(msg, "Autostart", MessageBoxButtons.OK,
            success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        // Reloading shows the new state and replaces the stale entry objects.
        LoadStartupList();
    }

    private void OnEnableStartup(object? sender, EventArgs e)
    {
        // Same flow as OnDisableStartup with the opposite guard.
        if (lvStartup.SelectedItems.Count == 0) return;
        var entry = (StartupEntry)lvStartup.SelectedItems[0].Tag!;
        if (entry.IsEnabled) { MessageBox.Show("Bereits aktiviert."); return; }
        var (success, msg) = StartupManager.Enable(entry);
        MessageBox.Show(msg, "Autostart", MessageBoxButtons.OK,
            success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        // Reloads the list for the same reason as after disabling.
        LoadStartupList();
    }

    // =========================================================================
    // Netzwerk

    private async void OnPingAll(object? sender, EventArgs e)
    {
        // The grid is cleared so rows from an earlier run don't mix with the new ones.
        btnPingAll.Enabled = false;
        btnPingAll.Text = "Pinge...";
        lblPingInfo.Text = "Teste Server...";
        dgvPing.Rows.Clear();

        // The Progress object captures the UI synchronization context here, so AddPingResult runs
        // on the UI thread for each result as it arrives.
        var progress = new Progress<PingResult>(AddPingResult);

        // Rows appear one by one while this runs; the button stays disabled until every server has
        // answered or failed.
        await NetworkTester.PingAllAsync(progress);

        // Shows the local time the run finished.
        lblPingInfo.Text = $"Fertig — {DateTime.Now:HH:mm:ss}";
        btnPingAll.Enabled = true;
        btnPingAll.Text = "▶  Alle Server pingen";
    }

    // =========================================================================
    // Treiber

    private async void OnScanDrivers(object? sender, EventArgs e)
    {
        // Scanning may take seconds, hence the disabled button and the waiting text.
        btnScanDrivers.Enabled = false;
        btnScanDrivers.Text = "Scanne...";
        lblDriverStatus.Text = "Treiber werden gelesen — bitte warten...";
        dgvDrivers.Rows.Clear();

        // Reads _onlyCritical once at the start; toggling the filter during a scan affects only
        // the next scan.
        var drivers = await Task.Run(() => DriverChecker.GetDrivers(_onlyCritical));
        // Keeps the unfiltered result so the ghost filter can work without scanning again.
        _lastScan   = drivers;
        // A new scan always shows the full list, so ghost mode and its button highlight are reset.
        _ghostMode  = false;
        UpdateGhostButton();

        PopulateDriverGrid(drivers);

        btnScanDrivers.Enabled = true;
        btnScanDrivers.Text    = "Treiber scannen";
    }

    private void OnToggleGhostFilter(object? sender, EventArgs e)
    {
        // Ghost mode needs a previous scan result to filter.
        if (_lastScan.Count == 0)
        {
            MessageBox.Show("Bitte zuerst 'Treiber scannen' klicken.", "Hinweis",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _ghostMode = !_ghostMode;
        UpdateGhostButton();
        // Disabled on every toggle; the grid's selection handler enables it again only in ghost
        // mode.
        btnUninstallDrv.Enabled = false;

        if (_ghostMode)
        {
            // Devices whose IsPresent is false count as ghost drivers.
            var ghosts = _lastScan.FindAll(d => !d.IsPresent);
            if (ghosts.Count == 0)
            {
                lblDriverStatus.Text = "Keine Geist-Treiber gefunden — dein System ist sauber!";
                lblDriverStatus.ForeColor = Color.FromArgb(80, 230, 120);
                // With no ghosts the grid is emptied but ghost mode stays on; the next toggle
                // brings back the full list.
                dgvDrivers.Rows.Clear();
                return;
            }
            PopulateDriverGrid(ghosts, ghostMode: true);
        }
        else
        {
            // Leaving ghost mode shows the stored scan again.
            PopulateDriverGrid(_lastScan);
        }
    }

    private void UpdateGhostButton()
    {
        // The border always keeps the purple accent; only the fill and text colours show the mode.
        var accent = Color.FromArgb(180, 80, 200);
        var dark   = Color.FromArgb(30, 30, 50);
        var muted  = Color.FromArgb(120, 120, 160);
        btnShowGhost.BackColor = _ghostMode ? accent : dark;
        btnShowGhost.ForeColor = _ghostMode ? Color.White : muted;
        btnShowGhost.FlatAppearance.BorderColor = accent;
    }

    private async void OnUninstallSelected(object? sender, EventArgs e)
    {
        // Acts on all selected rows, not just the first.
        if (dgvDrivers.SelectedRows.Count == 0) return;

        var toRemove = new List<DriverInfo>();
        // Rows whose Tag holds no DriverInfo are skipped.
        foreach (DataGridViewRow row in dgvDrivers.SelectedRows)
            if (row.Tag is DriverInfo d) toRemove.Add(d);

        if (toRemove.Count == 0) return;

        // Names are joined with a bullet prefix; the message text supplies the bullet for the
        // first name.
        string names = string.Join("\n• ", toRemove.ConvertAll(d => d.Name));
        var confirm  = MessageBox.Show(
            $"Folgende Treiber werden dauerhaft deinstalliert:\n\n• {names}\n\nFortfahren?",
            "Treiber deinstallieren",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        // Nothing is removed unless the user confirms.
        if (confirm != DialogResult.Yes) return;

        // The scan button is disabled too, so a rescan cannot rebuild the grid while uninstalling
        // runs.
        btnUninstallDrv.Enabled = false;
        btnScanDrivers.Enabled  = false;
        lblDriverStatus.Text    = "Deinstalliere...";
        lblDriverStatus.ForeColor = Color.FromArgb(120, 120, 160);

        // Drivers are uninstalled one after another on a pool thread, and each outcome becomes one
        // ✓ or ✗ line.
        var results = await Task.Run(() =>
        {
            var sb = new System.Text.StringBuilder();
            foreach (var d in toRemove)
            {
                var (ok, msg) = DriverChecker.Uninstall(d);
                sb.AppendLine($"{(ok ? "✓" : "✗")} {d.Name}: {msg}");
            }
            return sb.ToString();
        });

        // The label turns green whatever the single results were; the rescan below then replaces
        // it.
        lblDriverStatus.ForeColor = Color.FromArgb(80, 230, 120);
        MessageBox.Show(results, "Ergebnis", MessageBoxButtons.OK, MessageBoxIcon.Information);

        btnScanDrivers.Enabled = true;
        // The rescan resets ghost mode and shows the full list. OnScanDrivers is async void, so
        // this call does not wait for it.
        OnScanDrivers(null, EventArgs.Empty); // neu scannen
    }

    private void OnToggleCriticalFilter(object? sender, EventArgs e)
    {
        // The flag applies at the next GetDrivers call. When the grid already has rows a rescan
        // starts at once; otherwise the flag is only stored.
        _onlyCritical = !_onlyCritical;
        var accent = Color.FromArgb(0, 200, 100);
        var muted  = Color.FromArgb(120, 120, 160);
        var dark   = Color.FromArgb(30, 30, 50);
        // When on, the button fills with the accent colour; when off, it goes back to the dark
        // style.
        btnOnlyCritical.BackColor                    = _onlyCritical ? accent : dark;
        btnOnlyCritical.ForeColor                    = _onlyCritical ? Color.White : muted;
        btnOnlyCritical.FlatAppearance.BorderColor   = _onlyCritical ? accent : muted;

        // Neu scannen, falls bereits Treiber angezeigt werden
        if (dgvDrivers.Rows.Count > 0) OnScanDrivers(null, EventArgs.Empty);
    }

    private async void OnScanPnp(object? sender, EventArgs e)
    {
        btnScanPnp.Enabled  = false;
        btnScanPnp.Text     = "Scanne...";
        lblDriverStatus.Text = "pnputil scannt alle Geräte...";

        // ScanWithPnpUtil runs on a pool thread; its message goes to the status label, green or
        // red by success.
        var (success, msg) = await Task.Run(DriverChecker.ScanWithPnpUtil);

        lblDriverStatus.Text = msg;
        lblDriverStatus.ForeColor = success
            ? Color.FromArgb(80, 230, 120)
            : Color.FromArgb(255, 80, 80);
        btnScanPnp.Enabled = true;
        btnScanPnp.Text    = "Alle Geräte scannen";
    }

    private void PopulateDriverGrid(List<DriverInfo> drivers, bool updateMode = false, bool ghostMode = false)
    {
        // Every view (full, ghost, update) rebuilds the grid from scratch.
        dgvDrivers.Rows.Clear();
        foreach (var d in drivers)
        {
            // Status precedence is update mode, then ghost mode, then date. A normal driver dated
            // 3 May 2021 shows "Installiert: 03.05.2021", and one without a date shows "–".
            string status = updateMode ? "Update verfügbar"
                          : ghostMode  ? "Nicht angeschlossen"
                          : d.Date is null ? "–"
                          : $"Installiert: {d.Date.Value:dd.MM.yyyy}";

            // The date column repeats the date in the same dd.MM.yyyy form.
            int i = dgvDrivers.Rows.Add(
                d.Name,
                d.DeviceClass,
                d.Version,
                d.Date?.ToString("dd.MM.yyyy") ?? "–",
                status
            );
            var row = dgvDrivers.Rows[i];
            // OnUninstallSelected reads the DriverInfo back from this Tag.
            row.Tag = d;

            // Background precedence matches the status text: amber for updates, purple for ghosts,
            // blue for critical devices, neutral for the rest.
            Color bg = updateMode ? Color.FromArgb(65, 45, 0)
                     : ghostMode  ? Color.FromArgb(55, 25, 60)
                     : d.IsCritical ? Color.FromArgb(0, 40, 70)
                     : Color.FromArgb(28, 28, 45);

            Color fg = updateMode ? Color.FromArgb(255, 200, 60)
                     : ghostMode  ? Color.FromArgb(200, 120, 230)
                     : d.IsCritical ? Color.FromArgb(100, 180, 255)
                     : Color.FromArgb(220, 220, 240);

            row.DefaultCellStyle.BackColor          = bg;
            row.DefaultCellStyle.ForeColor          = Color.FromArgb(220, 220, 240);
            // Selection is the row colour raised by 20 per channel, capped at 255; critical blue
            // (0,40,70) becomes (20,60,90).
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(
                Math.Min(bg.R + 20, 255), Math.Min(bg.G + 20, 255), Math.Min(bg.B + 20, 255));
            row.Cells["drvStatus"].Style.ForeColor  = fg;
            row.Cells["drvStatus"].Style.Font       = new Font("Segoe UI", 9f, FontStyle.Bold);
        }
        // The status line reports the row count in the wording of the current mode.
        if (updateMode)
        {
            lblDriverStatus.Text = $"{drivers.Count} Treiber mit verfügbaren Updates";
            lblDriverStatus.ForeColor = Color.FromArgb(255, 200, 60);
        }
        else if (ghostMode)
        {
            lblDriverStatus.Text = $"{drivers.Count} Geist-Treiber gefunden — Zeile auswählen und 'Deinstallieren' klicken";
            lblDriverStatus.ForeColor = Color.FromArgb(200, 120, 230);
        }
        else
        {
            lblDriverStatus.Text = $"{drivers.Count} Treiber gefunden";
            lblDriverStatus.ForeColor = Color.FromArgb(120, 120, 160);
        }
    }

    private void CrossReferenceAndShowUpdates(List<WuDriverUpdate> wuUpdates)
    {
        // Reads the installed drivers again, synchronously on the UI thread and without the
        // critical filter, rather than using _lastScan.
        var installed = DriverChecker.GetDrivers(false);
        var matched   = new List<DriverInfo>();

        foreach (var wu in wuUpdates)
        {
            var best = FindBestMatch(wu, installed);
            // The reference check keeps one installed driver from being listed twice when several
            // updates match it.
            if (best != null && !matched.Contains(best))
                matched.Add(best);
        }

        // The driver grid switches to update mode only if at least one installed driver was
        // matched.
        if (matched.Count > 0)
        {
            PopulateDriverGrid(matched, updateMode: true);
        }
        else
        {
            // With no match the driver grid is emptied and says so, while the update grid below
            // keeps its rows.
            dgvDrivers.Rows.Clear();
            lblDriverStatus.Text = "Installierte Treiber konnten nicht zugeordnet werden.";
            lblDriverStatus.ForeColor = Color.FromArgb(120, 120, 160);
        }
    }

    private static DriverInfo? FindBestMatch(WuDriverUpdate wu, List<DriverInfo> installed)
    {
        // Both sides are lowercased invariantly, so matching ignores case.
        string wuTitle = wu.Title.ToLowerInvariant();
        string wuProv  = wu.Provider.ToLowerInvariant();
        DriverInfo? best = null;
        int bestScore = 0;

        foreach (var d in installed)
        {
            string name = d.Name.ToLowerInvariant();
            string mfr  = d.Manufacturer.ToLowerInvariant();
            // Scoring: the device name inside the title gives 5 (names of 8+ characters), else the
            // title inside the name gives 4, the provider inside the manufacturer adds 2 and
            // inside the name adds 1 (providers of 4+ characters). The provider alone reaches at
            // most 3.
            int score   = 0;

            // Gerätename tokens in WU-Titel
            if (name.Length >= 8 && wuTitle.Contains(name)) score += 5;
            else if (wuTitle.Length >= 8 && name.Contains(wuTitle)) score += 4;

            // Hersteller-Übereinstimmung
            if (wuProv.Length >= 4 && mfr.Contains(wuProv)) score += 2;
            // Name length 8 and provider length 4 are the minimums above; shorter strings never
            // score on that rule.
            if (wuProv.Length >= 4 && name.Contains(wuProv)) score += 1;

            // The strict comparison keeps the earliest driver among equal scores.
            if (score > bestScore) { bestScore = score; best = d; }
        }

        // A threshold of 4 requires a name and title containment. For example, name "usb audio
        // device" inside title "usb audio device driver" scores 5, while a manufacturer and name
        // match with no name-title containment scores only 3 and returns null.
        return bestScore >= 4 ? best : null;
    }

    private async void OnSearchDriverUpdates(object? sender, EventArgs e)
    {
        // Both buttons stay off while searching; installing is enabled again only when updates are
        // found.
        btnSearchUpdates.Enabled = false;
        btnInstallUpdates.Enabled = false;
        dgvDriverUpdates.Rows.Clear();
        // Emptying the list keeps OnUpdateSelectionChanged from enabling installing during the
        // search.
        _wuUpdates.Clear();
        pbDriverInstall.Visible = true;
        lblUpdateStatus.ForeColor = Color.FromArgb(120, 120, 160);

        // The form may close while searching, so each progress message checks IsDisposed first.
        var (updates, err) = await DriverUpdater.SearchAsync(
            new Progress<string>(msg => { if (!IsDisposed) lblUpdateStatus.Text = msg; }));

        pbDriverInstall.Visible = false;
        btnSearchUpdates.Enabled = true;

        // An empty error string means success; any other text is shown in red and stops here.
        if (err != "")
        {
            lblUpdateStatus.Text = err;
            lblUpdateStatus.ForeColor = Color.FromArgb(255, 80, 80);
            return;
        }

        if (updates.Count == 0)
        {
            lblUpdateStatus.Text = "Alle Treiber sind aktuell — keine Updates verfügbar.";
            lblUpdateStatus.ForeColor = Color.FromArgb(80, 230, 120);
            return;
        }

        // Kept for the check-state gating in OnUpdateSelectionChanged.
        _wuUpdates = updates;
        foreach (var u in updates)
        {
            // Each row starts checked (true in the checkbox column), which is why the install
            // button is enabled right below.
            int i = dgvDriverUpdates.Rows.Add(true, u.Title, u.Provider, u.DriverDate, u.SizeText);
            // OnInstallDriverUpdates collects the checked rows' WuDriverUpdate objects from this
            // Tag.
            dgvDriverUpdates.Rows[i].Tag = u;
        }

        lblUpdateStatus.Text = $"{updates.Count} Update(s) verfügbar — Häkchen setzen und 'Auswahl installieren' klicken.";
        lblUpdateStatus.ForeColor = Color.FromArgb(255, 200, 60);
        btnInstallUpdates.Enabled = true;

        // Also replaces the driver grid above with the installed drivers matched to these updates.
        CrossReferenceAndShowUpdates(updates);
    }

    private async void OnInstallDriverUpdates(object? sender, EventArgs e)
    {
        var selected = new List<WuDriverUpdate>();
        foreach (DataGridViewRow row in dgvDriverUpdates.Rows)
        {
            // The `is true` pattern skips unchecked cells and cells whose value is null.
            if (row.Tag is WuDriverUpdate u && row.Cells["updSel"].Value is true)
                selected.Add(u);
        }

        // Every checkbox can be cleared by hand, so an empty selection is caught here.
        if (selected.Count == 0)
        {
            MessageBox.Show("Kein Update ausgewählt — bitte mindestens eine Checkbox anhaken.",
                "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Both driver-update buttons stay off during installation; only the search button returns
        // afterwards.
        btnInstallUpdates.Enabled = false;
        btnSearchUpdates.Enabled  = false;
        pbDriverInstall.Visible   = true;
        lblUpdateStatus.ForeColor = Color.FromArgb(120, 120, 160);

        var progress = new Progress<string>(msg =>
        {
            if (!IsDisposed) lblUpdateStatus.Text = msg;
        });

        // ok and fail are counts; msg is the summary line shown both in the label and in the
        // dialog.
        var (ok, fail, msg) = await DriverUpdater.InstallAsync(selected, progress);

        pbDriverInstall.Visible   = false;
        btnSearchUpdates.Enabled  = true;

        // Green when something was installed and nothing failed, red for any failure, amber when
        // neither count went up (for example 0 and 0).
        var installOk = ok > 0 && fail == 0;
        lblUpdateStatus.Text      = msg;
        lblUpdateStatus.ForeColor = installOk
            ? Color.FromArgb(80, 230, 120)
            : fail > 0 ? Color.FromArgb(255, 80, 80) : Color.FromArgb(255, 200, 60);

        // The restart prompt depends on the summary text containing "Neustart".
        if (msg.Contains("Neustart"))
        {
            var restart = MessageBox.Show(msg + "\n\nJetzt neu starten?",
                "Neustart erforderlich", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            // shutdown /r /t 10 restarts Windows after 10 seconds and shows the /c text as the
            // reason.
            if (restart == DialogResult.Yes)
                Process.Start("shutdown", "/r /t 10 /c \"Neustart nach Treiber-Update\"");
        }
        else
        {
            // The dialog icon is informational when at least one update installed, otherwise a
            // warning.
            MessageBox.Show(msg, "Installation abgeschlossen",
                MessageBoxButtons.OK, ok > 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        // Grid aktualisieren um Status zu reflektieren
        if (ok > 0) OnScanDrivers(null, EventArgs.Empty);
    }

    /// <summary>
    /// Reacts only to edits in the checkbox column; other columns are read-only.
    /// </summary>
    private void OnUpdateSelectionChanged(object? sender, DataGridViewCellEventArgs e)
    {
        // Enable install button if any row is checked
        if (e.ColumnIndex == dgvDriverUpdates.Columns["updSel"]?.Index)
        {
            // Stops scanning rows at the first checked box.
            bool anyChecked = false;
            foreach (DataGridViewRow r in dgvDriverUpdates.Rows)
            {
                if (r.Cells["updSel"].Value is true) { anyChecked = true; break; }
            }
            // Also needs a stored update list, so leftover rows cannot enable installing during or
            // after a failed search.
            btnInstallUpdates.Enabled = anyChecked && _wuUpdates.Count > 0;
        }
    }

    // =========================================================================
    // Overlay

    private void OnToggleOverlay(object? sender, EventArgs e)
    {
        // Closing a modeless form disposes it, so an overlay the user closed itself counts as gone
        // and a new one is created.
        if (_overlay == null || _overlay.IsDisposed)
        {
            _overlay = new OverlayForm();
            // Resets the sidebar button however the overlay closes, including from the overlay's
            // own window.
            _overlay.FormClosed += (_, _) =>
            {
                btnNavOverlay.Text      = "FPS Overlay  ▶";
                btnNavOverlay.ForeColor = Color.FromArgb(255, 200, 60);
            };
            _overlay.Show();
            btnNavOverlay.Text      = "FPS Overlay  ◼";
            btnNavOverlay.ForeColor = Color.FromArgb(80, 230, 120);
        }
        else
        {
            // Close also raises the FormClosed handler above, which sets the same text and colour.
            _overlay.Close();
            btnNavOverlay.Text      = "FPS Overlay  ▶";
            btnNavOverlay.ForeColor = Color.FromArgb(255, 200, 60);
        }
    }

    // =========================================================================
    // Hardware

    private async void OnRefreshHardware(object? sender, EventArgs e)
    {
        btnRefreshHw.Enabled = false;
        btnRefreshHw.Text    = "Lade...";
        lblHwStatus.Text     = "Lese Systeminformationen...";
        // Cleared before loading so old values are not shown while the read runs.
        dgvHardware.Rows.Clear();

        // SystemInfoReader.Read runs on a pool thread and returns all sections at once.
        var info = await Task.Run(SystemInfoReader.Read);
        // Cleared again right before filling so only this result's rows are shown.
        dgvHardware.Rows.Clear();

        // OS
        Section("Betriebssystem");
        // Row skips empty values and "–", so missing fields add no row while each Section header
        // is still added.
        Row("Name",           info.OsName);
        Row("Version / Build",info.OsBuild);
        Row("Architektur",    info.OsArch);
        Row("Installiert am", info.OsInstall);

        // Mainboard
        Section("Mainboard");
        Row("Hersteller", info.BoardMaker);
        Row("Modell",     info.BoardModel);
        Row("Version",    info.BoardVersion);

        // BIOS
        Section("BIOS");
        Row("Hersteller", info.BiosVendor);
        Row("Version",    info.BiosVersion);
        Row("Datum",      info.BiosDate);

        // CPU
        Section("CPU");
        Row("Modell",              info.CpuName);
        // The concatenation is never blank, so this row always appears, even when both counts are
        // empty.
        Row("Kerne / Threads",     info.CpuCores + " Kerne / " + info.CpuThreads + " Threads");
        Row("Maximaler Takt",      info.CpuSpeed);
        Row("Sockel",              info.CpuSocket);
        Row("Virtualisierung",     info.CpuVirt);

        // GPUs
        for (int i = 0; i < info.Gpus.Count; i++)
        {
            var gpu = info.Gpus[i];
            // Numbers GPUs only when there are several: two cards give "GPU 1" and "GPU 2".
            Section(info.Gpus.Count > 1 ? $"GPU {i + 1}" : "GPU");
            Row("Modell",          gpu.Name);
            Row("VRAM",            gpu.Vram);
            Row("Treiber-Version", gpu.Driver);
        }

        // RAM
        Section("RAM");
        Row("Gesamt", info.RamTotal);
        // Trim removes outer spaces when size or type is empty, while the double spaces between
        // filled parts remain.
        foreach (var slot in info.RamSlots)
            Row("Slot " + slot.Slot, $"{slot.Size}  {slot.Speed}  {slot.Type}".Trim());

        // Datenträger
        Section("Speicher");
        foreach (var disk in info.Disks)
            Row(disk.Model, disk.Size + "   " + disk.Interface);

        // APIs
        Section("APIs");
        Row("DirectX", info.DirectXVersion);
        Row("Vulkan",  info.VulkanInfo);

        lblHwStatus.Text      = $"{DateTime.Now:HH:mm:ss} — Systeminformationen geladen";
        lblHwStatus.ForeColor = Color.FromArgb(80, 230, 120);
        btnRefreshHw.Enabled  = true;
        btnRefreshHw.Text     = "Aktualisieren";

        // Local functions may be declared after their use in C#; both add rows to dgvHardware.
        void Section(string title)
        {
            int i = dgvHardware.Rows.Add("── " + title + " ──", "");
            var row = dgvHardware.Rows[i];
            row.DefaultCellStyle.BackColor          = Color.FromArgb(35, 35, 58);
            row.DefaultCellStyle.ForeColor          = Color.FromArgb(0, 200, 100);
            row.DefaultCellStyle.Font               = new Font("Segoe UI", 8.5f, FontStyle.Bold);
            // Selection colour equals the row colour, so header rows don't change look when
            // selected.
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(35, 35, 58);
        }

        void Row(string prop, string val)
        {
            // A value that is blank or exactly "–" adds no row.
            if (string.IsNullOrWhiteSpace(val) || val == "–") return;
            dgvHardware.Rows.Add(prop, val);
        }
    }

    // =========================================================================
    // Speedtest

    private async void OnSpeedTest(object? sender, EventArgs e)
    {
        // Disposes the previous source before creating the one the stop button cancels.
        _speedCts?.Dispose();
        _speedCts = new CancellationTokenSource();

        btnSpeedTest.Enabled = false;
        btnSpeedStop.Visible = true;
        pbSpeed.Visible      = true;
        lblSpeedDown.Text    = "– Mbps";
        lblSpeedUp.Text      = "– Mbps";
        lblSpeedPing.Text    = "– ms";
        lblSpeedStatus.ForeColor = Color.FromArgb(120, 120, 160);

        // Partial speeds replace the labels only when positive, so 0 Mbps samples leave the last
        // shown value.
        var progress = new Progress<SpeedProgress>(p =>
        {
            if (IsDisposed) return;
            lblSpeedStatus.Text = p.Label;
            if (p.Phase == "Download" && p.CurrentMbps > 0)
                lblSpeedDown.Text = $"{p.CurrentMbps:F1} Mbps";
            if (p.Phase == "Upload" && p.CurrentMbps > 0)
                lblSpeedUp.Text = $"{p.CurrentMbps:F1} Mbps";
        });

        SpeedResult result;
        try
        {
            // Cancelling through the stop button ends here as OperationCanceledException.
            result = await SpeedTester.RunAsync(progress, _speedCts.Token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled run resets the controls and keeps whatever partial values were already
            // shown.
            lblSpeedStatus.Text = "Abgebrochen.";
            lblSpeedStatus.ForeColor = Color.FromArgb(255, 200, 60);
            btnSpeedTest.Enabled = true;
            btnSpeedStop.Visible = false;
            pbSpeed.Visible      = false;
            return;
        }

        pbSpeed.Visible      = false;
        btnSpeedStop.Visible = false;
        btnSpeedTest.Enabled = true;

        // Ergebnisse anzeigen
        if (result.LatencyMs >= 0) lblSpeedPing.Text = $"{result.LatencyMs:F0} ms";
        // Negative values mean a phase produced no measurement, and those labels keep "–" from the
        // reset above.
        if (result.DownloadMbps >= 0) lblSpeedDown.Text = $"{result.DownloadMbps:F1} Mbps";
        if (result.UploadMbps >= 0)   lblSpeedUp.Text   = $"{result.UploadMbps:F1} Mbps";

        // An empty Error marks success; otherwise the error replaces the status text in red.
        if (result.Error != "")
        {
            lblSpeedStatus.Text      = result.Error;
            lblSpeedStatus.ForeColor = Color.FromArgb(255, 80, 80);
        }
        else
        {
            lblSpeedStatus.Text      = $"Fertig — {DateTime.Now:HH:mm:ss}";
            lblSpeedStatus.ForeColor = Color.FromArgb(80, 230, 120);
        }
    }

    // =========================================================================
    // Logo background removal (flood fill from corners, tolerance-based)

    internal static Bitmap RemoveBackground(Bitmap src, int tolerance = 40)
    {
        // Copies into 32-bit ARGB so transparent pixels can be stored whatever the source format
        // is.
        var result = new Bitmap(src.Width, src.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var gfx = Graphics.FromImage(result)) gfx.DrawImage(src, 0, 0);

        // Sample background color from top-left corner
        Color bg = result.GetPixel(0, 0);

        // Each pixel is marked when queued, so it is queued and tested at most once.
        var visited = new bool[result.Width, result.Height];
        var queue   = new Queue<(int, int)>();

        // Queues a corner only if it is not already marked, which matters for images one pixel
        // wide or high.
        void Seed(int x, int y)
        {
            if (!visited[x, y]) { visited[x, y] = true; queue.Enqueue((x, y)); }
        }

        // Each corner is seeded, but all are compared with the top-left colour, so a corner of
        // another colour stops at once.
        Seed(0, 0);
        Seed(result.Width - 1, 0);
        Seed(0, result.Height - 1);
        Seed(result.Width - 1, result.Height - 1);

        while (queue.Count > 0)
        {
            var (x, y) = queue.Dequeue();
            Color px = result.GetPixel(x, y);
            // Pixels further than tolerance from the background stay opaque and do not spread the
            // fill, so they form the border of the removed area.
            if (ColorDist(px, bg) > tolerance) continue;
            // Only pixels connected to a corner through in-tolerance pixels turn transparent;
            // background-coloured areas enclosed by the logo stay.
            result.SetPixel(x, y, Color.Transparent);

            // Spreads to the four direct neighbours only, not diagonals.
            if (x > 0 && !visited[x-1, y])                 { visited[x-1, y] = true;  queue.Enqueue((x-1, y)); }
            if (x < result.Width-1 && !visited[x+1, y])    { visited[x+1, y] = true;  queue.Enqueue((x+1, y)); }
            if (y > 0 && !visited[x, y-1])                 { visited[x, y-1] = true;  queue.Enqueue((x, y-1)); }
            if (y < result.Height-1 && !visited[x, y+1])   { visited[x, y+1] = true;  queue.Enqueue((x, y+1)); }
        }
        // The caller owns the returned bitmap; the Designer shows it as the sidebar logo.
        return result;
    }

    private static double ColorDist(Color a, Color b)
    {
        // Euclidean RGB distance that ignores alpha. Against white, (230,230,230) gives √(3·625) ≈
        // 43.3 and stays with tolerance 40, while (240,240,240) gives √675 ≈ 26.0 and is cleared.
        double dr = a.R - b.R, dg = a.G - b.G, db = a.B - b.B;
        return Math.Sqrt(dr*dr + dg*dg + db*db);
    }

    private void OnPaintTempGraph(object? sender, PaintEventArgs e)
    {
        var g  = e.Graphics;
        int  w = pnlTempGraph.Width;
        int  h = pnlTempGraph.Height;
        // A 36-pixel margin at the top, bottom and left; the left strip holds the degree labels.
        int  pad = 36;

        using var back = new SolidBrush(Color.FromArgb(22, 22, 38));
        // Fills the whole panel first, since each paint draws from scratch.
        g.FillRectangle(back, 0, 0, w, h);

        using var gridPen = new Pen(Color.FromArgb(40, 40, 65));
        using var font    = new Font("Segoe UI", 7f);
        using var gray    = new SolidBrush(Color.FromArgb(80, 80, 120));

        foreach (int val in new[] { 25, 50, 75, 100 })
        {
            // Maps 0–100 °C onto the plot height. With h = 160 the plot is 88 px high, so 100°
            // sits at y = 36 and 25° at 36 + 0.75 · 88 = 102.
            int gy = pad + (int)((100 - val) / 100f * (h - 2 * pad));
            g.DrawLine(gridPen, pad, gy, w - 8, gy);
            // The label sits 7 px above the grid line so its text is roughly centred on it.
            g.DrawString($"{val}°", font, gray, 2, gy - 7);
        }

        // GPU is drawn after CPU, so its line lies on top where the two cross.
        DrawTempLine(g, _cpuTemps, w, h, pad, Color.FromArgb(80, 160, 255), "CPU");
        DrawTempLine(g, _gpuTemps, w, h, pad, Color.FromArgb(255, 140, 60),  "GPU");
    }

    private static void DrawTempLine(Graphics g, System.Collections.Concurrent.ConcurrentQueue<float> data,
        int w, int h, int pad, Color color, string label)
    {
        // Works on a snapshot so the queue can change without affecting this paint.
        var arr = data.ToArray();
        // A line needs at least two samples; with fewer, nothing, including the label, is drawn.
        if (arr.Length < 2) return;

        // Width is split into TempHistoryMax - 1 steps; for w = 860 that is 816 / 59 ≈ 13.8 px per
        // sample.
        float xStep = (w - pad - 8) / (float)(TempHistoryMax - 1);
        using var pen = new Pen(color, 2);

        for (int i = 1; i < arr.Length; i++)
        {
            // Samples are right-aligned so the newest is always in the last slot. With 10 samples,
            // the first segment starts at slot 50 and the last ends at slot 59.
            int x1 = pad + (int)((TempHistoryMax - arr.Length + i - 1) * xStep);
            int x2 = pad + (int)((TempHistoryMax - arr.Length + i    ) * xStep);
            // Values are clamped to 0–100 before mapping, so readings above 100° stay at the top
            // edge and missing readings (0) lie on the bottom.
            int y1 = pad + (int)((100f - Math.Min(Math.Max(arr[i-1], 0), 100)) / 100f * (h - 2 * pad));
            int y2 = pad + (int)((100f - Math.Min(Math.Max(arr[i  ], 0), 100)) / 100f * (h - 2 * pad));
            g.DrawLine(pen, x1, y1, x2, y2);
        }

        // Current value label
        if (arr.Length > 0)
        {
            // The label goes just right of the newest point and 10 px above it; the clamps below
            // keep it inside the panel.
            int lx = pad + (int)((TempHistoryMax - 1) * xStep) + 2;
            int ly = pad + (int)((100f - Math.Min(Math.Max(arr[^1], 0), 100)) / 100f * (h - 2 * pad)) - 10;
            using var cf = new Font("Segoe UI", 7.5f, FontStyle.Bold);
            using var cb = new SolidBrush(color);
            g.DrawString($"{label} {arr[^1]:F0}°C", cf, cb, Math.Min(lx, w - 60), Math.Max(2, Math.Min(h - 14, ly)));
        }
    }

    // =========================================================================
    // DPC Measure

    private async void OnMeasureDpc(object? sender, EventArgs e)
    {
        btnMeasureDpc.Enabled = false;
        pbDpc.Visible         = true;
        lblDpcResult.ForeColor = Color.FromArgb(120, 120, 160);

        // The measurement runs asynchronously; progress messages go to the result label unless the
        // form is already disposed.
        var result = await DpcChecker.MeasureAsync(
            new Progress<string>(msg => { if (!IsDisposed) lblDpcResult.Text = msg; }));

        pbDpc.Visible         = false;
        btnMeasureDpc.Enabled = true;

        // A non-empty Error replaces the result in red and skips the rating.
        if (result.Error != "")
        {
            lblDpcResult.Text      = result.Error;
            lblDpcResult.ForeColor = Color.FromArgb(255, 80, 80);
            return;
        }

        // Below 2 % is green, below 5 % amber, anything else red; an average of 3.4 % is amber.
        bool good = result.AveragePercent < 2.0;
        lblDpcResult.ForeColor = good ? Color.FromArgb(80, 230, 120)
                               : result.AveragePercent < 5.0 ? Color.FromArgb(255, 200, 60)
                               : Color.FromArgb(255, 80, 80);

        string lines = $"Durchschnitt: {result.AveragePercent:F2}%   Max: {result.MaxPercent:F2}%   Bewertung: {result.Rating}";
        // Advice goes on a second line, and the AutoSize label grows to fit.
        if (result.Advice != "") lines += "\n" + result.Advice;
        lblDpcResult.Text = lines;
    }

    // =========================================================================
    // DNS

    private void LoadDnsAdapters()
    {
        cmbAdapters.Items.Clear();
        var adapters = DnsOptimizer.GetAdapters();
        // The combo box holds the NetworkAdapter objects and shows their ToString text; the DNS
        // handlers read them back through SelectedItem.
        foreach (var a in adapters)
            cmbAdapters.Items.Add(a);
        // Selects the first adapter whenever any exist, so a reload after applying or resetting
        // DNS also moves the selection back to index 0.
        if (cmbAdapters.Items.Count > 0)
            cmbAdapters.SelectedIndex = 0;
    }

    private async void OnTestDns(object? sender, EventArgs e)
    {
        // Cancels a still-running earlier test before creating the new source.
        _dnsCts?.Cancel();
        _dnsCts = new CancellationTokenSource();

        btnTestDns.Enabled = false;
        dgvDns.Rows.Clear();
        lblDnsStatus.Text = "Teste DNS-Server...";
        lblDnsStatus.ForeColor = Color.FromArgb(120, 120, 160);

        // Created on the UI thread, so AddDnsResult runs there for each server as it is measured.
        var progress = new Progress<DnsResult>(r => AddDnsResult(r));

        await DnsOptimizer.TestAllAsync(progress, _dnsCts.Token);

        // The finished text also tells the user what to select to apply DNS.
        lblDnsStatus.Text = $"Fertig — {DateTime.Now:HH:mm:ss}  |  Zeile auswählen und Adapter wählen → 'DNS anwenden'";
        lblDnsStatus.ForeColor = Color.FromArgb(80, 230, 120);
        btnTestDns.Enabled = true;
    }

    private void AddDnsResult(DnsResult r)
    {
        // Progress callbacks can still arrive after the form has closed.
        if (IsDisposed) return;
        int i = dgvDns.Rows.Add(
            r.Server.Name, r.Server.Primary,
            r.LatencyMs >= 0 ? $"{r.LatencyMs} ms" : "–",
            r.Rating
        );
        var row = dgvDns.Rows[i];
        // OnApplyDns reads the server addresses back from this Tag.
        row.Tag = r;

        // 0–20 ms is green, 21–80 ms amber, and anything else, including negative values for no
        // answer, red.
        var (bg, fg) = r.LatencyMs switch
        {
            <= 20 and >= 0 => (Color.FromArgb(0, 55, 22), Color.FromArgb(80, 230, 120)),
            <= 80 and > 20 => (Color.FromArgb(55, 45, 0),  Color.FromArgb(255, 190, 60)),
            _              => (Color.FromArgb(60, 20, 20),  Color.FromArgb(200, 80, 80)),
        };

        row.DefaultCellStyle.BackColor = bg;
        row.DefaultCellStyle.ForeColor = Color.FromArgb(220, 220, 240);
        row.Cells["dnsMs"].Style.ForeColor = fg;
        row.Cells["dnsMs"].Style.Font      = new Font("Segoe UI", 9f, FontStyle.Bold);
    }

    private void OnApplyDns(object? sender, EventArgs e)
    {
        if (dgvDns.SelectedRows.Count == 0) return;
        // The as cast gives null when no adapter is selected, and the method then returns.
        var adapter = cmbAdapters.SelectedItem as NetworkAdapter;
        if (adapter == null) return;

        // Rows not added by AddDnsResult have no DnsResult and are ignored.
        var r = dgvDns.SelectedRows[0].Tag as DnsResult;
        if (r == null) return;

        var confirm = MessageBox.Show(
            $"DNS für '{adapter.Description}' auf {r.Server.Name} ({r.Server.Primary}) setzen?",
            "DNS ändern", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes) return;

        // The dialog shows the adapter's Description, but SetDns receives its Name.
        var (success, msg) = DnsOptimizer.SetDns(adapter.Name, r.Server.Primary, r.Server.Secondary);
        lblDnsStatus.Text = msg;
        lblDnsStatus.ForeColor = success
            ? Color.FromArgb(80, 230, 120) : Color.FromArgb(255, 80, 80);

        // Reloading refreshes the adapters' DNS data and selects the first adapter again.
        if (success) LoadDnsAdapters(); // refresh current DNS display
    }

    private void OnResetDns(object? sender, EventArgs e)
    {
        // The pattern match both tests for a selection and casts in one step.
        if (cmbAdapters.SelectedItem is not NetworkAdapter adapter) return;
        var confirm = MessageBox.Show(
            $"DNS für '{adapter.Description}' auf automatisch (DHCP) zurücksetzen?",
            "DNS zurücksetzen", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes) return;

        // Resetting needs only the adapter name, not a DNS row.
        var (success, msg) = DnsOptimizer.ResetDns(adapter.Name);
        lblDnsStatus.Text = msg;
        lblDnsStatus.ForeColor = success
            ? Color.FromArgb(80, 230, 120) : Color.FromArgb(255, 80, 80);
        if (success) LoadDnsAdapters();
    }

    // =========================================================================
    // Prozesse

    private async void OnScanProcesses(object? sender, EventArgs e)
    {
        btnScanProc.Enabled    = false;
        btnScanProc.Text       = "Messe CPU...";
        // Killing stays off until a row from the new list is selected.
        btnKillProc.Enabled    = false;
        lblProcStatus.Text     = "Lese Prozesse + messe CPU-Last (ca. 1 Sek.)...";
        lblProcStatus.ForeColor = Color.FromArgb(120, 120, 160);
        dgvProcesses.Rows.Clear();

        // The service measures CPU load over about a second, as the status text says.
        var procs = await ProcessManager.GetProcessesAsync();

        // Cleared again after the await so only this result's rows are shown.
        dgvProcesses.Rows.Clear();
        foreach (var p in procs)
        {
            // System status wins over the cleanup mark when both flags are set.
            string status = p.IsSystem ? "System"
                          : p.IsGamingKillable ? "Gaming-Cleanup"
                          : "Normal";

            // RAM and PID are passed as raw numbers, while CPU is formatted to one decimal.
            int i = dgvProcesses.Rows.Add(p.Name, p.RamMb, $"{p.CpuPercent:F1}", p.Pid, status);
            var row = dgvProcesses.Rows[i];
            row.Tag = p;

            // System and normal processes share the neutral background; only cleanup candidates
            // get amber.
            Color bg = p.IsSystem ? Color.FromArgb(28, 28, 45)
                     : p.IsGamingKillable ? Color.FromArgb(55, 38, 0)
                     : Color.FromArgb(28, 28, 45);
            Color fg = p.IsGamingKillable ? Color.FromArgb(255, 190, 60)
                     : Color.FromArgb(220, 220, 240);

            row.DefaultCellStyle.BackColor          = bg;
            row.DefaultCellStyle.ForeColor          = fg;
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(
                Math.Min(bg.R + 20, 255), Math.Min(bg.G + 20, 255), Math.Min(bg.B + 20, 255));
            row.Cells["procStatus"].Style.ForeColor = fg;
        }

        // The count matches the rows marked orange.
        int cleanCount = procs.FindAll(p => p.IsGamingKillable).Count;
        lblProcStatus.Text = $"{procs.Count} Prozesse — {cleanCount} für Gaming-Cleanup markiert (orange)";
        lblProcStatus.ForeColor = Color.FromArgb(120, 120, 160);
        btnScanProc.Enabled = true;
        btnScanProc.Text = "Aktualisieren";
    }

    private void OnKillProcess(object? sender, EventArgs e)
    {
        if (dgvProcesses.SelectedRows.Count == 0) return;
        // The Tag holds the ProcessInfo set during loading; rows without one are ignored.
        var proc = dgvProcesses.SelectedRows[0].Tag as ProcessInfo;
        if (proc == null) return;

        var confirm = MessageBox.Show(
            $"Prozess '{proc.Name}' (PID {proc.Pid}) beenden?",
            "Prozess beenden", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (confirm != DialogResult.Yes) return;

        // The process is ended by PID as read at load time.
        var (success, msg) = ProcessManager.KillProcess(proc.Pid);
        MessageBox.Show(msg, "Prozess beenden", MessageBoxButtons.OK,
            success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        // Reloads only after success; the call is not awaited.
        if (success) OnScanProcesses(null, EventArgs.Empty);
    }

    private void OnGamingCleanup(object? sender, EventArgs e)
    {
        // Cleanup always asks first, since it ends several programs at once.
        var confirm = MessageBox.Show(
            "Gaming-Cleanup beendet Browser, Spotify, OneDrive, Teams, Discord und andere Hintergrundprogramme.\n\nFortfahren?",
            "Gaming-Cleanup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes) return;

        // Runs synchronously on the UI thread and returns the names of the ended processes.
        var killed = ProcessManager.GamingCleanup();
        MessageBox.Show(
            killed.Count > 0
                ? $"{killed.Count} Prozess(e) beendet:\n• " + string.Join("\n• ", killed)
                : "Keine Gaming-Cleanup Prozesse gefunden.",
            "Gaming-Cleanup", MessageBoxButtons.OK, MessageBoxIcon.Information);

        // The list reloads even when nothing was ended.
        OnScanProcesses(null, EventArgs.Empty);
    }

    // =========================================================================
    // Dienste

    private async void OnLoadServices(object? sender, EventArgs e)
    {
        btnLoadServices.Enabled = false;
        btnLoadServices.Text    = "Lade...";
        lblSvcStatus.Text       = "Lese Dienste...";
        dgvServices.Rows.Clear();

        // GetServices runs on a pool thread.
        var svcs = await Task.Run(ServiceOptimizer.GetServices);

        foreach (var s in svcs)
        {
            int i = dgvServices.Rows.Add(s.DisplayName, s.State, s.StartMode, s.Recommendation);
            var row = dgvServices.Rows[i];
            row.Tag = s;

            // State is compared case-sensitively with "Running", while StartMode below ignores
            // case.
            bool running  = s.State == "Running";
            // A null StartMode counts as not disabled.
            bool disabled = s.StartMode?.Equals("Disabled", StringComparison.OrdinalIgnoreCase) ?? false;
            // Background precedence: critical blue, then disabled neutral, then running green,
            // else amber for stopped services that are not disabled.
            Color bg = s.IsCritical ? Color.FromArgb(0, 40, 70)
                     : disabled    ? Color.FromArgb(28, 28, 45)
                     : running     ? Color.FromArgb(0, 50, 22)
                     : Color.FromArgb(55, 35, 0);
            row.DefaultCellStyle.BackColor          = bg;
            row.DefaultCellStyle.ForeColor          = Color.FromArgb(220, 220, 240);
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(
                Math.Min(bg.R + 20, 255), Math.Min(bg.G + 20, 255), Math.Min(bg.B + 20, 255));

            // The state cell is green when running and amber for every other state.
            Color fg = running ? Color.FromArgb(80, 230, 120) : Color.FromArgb(255, 200, 60);
            row.Cells["svcState"].Style.ForeColor = fg;
            row.Cells["svcState"].Style.Font      = new Font("Segoe UI", 9f, FontStyle.Bold);
        }

        // Counts with the same "Running" comparison as the colours.
        int runningCount = svcs.FindAll(s => s.State == "Running").Count;
        lblSvcStatus.Text      = $"{svcs.Count} Dienste — {runningCount} laufen aktuell";
        lblSvcStatus.ForeColor = Color.FromArgb(120, 120, 160);
        btnLoadServices.Enabled = true;
        btnLoadServices.Text    = "Aktualisieren";
    }

    private async void OnServiceAction(string action)
    {
        if (dgvServices.SelectedRows.Count == 0) return;
        // Only rows loaded by OnLoadServices carry a GameServiceInfo Tag.
        if (dgvServices.SelectedRows[0].Tag is not GameServiceInfo svc) return;

        // Only stopping or disabling a critical service asks for confirmation; starting and
        // setting manual never do.
        if (svc.IsCritical && (action == "disable" || action == "stop"))
        {
            var confirm = MessageBox.Show(
                $"'{svc.DisplayName}' ist als kritisch markiert!\n{svc.Recommendation}\n\nTrotzdem fortfahren?",
                "Warnung", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes) return;
        }

        lblSvcStatus.Text = $"Führe '{action}' auf {svc.ServiceName} aus...";
        lblSvcStatus.ForeColor = Color.FromArgb(120, 120, 160);

        // "manual" becomes start mode "demand" and "disable" becomes "disabled"; the call runs on
        // a pool thread.
        var (success, msg) = await Task.Run(() => action switch
        {
            "start"   => ServiceOptimizer.Start(svc.ServiceName),
            "stop"    => ServiceOptimizer.Stop(svc.ServiceName),
            "manual"  => ServiceOptimizer.SetStartMode(svc.ServiceName, "demand"),
            "disable" => ServiceOptimizer.SetStartMode(svc.ServiceName, "disabled"),
            _         => (false, "Unbekannte Aktion"),
        });

        lblSvcStatus.Text      = msg;
        lblSvcStatus.ForeColor = success ? Color.FromArgb(80, 230, 120) : Color.FromArgb(255, 80, 80);
        // Reloads the list after success so state and start mode show the change.
        if (success) OnLoadServices(null, EventArgs.Empty);
    }

    // =========================================================================
    // Datenträger

    private async void OnScanDisks(object? sender, EventArgs e)
    {
        btnScanDisks.Enabled    = false;
        btnScanDisks.Text       = "Scanne...";
        lblDiskStatus.Text      = "Lese S.M.A.R.T. Daten...";
        lblDiskStatus.ForeColor = Color.FromArgb(120, 120, 160);
        // Cleared before the scan so old rows don't stay during it.
        dgvDisks.Rows.Clear();

        var disks = await Task.Run(DiskHealthChecker.GetDisks);

        foreach (var d in disks)
        {
            // Negative temperature, hours or sector counts mean no data and are shown as "–".
            string temp  = d.Temperature >= 0 ? $"{d.Temperature}°C" : "–";
            string hours = d.PowerOnHours >= 0 ? $"{d.PowerOnHours} h" : "–";
            string sec   = d.ReallocSectors < 0 ? "–" : d.ReallocSectors.ToString();

            // The health string goes into the grid as it is and also picks the row colour.
            int i = dgvDisks.Rows.Add(d.Model, d.SizeText, d.Interface, temp, hours, sec, d.Health);
            var row = dgvDisks.Rows[i];
            row.Tag = d;

            // Health is matched exactly against "Kritisch", "Warnung" and "Gut"; any other value
            // gets neutral grey.
            var (bg, fg) = d.Health switch
            {
                "Kritisch" => (Color.FromArgb(85, 12, 12),  Color.FromArgb(255, 90, 90)),
                "Warnung"  => (Color.FromArgb(65, 45, 0),   Color.FromArgb(255, 200, 60)),
                "Gut"      => (Color.FromArgb(0, 50, 22),   Color.FromArgb(80, 230, 120)),
                _          => (Color.FromArgb(28, 28, 45),  Color.FromArgb(120, 120, 160)),
            };

            row.DefaultCellStyle.BackColor          = bg;
            row.DefaultCellStyle.ForeColor          = Color.FromArgb(220, 220, 240);
            row.DefaultCellStyle.SelectionBackColor = Color.FromArgb(
                Math.Min(bg.R + 20, 255), Math.Min(bg.G + 20, 255), Math.Min(bg.B + 20, 255));
            row.Cells["diskHealth"].Style.ForeColor = fg;
            row.Cells["diskHealth"].Style.Font      = new Font("Segoe UI", 9f, FontStyle.Bold);
        }

        // Critical and warning disks both count toward the warning summary.
        int warnings = disks.FindAll(d => d.Health is "Kritisch" or "Warnung").Count;
        lblDiskStatus.Text = warnings > 0
            ? $"{disks.Count} Laufwerke — {warnings} mit Warnung/Problem!"
            : $"{disks.Count} Laufwerke — alle gesund";
        lblDiskStatus.ForeColor = warnings > 0
            ? Color.FromArgb(255, 200, 60) : Color.FromArgb(80, 230, 120);

        btnScanDisks.Enabled = true;
        btnScanDisks.Text    = "Aktualisieren";
    }

    // =========================================================================
    // Cleanup

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Stopping the timer first ensures no later tick reads the monitor after it is disposed.
        _sysTimer?.Stop();
        _hw?.Dispose();
        // Closes the overlay window along with the main form.
        _overlay?.Close();
        // Each token source is cancelled before disposal so a still-running test sees the
        // cancellation.
        _speedCts?.Cancel();
        _speedCts?.Dispose();
        _dnsCts?.Cancel();
        _dnsCts?.Dispose();
        base.OnFormClosed(e);
    }
}
