using System.Runtime.InteropServices;

namespace MouseGesture.Tests;

/// <summary>The stand-in desktop and mouse of stubs/winapi.c, and a config folder of the tests' own.</summary>
internal static class Desktop
{
    static Desktop()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mouse-gesture-tests-" + Guid.NewGuid()));
    }

    /// <summary>The config file, in the tests' own folder.</summary>
    public static string Config => AppConfig.ConfigPath;

    /// <summary>Makes the calling thread the program's UI thread, as Application.Run does, and clears the record.</summary>
    public static void Init()
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Record();
    }

    [DllImport("user32", CharSet = CharSet.Unicode)]
    public static extern void stub_add_window(IntPtr hwnd, uint pid, string path, int left, int top, int right, int bottom);

    [DllImport("user32")]
    public static extern bool stub_mouse(int msg, int x, int y);

    [DllImport("user32")]
    private static extern IntPtr stub_record();

    /// <summary>What was sent and what reached the desktop since the last call, once posted work has run.</summary>
    public static string Record()
    {
        Application.DoEvents();
        return Marshal.PtrToStringAnsi(stub_record())!;
    }

    /// <summary>Presses <paramref name="down"/> at (x, y), moves by (dx, dy) in four steps and releases.</summary>
    public static void Drag(int down, int x, int y, int dx, int dy)
    {
        stub_mouse(down, x, y);
        for (int i = 1; i <= 4; i++)
        {
            stub_mouse(Native.WM_MOUSEMOVE, x + dx * i / 4, y + dy * i / 4);
        }
        stub_mouse(down + 1, x + dx, y + dy);
    }

    public static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
        root.Controls.Cast<Control>().Select(c => c is T t && match(t) ? t : Find(c, match)).FirstOrDefault(c => c != null)!;
}
