/*
 * Turns two measured sensor placements, each a position plus an orientation quaternion, into a
 * flat layout for drawing. Each of the four static factories follows the same path. It derives a
 * face normal for each placement from the device model's ImuBFCorrectQ and flags placements whose
 * normal is mostly horizontal. It then places module corner boxes at both poses and rotates points
 * and corners together into a frame picked for the case: wall-aligned, offset-aligned, gradient
 * side view, or arc view. A half turn about Z follows when needed so Point1 lies left of Point2,
 * and everything is flattened to 2D. The two angular factories go on to fit an arc at the crossing
 * of the two wall directions and derive bounds and wall extents around it. Each call fills a fresh
 * instance, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Object of the Analyzation
    /// </summary>
    public class BravodexOrientation
    {
        /// <summary> Calculated orientation of the 1st module </summary>
        public BravodexPoint Point1;
        /// <summary> Calculated orientation of the 2nd module  </summary>
        public BravodexPoint Point2;
        /// <summary> The crossing point made by wall orientation of point1 and 2
        /// If point is not caluclatable, null.
        /// </summary>
        public BravodexPoint PIPoint;
        /// <summary> Wether the sensor is in vertical of 1st module </summary>
        public bool FlagVertical1;
        /// <summary> Wether the sensor is in vertical of 2nd module</summary>
        public bool FlagVertical2;
        /// <summary> Wall vector 1 </summary>
        public double[] WallVector1;
        /// <summary> Wall vector 2 </summary>
        public double[] WallVector2;
        /// <summary> Normal point 1</summary>
        public double[] NormalPoint1;
        /// <summary> Normal point 2</summary>
        public double[] NormalPoint2;
        /// <summary> virtual eyeball vector pointing direction of 1st module </summary>
        public double[] ViewVector;
        /// <summary> Relative position of 2nd module from 1st module </summary>
        public double[] Relative_XYZ_LF;
        /// <summary> Relative orientation  </summary>
        public double[] Relative_Quat;
        /// <summary> Distance point to point</summary>
        public double P2P;
        /// <summary> WV1-Point1's iten1;</summary>
        public double[] WV1_P1;
        /// <summary> WV1-Point1's item2</summary>
        public double[] WV1_P2;
        /// <summary> WV2-Point2's item1</summary>
        public double[] WV2_P1;
        /// <summary> WV2-Point2's item2 </summary>
        public double[] WV2_P2;
        /// <summary>
        /// Arc start on the first wall direction, at Radius from PIPoint; set only by the angular
        /// factories, and only when a crossing exists.
        /// </summary>
        internal double[] ArcStartPoint;
        /// <summary>
        /// Arc end: the start offset turned about Z by the sweep angle, then placed around PIPoint.
        /// </summary>
        internal double[] ArcEndPoint;
        /// <summary>
        /// Meeting point of the perpendiculars through ArcStartPoint and ArcEndPoint, or a copy of
        /// PtC when those perpendiculars give no intersection.
        /// </summary>
        internal double[] ArcCenter;
        /// <summary> Radius of intersection </summary>
        public double Radius;
        /// <summary> Angle start point from +x halfline (in degree)</summary>
        public double AngleStartDeg;
        /// <summary> Angular sweep(in degree)</summary>
        public double AngleSweepDeg;
        /// <summary> Center point of Sampling Point objects</summary>
        public double[] PtC;
        /// <summary> Length from center to sampling point</summary>
        public double MaxDistance;
        /// <summary> Gradient Result</summary>
        public BravodexGradientResult GradientResult;
        /// <summary> AngularResult</summary>
        public BravodexAngularResult AngularResult;
        /// <summary> Module corner points at 1st point</summary>
        public BravodexModulePoints ModuleAtPoint1 = new BravodexModulePoints();
        /// <summary> Module corner points at 2nd point</summary>
        public BravodexModulePoints ModuleAtPoint2 = new BravodexModulePoints();

        /// <summary>
        /// Calculate Intersection and other info from given mk3result object
        /// </summary>
        internal static BravodexOrientation CreateFromPointPair(BravodexResult mm1, BravodexPoint point1, BravodexResult mm2, BravodexPoint point2)
        {
            //Relative quarternion
            double[] RelQ1 = new double[] { 1, 0, 0, 0 };
            // Offset from the first to the second position in the input frame; it is stored
            // unrotated in Relative_XYZ_LF, and its length goes to P2P.
            double[] Point1_to_Point2_vec_XYZ = QuaternionMath.SubtractVectors(point2.XYZ, point1.XYZ);
            // Unit Z taken through ImuBFCorrectQ with the inverse flag set; every normal below
            // starts from this device axis.
            double[] baseOrientation = QuaternionMath.RotateVector(QuaternionMath.UnitZVector, mm1.DevModel.ImuBFCorrectQ, true);
            // UnitYQuaternion is applied after each pose as a fixed second turn of the device
            // axis.
            double[] upQuat = QuaternionMath.UnitYQuaternion;

            double[] AfterPlace = point1.Quat;
            // Multiplying by RelQ1, the identity with the scalar part first, leaves point2.Quat
            // unchanged, so both poses are used as measured.
            double[] AfterPlace2 = QuaternionMath.Multiply(point2.Quat, RelQ1);
            // Each normal is the base axis turned first by the pose quaternion and then by
            // UnitYQuaternion; this order matters, because swapping the two rotations gives a
            // different vector.
            double[] TempQuat1 = QuaternionMath.RotateVector(baseOrientation, AfterPlace, false);
            double[] TempQuat2 = QuaternionMath.RotateVector(baseOrientation, AfterPlace2, false);
            double[] N1 = QuaternionMath.RotateVector(TempQuat1, upQuat, false);
            double[] N2 = QuaternionMath.RotateVector(TempQuat2, upQuat, false);

            // Rotation taking the first normal onto the second, kept only as Relative_Quat for
            // output; nothing later in this method reads it.
            double[] newQ = QuaternionMath.RotationBetween(N1, N2, false);
            BravodexOrientation result = new BravodexOrientation();
            result.NormalPoint1 = N1;
            result.NormalPoint2 = N2;
            // A normal whose Z part is below 0.5 in size counts as vertical; for a unit normal
            // that means within 30 degrees of the horizontal plane, e.g. (0.9, 0, 0.44) is
            // vertical while (0, 0.6, 0.8) is not.
            result.FlagVertical1 = Math.Abs(N1[2]) < 0.5;
            result.FlagVertical2 = Math.Abs(N2[2]) < 0.5;
            result.Relative_Quat = newQ;
            result.Relative_XYZ_LF = Point1_to_Point2_vec_XYZ;
            result.P2P = QuaternionMath.Norm(Point1_to_Point2_vec_XYZ);

            // This factory draws in the XY plane seen from above, so the view looks along +Z.
            result.ViewVector = new double[] { 0, 0, 1 };

            // Both corner boxes are placed with the first device's ImuBFCorrectQ. From here on
            // they receive every rotation the points receive, so corners and points stay in one
            // frame.
            result.ModuleAtPoint1.TransformByTwoVectors(mm1.DevModel.ImuBFCorrectQ, point1.Quat);
            result.ModuleAtPoint2.TransformByTwoVectors(mm1.DevModel.ImuBFCorrectQ, AfterPlace2);
            //Point of Intersection
            double[] X11 = new double[] { point1.XYZ[0], point1.XYZ[1], point1.XYZ[2] };
            double[] X22 = new double[] { point2.XYZ[0], point2.XYZ[1], point2.XYZ[2] };
            // Wall case: the first module faces sideways, so the frame is chosen from its face
            // rather than from the offset between the points.
            if (result.FlagVertical1)
            {
                //rotate module to ready for intersection
                double[] edge5 = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[5], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] edge7 = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[7], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] Y0 = QuaternionMath.Normalize(QuaternionMath.Cross(edge5, edge7));
                double[] Y2 = new double[] { 1, 0, 0 };
                // Dropping Z keeps only the horizontal heading of the face normal, so only that
                // heading is aligned with +X; the vector is no longer unit length after this.
                Y0[2] = 0;
                //transpose 
                double[] quat_POH = QuaternionMath.RotationBetween(Y0, Y2, false);
                //assaining aunboard frame value
                double[] Xlib0 = QuaternionMath.RotateVector(X11, quat_POH, false);
                double[] Xlib1 = QuaternionMath.RotateVector(X22, quat_POH, false);

                result.Point1 = new BravodexPoint(Xlib0, point1);
                result.Point2 = new BravodexPoint(Xlib1, point2);

                result.ModuleAtPoint1.TransformPoints(quat_POH, false);
                result.ModuleAtPoint2.TransformPoints(quat_POH, false);
                // If Point1 ended up right of Point2, a half turn about Z ({0,0,0,1} with the
                // scalar part first) negates X and Y; e.g. x values 3 and 1 become -3 and -1,
                // putting Point1 on the left.
                if (result.Point1.XYZ[0] > result.Point2.XYZ[0])
                {

                    quat_POH = new double[] { 0, 0, 0, 1 };
                    Xlib0 = QuaternionMath.RotateVector(result.Point1.XYZ, quat_POH, false);
                    Xlib1 = QuaternionMath.RotateVector(result.Point2.XYZ, quat_POH, false);

                    result.Point1 = new BravodexPoint(Xlib0, point1);
                    result.Point2 = new BravodexPoint(Xlib1, point2);

                    // The corners must follow the same half turn, or they would no longer sit at
                    // their points.
                    result.ModuleAtPoint1.TransformPoints(quat_POH, false);
                    result.ModuleAtPoint2.TransformPoints(quat_POH, false);
                }

                // The face normal is rebuilt from the rotated corners, so it reflects every
                // rotation applied so far rather than the original pose.
                double[] sideA = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[5], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] sideB = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[7], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] wallNormal = QuaternionMath.Cross(sideA, sideB);
                wallNormal[2] = 0;
                wallNormal = QuaternionMath.Normalize(wallNormal);
                // When the Y part is negligible next to X (ratio below 1e-5), the wall runs along
                // Y; this also avoids dividing by a near-zero Y in the other branch.
                if (Math.Abs(wallNormal[1]) < 1e-05 * Math.Abs(wallNormal[0]))
                {
                    result.WallVector1 = new double[] { 0, 1 };
                }
                else
                {
                    // Otherwise (1, -nx/ny) is perpendicular to (nx, ny), since their dot product
                    // is nx - nx = 0; e.g. normal (0.6, 0.8) gives (1, -0.75), normalized to (0.8,
                    // -0.6). The result has two elements.
                    result.WallVector1 = QuaternionMath.Normalize(new double[] { 1, -wallNormal[0] / wallNormal[1] });
                }
                // PIPoint is where the ray from Point1 along the wall meets the line through
                // Point2 along the wall normal, i.e. the foot of Point2 on the first wall line.
                result.PIPoint = new BravodexPoint(Geometry.IntersectRayLine(result.Point1.XYZ, result.WallVector1, result.Point2.XYZ, wallNormal), BravodexPoint.BravodexPointTypeEnum.Default, 0);
            }
            else
            {
                // Floor case: the frame comes from the horizontal offset between the two points
                // instead; Z is dropped so only the heading is turned onto +X.
                double[] direction = QuaternionMath.SubtractVectors(X22, X11);
                direction[2] = 0;
                double[] xAxis = new double[] { 1, 0, 0 };
                double[] newQ3 = QuaternionMath.RotationBetween(direction, xAxis, false);
                double[] newQ3a = QuaternionMath.RotateVector(X11, newQ3, false);
                double[] newQ3b = QuaternionMath.RotateVector(X22, newQ3, false);

                result.Point1 = new BravodexPoint(newQ3a, point1);
                result.Point2 = new BravodexPoint(newQ3b, point2);

                // Corners take the same rotation as the points.
                result.ModuleAtPoint1.TransformPoints(newQ3, false);
                result.ModuleAtPoint2.TransformPoints(newQ3, false);
                //Swapping should be done in operation
                double deltaY = Math.Abs(result.Point2.XYZ[1] - result.Point1.XYZ[1]);
                double deltaX = Math.Abs(result.Point2.XYZ[0] - result.Point1.XYZ[0]);
                if (deltaY > deltaX)
                {
                    // d45 = 1/sqrt(2) = cos 45° = sin 45°, so {d45,0,0,±d45} is a quarter turn
                    // about Z.
                    double d45 = 1 / Math.Sqrt(2);
                    newQ3 = new double[] { d45, 0, 0, d45 };
                    // Point2 above Point1 in Y: negating the Z part turns by -90 degrees, which
                    // takes +Y to +X; e.g. Point1 (0,0) and Point2 (0,2) become (0,0) and (2,0).
                    if (result.Point2.XYZ[1] - result.Point1.XYZ[1] > 0)
                    {
                        newQ3[3] = -newQ3[3];
                        newQ3a = QuaternionMath.RotateVector(result.Point1.XYZ, newQ3, false);
                        newQ3b = QuaternionMath.RotateVector(result.Point2.XYZ, newQ3, false);

                        result.Point1 = new BravodexPoint(newQ3a, point1);
                        result.Point2 = new BravodexPoint(newQ3b, point2);

                        result.ModuleAtPoint1.TransformPoints(newQ3, false);
                        result.ModuleAtPoint2.TransformPoints(newQ3, false);
                    }
                    else
                    {

                        // Point2 at or below Point1 in Y: the +90 degree turn takes -Y to +X,
                        // which again leaves Point2 to the right.
                        newQ3a = QuaternionMath.RotateVector(result.Point1.XYZ, newQ3, false);
                        newQ3b = QuaternionMath.RotateVector(result.Point2.XYZ, newQ3, false);

                        result.Point1 = new BravodexPoint(newQ3a, point1);
                        result.Point2 = new BravodexPoint(newQ3b, point2);

                        result.ModuleAtPoint1.TransformPoints(newQ3, false);
                        result.ModuleAtPoint2.TransformPoints(newQ3, false);
                    }

                }
                else if (result.Point2.XYZ[0] < result.Point1.XYZ[0])
                {
                    // The X offset dominates but points the wrong way, so a half turn about Z
                    // flips it and Point1 ends up on the left.
                    newQ3 = new double[] { 0, 0, 0, 1 };
                    newQ3a = QuaternionMath.RotateVector(result.Point1.XYZ, newQ3, false);
                    newQ3b = QuaternionMath.RotateVector(result.Point2.XYZ, newQ3, false);

                    result.Point1 = new BravodexPoint(newQ3a, point1);
                    result.Point2 = new BravodexPoint(newQ3b, point2);

                    result.ModuleAtPoint1.TransformPoints(newQ3, false);
                    result.ModuleAtPoint2.TransformPoints(newQ3, false);
                }
            }

            //Flag Vertical 2
            if (result.FlagVertical2)
            {
                // The second module's wall direction is built the same way as the first, but from
                // its own rotated corners; the frame was not aligned to it, so any heading may
                // result. WallVector2 stays null when the second module is not vertical.
                double[] rm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint2.PointsXYZ[5], result.ModuleAtPoint2.PointsXYZ[0]));
                double[] lm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint2.PointsXYZ[7], result.ModuleAtPoint2.PointsXYZ[0]));
                double[] WallV1 = QuaternionMath.Cross(rm, lm);
                WallV1[2] = 0;
                WallV1 = QuaternionMath.Normalize(WallV1);
                // Same 1e-5 guard against dividing by a near-zero Y part.
                if (Math.Abs(WallV1[1]) < 1e-05 * Math.Abs(WallV1[0]))
                {
                    result.WallVector2 = new double[] { 0, 1 };
                }
                else
                {
                    result.WallVector2 = QuaternionMath.Normalize(new double[] { 1, -WallV1[0] / WallV1[1] });
                }
            }

            // Heights are dropped only after all rotations, so both points lie in the XY drawing
            // plane; the corner boxes keep their Z and are flattened separately below.
            result.Point1.XYZ[2] = 0;
            result.Point2.XYZ[2] = 0;

            //From module to 2D -for onBoard Drawing:
            for (int i = 0; i < 8; i++)
            {
                // Each of the first 8 corners is projected onto XY by taking its X and Y, so
                // PointsXYZ must hold at least 8 entries; the pairs are appended to Points2D.
                result.ModuleAtPoint1.Points2D.Add(new double[] { result.ModuleAtPoint1.PointsXYZ[i][0], result.ModuleAtPoint1.PointsXYZ[i][1] });
                result.ModuleAtPoint2.Points2D.Add(new double[] { result.ModuleAtPoint2.PointsXYZ[i][0], result.ModuleAtPoint2.PointsXYZ[i][1] });
            }
            // WallVector1 and PIPoint are set only in the wall case; in the floor case they keep
            // their null defaults.
            return result;
        }
        /// <summary>
        /// Calculate Intersection and other info from given mk3result object
        /// </summary>
        internal static BravodexOrientation CreateGradientOrientation(BravodexResult mm1, BravodexPoint point1, BravodexResult mm2, BravodexPoint point2, bool YZXMode)
        {
            //Relative quarternion
            double[] RelQ1 = new double[] { 1, 0, 0, 0 };
            // The prologue matches CreateFromPointPair: the offset, the base axis from mm1's
            // ImuBFCorrectQ, and the pose normals with the same vertical test.
            double[] Point1_to_Point2_vec_XYZ = QuaternionMath.SubtractVectors(point2.XYZ, point1.XYZ);
            double[] baseOrientation = QuaternionMath.RotateVector(QuaternionMath.UnitZVector, mm1.DevModel.ImuBFCorrectQ, true);
            double[] upQuat = QuaternionMath.UnitYQuaternion;
            double[] AfterPlace = point1.Quat;
            double[] AfterPlace2 = QuaternionMath.Multiply(point2.Quat, RelQ1);
            //upLooking :point1 looking at a wall
            double[] TempQuat1 = QuaternionMath.RotateVector(baseOrientation, AfterPlace, false);
            double[] N1 = QuaternionMath.RotateVector(TempQuat1, upQuat, false);
            //forwardLooking Point2looking at a module?
            double[] TempQuat2 = QuaternionMath.RotateVector(baseOrientation, AfterPlace2, false);
            double[] N2 = QuaternionMath.RotateVector(TempQuat2, upQuat, false);
            double[] newQ = QuaternionMath.RotationBetween(N1, N2, false);
            BravodexOrientation result = new BravodexOrientation();
            //output for debugging
            result.NormalPoint1 = N1;
            result.NormalPoint2 = N2;
            //check wall or module
            result.FlagVertical1 = Math.Abs(N1[2]) < 0.5;
            result.FlagVertical2 = Math.Abs(N2[2]) < 0.5;
            //Output for info
            result.Relative_Quat = newQ;
            result.Relative_XYZ_LF = Point1_to_Point2_vec_XYZ;
            result.P2P = QuaternionMath.Norm(Point1_to_Point2_vec_XYZ);
            // Slope figures come from BravodexGradientResult, built from the first result and both
            // points; the geometry below only prepares the side view.
            result.GradientResult = new BravodexGradientResult(mm1, point1, point2);
            // Both corner boxes use mm1's ImuBFCorrectQ, like the normals.
            result.ModuleAtPoint1.TransformByTwoVectors(mm1.DevModel.ImuBFCorrectQ, point1.Quat);
            result.ModuleAtPoint2.TransformByTwoVectors(mm1.DevModel.ImuBFCorrectQ, AfterPlace2);
            //Point of Intersection
            double[] X11 = new double[] { point1.XYZ[0], point1.XYZ[1], point1.XYZ[2] };
            double[] X22 = new double[] { point2.XYZ[0], point2.XYZ[1], point2.XYZ[2] };
            //Point1 is vertical
            //point or module should not vertical but parallel to XY plane
            //should work when point1 or point2 is module both cases.
            if (result.FlagVertical1 && !YZXMode)
            {
                // Side view of a wall, taken only when the first module is vertical and YZXMode is
                // off: the first module's flattened face normal is turned onto +X, as in the wall
                // case of CreateFromPointPair.
                double[] edge5 = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[5], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] edge7 = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[7], result.ModuleAtPoint1.PointsXYZ[0]));
                double[] moduleNormal = QuaternionMath.Normalize(QuaternionMath.Cross(edge5, edge7));
                double[] xAxis = new double[] { 1, 0, 0 };
                moduleNormal[2] = 0;
                double[] alignQuat = QuaternionMath.RotationBetween(moduleNormal, xAxis, false);

                double[] rotated1 = QuaternionMath.RotateVector(X11, alignQuat, false);
                double[] rotated2 = QuaternionMath.RotateVector(X22, alignQuat, false);

                result.Point1 = new BravodexPoint(rotated1, point1);
                result.Point2 = new BravodexPoint(rotated2, point2);

                result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                result.ModuleAtPoint2.TransformPoints(alignQuat, false);

                // Half turn about Z when Point1 is right of Point2, so that it sits on the left.
                if (result.Point1.XYZ[0] > result.Point2.XYZ[0])
                {
                    alignQuat = new double[] { 0, 0, 0, 1 };
                    rotated1 = QuaternionMath.RotateVector(result.Point1.XYZ, alignQuat, false);
                    rotated2 = QuaternionMath.RotateVector(result.Point2.XYZ, alignQuat, false);

                    result.Point1 = new BravodexPoint(rotated1, point1);
                    result.Point2 = new BravodexPoint(rotated2, point2);

                    result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                    result.ModuleAtPoint2.TransformPoints(alignQuat, false);
                }
                
                //Looking into Module
                double[] DawnUp1 = QuaternionMath.Cross(QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[5], result.ModuleAtPoint1.PointsXYZ[0])), QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint1.PointsXYZ[7], result.ModuleAtPoint1.PointsXYZ[0])));
                //Looking into "View vector point -> XY plain"
                DawnUp1[2] = 0;
                DawnUp1 = QuaternionMath.Normalize(DawnUp1);
                // WallVector1 from the rebuilt face normal, with the same 1e-5 guard against a
                // near-zero Y part.
                if (Math.Abs(DawnUp1[1]) < 1e-05 * Math.Abs(DawnUp1[0]))
                {
                    result.WallVector1 = new double[] { 0, 1 };
                }
                else
                {
                    result.WallVector1 = QuaternionMath.Normalize(new double[] { 1, -DawnUp1[0] / DawnUp1[1] });
                }

                // Y and Z of each point are swapped so height becomes the second coordinate and
                // the X-Z plane is drawn as 2D; e.g. (2, 5, 1.5) becomes (2, 1.5, 5).
                double a1s = result.Point1.XYZ[1];
                result.Point1.XYZ[1] = result.Point1.XYZ[2];
                result.Point1.XYZ[2] = a1s;
                a1s = result.Point2.XYZ[1];
                result.Point2.XYZ[1] = result.Point2.XYZ[2];
                result.Point2.XYZ[2] = a1s;
                // Corners are not swapped in place; their 2D form is taken straight from X and Z,
                // which matches the swapped points.
                for (int i = 0; i < 8; i++)
                {
                    result.ModuleAtPoint1.Points2D.Add(new double[] { result.ModuleAtPoint1.PointsXYZ[i][0], result.ModuleAtPoint1.PointsXYZ[i][2] });
                    result.ModuleAtPoint2.Points2D.Add(new double[] { result.ModuleAtPoint2.PointsXYZ[i][0], result.ModuleAtPoint2.PointsXYZ[i][2] });
                }
                // PIPoint is the right-angle corner of the slope triangle, with Point2's
                // horizontal position and Point1's height; e.g. Point1 (0, 1) and Point2 (4, 3)
                // give (4, 1), so the run is 4 and the rise is 2.
                result.PIPoint = new BravodexPoint(new double[] { result.Point2.XYZ[0], result.Point1.XYZ[1], 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0);
                // After the Y/Z swap the drawing is seen along -Y.
                result.ViewVector = new double[] { 0, -1, 0 };
                //FLAG VECTOR2
                if (result.FlagVertical2)
                {
                    // Second wall direction, computed as in CreateFromPointPair; it stays null
                    // when the second module is not vertical.
                    double[] rm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint2.PointsXYZ[5], result.ModuleAtPoint2.PointsXYZ[0]));
                    double[] lm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(result.ModuleAtPoint2.PointsXYZ[7], result.ModuleAtPoint2.PointsXYZ[0]));
                    double[] WallV1 = QuaternionMath.Cross(rm, lm);
                    WallV1[2] = 0;
                    WallV1 = QuaternionMath.Normalize(WallV1);
                    if (Math.Abs(WallV1[1]) < 1e-05 * Math.Abs(WallV1[0]))
                    {
                        result.WallVector2 = new double[] { 0, 1 };
                    }
                    else
                    {
                        result.WallVector2 = QuaternionMath.Normalize(new double[] { 1, -WallV1[0] / WallV1[1] });
                    }
                }
                //End Flag
            }//not vertical;
            else
            {
                // Taken when the first module is not vertical or YZXMode is set. The view
                // direction is the point offset crossed with +Z, a horizontal vector perpendicular
                // to the offset; e.g. offset (3, 4, 1) gives (4, -3, 0). A purely vertical offset
                // gives a zero vector.
                double[] viewDirection = QuaternionMath.Cross(QuaternionMath.SubtractVectors(X22, X11), new double[] { 0, 0, 1 });
                // This value is replaced by {0,-1,0} at the end of the branch.
                result.ViewVector = viewDirection;
                double[] yAxis = new double[] { 0, 1, 0 };
                double[] alignQuat = QuaternionMath.RotationBetween(viewDirection, yAxis, false);
                // Points, and the corners below, take the rotation that brings the view direction
                // onto +Y.
                double[] rotated1 = QuaternionMath.RotateVector(X11, alignQuat, false);
                double[] rotated2 = QuaternionMath.RotateVector(X22, alignQuat, false);
                result.Point1 = new BravodexPoint(rotated1, point1);
                result.Point2 = new BravodexPoint(rotated2, point2);

                result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                result.ModuleAtPoint2.TransformPoints(alignQuat, false);
                //instead Swapping
                if (result.Point1.XYZ[0] > result.Point2.XYZ[0])
                {
                    // Half turn about Z when Point1 is right of Point2.
                    alignQuat = new double[] { 0, 0, 0, 1 };
                    rotated1 = QuaternionMath.RotateVector(result.Point1.XYZ, alignQuat, false);
                    rotated2 = QuaternionMath.RotateVector(result.Point2.XYZ, alignQuat, false);

                    result.Point1 = new BravodexPoint(rotated1, point1);
                    result.Point2 = new BravodexPoint(rotated2, point2);

                    result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                    result.ModuleAtPoint2.TransformPoints(alignQuat, false);
                }
                // Same Y/Z swap as in the wall branch, so height becomes the second coordinate.
                double swap = result.Point1.XYZ[1];
                result.Point1.XYZ[1] = result.Point1.XYZ[2];
                result.Point1.XYZ[2] = swap;
                swap = result.Point2.XYZ[1];
                result.Point2.XYZ[1] = result.Point2.XYZ[2];
                result.Point2.XYZ[2] = swap;
                // Corners are flattened from X and Z to match the swapped points.
                for (int i = 0; i < 8; i++)
                {
                    result.ModuleAtPoint1.Points2D.Add(new double[] { result.ModuleAtPoint1.PointsXYZ[i][0], result.ModuleAtPoint1.PointsXYZ[i][2] });
                    result.ModuleAtPoint2.Points2D.Add(new double[] { result.ModuleAtPoint2.PointsXYZ[i][0], result.ModuleAtPoint2.PointsXYZ[i][2] });
                }
                // Slope corner as in the wall branch, with Point2's X and Point1's height;
                // WallVector1 and WallVector2 are not set in this branch.
                result.PIPoint = new BravodexPoint(new double[] { result.Point2.XYZ[0], result.Point1.XYZ[1], 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0);
                result.ViewVector = new double[] { 0, -1, 0 };
            }
            // Here the points' Z holds the former Y rather than zero, unlike the other factories.
            return result;
        }
        /// <summary>
        /// Angular function
        /// </summary>
        internal static BravodexOrientation CreateAngularOrientation(BravodexResult imu, BravodexPoint p1, BravodexPoint p2, double radiusFromCross = 0.3)
        {
            // The prologue is like the other factories but without the identity multiply; both
            // poses and both corner boxes use imu's ImuBFCorrectQ.
            double[] Point1_to_Point2_vec_XYZ = QuaternionMath.SubtractVectors(p2.XYZ, p1.XYZ);
            double[] baseOrientation = QuaternionMath.RotateVector(QuaternionMath.UnitZVector, imu.DevModel.ImuBFCorrectQ, true);
            double[] upQuat = QuaternionMath.UnitYQuaternion;
            double[] normal1 = QuaternionMath.RotateVector(QuaternionMath.RotateVector(baseOrientation, p1.Quat, false), upQuat, false);
            double[] normal2 = QuaternionMath.RotateVector(QuaternionMath.RotateVector(baseOrientation, p2.Quat, false), upQuat, false);
            double[] relativeQuat = QuaternionMath.RotationBetween(normal1, normal2, false);
            BravodexOrientation result = new BravodexOrientation();
            //output for debugging
            result.NormalPoint1 = normal1;
            result.NormalPoint2 = normal2;
            //check wall or module
            result.FlagVertical1 = Math.Abs(normal1[2]) < 0.5;
            result.FlagVertical2 = Math.Abs(normal2[2]) < 0.5;
            //Output for info
            result.Relative_Quat = relativeQuat;
            result.Relative_XYZ_LF = Point1_to_Point2_vec_XYZ;
            result.P2P = QuaternionMath.Norm(Point1_to_Point2_vec_XYZ);
            // Angle figures come from BravodexAngularResult with the fixed arguments 5 and 0.02;
            // this method only builds the drawing geometry.
            result.AngularResult = new BravodexAngularResult(imu, p1, p2, 5, 0.02d);
            result.ModuleAtPoint1.TransformByTwoVectors(imu.DevModel.ImuBFCorrectQ, p1.Quat);
            result.ModuleAtPoint2.TransformByTwoVectors(imu.DevModel.ImuBFCorrectQ, p2.Quat);
            //previous X11, X22
            double[] X11 = new double[] { p1.XYZ[0], p1.XYZ[1], p1.XYZ[2] };
            double[] X22 = new double[] { p2.XYZ[0], p2.XYZ[1], p2.XYZ[2] };
            //Center value between 2 points - Looking at the ground
            double[] normalSum = QuaternionMath.Normalize(new double[] { normal1[0] + normal2[0], normal1[1] + normal2[1], normal1[2] + normal2[2] });
            double[] alignQuat = QuaternionMath.RotationBetween(normalSum, new double[] { 0, 0, 1 }, false);
            double[] rotated1 = QuaternionMath.RotateVector(X11, alignQuat, false);
            double[] rotated2 = QuaternionMath.RotateVector(X22, alignQuat, false);

            result.Point1 = new BravodexPoint(rotated1, p1);
            result.Point2 = new BravodexPoint(rotated2, p2);

            // Corners follow the same rotation as the points.
            result.ModuleAtPoint1.TransformPoints(alignQuat, false);
            result.ModuleAtPoint2.TransformPoints(alignQuat, false);
            //swap point to map
            if (result.Point1.XYZ[0] > result.Point2.XYZ[0])
            {
                // Half turn about Z, as in the other factories, to place Point1 on the left.
                alignQuat = new double[] { 0, 0, 0, 1 };
                rotated1 = QuaternionMath.RotateVector(result.Point1.XYZ, alignQuat, false);
                rotated2 = QuaternionMath.RotateVector(result.Point2.XYZ, alignQuat, false);

                result.Point1 = new BravodexPoint(rotated1, p1);
                result.Point2 = new BravodexPoint(rotated2, p2);

                result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                result.ModuleAtPoint2.TransformPoints(alignQuat, false);
            }
            //Z values are set to '0'
            result.Point1.XYZ[2] = 0;
            result.Point2.XYZ[2] = 0;

            for (int i = 0; i < 8; i++)
            {
                result.ModuleAtPoint1.Points2D.Add(new double[] { result.ModuleAtPoint1.PointsXYZ[i][0], result.ModuleAtPoint1.PointsXYZ[i][1] });
                result.ModuleAtPoint2.Points2D.Add(new double[] { result.ModuleAtPoint2.PointsXYZ[i][0], result.ModuleAtPoint2.PointsXYZ[i][1] });
            }
            // Each wall direction is the 2D edge from corner 0 to corner 7 of its box, so it
            // follows the box layout rather than the normals.
            result.WallVector1 = QuaternionMath.SubtractVectors(result.ModuleAtPoint1.Points2D[7], result.ModuleAtPoint1.Points2D[0]);
            result.WallVector2 = QuaternionMath.SubtractVectors(result.ModuleAtPoint2.Points2D[7], result.ModuleAtPoint2.Points2D[0]);

            //Calculate crossing point between wallvector for bravodex radius
            double sweepAngle = BravodexAngularResult.AngularAngle_line2line(imu, p1, p2);
            // A zero or NaN angle means no arc, so PIPoint becomes null and every arc field keeps
            // its default.
            if (sweepAngle != 0 && double.IsNaN(sweepAngle) != true)
            {
                // Crossing of the ray from Point1 along the first wall with the line through
                // Point2 along the second; a null result leaves PIPoint null and skips all arc
                // data.
                double[] crossing = Geometry.IntersectRayLine(result.Point1.XYZ, result.WallVector1, result.Point2.XYZ, result.WallVector2);
                result.PIPoint = crossing == null ? null : new BravodexPoint(crossing, BravodexPoint.BravodexPointTypeEnum.Default, 0);
                if (result.PIPoint != null)
                {
                    double dist1 = QuaternionMath.Distance(result.PIPoint.XYZ, result.Point1.XYZ);
                    double dist2 = QuaternionMath.Distance(result.PIPoint.XYZ, result.Point2.XYZ);
                    // The arc radius is the larger distance from the crossing to a point, times
                    // radiusFromCross; e.g. distances 2 and 5 with the default 0.3 give 1.5.
                    double radius = Math.Max(dist1, dist2) * radiusFromCross;
                    result.Radius = radius;

                    double[] wallDir1 = QuaternionMath.Normalize(result.WallVector1);
                    double[] wallDir2 = QuaternionMath.Normalize(result.WallVector2);
                    // The radius vector points from the crossing along the first wall, with Z
                    // forced to 0 so the arc stays in the drawing plane.
                    double[] scaledWall = QuaternionMath.ScaleVector(wallDir1, radius);
                    double[] radiusVector = new double[] { scaledWall[0], scaledWall[1], 0 };

                    //calculate relative posiition of radius tip on wall vector
                    result.ArcStartPoint = QuaternionMath.AddVectors(result.PIPoint.XYZ, radiusVector);
                    //rotate around Z direction
                    double[] sweepQuat = QuaternionMath.FromAxisAngle(new double[] { 0, 0, Math.Sign(sweepAngle) }, Math.Abs(Math.PI * sweepAngle / 180d));
                    double[] rotatedRadius = QuaternionMath.RotateVector(radiusVector, sweepQuat, false);
                    //convert relative positin to absolute
                    result.ArcEndPoint = QuaternionMath.AddVectors(result.PIPoint.XYZ, rotatedRadius);
                    //calculate Tangent (With normalize and switch value
                    double[] tangent1 = new double[] { wallDir1[1], -wallDir1[0], 0 };
                    double[] tangent2 = new double[] { rotatedRadius[1], -rotatedRadius[0], rotatedRadius[2] };
                    // The arc center is where the two perpendiculars through the arc start and end
                    // meet; if they do not meet, PtC is used below.
                    result.ArcCenter = Geometry.IntersectRayLine(result.ArcStartPoint, tangent1, result.ArcEndPoint, tangent2);

                    // Start angle in degrees from +X, in Atan2's range of -180 to 180; e.g. a
                    // radius vector (0, 1.5) gives 90.
                    result.AngleStartDeg = ((Math.Atan2(radiusVector[1], radiusVector[0]) * 180) / Math.PI);
                    result.AngleSweepDeg = sweepAngle;

                    result.PtC = new double[3];
                    //Check Min or other Error and set PtC of data
                    Double[] minXYZ = new double[3] { Double.MaxValue, Double.MaxValue, Double.MaxValue };
                    Double[] maxXYZ = new double[3] { Double.MinValue, Double.MinValue, Double.MinValue };
                    for (int i = 0; i < 3; i++)
                    {
                        minXYZ[i] = Math.Min(minXYZ[i], result.Point1.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.Point2.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.PIPoint.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.ArcStartPoint[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.ArcEndPoint[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.Point1.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.Point2.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.PIPoint.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.ArcStartPoint[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.ArcEndPoint[i]);
                        // PtC is the middle of the per-axis bounding box of Point1, Point2,
                        // PIPoint and both arc ends; e.g. X values 0, 4, 2, 1.5 and 3 give (0 + 4)
                        // / 2 = 2.
                        result.PtC[i] = (maxXYZ[i] + minXYZ[i]) / 2;
                    }
                    // ArcCenter falls back to a copy of PtC when the perpendiculars gave no
                    // intersection.
                    if (result.ArcCenter == null)
                    {
                        result.ArcCenter = new double[] { result.PtC[0], result.PtC[1], result.PtC[2] };
                    }
                    // MaxDistance is the largest distance from PtC to any of the five points, so a
                    // circle of that radius around PtC contains them all.
                    double maxDistance = 0;
                    maxDistance = QuaternionMath.Distance(result.PtC, result.Point1.XYZ);
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.Point2.XYZ));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.PIPoint.XYZ));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.ArcStartPoint));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.ArcEndPoint));
                    result.MaxDistance = maxDistance;
                    // Points on the first wall line: Point1, the crossing and the arc start.
                    List<double[]> wallPoints1 = new List<double[]>();
                    wallPoints1.Add(result.Point1.XYZ);
                    wallPoints1.Add(result.PIPoint.XYZ);
                    wallPoints1.Add(result.ArcStartPoint);
                    double[] wallDir1XYZ = new double[] { wallDir1[0], wallDir1[1], 0 };
                    // FindExtremePoints returns a pair from this set along the wall direction; the
                    // code moves Item1 back and Item2 forward by one radius, extending the drawn
                    // wall past both ends.
                    Tuple<double[], double[]> tuple1 = QuaternionMath.FindExtremePoints(wallDir1XYZ, wallPoints1);
                    result.WV1_P1 = QuaternionMath.AddVectors(tuple1.Item1, QuaternionMath.ScaleVector(wallDir1XYZ, -radius));
                    result.WV1_P2 = QuaternionMath.AddVectors(tuple1.Item2, QuaternionMath.ScaleVector(wallDir1XYZ, radius));
                    // The second wall uses Point2, the crossing and the arc end, extended by one
                    // radius in the same way.
                    List<double[]> wallPoints2 = new List<double[]>();
                    wallPoints2.Add(result.Point2.XYZ);
                    wallPoints2.Add(result.PIPoint.XYZ);
                    wallPoints2.Add(result.ArcEndPoint);
                    double[] wallDir2XYZ = new double[3] { wallDir2[0], wallDir2[1], 0 };
                    Tuple<double[], double[]> tuple2 = QuaternionMath.FindExtremePoints(wallDir2XYZ, wallPoints2);
                    result.WV2_P1 = QuaternionMath.AddVectors(tuple2.Item1, QuaternionMath.ScaleVector(wallDir2XYZ, -radius));
                    result.WV2_P2 = QuaternionMath.AddVectors(tuple2.Item2, QuaternionMath.ScaleVector(wallDir2XYZ, radius));
                }
            }
            else
            {
                result.PIPoint = null;
            }
            // The drawing plane is XY, seen along +Z.
            result.ViewVector = new double[] { 0, 0, 1 };
            return result;
        }
        /// <summary>
        /// Angular function
        /// </summary>
        internal static BravodexOrientation CreateAngularOrientationAlt(BravodexResult imu, BravodexPoint p1, BravodexPoint p2, double radiusFromCross = 0.3)
        {
            // The prologue is identical to CreateAngularOrientation, including
            // BravodexAngularResult with the same fixed arguments. The two methods differ in the
            // alignment, the wall directions and the sweep formula.
            double[] Point1_to_Point2_vec_XYZ = QuaternionMath.SubtractVectors(p2.XYZ, p1.XYZ);
            double[] baseOrientation = QuaternionMath.RotateVector(QuaternionMath.UnitZVector, imu.DevModel.ImuBFCorrectQ, true);
            double[] upQuat = QuaternionMath.UnitYQuaternion;
            double[] normal1 = QuaternionMath.RotateVector(QuaternionMath.RotateVector(baseOrientation, p1.Quat, false), upQuat, false);
            double[] normal2 = QuaternionMath.RotateVector(QuaternionMath.RotateVector(baseOrientation, p2.Quat, false), upQuat, false);
            double[] relativeQuat = QuaternionMath.RotationBetween(normal1, normal2, false);
            BravodexOrientation result = new BravodexOrientation();
            //output for debugging
            result.NormalPoint1 = normal1;
            result.NormalPoint2 = normal2;
            //check wall or module
            result.FlagVertical1 = Math.Abs(normal1[2]) < 0.5;
            result.FlagVertical2 = Math.Abs(normal2[2]) < 0.5;
            //Output for info
            result.Relative_Quat = relativeQuat;
            result.Relative_XYZ_LF = Point1_to_Point2_vec_XYZ;
            result.P2P = QuaternionMath.Norm(Point1_to_Point2_vec_XYZ);
            result.AngularResult = new BravodexAngularResult(imu, p1, p2, 5, 0.02d);
            result.ModuleAtPoint1.TransformByTwoVectors(imu.DevModel.ImuBFCorrectQ, p1.Quat);
            result.ModuleAtPoint2.TransformByTwoVectors(imu.DevModel.ImuBFCorrectQ, p2.Quat);
            //previous X11, X22
            double[] X11 = new double[] { p1.XYZ[0], p1.XYZ[1], p1.XYZ[2] };
            double[] X22 = new double[] { p2.XYZ[0], p2.XYZ[1], p2.XYZ[2] };

            // The cross product of the two normals is perpendicular to both. Turning it onto +Z
            // puts both normals in the XY plane. If the normals are parallel, the cross product is
            // zero and there is no such plane, so RotationBetween gives the identity.
            double[] alignQuat = QuaternionMath.RotationBetween(QuaternionMath.Cross(normal1, normal2), new double[] { 0, 0, 1 }, false);

            double[] rotated1 = QuaternionMath.RotateVector(X11, alignQuat, false);
            double[] rotated2 = QuaternionMath.RotateVector(X22, alignQuat, false);

            result.Point1 = new BravodexPoint(rotated1, p1);
            result.Point2 = new BravodexPoint(rotated2, p2);

            result.ModuleAtPoint1.TransformPoints(alignQuat, false);
            result.ModuleAtPoint2.TransformPoints(alignQuat, false);
            // The normals are carried through the same rotations as the points, so the wall
            // directions below are built in the final frame.
            double[] alignedNormal1 = QuaternionMath.RotateVector(normal1, alignQuat, false);
            double[] alignedNormal2 = QuaternionMath.RotateVector(normal2, alignQuat, false);
            if (result.Point1.XYZ[0] > result.Point2.XYZ[0])
            {
                alignQuat = new double[] { 0, 0, 0, 1 };
                rotated1 = QuaternionMath.RotateVector(result.Point1.XYZ, alignQuat, false);
                rotated2 = QuaternionMath.RotateVector(result.Point2.XYZ, alignQuat, false);

                result.Point1 = new BravodexPoint(rotated1, p1);
                result.Point2 = new BravodexPoint(rotated2, p2);

                result.ModuleAtPoint1.TransformPoints(alignQuat, false);
                result.ModuleAtPoint2.TransformPoints(alignQuat, false);

                // The normals also take the half turn, which keeps them consistent with the
                // points.
                alignedNormal1 = QuaternionMath.RotateVector(alignedNormal1, alignQuat, false);
                alignedNormal2 = QuaternionMath.RotateVector(alignedNormal2, alignQuat, false);
            }
            //Z values are set to '0'
            result.Point1.XYZ[2] = 0;
            result.Point2.XYZ[2] = 0;

            for (int i = 0; i < 8; i++)
            {
                result.ModuleAtPoint1.Points2D.Add(new double[] { result.ModuleAtPoint1.PointsXYZ[i][0], result.ModuleAtPoint1.PointsXYZ[i][1] });
                result.ModuleAtPoint2.Points2D.Add(new double[] { result.ModuleAtPoint2.PointsXYZ[i][0], result.ModuleAtPoint2.PointsXYZ[i][1] });
            }
            // Normals are flattened to XY before forming wall directions; in exact arithmetic they
            // already lie in that plane when they are not parallel.
            alignedNormal1[2] = 0;
            alignedNormal2[2] = 0;
            // Each wall direction is its normal crossed with +Z, i.e. (ny, -nx, 0), which is
            // perpendicular to the normal in XY; e.g. normal (1, 0, 0) gives (0, -1, 0).
            result.WallVector1 = QuaternionMath.Cross(alignedNormal1, new double[] { 0, 0, 1 });
            result.WallVector2 = QuaternionMath.Cross(alignedNormal2, new double[] { 0, 0, 1 });

            //Calculate crossing point between wallvector for bravodex radius
            double sweepAngle = BravodexAngularResult.AngularAngle_cossinequation(p1.Quat, p2.Quat);
            // Only an exact zero skips the arc, in which case PIPoint is null.
            if (sweepAngle != 0)
            {
                // From here on, the crossing, arc, bounds and wall extents follow the same steps
                // as CreateAngularOrientation.
                double[] crossing = Geometry.IntersectRayLine(result.Point1.XYZ, result.WallVector1, result.Point2.XYZ, result.WallVector2);
                result.PIPoint = crossing == null ? null : new BravodexPoint(crossing, BravodexPoint.BravodexPointTypeEnum.Default, 0);
                if (result.PIPoint != null)
                {
                    double dist1 = QuaternionMath.Distance(result.PIPoint.XYZ, result.Point1.XYZ);
                    double dist2 = QuaternionMath.Distance(result.PIPoint.XYZ, result.Point2.XYZ);
                    // Radius: the larger crossing distance times radiusFromCross.
                    double radius = Math.Max(dist1, dist2) * radiusFromCross;
                    result.Radius = radius;

                    double[] wallDir1 = QuaternionMath.Normalize(result.WallVector1);
                    double[] wallDir2 = QuaternionMath.Normalize(result.WallVector2);
                    double[] scaledWall = QuaternionMath.ScaleVector(wallDir1, radius);
                    double[] radiusVector = new double[] { scaledWall[0], scaledWall[1], 0 };

                    //calculate relative posiition of radius tip on wall vector
                    result.ArcStartPoint = QuaternionMath.AddVectors(result.PIPoint.XYZ, radiusVector);
                    //rotate around Z direction
                    double[] sweepQuat = QuaternionMath.FromAxisAngle(new double[] { 0, 0, Math.Sign(sweepAngle) }, Math.Abs(Math.PI * sweepAngle / 180d));
                    double[] rotatedRadius = QuaternionMath.RotateVector(radiusVector, sweepQuat, false);
                    //convert relative positin to absolute
                    result.ArcEndPoint = QuaternionMath.AddVectors(result.PIPoint.XYZ, rotatedRadius);
                    //calculate Tangent (With normalize and switch value
                    double[] tangent1 = new double[] { wallDir1[1], -wallDir1[0], 0 };
                    double[] tangent2 = new double[] { rotatedRadius[1], -rotatedRadius[0], rotatedRadius[2] };
                    // Arc center from the perpendiculars at both arc ends; null when they do not
                    // meet.
                    result.ArcCenter = Geometry.IntersectRayLine(result.ArcStartPoint, tangent1, result.ArcEndPoint, tangent2);

                    result.AngleStartDeg = ((Math.Atan2(radiusVector[1], radiusVector[0]) * 180) / Math.PI);
                    result.AngleSweepDeg = sweepAngle;

                    result.PtC = new double[3];
                    //Check Min or other Error and set PtC of data
                    Double[] minXYZ = new double[3] { Double.MaxValue, Double.MaxValue, Double.MaxValue };
                    Double[] maxXYZ = new double[3] { Double.MinValue, Double.MinValue, Double.MinValue };
                    for (int i = 0; i < 3; i++)
                    {
                        minXYZ[i] = Math.Min(minXYZ[i], result.Point1.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.Point2.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.PIPoint.XYZ[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.ArcStartPoint[i]);
                        minXYZ[i] = Math.Min(minXYZ[i], result.ArcEndPoint[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.Point1.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.Point2.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.PIPoint.XYZ[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.ArcStartPoint[i]);
                        maxXYZ[i] = Math.Max(maxXYZ[i], result.ArcEndPoint[i]);
                        // Middle of the per-axis bounding box of the five points.
                        result.PtC[i] = (maxXYZ[i] + minXYZ[i]) / 2;
                    }
                    if (result.ArcCenter == null)
                    {
                        // Fallback center: a copy of PtC.
                        result.ArcCenter = new double[] { result.PtC[0], result.PtC[1], result.PtC[2] };
                    }
                    double maxDistance = 0;
                    maxDistance = QuaternionMath.Distance(result.PtC, result.Point1.XYZ);
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.Point2.XYZ));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.PIPoint.XYZ));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.ArcStartPoint));
                    maxDistance = Math.Max(maxDistance, QuaternionMath.Distance(result.PtC, result.ArcEndPoint));
                    // Radius around PtC that contains all five points.
                    result.MaxDistance = maxDistance;
                    List<double[]> wallPoints1 = new List<double[]>();
                    wallPoints1.Add(result.Point1.XYZ);
                    wallPoints1.Add(result.PIPoint.XYZ);
                    wallPoints1.Add(result.ArcStartPoint);
                    double[] wallDir1XYZ = new double[] { wallDir1[0], wallDir1[1], 0 };
                    // First wall extents: the pair from FindExtremePoints, pushed out by one
                    // radius each way.
                    Tuple<double[], double[]> tuple1 = QuaternionMath.FindExtremePoints(wallDir1XYZ, wallPoints1);
                    result.WV1_P1 = QuaternionMath.AddVectors(tuple1.Item1, QuaternionMath.ScaleVector(wallDir1XYZ, -radius));
                    result.WV1_P2 = QuaternionMath.AddVectors(tuple1.Item2, QuaternionMath.ScaleVector(wallDir1XYZ, radius));
                    List<double[]> wallPoints2 = new List<double[]>();
                    wallPoints2.Add(result.Point2.XYZ);
                    wallPoints2.Add(result.PIPoint.XYZ);
                    wallPoints2.Add(result.ArcEndPoint);
                    double[] wallDir2XYZ = new double[3] { wallDir2[0], wallDir2[1], 0 };

                    Tuple<double[], double[]> tuple2 = QuaternionMath.FindExtremePoints(wallDir2XYZ, wallPoints2);
                    // Second wall extents, built the same way from Point2, the crossing and the
                    // arc end.
                    result.WV2_P1 = QuaternionMath.AddVectors(tuple2.Item1, QuaternionMath.ScaleVector(wallDir2XYZ, -radius));
                    result.WV2_P2 = QuaternionMath.AddVectors(tuple2.Item2, QuaternionMath.ScaleVector(wallDir2XYZ, radius));
                }
            }
            else
            {
                result.PIPoint = null;
            }
            // The drawing plane is XY, seen along +Z.
            result.ViewVector = new double[] { 0, 0, 1 };
            return result;
        }



    }
}
