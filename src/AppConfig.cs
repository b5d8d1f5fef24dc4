using System.Text.Json;
using System.Text.Json.Serialization;

namespace MouseGesture;

/// <summary>所有設定；以 JSON 存在使用者的應用程式資料資料夾。</summary>
internal sealed class AppConfig
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public List<GestureItem> Gestures { get; set; } = Defaults();
    public TriggerButton Trigger { get; set; } = TriggerButton.Right;
    /// <summary>方向靈敏度：一段至少要移動的像素。</summary>
    public int MinSegment { get; set; } = 20;
    public bool Diagonals { get; set; }
    /// <summary>按住觸發鍵時點左鍵 = 上一頁。</summary>
    public bool RockerGestures { get; set; }
    public bool ShowTrail { get; set; } = true;
    /// <summary>軌跡顏色，"#4A9EFF" 格式。</summary>
    public string TrailColor { get; set; } = "#4A9EFF";
    public int TrailWidth { get; set; } = 4;
    public bool ShowLabel { get; set; } = true;
    /// <summary>不接受手勢的程序名（不含 .exe）。</summary>
    public List<string> ExcludedProcesses { get; set; } = [];

    public static string ConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MouseGesture", "config.json");

    public Color GetTrailColor() => ColorTranslator.FromHtml(TrailColor);

    public void SetTrailColor(Color color) => TrailColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>深複製：清單與每一筆手勢都是新的。</summary>
    public AppConfig Clone()
    {
        var copy = (AppConfig)MemberwiseClone();
        copy.Gestures = Gestures.Select(g => g.Clone()).ToList();
        copy.ExcludedProcesses = [.. ExcludedProcesses];
        return copy;
    }

    /// <summary>預設的手勢清單。</summary>
    public static List<GestureItem> Defaults() =>
    [
        new() { Sequence = "L", Action = ActionType.SendKeys, Param = "Alt+Left", Name = "上一頁" },
        new() { Sequence = "R", Action = ActionType.SendKeys, Param = "Alt+Right", Name = "下一頁" },
        new() { Sequence = "UD", Action = ActionType.SendKeys, Param = "F5", Name = "重新整理" },
        new() { Sequence = "LU", Action = ActionType.SendKeys, Param = "Ctrl+Shift+T", Name = "重新開啟關閉的分頁" },
        new() { Sequence = "D", Action = ActionType.Minimize, Name = "最小化視窗" },
        new() { Sequence = "U", Action = ActionType.Maximize, Name = "最大化 / 還原視窗" },
        new() { Sequence = "DR", Action = ActionType.Close, Name = "關閉視窗" },
        new() { Sequence = "RD", Action = ActionType.LaunchApp, Param = "notepad.exe", Name = "開啟記事本" },
        new() { Sequence = "RU", Action = ActionType.OpenUrl, Param = "https://www.google.com", Name = "開啟 Google" }
    ];

    /// <summary>讀取設定檔；沒有檔案或讀不了時用預設值。</summary>
    public static AppConfig Load()
    {
        try
        {
            if (File.Exists(ConfigPath))
            {
                return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath), JsonOptions) ?? new AppConfig();
            }
        }
        catch (Exception ex)
        {
            Log.Write("讀取設定檔失敗，改用預設值: " + ex.Message);
        }
        return new AppConfig();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(this, JsonOptions));
    }
}
