namespace MouseGesture.Tests;

public class ConfigTests
{
    public ConfigTests() => Directory.CreateDirectory(Path.GetDirectoryName(Desktop.Config)!);

    [Fact]
    public void SavedConfigLoadsBack()
    {
        var cfg = new AppConfig { Trigger = TriggerButton.Middle, Gestures = [new() { Sequence = "UL", Action = ActionType.OpenUrl, Param = "https://example.org", Name = "網站" }] };
        cfg.SetTrailColor(Color.FromArgb(255, 0x12, 0xAB, 0xEF));
        cfg.Save();
        Assert.Contains("\"Middle\"", File.ReadAllText(Desktop.Config));

        var back = AppConfig.Load();
        Assert.Equal(TriggerButton.Middle, back.Trigger);
        Assert.Equal(Color.FromArgb(255, 0x12, 0xAB, 0xEF).ToArgb(), back.GetTrailColor().ToArgb());
        var g = Assert.Single(back.Gestures);
        Assert.Equal(("UL", ActionType.OpenUrl, "https://example.org", "網站", true), (g.Sequence, g.Action, g.Param, g.Name, g.Enabled));
    }

    [Fact]
    public void MissingOrBrokenFileGivesTheDefaults()
    {
        File.Delete(Desktop.Config);
        Assert.Equal(AppConfig.Defaults().Count, AppConfig.Load().Gestures.Count);

        File.WriteAllText(Desktop.Config, "{ not json");
        var cfg = AppConfig.Load();
        Assert.Equal(AppConfig.Defaults().Select(g => g.Sequence), cfg.Gestures.Select(g => g.Sequence));
        Assert.Equal(TriggerButton.Right, cfg.Trigger);
        Assert.Contains("讀取設定檔失敗", File.ReadAllText(Path.Combine(Path.GetDirectoryName(Desktop.Config)!, "log.txt")));
    }

    [Fact]
    public void CloneEditsLeaveTheOriginal()
    {
        var cfg = new AppConfig { ExcludedProcesses = ["game"] };
        var copy = cfg.Clone();
        copy.Gestures[0].Sequence = "Q";
        copy.Gestures.RemoveAt(1);
        copy.ExcludedProcesses.Add("other");
        copy.SetTrailColor(Color.Red);

        Assert.Equal(AppConfig.Defaults().Select(g => g.Sequence), cfg.Gestures.Select(g => g.Sequence));
        Assert.Equal(["game"], cfg.ExcludedProcesses);
        Assert.Equal("#4A9EFF", cfg.TrailColor);
    }
}
