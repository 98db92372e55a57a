using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaFen
{
    /// <summary>
    /// Bravodex Point (SLAM Data Point, LF)
    /// </summary>
    public class BravodexPoint
    {
        /// <summary>
        /// This is the sentinel ID value that asks the constructor to generate an ID.
        /// </summary>
        static public int AUTO_ID = -1;

        public enum BravodexPointTypeEnum
        {
            /// <summary>
            /// General purpose point.
            /// </summary>
            Default,
            /// <summary>
            /// This point will be ignored from all measurement data.
            /// </summary>
            IgnorePoint,
            /// <summary>
            /// This point will be used only for flying tool. All other tools will ignore this point.
            /// </summary>
            FlightPoint,
            /// <summary>
            /// Data point used for determination of crossing point and a/c center. IgnorePoint property has no effect.
            /// </summary>
            CentrePoint,
            /// <summary>
            /// Data point used for determination of a/c elevation line. IgnorePoint property is resetted to false.
            /// </summary>
            ArcPoint,
            /// <summary>
            /// Data point used for determination of a/c walls positions.
            /// </summary>
            WallPoint,
            /// <summary>
            /// Data point used for determination of target points
            /// </summary>
            TargetPoint
        }

        public enum SurfaceFunctionEnum
        {
            None, Perimeter, Elevation
        }

        /// <summary>
        /// Bravodex Point data point type.
        /// </summary>
        public BravodexPointTypeEnum BravodexPointType { get; internal set; }
        /// <summary>
        ///  Unique ID for point
        /// </summary>
        public int ID { get; internal set; }
        /// <summary>
        /// Point contribution to surface function
        /// </summary>
        public SurfaceFunctionEnum SurfaceFunction { get; internal set; }
        /// <summary>
        /// Data point coordinates in coordinates of Laser Fusion system.
        /// </summary>
        public double[] XYZ { get; internal set; }
        /// <summary>
        /// Point projection coordinates on/above surface function. This coordinates are primary for all A/C data.
        /// </summary>
        public double[] ProjXYZ { get; internal set; }
        /// <summary>
        /// Ground reference point coordinates.
        /// </summary>
        public double[] GroundXYZ { get; internal set; }
        /// <summary>
        /// Ground reference point projection coordinates on/above surface function.
        /// </summary>
        public double[] ProjGroundXYZ { get; internal set; }
        /// <summary>
        /// For display-only purpose. Projected point in display frame.
        /// </summary>
        public double[] ProjXYZ_Display { get; set; }
        /// <summary>
        /// For display-only purpose. Projected ground point in display frame.
        /// </summary>
        public double[] ProjGroundXYZ_Display { get; set; }
        /// <summary>
        /// Point, relative to which the orietation is calculated.
        /// </summary>
        internal double[] WorkXYZ { get; set; }
        /// <summary>
        /// Point orientation in LF coordinates.
        /// </summary>
        public double[] Quat { get; internal set; }
        /// <summary>
        /// Tracer Riser line.
        /// </summary>
        public bool TracerRiserLine { get; internal set; }
        /// <summary>
        /// User Tag (MX5)
        /// </summary>
        public string UserTag { get; internal set; }
        internal bool IsSelected { get; set; }
        internal bool IsVisible { get; set; }

        public double[] YprDeg
        {
            get
            {
                double[] ypr = new double[3];
                if (Quat != null)
                {
                    ypr = QuaternionMath.QuaternionToEuler(Quat);
                    for (int i = 0; i < 3; i++)
                    {
                        // RadToDeg is 180/π, so each Euler angle goes from radians to
                        // degrees. With no Quat the result stays { 0, 0, 0 }, so a missing
                        // orientation looks the same as a level one.
                        ypr[i] *= QuaternionMath.RadToDeg;
                    }
                }
                return ypr;
            }
        }
        /// <summary>
        /// Relative angle between build point and Survey point (Tracer).
        /// </summary>
        public double? Angle { get; internal set; }
        /// <summary>
        /// Value is true if point has SLAM Warnings.
        /// </summary>
        public bool HasWarnings { get; internal set; }
        /// <summary>
        /// Extrapolated point
        /// </summary>
        public bool IsExtrapolated { get; internal set; }

        public int ToolID { get; internal set; }
        public double Timestamp { get; internal set; }
        public int Tag { get; internal set; }
        public double[] Normal { get; internal set; }
        public double TargetRadius { get; internal set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public BravodexPoint()
        {
            XYZ = new double[3];
            ProjXYZ = new double[3];
            GroundXYZ = new double[3];
            ProjGroundXYZ = new double[3];
            ProjXYZ_Display = new double[3];
            ProjGroundXYZ_Display = new double[3];
            WorkXYZ = new double[3];
            BravodexPointType = BravodexPointTypeEnum.Default;
        }

        internal static BravodexPoint CreateFromQuaternion(double[] q)
        {
            // ID is fixed at 0 rather than generated, and q is stored by reference. A null q
            // leaves the point unusable for orientation.
            var res = new BravodexPoint
            {
                BravodexPointType = BravodexPointTypeEnum.Default,
                ID = 0,
                XYZ = new double[3],
                ProjXYZ = new double[3],
                GroundXYZ = new double[3],
                ProjGroundXYZ = new double[3],
                ProjXYZ_Display = new double[3],
                ProjGroundXYZ_Display = new double[3],
                WorkXYZ = new double[3],
                Quat = q,
                Timestamp = 0,
            };
            return res;
        }

        internal BravodexPoint(BravodexInternalPoint point)
        {
            ID = point.ID;
            Tag = point.Tag;
            // A flight flag takes priority, so a point that is both flight and ignored becomes
            // FlightPoint.
            if (point.IsFlightPoint)
            {
                BravodexPointType = BravodexPointTypeEnum.FlightPoint;
            }
            else if (point.IsIgnored)
            {
                BravodexPointType = BravodexPointTypeEnum.IgnorePoint;
            }
            else
            {
                BravodexPointType = BravodexPointTypeEnum.Default;
            }
            // point.Warnings must not be null.
            HasWarnings = (point.Warnings.Count > 0);

            XYZ = new double[3];
            ProjXYZ = new double[3];
            GroundXYZ = new double[3];
            ProjGroundXYZ = new double[3];
            ProjXYZ_Display = new double[3];
            ProjGroundXYZ_Display = new double[3];
            WorkXYZ = new double[3];

            for (int i = 0; i < 3; i++)
            {
                XYZ[i] = point.XYZ_LF[i];
                // The ground reference keeps the measured X and Y, with Z fixed at 0.
                GroundXYZ[i] = (i < 2) ? point.XYZ_LF[i] : 0;
            }

            // Quat is shared with the internal point, not copied.
            Quat = point.Quat;
            Timestamp = point.Timestamp;
            UserTag = point.UserTag;
        }

        /// <summary>
        /// Create instance of target point
        /// </summary>
        /// <param name="xyz">Target point XYZ (local datum frame)</param>
        /// <param name="radius">Target validation radius</param>
        /// <returns></returns>
        public static BravodexPoint CreateTargetPoint(double[] xyz, double radius)
        {
            BravodexPoint res = new BravodexPoint();
            // Every generated ID comes from a fresh IdentifiedItem instance.
            IdentifiedItem idgen = new IdentifiedItem();
            res.ID = idgen.Id;
            res.BravodexPointType = BravodexPointTypeEnum.TargetPoint;
            // An infinite or NaN radius becomes 0, so only a point with exactly the same XY counts
            // as inside. A negative radius is kept, and then no point is ever inside.
            if (double.IsInfinity(radius) || double.IsNaN(radius))
                res.TargetRadius = 0;
            else
                res.TargetRadius = radius;

            // The ID has already been generated by this point, so a null argument still uses up an
            // ID.
            if (xyz == null)
                throw new ArgumentNullException("Point XYZ");
            // A 3-element array is stored by reference, so later changes by the caller move the
            // target. A 2-element array gets Z = 0.
            if (xyz.Length == 3)
                res.XYZ = xyz;
            else if (xyz.Length == 2)
                res.XYZ = new double[] { xyz[0], xyz[1], 0 };
            else
                throw new ArgumentException("Point XYZ (incorrect length)");

            return res;
        }

        /// <summary>
        /// Export target point to json format
        /// </summary>
        /// <returns></returns>
        public string ExportTargetPoint()
        {
            JObject jobj = new JObject();
            // XYZ and Radius are stored as JSON text strings inside the object, not as a nested
            // array and number. ImportTargetPoint reads them back through ToString, so both sides
            // must change together.
            jobj.Add("XYZ", JsonConvert.SerializeObject(XYZ));
            jobj.Add("Radius", JsonConvert.SerializeObject(TargetRadius));
            return jobj.ToString();
        }

        /// <summary>
        /// Import target point from json format
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BravodexPoint ImportTargetPoint(string json)
        {
            JObject jobj = JObject.Parse(json);
            // A missing "XYZ" or "Radius" key throws NullReferenceException. The radius and length
            // checks of CreateTargetPoint apply to imported data too.
            double[] xyz = JsonConvert.DeserializeObject<double[]>(jobj["XYZ"].ToString());
            double radius = JsonConvert.DeserializeObject<double>(jobj["Radius"].ToString());
            return CreateTargetPoint(xyz, radius);
        }

        /// <summary>
        /// Create instance of data point.
        /// </summary>
        /// <param name="xyz">Point coordinates in LF system.</param>
        /// <param name="type">ReadPoint type</param>
        /// <param name="id">ID for this point. If AUTO_ID (-1), the ID would be created automatically.</param>
        public BravodexPoint(double[] xyz, BravodexPointTypeEnum type = BravodexPointTypeEnum.Default, int id = 0)
        {
            // A 3-element array is kept by reference. A longer array is cut to its first three
            // values. A shorter array throws IndexOutOfRangeException, and null throws
            // NullReferenceException.
            if (xyz.Length == 3)
            {
                XYZ = xyz;
            }
            else
            {
                XYZ = new double[] { xyz[0], xyz[1], xyz[2] };
            }

            ProjXYZ = new double[3];
            GroundXYZ = new double[3];
            ProjGroundXYZ = new double[3];
            ProjXYZ_Display = new double[3];
            ProjGroundXYZ_Display = new double[3];
            WorkXYZ = new double[3];
            BravodexPointType = type;
            // Only AUTO_ID (-1) draws a generated ID. The default 0, and any other value, is used
            // exactly as given, so duplicate IDs are possible.
            if (id == AUTO_ID)
            {
                IdentifiedItem ig = new IdentifiedItem();
                ID = ig.Id;
            }
            else
            {
                ID = id;
            }
        }

        /// <summary>
        /// Create instance of data point from other point
        /// </summary>
        /// <param name="xyz">New coordinates</param>
        /// <param name="point">Source point</param>
        public BravodexPoint(double[] xyz, BravodexPoint point)
        {
            if (xyz.Length == 3)
            {
                XYZ = xyz;
            }
            else
            {
                XYZ = new double[] { xyz[0], xyz[1], xyz[2] };
            }
            ProjXYZ = new double[3];
            GroundXYZ = new double[3];
            ProjGroundXYZ = new double[3];
            ProjXYZ_Display = new double[3];
            ProjGroundXYZ_Display = new double[3];
            WorkXYZ = new double[3];
            // Quat is shared by reference with the source point. Normal, UserTag, TargetRadius,
            // Angle and the projected coordinates are not carried over and stay at their defaults.
            Quat = point.Quat;
            BravodexPointType = point.BravodexPointType;
            ID = point.ID;
            Tag = point.Tag;
            HasWarnings = point.HasWarnings;
            IsExtrapolated = point.IsExtrapolated;
            ToolID = point.ToolID;
            Timestamp = point.Timestamp;
        }

        /// <summary>
        /// Create internal point for centre calculation.
        /// </summary>
        /// <param name="xyz">Centre point coordinates in LF system.</param>
        /// <returns>Internal bravodex point</returns>
        public static BravodexPoint MakeCentrePoint(double[] xyz)
        {
            BravodexPoint point = new BravodexPoint();
            point.BravodexPointType = BravodexPointTypeEnum.CentrePoint;
            // All four coordinate sets get the same value, so projection leaves this point
            // unchanged. xyz needs at least three elements.
            for (int i = 0; i < 3; i++)
            {
                point.XYZ[i] = xyz[i];
                point.ProjXYZ[i] = xyz[i];
                point.GroundXYZ[i] = xyz[i];
                point.ProjGroundXYZ[i] = xyz[i];
            }
            return point;
        }

        /// <summary>
        /// Create internal point for linear fit calculation
        /// </summary>
        /// <param name="xyz"></param>
        /// <returns></returns>
        public static BravodexPoint MakeArcPoint(double[] xyz)
        {
            BravodexPoint point = new BravodexPoint();
            point.BravodexPointType = BravodexPointTypeEnum.ArcPoint;
            // Same layout as MakeCentrePoint, with only the type being different.
            for (int i = 0; i < 3; i++)
            {
                point.XYZ[i] = xyz[i];
                point.ProjXYZ[i] = xyz[i];
                point.GroundXYZ[i] = xyz[i];
                point.ProjGroundXYZ[i] = xyz[i];
            }
            return point;
        }

        /// <summary>
        /// Create instance of deep copy of existing Datapoint.
        /// </summary>
        /// <param name="point">Other instance of Datapoint.</param>
        internal BravodexPoint(BravodexPoint point)
        {
            // Every array is copied into a new one, so the copy shares no data with the source,
            // and orientation, normal, tag, radius and projections are carried over.
            XYZ = new[] { point.XYZ[0], point.XYZ[1], point.XYZ[2] };
            ProjXYZ = (double[])point.ProjXYZ?.Clone() ?? new double[3];
            GroundXYZ = (double[])point.GroundXYZ?.Clone() ?? new double[3];
            ProjGroundXYZ = (double[])point.ProjGroundXYZ?.Clone() ?? new double[3];
            ProjXYZ_Display = (double[])point.ProjXYZ_Display?.Clone() ?? new double[3];
            ProjGroundXYZ_Display = (double[])point.ProjGroundXYZ_Display?.Clone() ?? new double[3];
            WorkXYZ = (double[])point.WorkXYZ?.Clone() ?? new double[3];
            Quat = (double[])point.Quat?.Clone();
            Normal = (double[])point.Normal?.Clone();
            UserTag = point.UserTag;
            TargetRadius = point.TargetRadius;
            Angle = point.Angle;
            TracerRiserLine = point.TracerRiserLine;
            BravodexPointType = point.BravodexPointType;
            ID = point.ID;
            Tag = point.Tag;
            HasWarnings = point.HasWarnings;
            IsExtrapolated = point.IsExtrapolated;
            ToolID = point.ToolID;
            Timestamp = point.Timestamp;
        }

        internal static double[] ProjectToSurface(BravodexPoint p, double[] n, double[] orientedPoint)
        {
            // p.Normal must already be set, for example by UpdateNormalWithinSlope, because the
            // constructors leave it null.
            var rotated = QuaternionMath.RotateVector(p.Normal, orientedPoint, true);
            return QuaternionMath.RotationBetween(n, rotated, false);
        }

        internal static double[] ToWorldPosition(BravodexPoint p, double[] src, double[] centre)
        {
            // The vector is rotated by the point's own Quat first and by centre second. Swapping
            // the order gives a different result, because rotations do not commute.
            return QuaternionMath.RotateVector(QuaternionMath.RotateVector(src, p.Quat, false), centre, false);
        }

        internal static bool UpdateNormalWithinSlope(BravodexPoint p, double[] vSrc, double[] vRel)
        {
            // Normal is overwritten before the slope check, so it keeps the new value even when
            // false is returned.
            p.Normal = ToWorldPosition(p, vSrc, vRel);
            // The point fails when the vertical component of the normal exceeds 0.7 in either
            // direction.
            if (System.Math.Abs(p.Normal[2]) > 0.7)
                return false;
            return true;
        }

        /// <summary>
        /// Check can this point be projected on crossings
        /// </summary>
        /// <returns></returns>
        public bool CanUseForBravodexOrientation()
        {
            // Only the presence of an orientation is checked. The quaternion's values are not
            // validated.
            if (Quat != null)
                return true;
            return false;
        }

        /// <summary>
        /// Check if this target point XY point is inside target of another point
        /// </summary>
        /// <param name="point">Other point that could be inside target</param>
        /// <returns></returns>
        public bool IsPointInsideTarget(BravodexPoint point)
        {
            // Only X and Y are compared, so height differences never matter. For example, a target
            // at (0,0) and a point at (3,4,9) are 5 apart, which is inside a radius of 5.
            if (BravodexPointType == BravodexPointTypeEnum.TargetPoint)
            {
                double dt = XYZ[0] - point.XYZ[0];
                double db = XYZ[1] - point.XYZ[1];
                double distance = Math.Sqrt(dt * dt + db * db);
                return distance <= TargetRadius;
            }
            return false;
        }
    }

    public static class BravodexPointExtensions
    {
        public static List<double[]> ExportXYZ(this List<BravodexPoint> points, bool excludeOtherPoints = true)
        {
            List<double[]> res = new List<double[]>();

            foreach (BravodexPoint point in points)
            {
                // When excludeOtherPoints is true, only Default and FlightPoint points pass. When
                // it is false, every point is listed.
                if (!excludeOtherPoints || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default ||
                    point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    // The point's own XYZ array is added, not a copy, so editing the result
                    // changes the point.
                    res.Add(point.XYZ);
                }
            }
            return res;
        }
    }
}
