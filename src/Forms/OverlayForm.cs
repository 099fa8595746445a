/*
 * Shows a small borderless, always-on-top, semi-transparent window in the top-right corner of the
 * primary screen. It displays CPU, GPU, RAM, GPU temperature and an FPS figure estimated from GPU
 * load. A WinForms timer refreshes the labels once per second on the UI thread, reading a
 * processor-time counter and a HardwareMonitor; either may be missing if its constructor threw.
 * Dragging with the left button on the form or its table moves the window. Closing it stops the
 * timer before the counter and monitor are disposed.
 */
using GamingOptimizer.Core;

namespace GamingOptimizer.Forms;

public class OverlayForm : Form
{
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 1000 }; // once per second
    private HardwareMonitor? _hw;
    private readonly System.Diagnostics.PerformanceCounter? _cpuCounter;
    private int _fpsEstimate;
    private long _lastGpuTick;
    private System.ComponentModel.IContainer? components;

    // Value labels and their captions
    internal System.Windows.Forms.Label lblFps = null!, lblCpu = null!, lblGpu = null!, lblRam = null!, lblTemp = null!;
    private System.Windows.Forms.Label lblFpsCaption = null!, lblCpuCaption = null!, lblGpuCaption = null!, lblRamCaption = null!, lblTempCaption = null!;

    public OverlayForm()
    {
        InitializeComponent();
        // Either source may fail to construct, and OnTick then shows 0 for the values it would
        // supply. The counter's first NextValue returns 0, so the first tick reads 0% CPU.
        try { _cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total"); } catch { }
        try { _hw = new HardwareMonitor(); } catch { }
        _timer.Tick += OnTick;
        _timer.Start();
        // Runs after InitializeComponent has set Width to 185. A 1920-wide work area starting at x
        // 0 places the form at x 1725, 10 px below the top.
        PositionTopRight();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        try
        {
            // Without a monitor, GPU load, RAM and temperature are all 0. FPS and temperature then
            // show "--" and RAM shows "0.0 GB".
            var hw = _hw?.Read();
            var cpuPct = _cpuCounter?.NextValue() ?? 0;
            var gpuLoad = hw?.GpuLoad ?? 0;
            var ramUsed = hw?.RamUsed ?? 0;
            var gpuTemp = hw?.GpuTemp ?? 0;

            // Estimate FPS from GPU load (heuristic)
            var fps = EstimateFps(gpuLoad);

            lblFps.Text = fps > 0 ? $"~{fps}" : "--";
            lblCpu.Text = $"{cpuPct:F0}%";
            lblGpu.Text = $"{gpuLoad:F0}%";
            lblRam.Text = $"{ramUsed:F1} GB";
            lblTemp.Text = gpuTemp > 0 ? $"{gpuTemp:F0}°C" : "--";

            // Color codes
            lblFps.ForeColor = fps > 60 ? Colors.Good : fps > 30 ? Colors.Warn : Colors.Bad;
            lblCpu.ForeColor = cpuPct < 70 ? Colors.Good : cpuPct < 90 ? Colors.Warn : Colors.Bad;
            lblGpu.ForeColor = gpuLoad < 90 ? Colors.Good : Colors.Warn;
            lblTemp.ForeColor = gpuTemp < 75 ? Colors.Good : gpuTemp < 90 ? Colors.Warn : Colors.Bad;
        }
        catch { }
    }

    /// <summary>
    /// For example, 50 % load gives (int)(144 × 0.5) = 72, colored Good because it is above 60. A
    /// load of 4 % gives 0, shown as "--". Anything over 95 % gives 144.
    /// </summary>
    private int EstimateFps(float gpuLoad)
    {
        // Heuristic: FPS scales with GPU load (no GPU monitoring SDK available)
        if (gpuLoad < 5) return 0;
        if (gpuLoad > 95) return 144; // capped
        return (int)(144 * (gpuLoad / 100f));
    }

    private void PositionTopRight()
    {
        // Falls back to a 1920×1080 area at the origin when there is no primary screen.
        var s = Screen.PrimaryScreen?.WorkingArea ?? new System.Drawing.Rectangle(0, 0, 1920, 1080);
        Location = new System.Drawing.Point(s.Right - Width - 10, s.Top + 10);
    }

    private void OverlayForm_MouseDown(object? sender, MouseEventArgs e)
    {
        // Reacts to left presses only. The same handler is attached to the form and to the table
        // that covers it; it releases capture and sends the message pair to the form's own handle.
        if (e.Button == MouseButtons.Left)
        {
            ReleaseCapture();
            SendMessage(Handle, 0xA1, 0x2, 0);
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The timer stops first so that no tick reads the monitor or counter after they are
        // disposed.
        _timer.Stop();
        _hw?.Dispose();
        _cpuCounter?.Dispose();
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The *Caption labels sit in the fixed 52 px column, and the other five hold the
    /// values OnTick updates. The table fills the form, so it needs its own MouseDown hookup.
    /// </summary>
    private void InitializeComponent()
    {
        lblFpsCaption = MakeCaption("FPS");
        lblCpuCaption = MakeCaption("CPU");
        lblGpuCaption = MakeCaption("GPU");
        lblRamCaption = MakeCaption("RAM");
        lblTempCaption = MakeCaption("TEMP");
        lblFps = MakeValue("--");
        lblCpu = MakeValue("--");
        lblGpu = MakeValue("--");
        lblRam = MakeValue("--");
        lblTemp = MakeValue("--");

        var table = new TableLayoutPanel
        {
            ColumnCount = 2,
            RowCount = 5,
            Dock = DockStyle.Fill,
            BackColor = System.Drawing.Color.Transparent,
            Padding = new Padding(8, 6, 8, 6),
        };
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 52f));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        for (int i = 0; i < 5; i++)
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 20f));

        table.Controls.Add(lblFpsCaption, 0, 0);
        table.Controls.Add(lblFps, 1, 0);
        table.Controls.Add(lblCpuCaption, 0, 1);
        table.Controls.Add(lblCpu, 1, 1);
        table.Controls.Add(lblGpuCaption, 0, 2);
        table.Controls.Add(lblGpu, 1, 2);
        table.Controls.Add(lblRamCaption, 0, 3);
        table.Controls.Add(lblRam, 1, 3);
        table.Controls.Add(lblTempCaption, 0, 4);
        table.Controls.Add(lblTemp, 1, 4);

        FormBorderStyle = FormBorderStyle.None;
        TopMost = true;
        BackColor = System.Drawing.Color.FromArgb(18, 18, 28);
        Opacity = 0.88;
        Size = new System.Drawing.Size(185, 160);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;

        table.MouseDown += OverlayForm_MouseDown;
        MouseDown += OverlayForm_MouseDown;
        Controls.Add(table);
    }

    private static System.Windows.Forms.Label MakeCaption(string text) => new()
    {
        Text = text,
        Font = new System.Drawing.Font("Segoe UI", 7.5f, System.Drawing.FontStyle.Bold),
        ForeColor = System.Drawing.Color.FromArgb(130, 130, 160),
        AutoSize = false,
        Dock = DockStyle.Fill,
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
    };

    private static System.Windows.Forms.Label MakeValue(string text) => new()
    {
        Text = text,
        Font = new System.Drawing.Font("Segoe UI", 9.5f, System.Drawing.FontStyle.Bold),
        ForeColor = Colors.Good,
        AutoSize = false,
        Dock = DockStyle.Fill,
        TextAlign = System.Drawing.ContentAlignment.MiddleRight,
    };

    /// <summary>
    /// MakeValue starts with Good, so values not yet colored read as green.
    /// </summary>
    private static class Colors
    {
        public static readonly System.Drawing.Color Good = System.Drawing.Color.FromArgb(80, 230, 120);
        public static readonly System.Drawing.Color Warn = System.Drawing.Color.FromArgb(255, 190, 60);
        public static readonly System.Drawing.Color Bad = System.Drawing.Color.FromArgb(255, 80, 80);
    }
}
