using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MouseGesture;

/// <summary>執行手勢綁定的動作。</summary>
internal static class ActionExecutor
{
    /// <summary>清單與下拉選單顯示的動作說明。</summary>
    public static string Describe(ActionType type) => type switch
    {
        ActionType.SendKeys => "送出按鍵",
        ActionType.Minimize => "最小化視窗",
        ActionType.Maximize => "最大化 / 還原視窗",
        ActionType.Close => "關閉視窗",
        ActionType.LaunchApp => "啟動程式",
        ActionType.OpenUrl => "開啟網址",
        _ => type.ToString()
    };

    public static bool NeedsParam(ActionType type) =>
        type is ActionType.SendKeys or ActionType.LaunchApp or ActionType.OpenUrl;

    /// <summary>對手勢的目標視窗執行動作；失敗只寫進記錄檔。</summary>
    public static void Execute(GestureItem item, IntPtr target)
    {
        try
        {
            switch (item.Action)
            {
                case ActionType.SendKeys:
                    Native.SetForegroundWindow(target);
                    SendCombo(item.Param);
                    break;
                case ActionType.Minimize:
                    Native.PostMessage(target, Native.WM_SYSCOMMAND, new IntPtr(Native.SC_MINIMIZE), IntPtr.Zero);
                    break;
                case ActionType.Maximize:
                    int cmd = Native.IsZoomed(target) ? Native.SC_RESTORE : Native.SC_MAXIMIZE;
                    Native.PostMessage(target, Native.WM_SYSCOMMAND, new IntPtr(cmd), IntPtr.Zero);
                    break;
                case ActionType.Close:
                    Native.PostMessage(target, Native.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    break;
                case ActionType.LaunchApp:
                    // 「路徑|引數」
                    string[] parts = item.Param.Split(['|'], 2);
                    Process.Start(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
                    break;
                case ActionType.OpenUrl:
                    Process.Start(item.Param);
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Write($"執行「{item.Name}」失敗: {ex.Message}");
        }
    }

    /// <summary>送出按鍵組合，例如 "Ctrl+Shift+T"、"Alt+Left"、"F5"：
    /// 修飾鍵按下、主鍵按下放開、修飾鍵放開，一次 SendInput 送完。</summary>
    public static void SendCombo(string combo)
    {
        if (!TryParseCombo(combo, out List<ushort> mods, out Keys key))
        {
            Log.Write($"無法解析按鍵組合: {combo}");
            return;
        }
        Native.INPUT[] inputs =
        [
            .. mods.Select(m => KeyInput(m, false)),
            KeyInput((ushort)key, false),
            KeyInput((ushort)key, true),
            .. Enumerable.Reverse(mods).Select(m => KeyInput(m, true))
        ];
        Native.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<Native.INPUT>());
    }

    /// <summary>修飾鍵（Ctrl、Shift、Alt、Win，不分大小寫）加上正好一個依 Keys 命名的主鍵。</summary>
    private static bool TryParseCombo(string combo, out List<ushort> mods, out Keys key)
    {
        mods = [];
        key = Keys.None;
        foreach (string part in combo.Split('+').Select(p => p.Trim()))
        {
            switch (part.ToUpperInvariant())
            {
                case "CTRL": mods.Add((ushort)Keys.ControlKey); break;
                case "SHIFT": mods.Add((ushort)Keys.ShiftKey); break;
                case "ALT": mods.Add((ushort)Keys.Menu); break;
                case "WIN": mods.Add((ushort)Keys.LWin); break;
                default:
                    // 數字鍵在 Keys 裡叫 D0–D9；修飾旗標（大於 0xFF）不是一個鍵。
                    string name = part.Length == 1 && char.IsDigit(part[0]) ? "D" + part : part;
                    if (key != Keys.None || !Enum.TryParse(name, true, out key) || key is <= Keys.None or > (Keys)0xFF)
                    {
                        return false;
                    }
                    break;
            }
        }
        return key != Keys.None;
    }

    private static Native.INPUT KeyInput(ushort vk, bool up) => new()
    {
        type = Native.INPUT_KEYBOARD,
        U = new Native.InputUnion
        {
            ki = new Native.KEYBDINPUT { wVk = vk, dwFlags = up ? Native.KEYEVENTF_KEYUP : 0, dwExtraInfo = Native.SelfMarker }
        }
    };
}
