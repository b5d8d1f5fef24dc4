using Microsoft.Win32;

namespace MouseGesture;

internal static class Program
{
    [STAThread]
    internal static void Main()
    {
        Application.EnableVisualStyles();
        using var tray = new TrayContext(AppConfig.Load());
        Application.Run(tray);
    }
}

/// <summary>系統匣圖示與選單：建立並掛上手勢引擎，開啟設定視窗。</summary>
internal sealed class TrayContext : ApplicationContext
{
    private AppConfig _cfg;
    private readonly NotifyIcon _tray = new() { Text = "滑鼠手勢" };
    private readonly GestureEngine _engine;
    private readonly ToolStripMenuItem _miEnabled = new("啟用手勢") { Checked = true };
    private readonly ToolStripMenuItem _miStartup = new("開機時自動啟動");
    private SettingsForm? _settings;

    public TrayContext(AppConfig cfg)
    {
        _cfg = cfg;
        var menu = new ContextMenuStrip();
        _engine = new GestureEngine(cfg);
        _engine.GestureExecuted += g => Log.Write($"執行手勢 {g.Sequence}「{g.Name}」");
        try
        {
            _engine.Install();
        }
        catch (InvalidOperationException ex)
        {
            Log.Write(ex.Message);
            MessageBox.Show(ex.Message, "滑鼠手勢", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        _miEnabled.Click += (_, _) =>
        {
            _engine.Enabled = _miEnabled.Checked = !_miEnabled.Checked;
            _tray.Icon = AppIcon.Create(_engine.Enabled);
        };
        _miStartup.Checked = Startup.IsEnabled();
        _miStartup.Click += (_, _) =>
        {
            Startup.Set(!_miStartup.Checked);
            _miStartup.Checked = Startup.IsEnabled();
        };
        menu.Items.Add(_miEnabled);
        menu.Items.Add("設定…", null, (_, _) => OpenSettings());
        menu.Items.Add(_miStartup);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("結束", null, (_, _) => ExitThread());

        _tray.Icon = AppIcon.Create(_engine.Enabled);
        _tray.ContextMenuStrip = menu;
        _tray.DoubleClick += (_, _) => OpenSettings();
        _tray.Visible = true;

        // 從睡眠醒來後 Windows 可能拿掉低階鉤子，所以重新掛上。
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
    }

    internal void OpenSettings()
    {
        if (_settings != null)
        {
            _settings.Activate();
            return;
        }
        _settings = new SettingsForm(_cfg);
        _settings.ConfigApplied += cfg =>
        {
            _cfg = cfg;
            _cfg.Save();
            _engine.ApplyConfig(cfg);
        };
        _settings.FormClosed += (_, _) => _settings = null;
        _settings.Show();
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Resume)
        {
            _engine.Reinstall();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            _engine.Dispose();
            _tray.Dispose();
        }
        base.Dispose(disposing);
    }
}
