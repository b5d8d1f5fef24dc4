/*
 * Checks GestureRecognizer on its own. Feed resets a recognizer with a 20 px minimum segment and
 * adds points in order. The tests then read Sequence, or Add's result, which is true only when a
 * letter is appended.
 */
namespace MouseGesture.Tests;

public class RecognizerTests
{
    private static GestureRecognizer Feed(bool diagonals, params (int X, int Y)[] points)
    {
        var rec = new GestureRecognizer { MinSegment = 20, Diagonals = diagonals };
        rec.Reset();
        foreach (var (x, y) in points)
        {
            rec.Add(new Point(x, y));
        }
        return rec;
    }

    [Fact]
    public void FourDirectionsFollowTheScreen()
    {
        // Screen y grows downward, so (30, 0) to (30, 30) gives D.
        Assert.Equal("RDLU", Feed(false, (0, 0), (30, 0), (30, 30), (0, 30), (0, 0)).Sequence);
    }

    [Fact]
    public void DiagonalIsOwnDirectionOnlyWhenEnabled()
    {
        // (30, -30) is up and right, giving E; (-30, 30) is down and left, giving Z; with
        // diagonals off, the equal split comes out as R.
        Assert.Equal("E", Feed(true, (0, 0), (30, -30)).Sequence);
        Assert.Equal("Z", Feed(true, (0, 0), (-30, 30)).Sequence);
        Assert.Equal("R", Feed(false, (0, 0), (30, -30)).Sequence);
    }

    [Fact]
    public void ShortMovesAndRepeatsDoNotChangeTheSequence()
    {
        var rec = Feed(false, (0, 0));
        // 19 px is one short of MinSegment.
        Assert.False(rec.Add(new Point(19, 0)));
        Assert.Equal("", rec.Sequence);
        Assert.True(rec.Add(new Point(20, 0)));
        Assert.False(rec.Add(new Point(45, 0)));
        // The anchor moved to (45, 0), so 15 px more down is still short of a segment.
        Assert.False(rec.Add(new Point(45, 15)));
        Assert.True(rec.Add(new Point(45, 25)));
        Assert.Equal("RD", rec.Sequence);
    }

    [Fact]
    public void FreehandCurveGivesItsTwoDirections()
    {
        // A quarter circle that starts to the right and bends downward.
        var points = Enumerable.Range(0, 91).Select(a => a * Math.PI / 180)
            .Select(t => ((int)(200 * Math.Sin(t)), (int)(200 - 200 * Math.Cos(t)))).ToArray();
        // The early steps of the arc run mostly right and the later ones mostly down, so only R
        // and then D are added.
        Assert.Equal("RD", Feed(false, points).Sequence);
    }

    [Fact]
    public void ToArrowsKeepsOtherCharacters()
    {
        // Each letter maps in order to its arrow; x is no direction and is copied through.
        Assert.Equal("→←↑↓↖↗↙↘x", GestureRecognizer.ToArrows("RLUDQEZCx"));
    }
}
