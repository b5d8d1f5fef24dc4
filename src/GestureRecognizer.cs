namespace MouseGesture;

/// <summary>把一連串的游標位置轉成方向序列（R L U D，啟用對角時再加 Q E Z C）。</summary>
internal sealed class GestureRecognizer
{
    private const string Letters = "RLUDQEZC";
    private const string Arrows = "→←↑↓↖↗↙↘";
    // 從正右方起逆時針每 45 度一個方向（螢幕的 y 往下增加）。
    private const string Sectors = "REUQLZDC";

    private Point _anchor;
    private bool _hasAnchor;

    /// <summary>離錨點至少這麼多像素才算一段。</summary>
    public int MinSegment { get; set; } = 20;
    public bool Diagonals { get; set; }
    public string Sequence { get; private set; } = "";

    public void Reset()
    {
        _hasAnchor = false;
        Sequence = "";
    }

    /// <returns>序列是否因這個點而改變</returns>
    public bool Add(Point pt)
    {
        if (!_hasAnchor)
        {
            _anchor = pt;
            _hasAnchor = true;
            return false;
        }
        int dx = pt.X - _anchor.X;
        int dy = pt.Y - _anchor.Y;
        if (dx * dx + dy * dy < MinSegment * MinSegment)
        {
            return false;
        }
        _anchor = pt;
        char dir = Diagonals
            ? Sectors[(int)Math.Round(Math.Atan2(-dy, dx) / (Math.PI / 4)) & 7]
            : Math.Abs(dx) >= Math.Abs(dy) ? (dx > 0 ? 'R' : 'L') : (dy > 0 ? 'D' : 'U');
        if (Sequence.Length > 0 && Sequence[Sequence.Length - 1] == dir)
        {
            return false;
        }
        Sequence += dir;
        return true;
    }

    /// <summary>把序列的每個字母換成箭頭，其他字元照留。</summary>
    public static string ToArrows(string seq) =>
        string.Concat(seq.Select(c => Letters.IndexOf(c) is var i and >= 0 ? Arrows[i] : c));
}
