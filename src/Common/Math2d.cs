/*
 * Answers 2D overlap questions (the CollisionTest overloads, returning bool) and
 * intersection-point queries among circles, sectors, oriented boxes, segments and points. The
 * composite tests reuse the simpler ones. Circle-segment goes through Closest_LineSegment_Circle,
 * box-circle through ClosestPointOnObb, and sector-circle through a bounding-circle check, an
 * angle test and two circle-segment tests on the sector's edges. All five CollisionTest overloads
 * compare squared distances with <=, so touching counts as a collision. Direction vectors such as
 * Sector.dir and Obb.axis are used as unit vectors. Intersect_LineSegment_Circle hands back shared
 * static arrays, while Intersect_Line_Circle allocates new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Common
{
  /// <summary>
  /// math library
  /// 
  /// user can invoke CollisionTest to see whether two primitives collide with each other.
  /// user can invoke Intersect to find the points where the two primitives intersect with each other.
  /// 
  /// Current Combination:
  /// 1.Circle
  /// 2.Sector
  /// 3.Obb
  /// 4.LineSegment
  /// </summary>
  public static class Math2d
  {
    #region Basic Struct Defintion

    public struct Circle
    {
      public Vector2   center;
      public float     radius;

      public Circle(Vector2 center, float radius)
      {
        this.center = center;
        this.radius = radius;
      }
    }

    /// <summary>
    /// Pie-slice region of the given radius around center, opening symmetrically about dir. The
    /// constructor fills sideDir1, sideDir2 and cosHalfAngle once, so the collision test needs no
    /// trigonometry.
    /// </summary>
    public struct Sector
    {
      public Vector2 center;
      public float   radius;

      public Vector2 sideDir1;
      public Vector2 sideDir2;

      /// <summary>
      /// Middle direction of the sector. CollisionTest compares its dot product with a unit vector
      /// against cosHalfAngle, which works as an angle test only when dir has unit length.
      /// </summary>
      public Vector2 dir;

      /// <summary>
      /// value = cos(half_angle_radian)
      /// </summary>
      public float   cosHalfAngle;

      public Circle ToCircle()
      {
        return new Circle(center, radius);
      }

      /// <summary>
      /// Applies the 2D rotation matrix by +a for sideDir1 and by -a for sideDir2; only the sine
      /// changes sign. With centerDir (1,0) and a of 90 degrees, sideDir1 is (0,1) and sideDir2 is
      /// (0,-1).
      /// </summary>
      private static void RotateDir(Vector2 centerDir, float cos_a, float sin_a, out Vector2 sideDir1, out Vector2 sideDir2)
      {
        float cosNegativeAngle = cos_a;
        float sinNegativeAngle = -sin_a;

        sideDir1 = new Vector2
        (
          centerDir.x * cos_a - centerDir.y * sin_a,
          centerDir.x * sin_a + centerDir.y * cos_a
        );

        sideDir2 = new Vector2
        (
         centerDir.x * cosNegativeAngle - centerDir.y * sinNegativeAngle,
         centerDir.x * sinNegativeAngle + centerDir.y * cosNegativeAngle
        );
      }

      /// <summary>
      /// halfAngleRad is half the opening angle in radians, so a quarter-circle sector passes pi/4.
      /// </summary>
      public Sector(Vector2 center, float radius, Vector2 dir, float halfAngleRad)
      {
        this.center = center;
        this.radius = radius;

        this.dir = dir;

        float cos_a = Mathf.Cos(halfAngleRad);
        float sin_a = Mathf.Sin(halfAngleRad);

        RotateDir(dir, cos_a, sin_a, out sideDir1, out sideDir2);

        this.cosHalfAngle = cos_a;
      }
    }

    /// <summary>
    /// Oriented box. ClosestPointOnObb reads exterts.y as the half extent along axis and exterts.x
    /// as the half extent along axis rotated by +90 degrees, and uses axis as a unit vector.
    /// </summary>
    public struct Obb
    {
      public Vector2 center;
      public Vector2 exterts;
      public Vector2 axis;

			/// <summary>
			/// height is measured along axisDir and width across it, each halved into exterts.
			/// </summary>
			public Obb (Vector2 center, Vector2 axisDir, float width, float height)
			{
        axis = axisDir;
        this.center = center;
				this.exterts = new Vector2 (width * 0.5f, height * 0.5f);
      }

      /// <summary>
      /// create obb from the center of one side, an axis, halfWidth and length.
      /// </summary>
      /// <param name="sideCenter"></param>
      /// <param name="axisDir"></param>
      /// <param name="halfWidth"></param>
      /// <param name="length"></param>
      /// <param name="unused"></param>
      public Obb(Vector2 sideCenter, Vector2 axisDir, float halfWidth, float length, int unused)
      {
        // mid is the center of the opposite side, length along axisDir, so center lies halfway
        // between the two sides. Example: sideCenter (0,0), axis (1,0), halfWidth 1 and length 4
        // give center (2,0) and exterts (1,2). The int parameter only sets this signature apart
        // from the four-argument constructor, whose parameter types are otherwise the same.
        Vector2 mid = sideCenter + axisDir * length;
        center = (sideCenter + mid) * 0.5f;

        axis   = axisDir;

				this.exterts = new Vector2 (halfWidth, length * 0.5f);
			}
		}

    public struct LineSegment
    {
      public Vector2 start;
      public Vector2 end;
    }

    #endregion

    #region Basic Functions

		/// <summary>
		/// Takes both vectors by ref, so struct fields are passed without being copied.
		/// </summary>
		public static float VectorDot (ref Vector2 a, ref Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

    #endregion


    #region Collision Test/Intersect Functions


    /// <summary>
    /// Inclusive point-in-circle test on squared distances, which avoids a square root. Here
    /// radiusSum holds just the one radius, squared.
    /// </summary>
    public static bool CollisionTest(ref Circle circle1, ref Vector2 pt)
    {
      Vector2 distanceCenter = circle1.center - pt;
			float centerDistanceSqrMagnitude = distanceCenter.sqrMagnitude;

      float radiusSum             = circle1.radius;
            radiusSum            *= radiusSum;

      return centerDistanceSqrMagnitude <= radiusSum;
    }

    /// <summary>
    /// Circles overlap or touch when the center distance is at most the sum of the radii. Centers
    /// (0,0) and (3,4) with radii 2 and 3 give 25 &lt;= 25, so the result is true.
    /// </summary>
    public static bool CollisionTest(ref Circle circle1, ref Circle circle2)
    {
      Vector2 distanceCenter = circle1.center - circle2.center;
      float centerDistanceSqrMagnitude = distanceCenter.sqrMagnitude;

      float radiusSum = circle1.radius + circle2.radius;
      radiusSum *= radiusSum;

      return centerDistanceSqrMagnitude <= radiusSum;
    }

    /// <summary>
    /// Finds the segment point nearest the circle center and accepts if that point lies within the
    /// radius, rim included.
    /// </summary>
    public static bool CollisionTest(ref Circle circle, ref LineSegment line)
    {
      Vector2 pt;
      Closest_LineSegment_Circle(circle, line, out pt);
      if ((circle.center - pt).sqrMagnitude <= circle.radius * circle.radius)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Rejects early against the sector's bounding circle. It then accepts if the circle center
    /// lies within the half angle, and finally tests the two straight edges as segments.
    /// </summary>
    public static bool CollisionTest(ref Sector sector, ref Circle circle)
    {
      var circle1 = sector.ToCircle();

      float radiusSum = circle1.radius + circle.radius;
      radiusSum *= radiusSum;

      Vector2 pt = circle.center - circle1.center;

      float distanceSqrMagnitude = pt.sqrMagnitude; 
      if (distanceSqrMagnitude > radiusSum)
      {
        return false;
      }

      // If both centers coincide, distance is zero and the normalized pt becomes NaN, so the angle
      // test fails. The edge tests below then return true, because each edge starts at the sector
      // center.
      float distance = Mathf.Sqrt(distanceSqrMagnitude);
      float invDistance = 1f / distance;

      pt.x = pt.x * invDistance;
      pt.y = pt.y * invDistance;

      // ag is the cosine of the angle between dir and the direction to the circle center. ag >=
      // cosHalfAngle means that angle is at most the half angle, and the first check already
      // bounds the distance.
      float ag = VectorDot(ref sector.dir, ref pt);

      //angle test
      if (ag >= sector.cosHalfAngle)
      {
        return true;
      }

      // When the center lies outside the angular range, the circle can still overlap by crossing
      // either straight edge. Each edge runs from the center along sideDir1 or sideDir2 for the
      // full radius.
      LineSegment side;
      side.start = sector.center;
      side.end = sector.center + (sector.sideDir1 * sector.radius);
      if (CollisionTest(ref circle, ref side))
      {
        return true;
      }

      side.end = sector.center + (sector.sideDir2 * sector.radius);
      if (CollisionTest(ref circle, ref side))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// A circle center inside the box maps to itself, so the distance is zero and the test passes.
    /// </summary>
    public static bool CollisionTest(ref Obb obb, ref Circle circle)
    {
      Vector2 pt = ClosestPointOnObb(ref obb, ref circle.center);

      return (pt - circle.center).sqrMagnitude <= (circle.radius * circle.radius);
    }

    /// <summary>
    /// Projects the offset onto axis and clamps it to ±exterts.y, then onto (-axis.y, axis.x) and
    /// clamps it to ±exterts.x, and rebuilds the point from center. Example: center (0,0), axis
    /// (1,0), exterts (1,2) and point (5,3) give (2,1).
    /// </summary>
    public static Vector2 ClosestPointOnObb(ref Obb obb, ref Vector2 pt)
    {
      Vector2 result;
      Vector2 distanceCenter = pt - obb.center;

      result = obb.center;

      float distance = VectorDot(ref distanceCenter, ref obb.axis);
      if (distance > obb.exterts.y)
      {
        distance = obb.exterts.y;
      }
      if (distance < -obb.exterts.y)
      {
        distance = -obb.exterts.y;
      }

      result += distance * obb.axis;

      Vector2 y_axis = new Vector2(-obb.axis.y, obb.axis.x);

      distance = VectorDot(ref distanceCenter, ref y_axis);

      if (distance > obb.exterts.x)
      {
        distance = obb.exterts.x;
      }
      if (distance < -obb.exterts.x)
      {
        distance = -obb.exterts.x;
      }

      result += distance * y_axis;

      return result;
    }

	/// <summary>
	/// Accepts a point that is not behind start, lies within the segment's length from start, and
	/// is nearly collinear. The unnormalized perpendicular dot equals the segment length times the
	/// point's distance from the line, so the tolerated distance is 1e-05 divided by that length.
	/// Example: segment (0,0)-(2,0) accepts (1,0) but rejects (3,0), since 9 &gt; 4.
	/// </summary>
	public static bool IsPointOnSegment(Vector2 point, Vector2 start, Vector2 end)
	{
        Vector2 direction = end - start;
        Vector2 startToPoint = point - start;

        if (Vector2.Dot(startToPoint, direction) >= 0f)
        {
            Vector2 rotOnePerpendicular90Degree = new Vector2(-direction.y, direction.x);
            float toPointDotRot90 = VectorDot(ref startToPoint, ref rotOnePerpendicular90Degree);
            //dot == 0, mean the point opoosite
            if (Mathf.Abs(toPointDotRot90) < 1e-05f && startToPoint.sqrMagnitude <= direction.sqrMagnitude)
            {
                return true;
            }
        }

        return false;

	}

    /// <summary>
    /// Buffers reused by Intersect_LineSegment_Circle, whose one- and two-point results are these
    /// same arrays. A later call overwrites them, so a caller that needs the points afterwards must
    /// copy them first.
    /// </summary>
    private static List<Vector2> SOLVES_HOLDER = new List<Vector2>(2);
    private static Vector2[] SOLVES_HOLDER_1 = new Vector2[1];
    private static Vector2[] SOLVES_HOLDER_2 = new Vector2[2];
    /// <summary>
    /// Finds where a circle meets a finite segment, listing the points from start toward end.
    /// Example: center (0,0), radius 5 and segment (-10,3) to (10,3) give vn 3, t 4, and the points
    /// (-4,3) and (4,3).
    /// </summary>
    public static Vector2[] Intersect_LineSegment_Circle(Circle circle, LineSegment line)
    {
      Vector2[] solves = null;
      Vector2 direction = line.end - line.start;
		float directionDistanceSqrMagnitude = direction.sqrMagnitude;

      float radiusSqrLength = circle.radius * circle.radius;

      if (directionDistanceSqrMagnitude > Single.Epsilon)
      {
        var normal = new Vector2(-direction.y, direction.x);
			normal.Normalize ();
          var centerOffset = line.start - circle.center;

          // vn is the signed distance from the circle center to the segment's infinite line,
          // measured along the unit normal.
          float vn = VectorDot(ref centerOffset, ref normal);
          if (vn < circle.radius)
          {
            // Pythagoras gives t as half the chord: radius 5 and vn 3 give t 4. ptProj is the foot
            // of the perpendicular from the center onto the line.
            float t = Mathf.Sqrt(radiusSqrLength - vn * vn);
            var ptProj = circle.center + vn * normal;

            // direction becomes the unit vector along the segment (the normal rotated back by 90
            // degrees), so pt1 comes before pt2 going from start to end.
            direction.x = normal.y;
            direction.y = -normal.x;
            var pt1 = ptProj - t * direction;
            var pt2 = ptProj + t * direction;

            var xVector = line.start - pt1;
            var yVector = line.end - pt1;

            List<Vector2>   points = SOLVES_HOLDER;
			points.Clear();

            // A non-positive dot between the vectors from a chord point to both ends places the
            // point between them. The length check then compares its distance from start against
            // the squared segment length.
            if (VectorDot(ref xVector, ref yVector) <= 0)
            {
              Vector2 distance = pt1 - line.start;
					float distancesqrLength     = distance.sqrMagnitude;
              if (distancesqrLength <= directionDistanceSqrMagnitude)
              {
                points.Add(pt1);
              }
            }

            xVector = line.start - pt2;
            yVector = line.end - pt2;

            if (VectorDot(ref xVector, ref yVector) <= 0)
            {
              Vector2 distance = pt2 - line.start;
					float distancesqrLength     = distance.sqrMagnitude;
					if (distancesqrLength <= directionDistanceSqrMagnitude)
              {
                points.Add(pt2);
              }
            }

            // One or two points are copied into the shared arrays. With no point kept, ToArray
            // returns a new empty array, not null.
            if (points.Count == 1)
            {
              solves = SOLVES_HOLDER_1;
              solves[0] = points[0];
              
            }
            else if (points.Count == 2)
            {
              solves = SOLVES_HOLDER_2;
				solves[0] = points[0];
              solves[1] = points[1];
            }
            else
            {
              solves = points.ToArray();
            }
          }
          else if (vn == circle.radius)
          {
            // vn equals the radius exactly, so the line touches the circle at one point on the
            // normal's positive side. That point is kept only if it lies between the ends.
            var pt1 = circle.center + circle.radius * normal;

            var xVector = line.start - pt1;
            var yVector = line.end - pt1;

            if (VectorDot(ref xVector, ref yVector) <= 0)
            {
              solves = SOLVES_HOLDER_1;
				solves[0] = pt1;
            }
          }
      }
      else // the line is degeneracy
      {
        // A segment with squared length at most Single.Epsilon is treated as the point start,
        // reported only when it lies strictly inside the circle.
        float distnaceSqrLength = (line.start - circle.center).sqrMagnitude;
        if (distnaceSqrLength < radiusSqrLength)
        {
          solves = SOLVES_HOLDER_1;
		      solves[0] = line.start;
        }
      }

      return solves;
    }

    
    /// <summary>
    /// Intersects the circle with the infinite line through the segment's ends, so points beyond
    /// the ends are returned too. Coordinates are shifted so the circle center is the origin.
    /// </summary>
    public static Vector2[] Intersect_Line_Circle(Circle circle, LineSegment line)
    {
      Vector2[] solves = null;
      
      // new center of coordinate
      Vector2 vector1 = line.start - circle.center;
      Vector2 vector2 = line.end - circle.center;

      float x_offset = vector2.x - vector1.x;

      float radiusSqrLength = circle.radius * circle.radius;

      if(Mathf.Abs(x_offset) > float.Epsilon)
      {
        float y_offset = vector2.y - vector1.y;

        // In the shifted frame the line is y = slope·x + intercept. Substituting into x² + y² = r²
        // gives denominator·x² + val·x + (intercept² − r²) = 0.
        float slope = y_offset / x_offset;

        float intercept = (vector1.y - (slope) * vector1.x);
        float intercept_2 = intercept * intercept;

        float denominator = 1 + slope * slope;

        float val = 2 * slope * intercept;

        //hold on the calculation information
        float dscriminant = intercept_2 - radiusSqrLength;
        // This is the discriminant b² − 4ac: negative means the line misses the circle, zero means
        // it is tangent.
        dscriminant = val * val - 4.0f * denominator * dscriminant;

        if(dscriminant < 0f)
        {
          return null;
        }

        // Roots are x = (−val ± √disc) / (2·denominator), as offsets from the center; y comes back
        // from the line equation.
        float half_inv_val = 0.5f / denominator;
        float sqroot = dscriminant > 0 ? Mathf.Sqrt(dscriminant) : 0;
        float t2     = (-val + sqroot) * half_inv_val;
        if (dscriminant == 0f)
        {
          solves = new Vector2[1];
          solves[0].x = circle.center.x + t2;
          solves[0].y = circle.center.y + (slope) * t2 + intercept;

          return solves;
        }

        float t1 = (-val - sqroot) * half_inv_val;

        // With a positive denominator and discriminant, t2 exceeds t1, so the swap puts the
        // smaller x first. Radius 5 and the line y = 3 relative to the center give (−4,3) and then
        // (4,3).
        float temp1 = t2 - vector1.x;
        float temp2 = t1 - vector1.x;
        if(temp1 > temp2)
        {
          float temp3 = t2;
          t2 = t1;
          t1 = temp3;
        }

        solves = new Vector2[2];
        solves[0].x = circle.center.x + t2;
        solves[0].y = circle.center.y + (slope) * t2 + intercept;

        solves[1].x = circle.center.x + t1;
        solves[1].y = circle.center.y + (slope) * t1 + intercept;

        return solves;
      }
      else
      {
        // For a vertical line x is fixed at vector1.x, so the points are y = ±√(r² − x²) from the
        // center. A negative val means the line misses.
        float val = radiusSqrLength - (vector1.x * vector1.x);
        if(val < 0f)
        {
          //undefined cases
          return null;
        }

        float val2 = Mathf.Sqrt(val);
        if(val > 0)
        {
          float t1 = -val2;
          float t2 = val2 - vector1.y;
          float temp = t1 - vector1.y;
          // val2 is positive here, so the swap always runs and leaves val2 as the negative root,
          // putting the lower point first. Radius 5 and the line x = 3 give (3,−4) and then (3,4).
          if(t2 > temp)
          {
            float swap_temp = val2;
            val2 = t1;
            t1   = swap_temp;
          }

          solves = new Vector2[2];
          solves[0].x = line.start.x;
          solves[0].y = circle.center.y + val2;

          solves[1].x = line.start.x;
          solves[1].y = circle.center.y + t1;

          return solves;
        }
        else if(val == 0)
        {
          solves = new Vector2[1];
          solves[0].x = line.start.x;
          solves[0].y = circle.center.y + val2;

          return solves;
        }
      }

      // Only a NaN val fails all three comparisons above and reaches this line.
      return null;
    }

    /// <summary>
    /// Finds the segment point nearest the circle center; the radius is not used. The signs of the
    /// center's projections measured from start and from end show whether its foot falls inside the
    /// segment, before start, or past end.
    /// </summary>
    public static void Closest_LineSegment_Circle(Circle circle, LineSegment line, out Vector2 point)
    {
      Vector2 lineDir = line.end - line.start;
      Vector2 ptToStartDir = circle.center - line.start;
      Vector2 ptToEndDir = circle.center - line.end;

      float ptToStartProj = VectorDot(ref ptToStartDir, ref lineDir);
      float ptToEndProj = VectorDot(ref ptToEndDir, ref lineDir);

      //point is on the segment
      if (ptToStartProj * ptToEndProj < 0)
      {
        point = Vector2.zero;

        // Opposite signs need a nonzero direction, so this never divides by zero. Example: segment
        // (0,0)-(10,0) and center (4,3) give projections 40 and −60, length 10, and point (4,0).
        float dirlen            = lineDir.sqrMagnitude;
        float dirInverseLength  = 1f / Mathf.Sqrt(dirlen);
        
        lineDir.x              *= dirInverseLength;
        lineDir.y              *= dirInverseLength;

        ptToStartProj          *= dirInverseLength;

        point = line.start + lineDir * ptToStartProj;
      }
        //point is closer to the start of segment
      else if (ptToStartProj <= 0f)
      {
        // A zero-length segment also lands here, since both projections are zero and the product
        // test above fails.
        point = line.start;
      }
        //point is closer to the end of the segment
      else if (ptToEndProj >= 0f)
      {
        point = line.end;
      }
        //undefined cases, can't happen
      else
      {
        point = line.start;
      }
    }

    #endregion
  }
}
