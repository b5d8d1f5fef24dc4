namespace MouseGesture;

/// <summary>一筆手勢：方向序列與它綁定的動作。</summary>
internal sealed class GestureItem
{
    /// <summary>方向序列，例如 "L"、"UD"（R L U D，以及對角 Q E Z C）。</summary>
    public string Sequence { get; set; } = "";
    public ActionType Action { get; set; }
    /// <summary>動作的參數：按鍵組合、程式路徑或網址。</summary>
    public string Param { get; set; } = "";
    /// <summary>清單與軌跡標籤上顯示的名稱。</summary>
    public string Name { get; set; } = "";
    public bool Enabled { get; set; } = true;

    public GestureItem Clone() => (GestureItem)MemberwiseClone();
}
