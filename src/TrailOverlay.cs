using System.Drawing.Drawing2D;

namespace MouseGesture;

/// <summary>畫手勢軌跡的透明視窗：蓋住整個虛擬螢幕、永遠在最上層，
/// 不搶焦點、滑鼠點擊會穿透；旁邊可顯示手勢標籤。</summary>
internal sealed class TrailOverlay : Form
{
    private readonly List<(Point From, Point To)> _segments = [];
    private Pen _pen = new(Color.Black);
    private bool _showLabel;
    private string _label = "";
    private Point _cursor;

    public TrailOverlay()
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        TopMost = true;
        DoubleBuffered = true;
        // 這個顏色的像素是透明的。
        BackColor = TransparencyKey = Color.FromArgb(1, 2, 3);
        Font = new Font("Microsoft JhengHei UI", 11f, FontStyle.Bold);
    }

    protected override bool ShowWithoutActivation => true;

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            cp.ExStyle |= Native.WS_EX_LAYERED | Native.WS_EX_TRANSPARENT | Native.WS_EX_TOOLWINDOW | Native.WS_EX_NOACTIVATE;
            return cp;
        }
    }

    public void Begin(Point start, Color color, int width, bool showLabel)
    {
        _pen.Dispose();
        _pen = new Pen(color, width) { StartCap = LineCap.Round, EndCap = LineCap.Round };
        _showLabel = showLabel;
        _label = "";
        _segments.Clear();
        _cursor = start;
        Bounds = SystemInformation.VirtualScreen;
        Show();
        Invalidate();
    }

    public void AddSegment(Point from, Point to)
    {
        _segments.Add((PointToClient(from), PointToClient(to)));
        _cursor = to;
        Invalidate();
    }

    public void SetLabel(string arrows, string name)
    {
        _label = $"{arrows}  {name}";
        Invalidate();
    }

    public void End()
    {
        Hide();
        _segments.Clear();
        _label = "";
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        foreach (var (from, to) in _segments)
        {
            g.DrawLine(_pen, from, to);
        }
        if (_showLabel && _label.Length > 0)
        {
            var at = PointToClient(_cursor) + new Size(18, 18);
            var size = g.MeasureString(_label, Font);
            using var back = new SolidBrush(Color.FromArgb(40, 40, 48));
            g.FillRectangle(back, at.X, at.Y, size.Width + 12, size.Height + 8);
            g.DrawString(_label, Font, Brushes.White, at.X + 6, at.Y + 4);
        }
    }
}
