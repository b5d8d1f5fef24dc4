/*
 * Drives the tray app's user-facing parts through real WinForms controls: the settings form and
 * what it raises through ConfigApplied, the gesture edit dialog's Result, a TrayContext that saves
 * and reapplies edited settings, and the login Run registry value. Controls are located by text or
 * property with Desktop.Find and buttons are pressed with PerformClick. Effects on a stubbed
 * window are read back from Desktop.Record.
 */
using System.Reflection;
using Microsoft.Win32;

namespace MouseGesture.Tests;

/// <summary>The start's jobs: the settings window, the edit dialog, applying settings, start at login.</summary>
public class TrayTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Desktop.Init runs before each one.
    /// </summary>
    public TrayTests() => Desktop.Init();

    private static void Click(Form form, string text) => Desktop.Find<Button>(form, b => b.Text == text).PerformClick();

    /// <summary>Presses and releases the left button twice on the row, where Mono's ListView takes the mouse: its inner rows control.</summary>
    private static void DoubleClick(ListView list, ListViewItem item)
    {
        // Single throws unless exactly one private field has a type named ItemControl.
        var rows = (Control)typeof(ListView).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Single(f => f.FieldType.Name == "ItemControl").GetValue(list)!;
        // The point is 100 px right and 4 px down from the item's corner in list coordinates,
        // mapped through the screen into the inner control's coordinates. An item at (0,20) gives
        // (100,24) in the list.
        var at = rows.PointToClient(list.PointToScreen(new Point(item.Bounds.X + 100, item.Bounds.Y + 4)));
        // The second press carries a click count of 2, so it reads as a double click.
        foreach (var clicks in new[] { 1, 2 })
        {
            var e = new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0);
            foreach (var step in new[] { "OnMouseDown", "OnMouseUp" })
            {
                // The protected handlers are invoked directly rather than through the message
                // loop.
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(rows, [e]);
            }
        }
    }

    private static AppConfig? RunSettings(string button)
    {
        AppConfig? applied = null;
        var form = new SettingsForm(new AppConfig());
        form.ConfigApplied += cfg => applied = cfg;
        form.Show();
        // Index 1 is read back as TriggerButton.Middle in the OK test.
        Desktop.Find<ComboBox>(form, _ => true).SelectedIndex = 1;
        Desktop.Find<NumericUpDown>(form, n => n.Maximum == 200).Value = 50;
        Desktop.Find<CheckBox>(form, c => c.Text.StartsWith("搖桿")).Checked = true;
        Desktop.Find<CheckBox>(form, c => c.Text == "畫出滑鼠軌跡").Checked = false;
        // The expected result, chrome and game, shows that entries are trimmed, blank lines
        // dropped and a case-only duplicate removed.
        Desktop.Find<TextBox>(form, t => t.Multiline).Lines = [" chrome ", "", "Chrome", "game"];
        Click(form, button);
        form.Dispose();
        // This stays null when ConfigApplied never fired, which is what Cancel is expected to
        // give.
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
        // With the name box still empty, picking an action fills in that action's label as the
        // name.
        actions.SelectedValue = ActionType.OpenUrl;
        Assert.Equal("開啟網址", boxes[2].Text);
        boxes[2].Text = "範例";
        actions.SelectedValue = ActionType.LaunchApp;
        boxes[1].Text = " /usr/bin/app|--new ";
        Click(dlg, "確定");

        var g = dlg.Result;
        // The sequence comes back upper-cased and the parameter trimmed, and the typed name
        // survives the later action change.
        Assert.Equal(("LU", ActionType.LaunchApp, "/usr/bin/app|--new", "範例"), (g.Sequence, g.Action, g.Param, g.Name));
        Assert.Equal(DialogResult.OK, dlg.DialogResult);

        using var edit = new GestureEditForm(new GestureItem { Sequence = "D", Action = ActionType.Minimize, Name = "最小化視窗" }, 20, false);
        edit.Show();
        Click(edit, "確定");
        Assert.Equal((ActionType.Minimize, "最小化視窗"), (edit.Result.Action, edit.Result.Name));
    }

    [Fact]
    public void AppliedSettingsAreSavedAndRun()
    {
        Desktop.stub_add_window(new IntPtr(0x5001), 50, "/opt/viewer/viewer.exe", 0, 0, 800, 600);
        var cfg = new AppConfig { Gestures = [new() { Sequence = "L", Action = ActionType.Minimize, Enabled = false }] };
        using var tray = new TrayContext(cfg);
        // A 120 px leftward right-button drag does nothing while the only gesture is disabled.
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        Assert.Equal("", Desktop.Record());

        tray.OpenSettings();
        var form = Application.OpenForms.OfType<SettingsForm>().Single();
        var list = Desktop.Find<ListView>(form, _ => true);
        list.Items[0].Checked = true;
        // The double-click opens the edit dialog, which is cancelled.
        SynchronizationContext.Current!.Post(_ => Application.OpenForms.OfType<GestureEditForm>().Single().Close(), null);
        DoubleClick(list, list.Items[0]);
        Assert.True(list.Items[0].Checked);
        Click(form, "確定");

        // The checkbox change is expected in what AppConfig.Load reads back.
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
            // The value is the quoted assembly path, stored under the name MouseGesture.
            Assert.Equal($"\"{typeof(Startup).Assembly.Location}\"", key!.GetValue("MouseGesture"));
        }
        Startup.Set(false);
        Assert.False(Startup.IsEnabled());
    }
}
