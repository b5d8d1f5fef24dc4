using Microsoft.Win32;

namespace MouseGesture.Tests;

/// <summary>The start's jobs: the settings window, the edit dialog, applying settings, start at login.</summary>
public class TrayTests
{
    public TrayTests() => Desktop.Init();

    private static void Click(Form form, string text) => Desktop.Find<Button>(form, b => b.Text == text).PerformClick();

    private static AppConfig? RunSettings(string button)
    {
        AppConfig? applied = null;
        var form = new SettingsForm(new AppConfig());
        form.ConfigApplied += cfg => applied = cfg;
        form.Show();
        Desktop.Find<ComboBox>(form, _ => true).SelectedIndex = 1;
        Desktop.Find<NumericUpDown>(form, n => n.Maximum == 200).Value = 50;
        Desktop.Find<CheckBox>(form, c => c.Text.StartsWith("搖桿")).Checked = true;
        Desktop.Find<CheckBox>(form, c => c.Text == "畫出滑鼠軌跡").Checked = false;
        Desktop.Find<TextBox>(form, t => t.Multiline).Lines = [" chrome ", "", "Chrome", "game"];
        Click(form, button);
        form.Dispose();
        return applied;
    }

    [Fact]
    public void SettingsOkHandsTheGeneralPageAndCancelNothing()
    {
        var cfg = RunSettings("確定")!;
        Assert.Equal((TriggerButton.Middle, 50, true, false), (cfg.Trigger, cfg.MinSegment, cfg.RockerGestures, cfg.ShowTrail));
        Assert.Equal(["chrome", "game"], cfg.ExcludedProcesses);
        Assert.Null(RunSettings("取消"));
    }

    [Fact]
    public void EditDialogReturnsTheTypedGesture()
    {
        using var dlg = new GestureEditForm(new GestureItem(), 20, false);
        dlg.Show();
        var boxes = dlg.Controls.OfType<TextBox>().ToArray(); // sequence, parameter, name
        var actions = Desktop.Find<ComboBox>(dlg, _ => true);
        boxes[0].Text = "lu";
        actions.SelectedValue = ActionType.OpenUrl;
        Assert.Equal("開啟網址", boxes[2].Text);
        boxes[2].Text = "範例";
        actions.SelectedValue = ActionType.LaunchApp;
        boxes[1].Text = " /usr/bin/app|--new ";
        Click(dlg, "確定");

        var g = dlg.Result;
        Assert.Equal(("LU", ActionType.LaunchApp, "/usr/bin/app|--new", "範例"), (g.Sequence, g.Action, g.Param, g.Name));
        Assert.Equal(DialogResult.OK, dlg.DialogResult);
    }

    [Fact]
    public void AppliedSettingsAreSavedAndRun()
    {
        Desktop.stub_add_window(new IntPtr(0x5001), 50, "/opt/viewer/viewer.exe", 0, 0, 800, 600);
        var cfg = new AppConfig { Gestures = [new() { Sequence = "L", Action = ActionType.Minimize, Enabled = false }] };
        using var tray = new TrayContext(cfg);
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        Assert.Equal("", Desktop.Record());

        tray.OpenSettings();
        var form = Application.OpenForms.OfType<SettingsForm>().Single();
        Desktop.Find<ListView>(form, _ => true).Items[0].Checked = true;
        Click(form, "確定");

        Assert.True(AppConfig.Load().Gestures.Single().Enabled);
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        Assert.Equal("window 0x5001 minimized\n", Desktop.Record());
    }

    [Fact]
    public void StartAtLoginWritesAndRemovesTheRunValue()
    {
        Startup.Set(true);
        Assert.True(Startup.IsEnabled());
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
        {
            Assert.Equal($"\"{typeof(Startup).Assembly.Location}\"", key!.GetValue("MouseGesture"));
        }
        Startup.Set(false);
        Assert.False(Startup.IsEnabled());
    }
}
