/*
 * Draws a smooth curve through 2D points into an SKPath as short line segments. CreateSpline
 * clears the path and starts at the first point. For three or more points, GenerateControlPoints
 * derives control points from each knot's neighbours, and GenerateCurvePoints samples one cubic
 * Bezier per adjacent knot pair through BezierInterp. Each point is a float array read as x at [0]
 * and y at [1], and count sets how many list entries are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SkiaSharp;

using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Geometry
{
	public static class BezierSpline
	{
		public static void CreateSpline(SKPath AppendTo, List<float[]> points, int count)
		{
			if (AppendTo == null)
				throw new ArgumentException("No path provided.", nameof(AppendTo));

			if (count == 0)
				throw new ArgumentException("No points provided.", nameof(points));

			// Rewind empties the path, so its earlier contents are replaced rather than extended.
			AppendTo.Rewind();
			AppendTo.MoveTo(points[0][0], points[0][1]);

			if (count == 1)
				return;

			// Two points have no interior knot to derive controls from, so they are joined by a
			// straight segment.
			if (count == 2)
				AppendTo.LineTo(points[1][0], points[1][1]);

			else
			{
				var controls = GenerateControlPoints(points, count);

				GenerateCurvePoints(AppendTo, points, controls, count);
			}
		}

		static void GenerateCurvePoints(SKPath AppendTo, List<float[]> knots, List<float[]> controls, int count)
		{
			for (int knot = 0; knot < count - 1; knot++)
			{
				var p0 = knots[knot];
				var p1 = knots[knot + 1];

				// Controls are laid out as the first knot, then an incoming and an outgoing
				// control for each interior knot, then the list's last element. With count 4 that
				// is [k0, in1, out1, in2, out2, k3], so segment 1 uses out1 and in2.
				var c0 = controls[knot * 2];
				var c1 = controls[knot * 2 + 1];

				// Each segment adds four samples, at fractions 0.25, 0.5, 0.75 and 1. Fraction 1 is
				// emitted, so the end knot itself is added as a point.
				for (int i = 1, nb_points_to_gen = 4; i <= nb_points_to_gen; ++i)
				{
					float fraction = (float)i / nb_points_to_gen;

					var z = BezierInterp(p0, p1, c0, c1, fraction);

					AppendTo.LineTo(z[0], z[1]);
				}
			}
		}

		/// <summary>
		/// Evaluates the cubic with ends p0 and p1 and controls c0 and c1 by three rounds of linear
		/// interpolation (de Casteljau).
		/// </summary>
		static float[] BezierInterp(float[] p0, float[] p1, float[] c0, float[] c1, float fraction)
		{
			var a = LinearInterp(p0, c0, fraction);    // p0 -> c0
			var b = LinearInterp(c0, c1, fraction);    // c0 -> c1
			var c = LinearInterp(c1, p1, fraction);    // c1 -> p1
			var d = LinearInterp(a, b, fraction);      // a -> b
			var e = LinearInterp(b, c, fraction);      // b -> c

			return LinearInterp(d, e, fraction);       // d -> e
		}

		static float[] LinearInterp(float[] p0, float[] p1, float fraction)
		{
			var a = p0[0] + (p1[0] - p0[0]) * fraction;
			var b = p0[1] + (p1[1] - p0[1]) * fraction;

			return new float[] { a, b };
		}

		/// <summary>
		/// Returns null when knots is null, count is under 3, or the list is shorter than count.
		/// </summary>
		static List<float[]> GenerateControlPoints(List<float[]> knots, int count)
		{
			if (knots == null || count < 3 || knots.Count < count)
				return null;

			var controls = new List<float[]>();

			controls.Add(knots.First());

			// Generate control points between knots 1..(n-2).
			for (int i = 1; i < count - 1; i++)
			{
				var points = GetControlsPoints(knots[i - 1], knots[i], knots[i + 1]);

				controls.Add(points.p0);
				controls.Add(points.p1);
			}

			controls.Add(knots.Last());

			return controls;
		}

		static (float[] p0, float[] p1) GetControlsPoints(float[] p0, float[] p1, float[] p2, float tension = 0.5f)
		{
			var d01 = SkiaLibUtils.Distance(new Vector2(p0[0], p0[1]), new Vector2(p1[0], p1[1]));
			var d12 = SkiaLibUtils.Distance(new Vector2(p1[0], p1[1]), new Vector2(p2[0], p2[1]));
			// Offsets scale with the two chord lengths. For (0,0), (1,0), (2,0), fa = fb = 0.25,
			// giving controls (0.5,0) and (1.5,0). If all three points coincide, both sums are
			// zero and fa and fb are NaN.
			var fa = tension * d01 / (d01 + d12);
			var fb = tension * d12 / (d01 + d12);

			var c1x = p1[0] - fa * (p2[0] - p0[0]);
			var c1y = p1[1] - fa * (p2[1] - p0[1]);

			var c2x = p1[0] + fb * (p2[0] - p0[0]);
			var c2y = p1[1] + fb * (p2[1] - p0[1]);

			return (new float[] { c1x, c1y }, new float[] { c2x, c2y });
		}
	}
}
