// Stand-in for the mouse and for Windows' delivery of low-level hook calls, on the stand-in of the
// Windows API (stubs/winapi.c). It starts a timer on the main thread, then runs the program's own
// entry point there; each tick plays the next line of a device script:
//   window HANDLE PID IMAGEPATH LEFT TOP RIGHT BOTTOM | down BUTTON X Y | move X Y | up BUTTON X Y
//   | wait MS | exit | # comment        (BUTTON: right, middle or left)
// Without a script the program runs idle on the stand-in desktop. Not part of the program.
using System.Runtime.InteropServices;
using MouseGesture;

namespace MouseDevice;

internal static class MouseDevice
{
    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern void stub_add_window(IntPtr hwnd, uint pid, string path, int left, int top, int right, int bottom);

    [DllImport("user32")]
    private static extern bool stub_mouse(int msg, int x, int y);

    [STAThread]
    private static void Main(string[] args)
    {
        var script = new Queue<string>(args.Length > 0 ? File.ReadAllLines(args[0]) : []);
        DateTime resume = DateTime.MinValue;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            while (DateTime.Now >= resume && script.Count > 0)
            {
                string[] w = script.Dequeue().Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#"))
                {
                    continue;
                }
                int N(int i) => int.Parse(w[i]);
                switch (w[0])
                {
                    case "window":
                        stub_add_window(new IntPtr(Convert.ToInt64(w[1], 16)), uint.Parse(w[2]), w[3], N(4), N(5), N(6), N(7));
                        continue;
                    case "wait":
                        resume = DateTime.Now.AddMilliseconds(N(1));
                        break;
                    case "exit":
                        Application.Exit();
                        break;
                    case "move":
                        stub_mouse(Native.WM_MOUSEMOVE, N(1), N(2));
                        break;
                    default:
                        // The button-up message of each button is its button-down message plus one.
                        int msg = w[1] switch { "right" => Native.WM_RBUTTONDOWN, "middle" => Native.WM_MBUTTONDOWN, _ => Native.WM_LBUTTONDOWN }
                                  + (w[0] == "up" ? 1 : 0);
                        stub_mouse(msg, N(2), N(3));
                        break;
                }
                return;
            }
        };
        timer.Start();
        MouseGesture.Program.Main();
    }
}
