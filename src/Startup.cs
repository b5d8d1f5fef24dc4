/*
 * Turns launch-at-login on or off by writing or deleting a value, under the current user's Run
 * registry key, that holds the quoted path of the running executable. IsEnabled compares the
 * stored value with that same quoted command. Registry errors are caught: IsEnabled then reports
 * false, and Set logs the message.
 */
using Microsoft.Win32;

namespace MouseGesture;

/// <summary>登入時自動啟動（寫在各自的登錄檔 Run 機碼；不需要管理員權限）。</summary>
internal static class Startup
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "MouseGesture";

    private static string ExePath => Environment.ProcessPath ?? "";

    /// <summary>
    /// Quoting keeps a path that contains spaces read as one program.
    /// </summary>
    private static string Command => $"\"{ExePath}\"";

    public static bool IsEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey);
            var v = key?.GetValue(ValueName) as string;
            // Enabled only when the stored command runs this executable, as Set writes it.
            return string.Equals(v, Command, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    public static void Set(bool enable)
    {
        try
        {
            // Opens the key writable, creating it if absent.
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, true)
                            ?? Registry.CurrentUser.CreateSubKey(RunKey);
            if (enable)
            {
                // With no known process path, nothing is written.
                if (ExePath.Length == 0) return;
                key.SetValue(ValueName, Command);
            }
            else
            {
                // Passing false makes a missing value not an error.
                key.DeleteValue(ValueName, false);
            }
        }
        catch (Exception ex)
        {
            Log.Write("設定開機啟動失敗: " + ex.Message);
        }
    }
}
