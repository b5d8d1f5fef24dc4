/*
 * Runs GestureEngine end to end against the Desktop helper. Each test builds an AppConfig,
 * installs an engine through Start, feeds mouse events with Drag or stub_mouse, and compares
 * Desktop.Record() with the expected log. That log holds foreground changes, key events, window
 * actions and the events that reached the desktop. The constructor registers this test's window
 * before any engine exists.
 */
namespace MouseGesture.Tests;

/// <summary>GestureEngine created and installed as the program does, driven through the stand-in mouse.</summary>
public class EngineTests : IDisposable
{
    /// <summary>
    /// Expected key log for Alt+Left: both keys go down, then come up in reverse order.
    /// </summary>
    private const string AltLeft = "key down 0x12\nkey down 0x25\nkey up 0x25\nkey up 0x12\n";
    /// <summary>
    /// Static, so each test instance takes a fresh handle; the pre-increment makes the first one
    /// 0x1001.
    /// </summary>
    private static int _nextWindow = 0x1000;
    private readonly IntPtr _window = new(++_nextWindow);
    private GestureEngine? _engine;

    public EngineTests()
    {
        Desktop.Init();
        Desktop.stub_add_window(_window, 77, "/opt/browser/browser.exe", 0, 0, 800, 600);
    }

    private GestureEngine Start(AppConfig cfg)
    {
        _engine = new GestureEngine(cfg);
        _engine.Install();
        return _engine;
    }

    /// <summary>
    /// Runs after every test, failed ones included, so the engine made by Start is disposed; it is
    /// null when Start was never called.
    /// </summary>
    public void Dispose() => _engine?.Dispose();

    [Fact]
    public void RightDragLeftSendsAltLeftToTheWindow()
    {
        Start(new AppConfig());
        // A 120 px move left with 5 px drift reads as the single letter L, which the default
        // config turns into Alt+Left after the window is brought to the foreground.
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 5);
        Assert.Equal($"foreground 0x{_window.ToInt64():X}\n" + AltLeft, Desktop.Record());
    }

    [Fact]
    public void ClickThatDoesNotMoveIsReplayedToTheDesktop()
    {
        Start(new AppConfig());
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, 3, 0);
        // A 3 px move is under a segment, so no gesture runs and the click is replayed, press and
        // release both at the release point (403, 300).
        Assert.Equal("desktop right down 403 300\ndesktop right up 403 300\n", Desktop.Record());
    }

    [Fact]
    public void RockerLeftClickSendsAltLeftAndTheReleaseRunsNothing()
    {
        Start(new AppConfig { RockerGestures = true });
        Desktop.stub_mouse(Native.WM_RBUTTONDOWN, 400, 300);
        Desktop.stub_mouse(Native.WM_MOUSEMOVE, 250, 300);
        // True means the engine kept the event; with rocker gestures on, the left click runs the
        // gesture, so the later right release adds nothing.
        Assert.True(Desktop.stub_mouse(Native.WM_LBUTTONDOWN, 250, 300));
        Assert.True(Desktop.stub_mouse(Native.WM_LBUTTONUP, 250, 300));
        Desktop.stub_mouse(Native.WM_RBUTTONUP, 250, 300);
        Assert.Equal(AltLeft, Desktop.Record());
    }

    [Fact]
    public void LeftClickWithoutRockerCancelsTheCapture()
    {
        Start(new AppConfig());
        Desktop.stub_mouse(Native.WM_RBUTTONDOWN, 400, 300);
        Desktop.stub_mouse(Native.WM_MOUSEMOVE, 250, 300);
        // Without rocker gestures the left press is still kept but ends the capture, so both
        // releases pass through and no shortcut is sent.
        Assert.True(Desktop.stub_mouse(Native.WM_LBUTTONDOWN, 250, 300));
        Assert.False(Desktop.stub_mouse(Native.WM_LBUTTONUP, 250, 300));
        Assert.False(Desktop.stub_mouse(Native.WM_RBUTTONUP, 250, 300));
        Assert.Equal("desktop left up 250 300\ndesktop right up 250 300\n", Desktop.Record());
    }

    [Fact]
    public void MiddleTriggerCapturesAndRightClicksPass()
    {
        Start(new AppConfig { Trigger = TriggerButton.Middle });
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, 0, 0);
        Desktop.Drag(Native.WM_MBUTTONDOWN, 400, 300, -120, 0);
        // The right click reaches the desktop unchanged, while the middle drag is captured as L.
        Assert.Equal($"desktop right down 400 300\ndesktop right up 400 300\nforeground 0x{_window.ToInt64():X}\n" + AltLeft, Desktop.Record());
    }

    [Fact]
    public void ExcludedProcessGetsItsClicksUntouched()
    {
        // The padded upper-case entry still matches this window's browser.exe, so matching ignores
        // surrounding spaces and case; press and release keep their real points.
        Start(new AppConfig { ExcludedProcesses = [" BROWSER "] });
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        Assert.Equal("desktop right down 400 300\ndesktop right up 280 300\n", Desktop.Record());
    }

    [Fact]
    public void DisabledEngineCapturesNothing()
    {
        Start(new AppConfig()).Enabled = false;
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        Assert.Equal("desktop right down 400 300\ndesktop right up 280 300\n", Desktop.Record());
    }

    [Fact]
    public void FirstEnabledGestureOfASequenceWinsWhateverItsCase()
    {
        Start(new AppConfig
        {
            Gestures =
            [
                new() { Sequence = "L", Action = ActionType.Close, Enabled = false },
                new() { Sequence = "l", Action = ActionType.Minimize },
                new() { Sequence = "L", Action = ActionType.Close }
            ]
        });
        Desktop.Drag(Native.WM_RBUTTONDOWN, 400, 300, -120, 0);
        // The disabled L is skipped, and lower-case l matches before the later L, so the window is
        // minimized rather than closed.
        Assert.Equal($"window 0x{_window.ToInt64():X} minimized\n", Desktop.Record());
    }
}
