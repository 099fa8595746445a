using System.Drawing;
using System.Reflection;

namespace GamingOptimizer.Forms;

public partial class MainForm
{
    private System.ComponentModel.IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    // =========================================================================
    // Designer

    private void InitializeComponent()
    {
        var bgDark     = Color.FromArgb(18, 18, 30);
        var bgCard     = Color.FromArgb(25, 25, 42);
        var bgRow      = Color.FromArgb(30, 30, 50);
        var clrAccent  = Color.FromArgb(0, 200, 100);
        var clrLight   = Color.FromArgb(220, 220, 240);
        var clrMuted   = Color.FromArgb(120, 120, 160);
        var clrBlue    = Color.FromArgb(60, 120, 220);
        var clrRed     = Color.FromArgb(200, 60, 60);

        var fontTitle  = new Font("Segoe UI", 20f, FontStyle.Bold);
        var fontH2     = new Font("Segoe UI", 13f, FontStyle.Bold);
        var fontBody   = new Font("Segoe UI", 9f);
        var fontSmall  = new Font("Segoe UI", 8f);
        var fontBold   = new Font("Segoe UI", 9f, FontStyle.Bold);
        var fontNav    = new Font("Segoe UI", 11f, FontStyle.Bold);
        // =====================================================================
        // Sidebar

        pnlSidebar = new Panel { Dock = DockStyle.Left, Width = 190, BackColor = bgCard };

        // Load logo and remove background
        Image? logoImg = null;
        try
        {
            var asm = Assembly.GetExecutingAssembly();
            using var s = asm.GetManifestResourceStream("GamingOptimizer.Resources.logo.png");
            if (s != null)
            {
                using var raw = new Bitmap(s);
                logoImg = RemoveBackground(raw);
            }
        }
        catch { }

        picLogo = new PictureBox
        {
            Bounds    = new Rectangle(5, 5, 180, 140),
            SizeMode  = PictureBoxSizeMode.Zoom,
            BackColor = Color.Transparent,
            Image     = logoImg,
        };

        btnNavCheck    = MakeNavBtn("Check",     0, 150,   clrAccent);
        btnNavSystem   = MakeNavBtn("System",    0, 196,   clrMuted);
        btnNavProfil   = MakeNavBtn("Profil",    0, 242,   clrMuted);
        btnNavTools    = MakeNavBtn("Tools",     0, 288,   clrMuted);
        btnNavNetz     = MakeNavBtn("Netzwerk",  0, 334,   clrMuted);
        btnNavDrivers  = MakeNavBtn("Treiber",   0, 380,   clrMuted);
        btnNavHardware = MakeNavBtn("Hardware",  0, 426,   clrMuted);
        btnNavProzesse = MakeNavBtn("Prozesse",  0, 472,   clrMuted);
        btnNavDienste  = MakeNavBtn("Dienste",   0, 518,   clrMuted);
        btnNavDatentr  = MakeNavBtn("Datenträger", 0, 564, clrMuted);

        btnNavOverlay = new Button
        {
            Text = "FPS Overlay  ▶", Font = fontBold,
            ForeColor = Color.FromArgb(255, 200, 60),
            BackColor = Color.FromArgb(35, 35, 55),
            FlatStyle = FlatStyle.Flat,
            Bounds = new Rectangle(0, 618, 190, 46),
            TextAlign = ContentAlignment.MiddleCenter,
            Cursor = Cursors.Hand,
            Tag = false,
        };
        btnNavOverlay.FlatAppearance.BorderSize = 0;

        pnlSidebar.Controls.AddRange(new Control[]
        {
            picLogo,
            btnNavCheck, btnNavSystem, btnNavProfil, btnNavTools,
            btnNavNetz, btnNavDrivers, btnNavHardware, btnNavProzesse, btnNavDienste, btnNavDatentr,
            btnNavOverlay,
        });

        // =====================================================================
        // Content Panel

        pnlContent = new Panel { Dock = DockStyle.Fill, BackColor = bgDark, Padding = new Padding(20), Size = new Size(910, 720) };

        // ---- Check Panel
        pnlCheck = MakeContentPanel(bgDark);

        var lblCheckTitle = MakeSectionTitle("Gaming Check", clrAccent, fontH2);

        btnRunCheck = new Button
        {
            Text = "▶  Jetzt prüfen",
            Font = fontNav,
            BackColor = clrAccent,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(160, 40),
            Location = new Point(0, 45),
            Cursor = Cursors.Hand,
        };
        btnRunCheck.FlatAppearance.BorderSize = 0;

        btnAutoFix = new Button
        {
            Text = "⚙  Auto-Fix alle",
            Font = fontNav,
            BackColor = clrBlue,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(160, 40),
            Location = new Point(170, 45),
            Cursor = Cursors.Hand,
        };
        btnAutoFix.FlatAppearance.BorderSize = 0;

        ctxChecks = new ContextMenuStrip();
        var miSolved = new ToolStripMenuItem("✔  Als gelöst markieren") { Font = new Font("Segoe UI", 9.5f) };
        miSolved.BackColor  = Color.FromArgb(30, 30, 40);
        miSolved.ForeColor  = Color.FromArgb(220, 220, 240);
        ctxChecks.Items.Add(miSolved);
        ctxChecks.BackColor = Color.FromArgb(30, 30, 40);

        dgvChecks = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvChecks.Bounds = new Rectangle(0, 100, 860, 490);
        dgvChecks.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
        dgvChecks.RowTemplate.Height = 44;

        dgvChecks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Status",    Name = "colStatus",  Width = 120 });
        dgvChecks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Check",     Name = "colName",    Width = 240 });
        dgvChecks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Details",   Name = "colDetail",  Width = 230 });
        dgvChecks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Empfehlung / Fix", Name = "colRec", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        lblScore = new Label
        {
            Text = "Klicke auf 'Jetzt prüfen'",
            Font = fontBold,
            ForeColor = clrMuted,
            AutoSize = true,
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
            Location = new Point(0, 600),
        };

        pnlCheck.Controls.AddRange(new Control[] { lblCheckTitle, btnRunCheck, btnAutoFix, dgvChecks, lblScore });

        // ---- System Panel
        pnlSystem = MakeContentPanel(bgDark);

        var lblSysTitle = MakeSectionTitle("System Info  (live)", clrAccent, fontH2);

        // CPU Card
        var cardCpu = MakeCard(bgRow, new Rectangle(0, 50, 420, 130));
        var hCpu    = MakeCardHeader("CPU", clrAccent);
        lblCpuName  = MakeCardValue("–", clrLight, fontBold, new Rectangle(8, 30, 404, 22));
        lblCpuStats = MakeCardValue("–", clrMuted, fontBody, new Rectangle(8, 55, 404, 60));
        cardCpu.Controls.AddRange(new Control[] { hCpu, lblCpuName, lblCpuStats });

        // GPU Card
        var cardGpu = MakeCard(bgRow, new Rectangle(440, 50, 420, 130));
        var hGpu    = MakeCardHeader("GPU", clrAccent);
        lblGpuName  = MakeCardValue("–", clrLight, fontBold, new Rectangle(8, 30, 404, 22));
        lblGpuStats = MakeCardValue("–", clrMuted, fontBody, new Rectangle(8, 55, 404, 60));
        cardGpu.Controls.AddRange(new Control[] { hGpu, lblGpuName, lblGpuStats });

        // RAM Card
        var cardRam = MakeCard(bgRow, new Rectangle(0, 200, 420, 100));
        var hRam    = MakeCardHeader("RAM", clrAccent);
        lblRamStats = MakeCardValue("–", clrMuted, fontBody, new Rectangle(8, 30, 404, 22));
        pbRam       = new ProgressBar { Bounds = new Rectangle(8, 60, 404, 22), Style = ProgressBarStyle.Continuous };
        cardRam.Controls.AddRange(new Control[] { hRam, lblRamStats, pbRam });

        // FPS hint
        var lblFpsHint = new Label
        {
            Text = "* FPS-Anzeige im Overlay ist ein Schätzwert (GPU-Last basiert). Für genaue FPS → RTSS/MSI Afterburner.",
            Font = fontSmall,
            ForeColor = clrMuted,
            AutoSize = false,
            Bounds = new Rectangle(0, 320, 860, 20),
        };

        // Temperatur-Graph
        var lblTempGraph = new Label { Text = "Temperatur-Verlauf  (letzte 60 Sekunden)", Font = fontBold, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 348) };
        pnlTempGraph = new Panel { Bounds = new Rectangle(0, 372, 860, 160), Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top, BackColor = Color.FromArgb(22, 22, 38) };
        pnlSystem.AutoScroll = true;
        pnlSystem.Controls.AddRange(new Control[] { lblSysTitle, cardCpu, cardGpu, cardRam, lblFpsHint, lblTempGraph, pnlTempGraph });

        // ---- Profil Panel
        pnlProfil = MakeContentPanel(bgDark);

        var lblProfTitle = MakeSectionTitle("Gaming Profil", clrAccent, fontH2);
        btnToggleProfil = new Button
        {
            Text = "GAMING PROFIL: AUS",
            Font = new Font("Segoe UI", 14f, FontStyle.Bold),
            BackColor = clrRed,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(340, 60),
            Location = new Point(0, 50),
            Cursor = Cursors.Hand,
        };
        btnToggleProfil.FlatAppearance.BorderSize = 0;

        lblProfilStatus = new Label
        {
            Text = "Aktiviert: Game Mode · HAGS · Höchstleistung · Game Bar aus · Visuell-Effekte Performance · FSE · Nagle aus",
            Font = fontSmall,
            ForeColor = clrMuted,
            AutoSize = false,
            Bounds = new Rectangle(0, 120, 860, 30),
        };

        // Visuelle Effekte
        var pnlVisSep = new Panel { Bounds = new Rectangle(0, 165, 860, 1), BackColor = bgRow };
        var lblVisTitle = MakeSectionTitle("Visuelle Effekte", clrMuted, fontBold); lblVisTitle.Location = new Point(0, 175);

        btnVisualPerf = new Button
        {
            Text = "🎮  Beste Leistung (Gaming)",
            Font = fontNav,
            BackColor = bgRow,
            ForeColor = clrLight,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(260, 44),
            Location = new Point(0, 210),
            Cursor = Cursors.Hand,
        };
        btnVisualPerf.FlatAppearance.BorderColor = clrAccent;

        btnVisualOptik = new Button
        {
            Text = "🖥  Beste Optik (Normal)",
            Font = fontNav,
            BackColor = bgRow,
            ForeColor = clrLight,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(260, 44),
            Location = new Point(275, 210),
            Cursor = Cursors.Hand,
        };
        btnVisualOptik.FlatAppearance.BorderColor = clrBlue;

        lblVisualStatus = new Label { Text = "", Font = fontBody, ForeColor = clrAccent, AutoSize = true, Location = new Point(0, 265) };

        pnlProfil.Controls.AddRange(new Control[]
            { lblProfTitle, btnToggleProfil, lblProfilStatus, pnlVisSep, lblVisTitle, btnVisualPerf, btnVisualOptik, lblVisualStatus });

        // ---- Tools Panel
        pnlTools = MakeContentPanel(bgDark);

        var lblToolsTitle = MakeSectionTitle("Tools", clrAccent, fontH2);

        // RAM Optimizer
        var lblRamSec = MakeSectionTitle("RAM Optimizer", clrMuted, fontBold); lblRamSec.Location = new Point(0, 50);
        lblRamFree = new Label { Text = "Nicht geprüft", Font = fontBody, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 75) };
        pbRamTools = new ProgressBar { Bounds = new Rectangle(0, 98, 400, 18), Style = ProgressBarStyle.Continuous };
        btnFreeRam = new Button
        {
            Text = "🧹  RAM freigeben",
            Font = fontNav,
            BackColor = clrAccent,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(200, 38),
            Location = new Point(0, 125),
            Cursor = Cursors.Hand,
        };
        btnFreeRam.FlatAppearance.BorderSize = 0;

        // Startup Manager
        var pnlAsSep = new Panel { Bounds = new Rectangle(0, 180, 860, 1), BackColor = bgRow };
        var lblAsSec = MakeSectionTitle("Autostart-Manager", clrMuted, fontBold); lblAsSec.Location = new Point(0, 190);

        lvStartup = new ListView
        {
            Bounds = new Rectangle(0, 220, 860, 320),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            View = View.Details,
            FullRowSelect = true,
            CheckBoxes = true,
            BackColor = bgRow,
            ForeColor = clrLight,
            BorderStyle = BorderStyle.None,
            Font = fontBody,
        };
        lvStartup.Columns.Add("Name", 200);
        lvStartup.Columns.Add("Quelle", 60);
        lvStartup.Columns.Add("Befehl", 500);
        btnDisable = new Button
        {
            Text = "Deaktivieren", Font = fontBold,
            BackColor = clrRed, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(130, 34),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
            Location = new Point(0, 548), Cursor = Cursors.Hand,
        };
        btnDisable.FlatAppearance.BorderSize = 0;
        btnEnable = new Button
        {
            Text = "Aktivieren", Font = fontBold,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(130, 34),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
            Location = new Point(140, 548), Cursor = Cursors.Hand,
        };
        btnEnable.FlatAppearance.BorderSize = 0;

        pnlTools.Controls.AddRange(new Control[]
        {
            lblToolsTitle, lblRamSec, lblRamFree, pbRamTools, btnFreeRam,
            pnlAsSep, lblAsSec, lvStartup, btnDisable, btnEnable,
        });

        // ---- Netzwerk Panel
        pnlNetz = MakeContentPanel(bgDark);

        var lblNetzTitle = MakeSectionTitle("Netzwerk / Ping-Test", clrAccent, fontH2);
        btnPingAll = new Button
        {
            Text = "▶  Alle Server pingen",
            Font = fontNav,
            BackColor = clrAccent,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(200, 40),
            Location = new Point(0, 45),
            Cursor = Cursors.Hand,
        };
        btnPingAll.FlatAppearance.BorderSize = 0;

        lblPingInfo = new Label { Text = "", Font = fontBody, ForeColor = clrMuted, AutoSize = true, Location = new Point(210, 55) };

        dgvPing = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvPing.Bounds = new Rectangle(0, 100, 860, 260);
        dgvPing.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        dgvPing.RowTemplate.Height = 36;

        dgvPing.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Server",    Name = "pingServer", Width = 140 });
        dgvPing.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Adresse",  Name = "pingAddr",   Width = 200 });
        dgvPing.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Ping",     Name = "pingMs",     Width = 80  });
        dgvPing.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bewertung",Name = "pingStatus", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        // ---- Speedtest (unter Ping)
        var lblSpeedTitle = new Label { Text = "Internet-Speedtest  (via Cloudflare)", Font = fontBold, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 370) };

        btnSpeedTest = new Button
        {
            Text = "Speedtest starten", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(190, 40),
            Location = new Point(0, 396), Cursor = Cursors.Hand,
        };
        btnSpeedTest.FlatAppearance.BorderSize = 0;

        btnSpeedStop = new Button
        {
            Text = "Abbrechen", Font = fontBold,
            BackColor = clrRed, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(110, 40),
            Location = new Point(200, 396), Cursor = Cursors.Hand,
            Visible = false,
        };
        btnSpeedStop.FlatAppearance.BorderSize = 0;

        pbSpeed = new ProgressBar
        {
            Bounds = new Rectangle(0, 444, 860, 8),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 35,
            Visible = false,
        };

        lblSpeedStatus = new Label { Text = "Klicke auf 'Speedtest starten' — testet Download, Upload und Latenz.", Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 458) };

        var cardDown = MakeCard(bgRow, new Rectangle(0, 480, 270, 90));
        var hDown    = MakeCardHeader("Download", clrAccent);
        lblSpeedDown = MakeCardValue("– Mbps", clrLight, new Font("Segoe UI", 18f, FontStyle.Bold), new Rectangle(8, 28, 254, 50));
        cardDown.Controls.AddRange(new Control[] { hDown, lblSpeedDown });

        var cardUp   = MakeCard(bgRow, new Rectangle(290, 480, 270, 90));
        var hUp      = MakeCardHeader("Upload", clrAccent);
        lblSpeedUp   = MakeCardValue("– Mbps", clrLight, new Font("Segoe UI", 18f, FontStyle.Bold), new Rectangle(8, 28, 254, 50));
        cardUp.Controls.AddRange(new Control[] { hUp, lblSpeedUp });

        var cardLat  = MakeCard(bgRow, new Rectangle(580, 480, 200, 90));
        var hLat     = MakeCardHeader("Latenz", clrAccent);
        lblSpeedPing = MakeCardValue("– ms", clrLight, new Font("Segoe UI", 18f, FontStyle.Bold), new Rectangle(8, 28, 184, 50));
        cardLat.Controls.AddRange(new Control[] { hLat, lblSpeedPing });

        // ---- DNS-Optimizer (am Ende von Netzwerk)
        var lblDnsTitle   = new Label { Text = "DNS-Optimizer", Font = fontBold, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 590) };

        btnTestDns = new Button
        {
            Text = "DNS testen", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(145, 38),
            Location = new Point(0, 616), Cursor = Cursors.Hand,
        };
        btnTestDns.FlatAppearance.BorderSize = 0;

        lblDnsStatus = new Label { Text = "Testet Cloudflare, Google, Quad9, OpenDNS und AdGuard.", Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(155, 627) };

        dgvDns = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvDns.Bounds = new Rectangle(0, 660, 860, 175);
        dgvDns.RowTemplate.Height = 34;
        dgvDns.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvDns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Server",   Name = "dnsName",  Width = 220 });
        dgvDns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Primär",   Name = "dnsPrimary", Width = 130 });
        dgvDns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Latenz",   Name = "dnsMs",     Width = 80 });
        dgvDns.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bewertung",Name = "dnsRating", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        var lblAdapter = new Label { Text = "Adapter:", Font = fontBody, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 843) };
        cmbAdapters = new ComboBox
        {
            Bounds = new Rectangle(65, 839, 360, 26),
            BackColor = bgRow, ForeColor = clrLight,
            FlatStyle = FlatStyle.Flat,
            DropDownStyle = ComboBoxStyle.DropDownList,
            Font = fontBody,
        };

        btnApplyDns = new Button
        {
            Text = "DNS anwenden", Font = fontBold,
            BackColor = clrBlue, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(145, 32),
            Location = new Point(436, 839), Cursor = Cursors.Hand,
            Enabled = false,
        };
        btnApplyDns.FlatAppearance.BorderSize = 0;

        btnResetDns = new Button
        {
            Text = "Auf DHCP zurück", Font = fontBold,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(155, 32),
            Location = new Point(591, 839), Cursor = Cursors.Hand,
        };
        btnResetDns.FlatAppearance.BorderColor = clrMuted;

        pnlNetz.AutoScroll = true;
        pnlNetz.Controls.AddRange(new Control[]
        {
            lblNetzTitle, btnPingAll, lblPingInfo, dgvPing,
            lblSpeedTitle, btnSpeedTest, btnSpeedStop, pbSpeed, lblSpeedStatus,
            cardDown, cardUp, cardLat,
            lblDnsTitle, btnTestDns, lblDnsStatus, dgvDns,
            lblAdapter, cmbAdapters, btnApplyDns, btnResetDns,
        });

        // ---- Treiber Panel
        pnlDrivers = MakeContentPanel(bgDark);

        var lblDrvTitle = MakeSectionTitle("Treiber-Übersicht", clrAccent, fontH2);

        btnScanDrivers = new Button
        {
            Text = "Treiber scannen", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(165, 40),
            Location = new Point(0, 45), Cursor = Cursors.Hand,
        };
        btnScanDrivers.FlatAppearance.BorderSize = 0;

        btnOnlyCritical = new Button
        {
            Text = "Nur kritische Geräte", Font = fontNav,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(190, 40),
            Location = new Point(175, 45), Cursor = Cursors.Hand,
            Tag = false,
        };
        btnOnlyCritical.FlatAppearance.BorderColor = clrMuted;

        btnShowGhost = new Button
        {
            Text = "Geist-Treiber anzeigen", Font = fontNav,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(210, 40),
            Location = new Point(375, 45), Cursor = Cursors.Hand,
            Tag = false,
        };
        btnShowGhost.FlatAppearance.BorderColor = Color.FromArgb(180, 80, 200);

        btnUninstallDrv = new Button
        {
            Text = "Auswahl deinstallieren", Font = fontNav,
            BackColor = Color.FromArgb(140, 40, 40), ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(210, 40),
            Location = new Point(595, 45), Cursor = Cursors.Hand,
            Enabled = false,
        };
        btnUninstallDrv.FlatAppearance.BorderSize = 0;

        lblDriverStatus = new Label
        {
            Text = "Klicke auf 'Treiber scannen' — kann einige Sekunden dauern.",
            Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 95),
        };

        dgvDrivers = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvDrivers.Bounds = new Rectangle(0, 115, 860, 200);
        dgvDrivers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        dgvDrivers.RowTemplate.Height = 36;

        dgvDrivers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Gerät",    Name = "drvName",   Width = 260 });
        dgvDrivers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Klasse",   Name = "drvClass",  Width = 100 });
        dgvDrivers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Version",  Name = "drvVer",    Width = 130 });
        dgvDrivers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Datum",    Name = "drvDate",   Width = 100 });
        dgvDrivers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Status",   Name = "drvStatus", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        // Windows Update Sektion
        var lblUpdSec = new Label { Text = "Verfügbare Treiber-Updates  (Windows Update)", Font = fontBold, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 325) };

        btnSearchUpdates = new Button
        {
            Text = "Updates suchen", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(165, 38),
            Location = new Point(0, 352), Cursor = Cursors.Hand,
        };
        btnSearchUpdates.FlatAppearance.BorderSize = 0;

        btnInstallUpdates = new Button
        {
            Text = "Auswahl installieren", Font = fontNav,
            BackColor = clrBlue, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(195, 38),
            Location = new Point(175, 352), Cursor = Cursors.Hand,
            Enabled = false,
        };
        btnInstallUpdates.FlatAppearance.BorderSize = 0;

        pbDriverInstall = new ProgressBar
        {
            Bounds = new Rectangle(0, 397, 860, 10),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 40,
            Visible = false,
        };

        lblUpdateStatus = new Label
        {
            Text = "Klicke auf 'Updates suchen' — prüft Microsoft-Server.",
            Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 413),
        };

        dgvDriverUpdates = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvDriverUpdates.Bounds = new Rectangle(0, 433, 860, 158);
        dgvDriverUpdates.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        dgvDriverUpdates.RowTemplate.Height = 36;
        dgvDriverUpdates.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "", Name = "updSel", Width = 36, ReadOnly = false });
        dgvDriverUpdates.ReadOnly = false; // allow checkbox editing
        dgvDriverUpdates.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Treiber",   Name = "updTitle", Width = 340, ReadOnly = true });
        dgvDriverUpdates.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Hersteller", Name = "updProv",  Width = 160, ReadOnly = true });
        dgvDriverUpdates.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Datum",      Name = "updDate",  Width = 100, ReadOnly = true });
        dgvDriverUpdates.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Größe",      Name = "updSize",  AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, ReadOnly = true });

        // WU-Button unten
        btnUpdateWU = new Button
        {
            Text = "Windows Update", Font = fontBold,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(165, 30),
            Location = new Point(0, 600), Cursor = Cursors.Hand,
        };
        btnUpdateWU.FlatAppearance.BorderColor = clrBlue;

        btnScanPnp = new Button
        {
            Text = "Alle Geräte scannen", Font = fontBold,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(175, 30),
            Location = new Point(175, 600), Cursor = Cursors.Hand,
        };
        btnScanPnp.FlatAppearance.BorderColor = clrMuted;

        btnDevMgr = new Button
        {
            Text = "Geräte-Manager", Font = fontBold,
            BackColor = bgRow, ForeColor = clrMuted,
            FlatStyle = FlatStyle.Flat, Size = new Size(155, 30),
            Location = new Point(360, 600), Cursor = Cursors.Hand,
        };
        btnDevMgr.FlatAppearance.BorderColor = clrMuted;

        pnlDrivers.Controls.AddRange(new Control[]
        {
            lblDrvTitle, btnScanDrivers, btnOnlyCritical, btnShowGhost, btnUninstallDrv,
            lblDriverStatus, dgvDrivers,
            lblUpdSec, btnSearchUpdates, btnInstallUpdates,
            pbDriverInstall, lblUpdateStatus, dgvDriverUpdates,
            btnUpdateWU, btnScanPnp, btnDevMgr,
        });

        // ---- Hardware Panel
        pnlHardware = MakeContentPanel(bgDark);

        var lblHwTitle = MakeSectionTitle("Hardware Info", clrAccent, fontH2);

        btnRefreshHw = new Button
        {
            Text = "Aktualisieren", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(150, 40),
            Location = new Point(0, 45), Cursor = Cursors.Hand,
        };
        btnRefreshHw.FlatAppearance.BorderSize = 0;

        lblHwStatus = new Label
        {
            Text = "Klicke auf 'Aktualisieren' um Systeminformationen zu laden.",
            Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(160, 57),
        };

        dgvHardware = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvHardware.Bounds = new Rectangle(0, 96, 860, 540);
        dgvHardware.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        dgvHardware.RowTemplate.Height = 32;
        dgvHardware.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Eigenschaft", Name = "hwProp", Width = 230 });
        dgvHardware.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Wert",        Name = "hwVal",  AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        // DPC Sektion
        var lblDpcTitle = new Label { Text = "DPC-Latenz  (Treiber-Latenz messen)", Font = fontBold, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 650) };

        btnMeasureDpc = new Button
        {
            Text = "DPC messen (3 Sek.)", Font = fontNav,
            BackColor = bgRow, ForeColor = clrLight,
            FlatStyle = FlatStyle.Flat, Size = new Size(200, 38),
            Location = new Point(0, 676), Cursor = Cursors.Hand,
        };
        btnMeasureDpc.FlatAppearance.BorderColor = Color.FromArgb(100, 150, 255);

        pbDpc = new ProgressBar
        {
            Bounds = new Rectangle(0, 722, 860, 8),
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 35,
            Visible = false,
        };

        lblDpcResult = new Label
        {
            Text = "Klicke 'DPC messen' — misst Treiber-Latenz über 3 Sekunden.",
            Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 736),
        };

        pnlHardware.AutoScroll = true;
        pnlHardware.Controls.AddRange(new Control[]
        {
            lblHwTitle, btnRefreshHw, lblHwStatus, dgvHardware,
            lblDpcTitle, btnMeasureDpc, pbDpc, lblDpcResult,
        });

        // =====================================================================
        // Prozess-Panel

        pnlProzesse = MakeContentPanel(bgDark);

        var lblProcTitle = MakeSectionTitle("Prozess-Manager", clrAccent, fontH2);

        btnScanProc = new Button
        {
            Text = "Prozesse laden",
            Font = fontNav,
            BackColor = clrAccent,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(160, 40),
            Location = new Point(0, 45),
            Cursor = Cursors.Hand,
        };
        btnScanProc.FlatAppearance.BorderSize = 0;

        btnGamingClean = new Button
        {
            Text = "Gaming-Cleanup",
            Font = fontNav,
            BackColor = clrBlue,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(165, 40),
            Location = new Point(170, 45),
            Cursor = Cursors.Hand,
        };
        btnGamingClean.FlatAppearance.BorderSize = 0;

        btnKillProc = new Button
        {
            Text = "Auswahl beenden",
            Font = fontNav,
            BackColor = Color.FromArgb(160, 40, 40),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Size = new Size(165, 40),
            Location = new Point(345, 45),
            Cursor = Cursors.Hand,
            Enabled = false,
        };
        btnKillProc.FlatAppearance.BorderSize = 0;

        lblProcStatus = new Label
        {
            Text = "Klicke 'Prozesse laden' (dauert ~1 Sek. für CPU-Messung).",
            Font = fontSmall,
            ForeColor = clrMuted,
            AutoSize = true,
            Location = new Point(0, 94),
        };

        dgvProcesses = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvProcesses.Bounds = new Rectangle(0, 112, 860, 510);
        dgvProcesses.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
        dgvProcesses.RowTemplate.Height = 32;

        dgvProcesses.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Prozess",   Name = "procName",  Width = 220 });
        dgvProcesses.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "RAM (MB)",  Name = "procRam",   Width = 90 });
        dgvProcesses.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "CPU %",     Name = "procCpu",   Width = 70 });
        dgvProcesses.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "PID",       Name = "procPid",   Width = 70 });
        dgvProcesses.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Status",    Name = "procStatus",AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        pnlProzesse.Controls.AddRange(new Control[]
        {
            lblProcTitle,
            btnScanProc,
            btnGamingClean,
            btnKillProc,
            lblProcStatus,
            dgvProcesses,
        });

        // ---- Dienste ----
        pnlDienste = MakeContentPanel(bgDark);

        var lblSvcTitle = MakeSectionTitle("Windows-Dienste  (Gaming-Optimierung)", clrAccent, fontH2);

        btnLoadServices = new Button
        {
            Text = "Dienste laden", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(150, 40),
            Location = new Point(0, 45), Cursor = Cursors.Hand,
        };
        btnLoadServices.FlatAppearance.BorderSize = 0;

        btnSvcStop   = new Button { Text = "Stoppen",     Font = fontBold, BackColor = Color.FromArgb(160, 40, 40), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(100, 40), Location = new Point(160, 45), Cursor = Cursors.Hand, Enabled = false }; btnSvcStop.FlatAppearance.BorderSize = 0;
        btnSvcStart  = new Button { Text = "Starten",     Font = fontBold, BackColor = clrAccent,  ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(100, 40), Location = new Point(270, 45), Cursor = Cursors.Hand, Enabled = false }; btnSvcStart.FlatAppearance.BorderSize = 0;
        btnSvcManual = new Button { Text = "Auf Manuell", Font = fontBold, BackColor = bgRow,     ForeColor = clrLight,   FlatStyle = FlatStyle.Flat, Size = new Size(120, 40), Location = new Point(380, 45), Cursor = Cursors.Hand, Enabled = false }; btnSvcManual.FlatAppearance.BorderColor = clrBlue;
        btnSvcDisable= new Button { Text = "Deaktivieren",Font = fontBold, BackColor = bgRow,     ForeColor = clrMuted,   FlatStyle = FlatStyle.Flat, Size = new Size(120, 40), Location = new Point(510, 45), Cursor = Cursors.Hand, Enabled = false }; btnSvcDisable.FlatAppearance.BorderColor = Color.FromArgb(160,40,40);

        lblSvcStatus = new Label { Text = "Klicke 'Dienste laden' — Zeile auswählen um Aktionen zu sehen.", Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(0, 94) };

        dgvServices = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvServices.Bounds = new Rectangle(0, 112, 860, 500);
        dgvServices.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
        dgvServices.RowTemplate.Height = 36;

        dgvServices.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Dienst",      Name = "svcName",  Width = 230 });
        dgvServices.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Status",      Name = "svcState", Width = 90 });
        dgvServices.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Start-Typ",   Name = "svcMode",  Width = 90 });
        dgvServices.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Empfehlung",  Name = "svcRec",   AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        pnlDienste.Controls.AddRange(new Control[] { lblSvcTitle, btnLoadServices, btnSvcStop, btnSvcStart, btnSvcManual, btnSvcDisable, lblSvcStatus, dgvServices });

        // ---- Datenträger ----
        pnlDatentraeger = MakeContentPanel(bgDark);

        var lblDiskTitle = MakeSectionTitle("Festplatten-Health  (S.M.A.R.T.)", clrAccent, fontH2);

        btnScanDisks = new Button
        {
            Text = "Laufwerke scannen", Font = fontNav,
            BackColor = clrAccent, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Size = new Size(190, 40),
            Location = new Point(0, 45), Cursor = Cursors.Hand,
        };
        btnScanDisks.FlatAppearance.BorderSize = 0;

        lblDiskStatus = new Label { Text = "Klicke 'Laufwerke scannen' — liest S.M.A.R.T. Gesundheitsdaten.", Font = fontSmall, ForeColor = clrMuted, AutoSize = true, Location = new Point(200, 57) };

        dgvDisks = MakeDarkGrid(bgRow, clrLight, clrMuted, fontBody);
        dgvDisks.Bounds = new Rectangle(0, 96, 860, 520);
        dgvDisks.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
        dgvDisks.RowTemplate.Height = 40;

        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Laufwerk",    Name = "diskModel",   Width = 260 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Größe",       Name = "diskSize",    Width = 80 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Schnittstelle",Name = "diskIface",  Width = 80 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Temp",        Name = "diskTemp",    Width = 65 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Stunden",     Name = "diskHours",   Width = 75 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bad Sectors", Name = "diskBad",     Width = 90 });
        dgvDisks.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Gesundheit",  Name = "diskHealth",  AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });

        pnlDatentraeger.Controls.AddRange(new Control[] { lblDiskTitle, btnScanDisks, lblDiskStatus, dgvDisks });

        pnlContent.Controls.AddRange(new Control[]
        {
            pnlCheck, pnlSystem, pnlProfil, pnlTools, pnlNetz, pnlDrivers, pnlHardware, pnlProzesse, pnlDienste, pnlDatentraeger,
        });

        // =====================================================================
        // Form

        ShowPanel(pnlCheck);

        this.BackColor       = bgDark;
        this.ForeColor       = clrLight;
        this.Font            = fontBody;
        this.Text            = "Gaming Optimizer";
        this.ClientSize      = new Size(1100, 720);
        this.MinimumSize     = new Size(900, 680);
        this.StartPosition   = FormStartPosition.CenterScreen;
        this.Controls.Add(pnlContent);
        this.Controls.Add(pnlSidebar);

        // Nav efekt
        btnNavCheck.Click   += (_, _) => { ShowPanel(pnlCheck);   SetNavActive(btnNavCheck, clrAccent); };
        btnNavSystem.Click  += (_, _) => { ShowPanel(pnlSystem);  SetNavActive(btnNavSystem, clrAccent); };
        btnNavProfil.Click  += (_, _) => { ShowPanel(pnlProfil);  SetNavActive(btnNavProfil, clrAccent); };
        btnNavTools.Click   += (_, _) => { ShowPanel(pnlTools);   SetNavActive(btnNavTools, clrAccent); };
        btnNavNetz.Click    += (_, _) => { ShowPanel(pnlNetz);    SetNavActive(btnNavNetz, clrAccent); };
        btnNavDrivers.Click += (_, _) => { ShowPanel(pnlDrivers);  SetNavActive(btnNavDrivers, clrAccent); };
        btnNavHardware.Click += (_, _) => { ShowPanel(pnlHardware); SetNavActive(btnNavHardware, clrAccent); };
        btnNavProzesse.Click += (_, _) => { ShowPanel(pnlProzesse); SetNavActive(btnNavProzesse, clrAccent); };
        btnNavDienste.Click   += (_, _) => { ShowPanel(pnlDienste);   SetNavActive(btnNavDienste, clrAccent); };
        btnNavDatentr.Click   += (_, _) => { ShowPanel(pnlDatentraeger); SetNavActive(btnNavDatentr, clrAccent); };
    }

    private void ShowPanel(Panel target)
    {
        foreach (Control c in pnlContent.Controls)
            c.Visible = (c == target);
    }

    private void SetNavActive(Button active, Color accent)
    {
        Color muted = Color.FromArgb(120, 120, 160);
        foreach (Control c in pnlSidebar.Controls)
        {
            if (c is Button b && b != btnNavOverlay)
                b.ForeColor = (b == active) ? accent : muted;
        }
    }

    // =========================================================================
    // Helpers

    private static Panel MakeContentPanel(Color bg)
    {
        // Sized as in the 1100 x 720 window (as is pnlContent), so that the anchors of the controls
        // placed at design coordinates keep them where they were placed.
        return new Panel { Dock = DockStyle.Fill, BackColor = bg, Visible = false, Padding = new Padding(4), Size = new Size(870, 680) };
    }

    private static Label MakeSectionTitle(string text, Color fore, Font font)
    {
        return new Label { Text = text, Font = font, ForeColor = fore, AutoSize = true, Location = new Point(0, 0) };
    }

    private static Button MakeNavBtn(string text, int x, int y, Color fore)
    {
        var btn = new Button
        {
            Text = text,
            Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
            ForeColor = fore,
            BackColor = Color.Transparent,
            FlatStyle = FlatStyle.Flat,
            Bounds = new Rectangle(x, y, 190, 48),
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(14, 0, 0, 0),
            Cursor = Cursors.Hand,
        };
        return btn;
    }

    private static DataGridView MakeDarkGrid(Color bg, Color fg, Color header, Font font)
    {
        var selBg = Color.FromArgb(50, 50, 80);
        var dgv = new DataGridView
        {
            BackgroundColor      = bg,
            BorderStyle          = BorderStyle.None,
            CellBorderStyle      = DataGridViewCellBorderStyle.SingleHorizontal,
            GridColor            = Color.FromArgb(40, 40, 65),
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single,
            ColumnHeadersHeight  = 34,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            EnableHeadersVisualStyles = false,
            AllowUserToAddRows   = false,
            AllowUserToDeleteRows= false,
            AllowUserToResizeRows = false,
            ReadOnly             = true,
            RowHeadersVisible    = false,
            SelectionMode        = DataGridViewSelectionMode.FullRowSelect,
            Font                 = font,
            DefaultCellStyle =
            {
                BackColor          = bg,
                ForeColor          = fg,
                SelectionBackColor = selBg,
                SelectionForeColor = fg,
                Padding            = new Padding(4),
                WrapMode           = DataGridViewTriState.False,
            },
            ColumnHeadersDefaultCellStyle =
            {
                BackColor          = Color.FromArgb(30, 30, 52),
                ForeColor          = header,
                Font               = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                SelectionBackColor = Color.FromArgb(30, 30, 52),
            },
        };
        return dgv;
    }

    private static Panel MakeCard(Color bg, Rectangle bounds)
    {
        return new Panel { BackColor = bg, Bounds = bounds };
    }

    private static Label MakeCardHeader(string text, Color fore)
    {
        return new Label
        {
            Text = text, Font = new Font("Segoe UI", 8f, FontStyle.Bold),
            ForeColor = fore, AutoSize = true, Location = new Point(8, 8),
        };
    }

    private static Label MakeCardValue(string text, Color fore, Font font, Rectangle bounds)
    {
        return new Label { Text = text, Font = font, ForeColor = fore, Bounds = bounds, TextAlign = ContentAlignment.MiddleLeft };
    }

    private void AddPingResult(Core.PingResult result)
    {
        if (dgvPing.IsDisposed) return;

        int i = dgvPing.Rows.Add(
            result.Server,
            result.Address,
            result.Ms >= 0 ? $"{result.Ms} ms" : "–",
            result.Status
        );

        var row = dgvPing.Rows[i];
        var (bg, fg) = result.Ms switch
        {
            <= 60  and >= 0 => (Color.FromArgb(0, 60, 25),   Color.FromArgb(80, 230, 120)),
            <= 100 and > 60 => (Color.FromArgb(65, 50, 0),   Color.FromArgb(255, 190, 60)),
            _               => (Color.FromArgb(70, 20, 20),  Color.FromArgb(255, 80, 80)),
        };

        row.DefaultCellStyle.BackColor = bg;
        row.DefaultCellStyle.ForeColor = Color.FromArgb(220, 220, 240);
        row.Cells["pingMs"].Style.ForeColor = fg;
        row.Cells["pingMs"].Style.Font      = new Font("Segoe UI", 9f, FontStyle.Bold);
    }

    // =========================================================================
    // Designer fields

    private Panel pnlSidebar       = null!;
    private PictureBox picLogo     = null!;
    private Button btnNavCheck     = null!;
    private Button btnNavSystem    = null!;
    private Button btnNavProfil    = null!;
    private Button btnNavTools     = null!;
    private Button btnNavNetz      = null!;
    private Button btnNavDrivers   = null!;
    private Button btnNavHardware  = null!;
    private Button btnNavOverlay   = null!;

    private Panel pnlContent       = null!;

    // Check panel
    internal Panel pnlCheck        = null!;
    internal DataGridView dgvChecks= null!;
    internal Button btnRunCheck    = null!;
    internal Button btnAutoFix     = null!;
    internal Label lblScore        = null!;
    internal ContextMenuStrip ctxChecks = null!;

    // System panel
    internal Panel pnlSystem       = null!;
    internal Label lblCpuName      = null!;
    internal Label lblCpuStats     = null!;
    internal Label lblGpuName      = null!;
    internal Label lblGpuStats     = null!;
    internal Label lblRamStats     = null!;
    internal ProgressBar pbRam     = null!;

    // Profil panel
    internal Panel pnlProfil       = null!;
    internal Button btnToggleProfil= null!;
    internal Label lblProfilStatus = null!;
    internal Button btnVisualPerf  = null!;
    internal Button btnVisualOptik = null!;
    internal Label lblVisualStatus = null!;

    // Tools panel
    internal Panel pnlTools        = null!;
    internal Label lblRamFree      = null!;
    internal Button btnFreeRam     = null!;
    internal ProgressBar pbRamTools= null!;
    internal ListView lvStartup    = null!;
    internal Button btnDisable     = null!;
    internal Button btnEnable      = null!;

    // Netzwerk panel
    internal Panel pnlNetz         = null!;
    internal Button btnPingAll     = null!;
    internal DataGridView dgvPing  = null!;
    internal Label lblPingInfo     = null!;

    // Treiber panel
    internal Panel pnlDrivers      = null!;
    internal DataGridView dgvDrivers = null!;
    internal Button btnScanDrivers = null!;
    internal Label lblDriverStatus = null!;
    internal Button btnOnlyCritical = null!;
    internal Button btnUpdateWU    = null!;
    internal Button btnScanPnp     = null!;
    internal Button btnDevMgr      = null!;
    internal Button btnSearchUpdates  = null!;
    internal Button btnInstallUpdates = null!;
    internal DataGridView dgvDriverUpdates = null!;
    internal Label lblUpdateStatus         = null!;
    internal ProgressBar pbDriverInstall   = null!;
    internal Button btnShowGhost           = null!;
    internal Button btnUninstallDrv        = null!;

    // Hardware panel
    internal Panel pnlHardware      = null!;
    internal Button btnRefreshHw    = null!;
    internal DataGridView dgvHardware = null!;
    internal Label lblHwStatus      = null!;

    private Button btnNavProzesse = null!;

    // Prozesse panel
    internal Panel pnlProzesse     = null!;
    internal Button btnScanProc    = null!;
    internal Button btnGamingClean = null!;
    internal Button btnKillProc    = null!;
    internal DataGridView dgvProcesses = null!;
    internal Label lblProcStatus   = null!;

    private Button btnNavDienste = null!;

    // Dienste panel
    internal Panel pnlDienste       = null!;
    internal Button btnLoadServices = null!;
    internal Button btnSvcStart     = null!;
    internal Button btnSvcStop      = null!;
    internal Button btnSvcManual    = null!;
    internal Button btnSvcDisable   = null!;
    internal DataGridView dgvServices = null!;
    internal Label lblSvcStatus     = null!;

    private Button btnNavDatentr = null!;

    // Datenträger panel
    internal Panel pnlDatentraeger  = null!;
    internal Button btnScanDisks    = null!;
    internal DataGridView dgvDisks  = null!;
    internal Label lblDiskStatus    = null!;

    // Hardware — DPC
    internal Button btnMeasureDpc   = null!;
    internal Label lblDpcResult     = null!;
    internal ProgressBar pbDpc      = null!;

    // Temp-Graph
    internal Panel pnlTempGraph     = null!;

    // Speedtest
    internal Button btnSpeedTest   = null!;
    internal Button btnSpeedStop   = null!;
    internal Label lblSpeedDown    = null!;
    internal Label lblSpeedUp      = null!;
    internal Label lblSpeedPing    = null!;
    internal Label lblSpeedStatus  = null!;
    internal ProgressBar pbSpeed   = null!;

    // DNS
    internal Button btnTestDns     = null!;
    internal Button btnApplyDns    = null!;
    internal Button btnResetDns    = null!;
    internal DataGridView dgvDns   = null!;
    internal Label lblDnsStatus    = null!;
    internal ComboBox cmbAdapters  = null!;
}
