/*
 * Builds smooth curves through a list of 2D points by fitting a cubic spline whose second
 * derivative is zero at both ends, written as cubic Bézier control points. CreateSpline writes the
 * result straight into an SKPath. GetCubicBezierSegments returns BezierSegment objects instead,
 * and can shorten or collapse handles that are too long or that point away from the chord. Both
 * fill the shared static array V with one coordinate of every point and call
 * GetCubicBezierCoefficients once for X and once for Y. They then read the first and second
 * control points of segment i from Ax/Ay and Bx/By. All of this scratch state is static, so each
 * such sequence runs under LockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// One segment of a curve from StartPoint to EndPoint, with points held as float arrays read as
    /// [x, y]. The two-point constructor leaves both control points null; GetCubicBezierSegments
    /// uses it for the straight line between exactly two input points.
    /// </summary>
    public class BezierSegment
    {
        public float[] StartPoint { get; private set; }
        public float[] ControlPoint1 { get; private set; }
        public float[] ControlPoint2 { get; private set; }
        public float[] EndPoint { get; private set; }
        public BezierSegment(float[] startPoint, float[] controlPoint1, float[] controlPoint2, float[] endPoint)
        {
            StartPoint = startPoint;
            ControlPoint1 = controlPoint1;
            ControlPoint2 = controlPoint2;
            EndPoint = endPoint;
        }

        public BezierSegment(float[] startPoint, float[] endPoint)
        {
            StartPoint = startPoint;
            ControlPoint1 = null;
            ControlPoint2 = null;
            EndPoint = endPoint;
        }
    }
    public class Plot2DCurve
    {
        /// <summary>
        /// Guards the static scratch state below (V, the coefficient arrays, RowsSetup and the
        /// elimination registers). Filling V, solving and reading the results must all happen
        /// inside one lock, or another thread could overwrite the arrays in between.
        /// </summary>
        private static object LockObject = new object();
        /// <summary>
        /// NOTE: This will both start and end the overall path (new MoveTo).
        /// </summary>
        public static void CreateSpline(SKPath AppendTo, List<float[]> points, int count)
        {
            // Only the first count entries of points are used, and a count larger than
            // points.Count throws from the list indexer. A count of 1 gives a path with only a
            // MoveTo, and a count of 2 gives a single straight line.
            if (AppendTo == null)
                throw new ArgumentException("No path provided.", "AppendTo");

            int        count_ = count;
            if (count == 0)
                throw new ArgumentException("No points provided.", "points");
            // Rewind clears any contours already in AppendTo, so the path ends up holding only
            // this curve.
            AppendTo.Rewind();
            AppendTo.MoveTo(points[0][0], points[0][1]);

            if (count_ == 1)
                return;

            if(count_ == 2)
            {
                AppendTo.LineTo(points[1][0], points[1][1]);
            }
            else
            {
                lock (LockObject)
                {
                    // V only grows here, so it may be longer than count_;
                    // GetCubicBezierCoefficients reads only the first count_ entries.
                    if (count_ > V.Length)
                        V = new double[count_];

                    // X coordinates are solved first; Ax and Bx hold that result before V is
                    // overwritten with Y coordinates for the second call.
                    for (int i = 0; i < count_; ++i)
                        V[i] = points[i][0];
                    GetCubicBezierCoefficients(count_, Axis.X);

                    for (int i = 0; i < count_; ++i)
                        V[i] = points[i][1];
                    GetCubicBezierCoefficients(count_, Axis.Y);

                    // NOTE: Segment i runs from point i to point i + 1.
                    for (int i = 0; i < count_ - 1; ++i)
                    {
                        // Ax[i], Ay[i] is the handle leaving point i and Bx[i], By[i] is the
                        // handle entering point i + 1. The start point of each CubicTo is the
                        // path's current point, left there by the MoveTo or the previous CubicTo.
                        float[] control1 = new float[] { (float)Ax[i], (float)Ay[i] };
                        float[] control2 = new float[] { (float)Bx[i], (float)By[i] };
                        float[] point = points[i + 1];

                        // NOTE: This appends to the current curve (no several curves).
                        AppendTo.CubicTo(control1.ToSKPoint(), control2.ToSKPoint(), point.ToSKPoint());
                    }
                }
            }
        }
        public static List<BezierSegment> GetCubicBezierSegments(List<float[]> points, bool scaleHandles=false)
        {
            List<BezierSegment> segments = new List<BezierSegment>();

            // Returns null for a single point, one line segment with null control points for two
            // points, and count - 1 cubic segments otherwise. With scaleHandles, each handle is
            // checked against its segment's chord. A handle whose angle to the chord exceeds
            // angleLimit collapses onto its knot. A handle longer than _handleScaleConstant times
            // half the chord is shortened to half the chord.
            int count = points.Count;
            if (count == 0)
                throw new ArgumentException("No points provided.", "points");

            lock (LockObject)
            {
                if (count < 2)
                    return null;

                if(count==2)
                {
                    segments.Add(new BezierSegment(points[0], points[1]));
                }
                else
                {
                    // Unlike CreateSpline, V is replaced by an exactly sized array on every call.
                    V = new double[count];

                    for (int i = 0; i < count; ++i)
                        V[i] = points[i][0];
                    GetCubicBezierCoefficients(count, Axis.X);

                    for (int i = 0; i < count; ++i)
                        V[i] = points[i][1];
                    GetCubicBezierCoefficients(count, Axis.Y);

                    // NOTE: Segment i runs from point i to point i + 1.
                    for (int i = 0; i < count - 1; ++i)
                    {
                        float[] startPoint = points[i];
                        float[] control1 = new float[] { (float)Ax[i], (float)Ay[i] };
                        float[] control2 = new float[] { (float)Bx[i], (float)By[i] };
                        float[] endPoint = points[i + 1];
                        // Half the chord length, used as the reference length for both handles of
                        // this segment.
                        float avgDistance = endPoint.GetDistance(startPoint)/2;
                        // Vector from the end knot back to the start knot; both handles are
                        // compared with this direction.
                        var handleTest = startPoint.Subtract2dVector(endPoint);
                        float[] modStartHandle, modEndHandle;
                        if(scaleHandles)
                        {
                            // start - control1 lines up with handleTest when control1 lies toward
                            // the end knot. A large angle therefore means the handle leaves the
                            // chord sideways or backwards.
                            var referenceSegment = startPoint.Subtract2dVector(control1);

                            var angle = Math.Abs(referenceSegment.AngleBetween(handleTest));

                            float refScale;
                            if(angle > angleLimit)
                                refScale = 0;
                            else
                            {
                                var startDistance = startPoint.GetDistance(control1);
                                // Example: a chord of 10 gives avgDistance 5. A handle 150 long
                                // gives scale 30, which is above 20, so refScale is 1/30 and the
                                // handle shrinks to length 5. A handle 50 long gives scale 10 and
                                // is kept as it is.
                                var scale = startDistance / avgDistance;
                                
                                refScale = scale > _handleScaleConstant 
                                    ? 1/scale
                                    : 1;
                                refScale = Math.Min(refScale, 1);
                            }
                            modStartHandle = ScaleHandle(control1, startPoint, refScale);
                        }
                        else
                        {
                            modStartHandle = control1;
                        }
                        if (scaleHandles)
                        {
                            
                            // control2 - endPoint points from the end knot toward its handle,
                            // which matches handleTest when that handle faces the start knot.
                            var referenceSegment = control2.Subtract2dVector(endPoint);

                            var angle = Math.Abs(referenceSegment.AngleBetween(handleTest));

                            float handleScale;
                            if (angle > angleLimit)
                                handleScale = 0;
                            else
                            {
                                var endDistance = endPoint.GetDistance(control2);
                                var scale = endDistance / avgDistance;
                                
                                handleScale = scale > _handleScaleConstant 
                                    ? 1/scale
                                    : 1;
                                handleScale = Math.Min(handleScale, 1);
                            }
                            modEndHandle = ScaleHandle(control2, endPoint, handleScale);
                        }
                        else
                        {
                            modEndHandle = control2;
                        }
                        var segment = new BezierSegment( startPoint, modStartHandle, modEndHandle, endPoint);
                        segments.Add(segment);
                    }
                }
            }
            return segments;
        }
        #region ScaleHandles
        private static float _handleScaleConstant = 20;
        private static float angleLimit = 60;
        /// <summary>
        /// Moves controlPoint along the line from knot to knot + (controlPoint - knot) *
        /// scaleFactor. Factors 1 and 0 return the existing controlPoint or knot array itself
        /// rather than a new one, so the segment can share that array with the input list.
        /// </summary>
        private static float[] ScaleHandle(float[] controlPoint, float[] knot, float scaleFactor) 
        {
            if (scaleFactor == 1)
                return controlPoint;
            if(scaleFactor == 0)
                return knot;
            var controlVector = controlPoint.Subtract2dVector(knot);
            var scaled = controlVector.Scale2dVector(scaleFactor);
            var newHandle = knot.Add2dVector(scaled);
            return newHandle;
        }
        /// <summary>
        /// Calculates the angle between the control handle and the direction towards the reference knot
        /// </summary>
        /// <param name="knot"></param>
        /// <param name="controlPoint"></param>
        /// <param name="referenceKnot"></param>
        /// <returns>
        /// The absolute angle between the control handle and the direction from the knot to the reference knot
        /// </returns>
        private static float CalculateAngleDifference(float[] knot, float[] controlPoint, float[] referenceKnot)
        {
            var curveHandle = knot.Subtract2dVector(controlPoint);
            var referenceHandle = knot.Subtract2dVector(referenceKnot);
            var angle = Math.Abs(curveHandle.AngleBetween(referenceHandle));
            return angle;
        }
        #endregion
        /// <summary>
        /// Selects which pair of output arrays GetCubicBezierCoefficients writes: Ax/Bx, Ay/By or
        /// Az/Bz.
        /// </summary>
        private enum Axis
        {
            X, Y, Z
        }

        /// <summary>
        /// Solves for the 2N control values of N = count - 1 segments along one axis, with
        /// V[0..count-1] as knot values and unknowns ordered A0, B0, A1, B1 and so on. A is the
        /// first control of a segment and B the second. The equations are 2A0 - B0 = V0 at the
        /// start, B(k) + A(k+1) = 2V(k+1) for matching slopes, A(k) - 2B(k) + 2A(k+1) - B(k+1) = 0
        /// for matching curvature, and 2B(N-1) - A(N-1) = V(N) at the end. The banded system is
        /// reduced by forward elimination and then back-substituted.
        /// </summary>
        private static void GetCubicBezierCoefficients(int count, Axis axis)
        {
            N = count - 1;
            N2 = N << 1;

            #region Setup (0 Line)

            // i indexes RowsSetup rows and j counts knot values read from V; by the end of forward
            // elimination j has reached count.
            i  = 0;
            j  = 0;

            // NOTE: Handle the coefficient variable arrays.
            if (N2 > RowsSetup.GetLength(0)) RowsSetup = new double[N2, 3];

            switch(axis)
            {
                case Axis.X:
                    if (N > Ax.Length) Ax = new double[N];
                    if (N > Bx.Length) Bx = new double[N];
                    break;
                case Axis.Y:
                    if (N > Ay.Length) Ay = new double[N];
                    if (N > By.Length) By = new double[N];
                    break;
                case Axis.Z:
                    if (N > Az.Length) Az = new double[N];
                    if (N > Bz.Length) Bz = new double[N];
                    break;
            }

            // NOTE: We're creating the cubic bezier because they're the least destructive when path stroking.
            r11   =  2;
            r12   = -1;
            r15   =  V[j++];

            r22   =  1;
            r23   =  1;
            r25   =  2 * V[j++];

            r32   = -2;
            r33   =  2;
            r34   = -1;
            r35   =  0;

            #endregion

            while (true)
            {
                #region Degree_1 (i Lines)

                // Normalizes the A row to A(k) + r12·B(k) = r15 and subtracts it from the third
                // row, whose A(k) coefficient is 1. The B row then removes B(k), leaving the third
                // row in A(k+1) and B(k+1) only.
                double a  = 1f / r11;
                r12      *= a;
                r15      *= a;
                r32      -= r12;
                r35      -= r15;

                if (!r32.Equals(0))
                {
                    r33 -= r32 * r23;
                    r35 -= r32 * r25;
                }

                // Even rows store A(k) + [i,0]·B(k) = [i,2]; odd rows store B(k) + [i,1]·A(k+1) =
                // [i,2].
                RowsSetup[i, 0] = r12;
                RowsSetup[i, 1] = 0;
                RowsSetup[i, 2] = r15;
                i++;

                RowsSetup[i, 0] = r22;
                RowsSetup[i, 1] = r23;
                RowsSetup[i, 2] = r25;
                i++;

                // Stops when only the last pair of rows remains; for count 3 (N2 = 4) this happens
                // after the first pass, with i = 2.
                if (i >= N2 - 2)
                    break;

                // The reduced third row becomes the next A row, and a fresh continuity pair is set
                // up for the following knot.
                r11     = r33;
                r12     = r34;
                r15     = r35;

                r22     = 1;
                r23     = 1;
                r25     = 2 * V[j++];

                r32     = -2;
                r33     =  2;
                r34     = -1;
                r35     =  0;

                #endregion
            }

            #region Equations X - 2 and X - 1 (3 Lines)

            // The last B row is the end condition 2B(N-1) - A(N-1) = V(N). Adding the normalized A
            // row removes A(N-1), and dividing gives B(N-1) directly, so the stored row has
            // coefficient 1 and no A term.
            r11        = r33;
            r12        = r34;
            r15        = r35;

            r22        = 2;
            r23        = 0;
            r25        = V[j++];

            double a_  = 1f / r11;
            r12       *= a_;
            r15       *= a_;

            r22       += r12;
            r25       += r15;
            r25       /= r22;
            r22        = 1;

            RowsSetup[i, 0] = r12;
            RowsSetup[i, 1] = 0;
            RowsSetup[i, 2] = r15;
            i++;

            RowsSetup[i, 0] = r22;
            RowsSetup[i, 1] = r23;
            RowsSetup[i, 2] = r25;
            i++;

            #endregion

            #region Solve (i Lines)

            // j equals count here, and stepping it back to N makes the first --j write index N -
            // 1. Rows are then solved from the last one up, with each pair giving B(j) and then
            // A(j).
            j--;
            // Example with V = 0, 1, 2: forward elimination stores rows (-0.5, 0 | 0), (1, 1 | 2),
            // (-2/7, 0 | 6/7) and (1, 0 | 5/3). Back substitution then gives B1 = 5/3, A1 = 4/3,
            // B0 = 2/3 and A0 = 1/3, evenly spaced along the straight line.
            while (i > 0)
            {
                i--;

                // The final B row has no A(k+1) term, so only earlier B rows subtract [i,1] times
                // the A(k+1) already solved in row i + 1.
                if (i < N2 - 1)
                {
                    double a__ = RowsSetup[i, 1];

                    if (!a__.Equals(0))
                    {
                        RowsSetup[i, 1] = 0;
                        RowsSetup[i, 2] -= a__ * RowsSetup[i + 1, 2];
                    }
                }


                switch (axis)
                {
                    case Axis.X:
                        Bx[--j] = RowsSetup[i, 2];
                        break;
                    case Axis.Y:
                        By[--j] = RowsSetup[i, 2];
                        break;
                    case Axis.Z:
                        Bz[--j] = RowsSetup[i, 2];
                        break;
                }

                i--;

                // Subtracts [i,0] times the B(k) just solved in row i + 1, which leaves A(k) in
                // column 2.
                a_ = RowsSetup[i, 0];

                if (!a_.Equals(0))
                {
                    RowsSetup[i, 0] = 0;
                    RowsSetup[i, 2] -= a_ * RowsSetup[i + 1, 2];
                }

                switch (axis)
                {
                    case Axis.X:
                        Ax[j] = RowsSetup[i, 2];
                        break;
                    case Axis.Y:
                        Ay[j] = RowsSetup[i, 2];
                        break;
                    case Axis.Z:
                        Az[j] = RowsSetup[i, 2];
                        break;
                }
            }

            #endregion
        }


        #region Coefficient_Variables
        
        /// <summary>
        /// Elimination state shared between calls and across the X and Y passes; it only holds
        /// valid values while LockObject is held.
        /// </summary>
        private static int N;
        private static int N2;
        private static int i;
        private static int j;

        private static double r11;
        private static double r12;
        private static double r15;
        private static double r22;
        private static double r23;
        private static double r25;
        private static double r32;
        private static double r33;
        private static double r34;
        private static double r35;

        /// <summary>
        /// Knot values for the axis being solved, filled by the caller before each
        /// GetCubicBezierCoefficients call.
        /// </summary>
        private static double[] V  = new double[] { };

        /// <summary>
        /// First (A) and second (B) control coordinates for each axis, indexed by segment.
        /// </summary>
        private static double[] Ax = new double[] { };
        private static double[] Bx = new double[] { };

        private static double[] Ay = new double[] { };
        private static double[] By = new double[] { };
        private static double[] Az = new double[] { };
        private static double[] Bz = new double[] { };

        /// <summary>
        /// Rows of the reduced system: column 0 is the B coefficient of an A row, column 1 is the
        /// next-A coefficient of a B row, and column 2 holds the right-hand side and then the
        /// solved value.
        /// </summary>
        private static double[,] RowsSetup = new double[,] { };
        #endregion
    }
}
