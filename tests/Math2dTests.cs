/*
 * Checks 2D geometry helpers: true-or-false collision tests between circles, points, segments,
 * oriented boxes and sectors, a point-on-segment test, the points where a circle meets a segment
 * or an infinite line, and the point of a segment closest to a circle. Touching on the boundary
 * counts as a hit, and points are compared to three decimal places.
 */
using static Common.Math2d;
using UnityEngine;
using Xunit;

public class Math2dTests
{
    /// <summary>
    /// Compares both coordinates to three decimal places, which absorbs float rounding in the
    /// intersection math.
    /// </summary>
    static void Near(float x, float y, Vector2 v)
    {
        Assert.Equal(x, v.x, 3);
        Assert.Equal(y, v.y, 3);
    }

    static LineSegment Seg(float x1, float y1, float x2, float y2)
    {
        LineSegment s;
        s.start = new Vector2(x1, y1);
        s.end = new Vector2(x2, y2);
        return s;
    }

    [Fact]
    public void CircleObbAndSegmentCollisionsHitOnTheBoundaryAndMissOutside()
    {
        Circle c = new Circle(new Vector2(1f, 1f), 5f);
        Vector2 onEdge = new Vector2(4f, 5f);
        Vector2 outside = new Vector2(4f, 5.1f);
        // (4,5) lies exactly 5 from (1,1), being 3 and 4 away along the axes; 0.1 higher it falls
        // outside.
        Assert.True(CollisionTest(ref c, ref onEdge));
        Assert.False(CollisionTest(ref c, ref outside));

        // centers 5 apart: radii 2 + 3 touch, 2 + 2.9 fall short
        Circle a = new Circle(Vector2.zero, 2f);
        Circle b = new Circle(new Vector2(3f, 4f), 3f);
        Circle b2 = new Circle(new Vector2(3f, 4f), 2.9f);
        Assert.True(CollisionTest(ref a, ref b));
        Assert.False(CollisionTest(ref a, ref b2));

        // the line y = 3 passes 3 from the center; the piece from x = 2 comes no closer than sqrt(13)
        Circle origin = new Circle(Vector2.zero, 3.5f);
        LineSegment across = Seg(-5f, 3f, 5f, 3f);
        LineSegment aside = Seg(2f, 3f, 6f, 3f);
        Assert.True(CollisionTest(ref origin, ref across));
        Assert.False(CollisionTest(ref origin, ref aside));

        // box at (1,1), axis (0.6,0.8), half sizes 1 across and 3 along the axis
        Obb obb = new Obb(new Vector2(1f, 1f), new Vector2(0.6f, 0.8f), 2f, 6f);
        Circle alongAxis = new Circle(new Vector2(3.4f, 4.2f), 1.5f);
        Circle acrossAxis = new Circle(new Vector2(-1.4f, 2.8f), 1.5f);
        // (3.4,4.2) is 4 along the axis from the center, 1 past the half-length of 3, so a circle
        // of radius 1.5 reaches the box; (-1.4,2.8) is 3 across, 2 past the half-width of 1, which
        // is out of reach.
        Assert.True(CollisionTest(ref obb, ref alongAxis));
        Assert.False(CollisionTest(ref obb, ref acrossAxis));
    }

    static bool Hits(Sector s, float x, float y, float r)
    {
        Circle c = new Circle(new Vector2(x, y), r);
        return CollisionTest(ref s, ref c);
    }

    [Fact]
    public void SectorHitsInsideTheAngleOrOnAnEdgeAndMissesBetweenAndBeyond()
    {
        // Radius 5 facing +x; the edges checked below lie 45 degrees to either side, so the
        // quarter-pi value acts as the half-angle.
        Sector s = new Sector(Vector2.zero, 5f, new Vector2(1f, 0f), (float)System.Math.PI / 4f);
        // A circle of radius 1 at (5.5,0) reaches back past the arc at 5, while one at (7,0) stops
        // 1 short.
        Assert.True(Hits(s, 5.5f, 0f, 1f));
        Assert.False(Hits(s, 7f, 0f, 1f));
        // (0,3) lies inside the radius but outside the angle, and the nearest edge is 2.12 away,
        // more than the radius of 1.
        Assert.False(Hits(s, 0f, 3f, 1f));
        // the 45 degree edges come within 2.12 of (0,3) and (0,-3)
        Assert.True(Hits(s, 0f, 3f, 2.5f));
        Assert.True(Hits(s, 0f, -3f, 2.5f));
        // A circle around the apex counts as a hit.
        Assert.True(Hits(s, 0f, 0f, 0.5f));
    }

    [Fact]
    public void IsPointOnSegmentAcceptsOnlyPointsBetweenTheEnds()
    {
        Vector2 start = new Vector2(1f, 1f);
        Vector2 end = new Vector2(5f, 3f);
        // (3,2) is the midpoint, (-1,0) and (7,4) lie on the line beyond either end, and (3,2.5)
        // is off the line.
        Assert.True(IsPointOnSegment(new Vector2(3f, 2f), start, end));
        Assert.True(IsPointOnSegment(end, start, end));
        Assert.False(IsPointOnSegment(new Vector2(-1f, 0f), start, end));
        Assert.False(IsPointOnSegment(new Vector2(7f, 4f), start, end));
        Assert.False(IsPointOnSegment(new Vector2(3f, 2.5f), start, end));
    }

    [Fact]
    public void IntersectLineSegmentCircleKeepsOnlyHitsOnTheSegmentInOrderFromStart()
    {
        // y = 3 cuts the circle of radius 5 at x = -4 and 4
        Circle c = new Circle(Vector2.zero, 5f);
        Vector2[] r = Intersect_LineSegment_Circle(c, Seg(-10f, 3f, 10f, 3f));
        Assert.Equal(2, r.Length);
        Near(-4f, 3f, r[0]);
        Near(4f, 3f, r[1]);

        // Hits are ordered from the segment's start, and running from x = 10 to 0 keeps only
        // (4,3), since -4 lies past the end.
        r = Intersect_LineSegment_Circle(c, Seg(10f, 3f, 0f, 3f));
        Assert.Single(r);
        Near(4f, 3f, r[0]);

        // y = 5 touches the circle at (0,5) alone, giving a single point.
        r = Intersect_LineSegment_Circle(c, Seg(-10f, 5f, 10f, 5f));
        Assert.Single(r);
        Near(0f, 5f, r[0]);

        // A line that misses the circle gives null, while a segment lying wholly inside it gives
        // an empty array.
        Assert.Null(Intersect_LineSegment_Circle(c, Seg(-10f, 6f, 10f, 6f)));
        Assert.Empty(Intersect_LineSegment_Circle(c, Seg(-1f, 3f, 1f, 3f)));

        // A zero-length segment inside the circle returns its own point.
        r = Intersect_LineSegment_Circle(c, Seg(1f, 1f, 1f, 1f));
        Assert.Single(r);
        Near(1f, 1f, r[0]);
    }

    [Fact]
    public void IntersectLineCircleSolvesSlopedAndVerticalLines()
    {
        // relative to the center (2,1) the line is y = -x + 5, meeting radius 5 at (0,5) and (5,0)
        Circle c = new Circle(new Vector2(2f, 1f), 5f);
        // In absolute terms the line is y = -x + 8, and the hit at (7,1) lies beyond both given
        // points, so the segment is treated as an infinite line.
        Vector2[] r = Intersect_Line_Circle(c, Seg(1f, 7f, 3f, 5f));
        Assert.Equal(2, r.Length);
        Near(2f, 6f, r[0]);
        Near(7f, 1f, r[1]);

        // y = 6 is 5 above the center, touching the circle at (2,6) alone; y = 7 misses it.
        r = Intersect_Line_Circle(c, Seg(0f, 6f, 4f, 6f));
        Assert.Single(r);
        Near(2f, 6f, r[0]);
        Assert.Null(Intersect_Line_Circle(c, Seg(0f, 7f, 4f, 7f)));

        // x = 5 is 3 from the center: y = 1 -/+ 4, lowest first whichever way the line runs
        r = Intersect_Line_Circle(c, Seg(5f, 10f, 5f, -10f));
        Assert.Equal(2, r.Length);
        Near(5f, -3f, r[0]);
        Near(5f, 5f, r[1]);

        // x = 7 is 5 right of the center, touching the circle at (7,1) alone; x = 8 misses it.
        r = Intersect_Line_Circle(c, Seg(7f, 0f, 7f, 2f));
        Assert.Single(r);
        Near(7f, 1f, r[0]);
        Assert.Null(Intersect_Line_Circle(c, Seg(8f, 0f, 8f, 2f)));
    }

    [Fact]
    public void ClosestLineSegmentCircleProjectsOrClampsToAnEnd()
    {
        Circle c = new Circle(Vector2.zero, 1f);
        Vector2 p;
        // The foot of the perpendicular from the center, (0,3), lies on the first segment; for the
        // other two it falls outside, and the nearer end, (2,3) or (-2,3), is returned.
        Closest_LineSegment_Circle(c, Seg(-5f, 3f, 5f, 3f), out p);
        Near(0f, 3f, p);
        Closest_LineSegment_Circle(c, Seg(2f, 3f, 6f, 3f), out p);
        Near(2f, 3f, p);
        Closest_LineSegment_Circle(c, Seg(-6f, 3f, -2f, 3f), out p);
        Near(-2f, 3f, p);
    }
}
