using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for an Angular measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexAngularResult : BravodexSpecificResult
    {
        /// <summary>
        /// The angle between the first and last point in the result, as projected onto a controlled plane. (degrees)
        /// </summary>
        public double AngleLines;

        /// <summary>
        /// The angle between the first and last point in the result, processed from the world forwards (+ve Y) axis. (degrees)
        /// </summary>
        public double AngleSurface;

        /// <summary>
        /// The inclination, perpendicular from the horizontal.
        /// </summary>
        public double AngleFlat;

        /// <summary>
        /// The inclination, between any two vectors.
        /// </summary>
        public double AngleNotch;

        /// <summary>
        /// If set, the measurement was not enough to satuisfy the <see cref="BravodexSystem.ProjectionModeEnum.Controlled3D"/> projection mode. Therefore the angle is the normal Free3D projection mode
        /// </summary>
        public bool FlagSeparateSurface;

        public BravodexAngularResult()
        {
            AngleLines = 0;
            AngleSurface = 0;
            AngleFlat = 0;
            AngleNotch = 0;
            FlagSeparateSurface = false;
        }


        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Angular result
        /// </summary>
        internal BravodexAngularResult(BravodexResult Results, double FreeThreshold = 5.0, double OffsetThreshold = 0.02)
        {
            //
            // handle surface plane distance separation.. its tricky, but we need to detect the user separating the distances at end far more than at the beginning.
            //
            FlagSeparateSurface = false;

            //
            //Calculate angle between two points with respect to the BRAVODEX vertical.
            //
            if (Results.Points.Count > 0)
            {
                // Both angles are stored as magnitudes. The sign worked out by the helpers is
                // dropped here.
                AngleLines = Math.Abs(AngularAngle_line2line(Results));
                AngleSurface = Math.Abs(AngularAngle_surface(Results));

                //
                // for surface projection, test how close it is to north and use a threshold
                //
                if (Math.Abs(AngleSurface) < FreeThreshold)
                {
                    // Within FreeThreshold degrees, the surface angle is small. The measurement is
                    // then treated as controlled only if the two ends were not moved apart along
                    // the start facing.
                    double[] UpVector = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, Results.DevModel.ImuBFCorrectQ, true);
                    double[] Flatten = new double[] { 0.0, 0.0, 1.0, 0.0 };

                    double[] StartDir = QuaternionMath.RotateVector(QuaternionMath.RotateVector(UpVector, Results.InternalPoints.First().Quat, false), Flatten, false);

                    double[] AB = QuaternionMath.SubtractVectors(Results.Points.Last().XYZ, Results.Points.First().XYZ);
                    // This is the offset along the start facing direction. At or above
                    // OffsetThreshold, which defaults to 0.02, the measurement counts as separate
                    // surfaces.
                    double[] SAB = QuaternionMath.Project(AB, StartDir);

                    double Mag = QuaternionMath.Norm(SAB);

                    if(Mag >= OffsetThreshold)
                    {
                        //
                        // Size of offset is greater than OffsetThreshold (assume measurements were separated then).
                        // 
                        FlagSeparateSurface = true;
                    }
                }
                else
                {
                    //
                    // Anything greater than our threshold has to be a full 3D measurement.
                    // 
                    FlagSeparateSurface = true;
                }
            }
            else
            {
                AngleLines = 0;
                AngleSurface = 0;
            }

            //
            // related to gradients
            //
            if (Results.GravityVectors.Count > 0)
            {
                // The last DMM sample is passed as EndQ. The flat and notch angles depend only on
                // it.
                AngleFlat = AngularAngle_flat(Results.StartQuat, Results.GravityVectors.Last(), Results.UseBodyFrame);

                AngleNotch = AngularAngle_notch(Results.StartQuat, Results.GravityVectors.Last(), Results.UseBodyFrame);
            }
            else
            {
                AngleFlat = 0;
                AngleNotch = 0;
            }
        }

        /// <summary>
        /// Triggered when the user is using a 2 point selection
        /// </summary>
        internal BravodexAngularResult(BravodexResult Results, BravodexPoint MeasuredPoint, BravodexPoint StartPoint, double FreeThreshold = 5.0, double OffsetThreshold = 0.02)
        {
            //
            // handle surface plane distance separation.. its tricky, but we need to detect the user separating the distances at end far more than at the beginning.
            //
            FlagSeparateSurface = false;

            //
            //Calculate angle between two points with respect to the BRAVODEX vertical.
            //
            if (Results.Points.Count > 0)
            {
                // This is the same logic as the constructor above, but for a chosen pair of
                // points. The separation test still uses the first and last points of Results.
                AngleLines = Math.Abs(AngularAngle_line2line(Results, MeasuredPoint, StartPoint));
                AngleSurface = Math.Abs(AngularAngle_surface(Results, MeasuredPoint, StartPoint));

                //
                // for surface projection, test how close it is to north and use a threshold
                //
                if (Math.Abs(AngleSurface) < FreeThreshold)
                {
                    double[] UpVector = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, Results.DevModel.ImuBFCorrectQ, true);
                    double[] Flatten = new double[] { 0.0, 0.0, 1.0, 0.0 };

                    double[] StartDir = QuaternionMath.RotateVector(QuaternionMath.RotateVector(UpVector, Results.InternalPoints.First().Quat, false), Flatten, false);

                    double[] AB = QuaternionMath.SubtractVectors(Results.Points.Last().XYZ, Results.Points.First().XYZ);
                    double[] SAB = QuaternionMath.Project(AB, StartDir);

                    double Mag = QuaternionMath.Norm(SAB);

                    if (Mag >= OffsetThreshold)
                    {
                        //
                        // Size of offset is greater than OffsetThreshold (assume measurements were separated then).
                        // 
                        FlagSeparateSurface = true;
                    }
                }
                else
                {
                    //
                    // Anything greater than our threshold has to be a full 3D measurement.
                    // 
                    FlagSeparateSurface = true;
                }
            }
            else
            {
                AngleLines = 0;
                AngleSurface = 0;
            }

            //
            // related to gradients
            //
            if (Results.GravityVectors.Count > 0)
            {
                AngleFlat = AngularAngle_flat(Results.StartQuat, Results.GravityVectors.Last(), Results.UseBodyFrame);

                AngleNotch = AngularAngle_notch(Results.StartQuat, Results.GravityVectors.Last(), Results.UseBodyFrame);
            }
            else
            {
                AngleFlat = 0;
                AngleNotch = 0;
            }
        }

        /// <summary>
        /// Utility calculation for angle between the first and last points in the result.
        /// </summary>
        internal static double AngularAngle_line2line(BravodexResult Results)
        {
            // The first point is passed as MeasuredPoint and the last as StartPoint. The timestamp
            // check in the overload swaps them into time order.
            return AngularAngle_line2line(Results, Results.Points.First(), Results.Points.Last());
        }

        /// <summary>
        /// Utility calculation for angle between the first and last points in the result.
        /// </summary>
        internal static double AngularAngle_line2line(BravodexResult Results, BravodexPoint MeasuredPoint, BravodexPoint StartPoint)
        {
            //
            // Calculate angle only using start & end
            //
            bool Flip = false;
            double[] Q_1 = MeasuredPoint.Quat;
            double[] Q_2 = StartPoint.Quat;

            //
            // to know orientation of initial.
            //
            if (StartPoint.Timestamp < MeasuredPoint.Timestamp)
            {
                // After the swap, MeasuredPoint is the earlier point. Flip remembers the swap so
                // the rotation sign can be inverted later.
                Flip = true;
                BravodexPoint mid = MeasuredPoint;

                MeasuredPoint = StartPoint;
                StartPoint = mid;//flip
            }

            double SumGyroZ = 0;

            // Sums the gyro Z integrals of measured and ignored points between the two timestamps.
            // Its sign gives the direction of turn.
            foreach (BravodexPoint ipts in Results.Points)
            {
                if (ipts.Timestamp >= MeasuredPoint.Timestamp)
                {
                    if (ipts.Timestamp > StartPoint.Timestamp)
                    {
                        //
                        //Finished we dont care about any other points.
                        break;
                    }

                    if (ipts.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || ipts.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                    {
                        //
                        //Within time range
                        //
                        BravodexInternalPoint Pt = Results.InternalPoints.Find(x => x.ID == ipts.ID);
                        // Points with no matching internal point add nothing.
                        if (Pt != null)
                        {
                            SumGyroZ += Pt.GyroZIntegral;
                        }
                    }
                }
            }

            // A sum of exactly zero counts as negative.
            bool Sign = SumGyroZ > 0;

            //
            // If we had to setup the list backwards for the readings then swap Sign
            //
            if (Flip)
            {
                Sign = !Sign;
            }

            //
            // move both back to the horizontal (but keep their vertical rotation).
            //

            double[] NewDir_P = QuaternionMath.RotateVector(QuaternionMath.UnitYVector, Q_1, false);
            double[] NewDir_P_1 = QuaternionMath.RotateVector(QuaternionMath.UnitYVector, Q_2, false);
            double[] Facing = QuaternionMath.RotateVector(QuaternionMath.UnitZVector, Q_1, false);

            double[] P_1 = NewDir_P;
            // Removes the part of the second direction along the first facing. Both directions
            // then lie in the first point's facing plane.
            double[] P_2 = QuaternionMath.Reject(NewDir_P_1, Facing);

            // This rotation brings the facing onto +Z, so the angle can be read with atan2 in the
            // XY plane.
            double[] Flatten = QuaternionMath.RotationBetween(Facing, new double[] { 0.0, 0.0, 1.0 }, true);

            double[] P_1_Norm = QuaternionMath.Normalize(QuaternionMath.RotateVector(P_1, Flatten, false));
            double[] P_2_Norm = QuaternionMath.Normalize(QuaternionMath.RotateVector(P_2, Flatten, false));

            //
            //Using BC and dotproducts we can take the two 3D vectors normalise them in the X Y Plane and find the angle between them.
            //

            double atan2_1 = Math.Atan2(P_1_Norm[1], P_1_Norm[0]);

            double atan2_2 = Math.Atan2(P_2_Norm[1], P_2_Norm[0]);

            double angle = ((atan2_2 * 180.0 / Math.PI) - (atan2_1 * 180.0 / Math.PI));

            //
            // use the rotation direction to pick the angle, constrained to 0->360
            //
            if (!Sign)
            {
                // A negative turn measures the other way round. The result is wrapped into 0 to
                // 360 and then negated, so a negative turn gives a value from 0 to -360.
                angle = 360.0 - angle;
            }
            if (angle >= 360)
            {
                angle -= 360.0;
            }
            if (angle < 0)
            {
                angle += 360.0;
            }

            if (!Sign)
            {
                angle = -angle;
            }

            return angle;
        }

        /// <summary>
        /// Calculate angle as surface projected
        /// </summary>
        internal static double AngularAngle_surface(BravodexResult Results)
        {
            return AngularAngle_surface(Results, Results.Points.First(), Results.Points.Last());
        }

        /// <summary>
        /// Calculate angle as surface projected
        /// </summary>
        internal static double AngularAngle_surface(BravodexResult Results, BravodexPoint MeasuredPoint, BravodexPoint StartPoint)
        {
            //
            // else calculate angle as surface projected
            //
            double[] Q_1 = MeasuredPoint.Quat;
            double[] Q_2 = StartPoint.Quat;

            //
            // to know orientation of initial.
            //
            if (StartPoint.Timestamp < MeasuredPoint.Timestamp)
            {
                // The swap only reorders the point variables. Q_1 and Q_2 were read before it, so
                // the quaternions used below are unaffected.
                BravodexPoint mid = MeasuredPoint;

                MeasuredPoint = StartPoint;
                StartPoint = mid; // flip
            }

            double[] YawPlane_1 = QuaternionMath.Normalize(QuaternionMath.RotateVector(QuaternionMath.UnitZVector, Q_1, false));
            double[] YawPlane_2 = QuaternionMath.Normalize(QuaternionMath.RotateVector(QuaternionMath.UnitZVector, Q_2, false));

            // The cross product is normal to both facings. Rotating it onto +Z puts both facings
            // in the XY plane.
            double[] Ortho = QuaternionMath.Cross(YawPlane_1, YawPlane_2);
            Ortho = QuaternionMath.RotationBetween(Ortho, new double[] { 0.0, 0.0, 1.0 }, true);

            double[] YawPlaneFree_1 = QuaternionMath.RotateVector(YawPlane_1, Ortho, false);
            double[] YawPlaneFree_2 = QuaternionMath.RotateVector(YawPlane_2, Ortho, false);

            //
            //Using BC and dotproducts we can take the two 3D vectors normalise them in the X Y Plane and find the angle between them.
            //

            double atan2_1 = Math.Atan2(YawPlaneFree_1[1], YawPlaneFree_1[0]);

            double atan2_2 = Math.Atan2(YawPlaneFree_2[1], YawPlaneFree_2[0]);

            // For example, atan2 values of 30° and 100° give an angle of 70.
            double angle = ((atan2_2 * 180.0 / Math.PI) - (atan2_1 * 180.0 / Math.PI));

            //
            // constrain to a measurement from 0->360
            //
            double negangle = 360.0 - angle;

            if (negangle >= 360)
            {
                negangle -= 360.0;
            }
            if (negangle < 0)
            {
                negangle += 360.0;
            }

            double posangle = angle;

            if (posangle >= 360)
            {
                posangle -= 360.0;
            }
            if (posangle < 0)
            {
                posangle += 360;
            }

            //
            // is the pos angle the correct one?
            //
            bool test = posangle < negangle;

            {
                if (angle > 360)
                {
                    angle -= 360;
                }

                // The angle is brought into 0 to 180 degrees before the sign is applied from test.
                if (angle < -180)
                {
                    angle += 360;
                }

                if (angle < 0)
                {
                    angle = -angle;
                }

                if (angle > 180)
                {
                    angle = 360 - angle;
                }

                if (!test)
                {
                    angle = -angle;
                }
            }

            return angle;
        }

        /// <summary>
        /// Angle (degrees) between the vertical axis rotated by each quaternion.
        /// </summary>
        internal static double AngularAngle_cossinequation(double[] q_1, double[] q_2)
        {
            // Gives the tilt between the two vertical axes. Identical orientations give 0.
            double[] P_0 = new double[] { 0.0, 0.0, 1.0 };
            double[] P_1 = QuaternionMath.Normalize(QuaternionMath.RotateVector(P_0, q_1, false));
            double[] P_2 = QuaternionMath.Normalize(QuaternionMath.RotateVector(P_0, q_2, false));

            return Math.Acos(QuaternionMath.Dot(P_1, P_2)) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Utility calculation for a perpendicularity test away from horizontal.
        /// </summary>
        private static double AngularAngle_flat(double[] StartQ, double[] EndQ, bool UseBodyFrame)
        {
            double[] P_0 = new double[] { 0.0, 0.0, 1.0 };

            //
            // find the side of the unit on the end
            //
            double[] P_1 = QuaternionMath.Normalize(EndQ);

            return Math.Acos(QuaternionMath.Dot(P_0, P_1)) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Utility calculation for an angle between a fixed diagonal and the end vector.
        /// </summary>
        private static double AngularAngle_notch(double[] StartQ, double[] EndQ, bool UseBodyFrame)
        {
            // The reference is the unit diagonal (-1, 1, 0)/√2 in the XY plane.
            double[] P_0 = QuaternionMath.Normalize(new double[] { -1.0, 1.0, 0.0 });

            //
            // find the side of the unit on the end
            //
            double[] P_1 = QuaternionMath.Normalize(EndQ);

            return Math.Acos(QuaternionMath.Dot(P_0, P_1)) * 180.0 / Math.PI;
        }
    }
}
