namespace MouseGesture.Tests;

public class ActionExecutorTests
{
    public ActionExecutorTests() => Desktop.Init();

    [Fact]
    public void SendComboSendsModifiersAroundTheKey()
    {
        ActionExecutor.SendCombo("ctrl+Shift+T");
        Assert.Equal("key down 0x11\nkey down 0x10\nkey down 0x54\nkey up 0x54\nkey up 0x10\nkey up 0x11\n", Desktop.Record());

        ActionExecutor.SendCombo("Alt+7");
        Assert.Equal("key down 0x12\nkey down 0x37\nkey up 0x37\nkey up 0x12\n", Desktop.Record());
    }

    [Theory]
    [InlineData("Ctrl+Nothing")]
    [InlineData("Ctrl+Shift")]
    [InlineData("A+B")]
    [InlineData("Ctrl+Control")]
    public void UnparsableComboSendsNothing(string combo)
    {
        ActionExecutor.SendCombo(combo);
        Assert.Equal("", Desktop.Record());
    }

    [Fact]
    public void WindowActionsReachTheTarget()
    {
        var hwnd = new IntPtr(0x3001);
        Desktop.stub_add_window(hwnd, 3001, "/opt/editor/editor.exe", 2000, 0, 2400, 400);
        foreach (var action in new[] { ActionType.Minimize, ActionType.Maximize, ActionType.Maximize, ActionType.Close })
        {
            ActionExecutor.Execute(new GestureItem { Action = action }, hwnd);
        }
        Assert.Equal("window 0x3001 minimized\nwindow 0x3001 maximized\nwindow 0x3001 restored\nwindow 0x3001 closed\n", Desktop.Record());
    }

    [Fact]
    public void LaunchAppStartsTheProgramWithItsArguments()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        ActionExecutor.Execute(new GestureItem { Action = ActionType.LaunchApp, Param = $"/bin/sh | -c \"echo launched > {file}\"" }, IntPtr.Zero);
        for (int i = 0; i < 100 && !File.Exists(file); i++)
        {
            Thread.Sleep(50);
        }
        Assert.Equal("launched", File.ReadAllText(file).Trim());
        File.Delete(file);
    }
}
