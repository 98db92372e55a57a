/*
 * Static helpers for the Skia drawing layer. They format lengths, areas, volumes, gradients and
 * angles as display text through one shared converter, convert library point and array types into
 * System.Numerics vectors, choose typefaces that cover a text's glyphs, and test geometry such as
 * point-to-segment distance, point-to-plane distance and whether a screen-space edge touches a
 * clip rectangle. The vertex index tables describe an eight-vertex box as edges and faces. For
 * distance labels, CalculateDistanceValues picks a projection view from settings, obtains
 * orientations, and GenerateOrientationData turns them into DistanceInformation strings. Intersect
 * keeps its intermediate values in static fields rather than locals.
 */
using AutoMapper;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using ZalleVik;
using SkiaSharp;
using System.Numerics;
using System.Reflection;

namespace SolsaVel.Core.SkiaLib
{
    public static class SkiaLibUtils
    {
        /// <summary>
        /// Scratch values for Intersect: the direction components of both segments, their cross
        /// product d, and the two segment parameters s and t. Only Intersect writes and reads them,
        /// and they keep their last values between calls.
        /// </summary>
        private static float s1_x;
        private static float s1_y;
        private static float s2_x;
        private static float s2_y;
        private static float d;
        private static float s;
        private static float t;

        /// <summary>
        /// TopFace uses vertex indices 1–4 and BottomFace uses 0, 5, 6 and 7, each listed in ring
        /// order around its face.
        /// </summary>
        public static (int, int, int, int) TopFace => (1, 2, 3, 4);
        public static (int, int, int, int) BottomFace => (5, 0, 7, 6);

        /// <summary>
        /// The one converter behind every text helper here, so all of them share its unit and
        /// format behaviour.
        /// </summary>
        public static BravodexResultToTextConverter TextConverter = new ();

        /// <summary>
        /// labelOnly wins over includeLabel. With sideNum 3, labelOnly returns 3; includeLabel
        /// alone returns [3] followed by the distance text; otherwise only the distance text is
        /// returned. overrideUnit is passed to the converter.
        /// </summary>
        public static string GetLengthText(this double length, bool labelOnly = false, bool includeLabel = false, int sideNum = 0, int? overrideUnit = null)
        {
            if (labelOnly)
                return $"{sideNum}";
            else if (includeLabel)
                return $"[{sideNum}] {TextConverter.GetDistanceString(length, false, overrideUnit)}";
            else
                return $"{TextConverter.GetDistanceString(length, false, overrideUnit)}";
        }

        public static string GetScaleMarkerText(double length, int? overrideUnit = null)
            => TextConverter.GetScaleMarkerDistanceString(length, overrideUnit);

        /// <summary>
        /// Each of the three XYZ components is formatted as a distance with the converter's default
        /// options.
        /// </summary>
        public static string GetPointTextForPDFPOIPage(BravodexPoint point)
        {
            string x_positionText = TextConverter.GetDistanceString(point.XYZ[0]);
            string y_positionText = TextConverter.GetDistanceString(point.XYZ[1]);
            string z_positionText = TextConverter.GetDistanceString(point.XYZ[2]);

            return $"X: {x_positionText}, Y: {y_positionText}, Z: {z_positionText}";
        }

        /// <summary>
        /// When includeLabel is set, this overload also shows the start and end heights in brackets
        /// around the length; those two are formatted with the converter's second argument set to
        /// true.
        /// </summary>
        public static string GetLengthText(double length, double startPointZ, double endPointZ, bool labelOnly = false, bool includeLabel = false, int sideNum = 0)
        {
            if (labelOnly)
                return $"{sideNum}";
            else if (includeLabel)
            {
                string distanceString = TextConverter.GetDistanceString(length);
                string startPointZString = TextConverter.GetDistanceString(startPointZ, true);
                string endPointZString = TextConverter.GetDistanceString(endPointZ, true);
                return $"[{sideNum}] ({startPointZString}), {distanceString}, ({endPointZString})";
            }
            else
                return $"{TextConverter.GetDistanceString(length)}";
        }

        public static string GetAreaText(double area)
        {
            return TextConverter.GetAreaString(area);
        }

        public static string GetVolumeText(double vol)
        {
            return TextConverter.GetVolumeString(vol);
        }

        /// <summary>
        /// Arrow prefixes from the converter become signs. Up and right arrows followed by a space
        /// become +, down and left arrows become -, and the two-way arrows are removed together
        /// with their trailing space.
        /// </summary>
        public static string GetGradientText(double gradient)
        {
            string returnGradiant = TextConverter.GetGradient(gradient);

            returnGradiant = returnGradiant.Replace("⬆️ ", "+");//+
            returnGradiant = returnGradiant.Replace("⬇️ ", "-");//-
            returnGradiant = returnGradiant.Replace("➡️ ", "+");//+
            returnGradiant = returnGradiant.Replace("⬅️ ", "-");//-
            returnGradiant = returnGradiant.Replace("↕️ ", string.Empty);
            returnGradiant = returnGradiant.Replace("↔️ ", string.Empty);

            return returnGradiant;
        }

        public static string GetAngleText(this double angle)
            => TextConverter.GetAngleString(angle);

        public static float Distance(Vector2 p, Vector2 q) => (q - p).Length();

        public static float Distance(Vector3 p, Vector3 q) => (q - p).Length();

        /// <summary>
        /// Example: a=(0,0), b=(10,0) and point (5,3) give lengthSquared 100, t = 0.5, projection
        /// (5,0) and distance 3. A point at (12,1) gives t = 1.2.
        /// </summary>
        public static float DistanceToLine(this Vector2 point, Vector2 a, Vector2 b)
        {
            float lengthSquared = (b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]);
            if (lengthSquared == 0)//a==b
                return Distance(point, a);

            // t is the projection of the point onto the line through a and b, as a fraction of the
            // segment: 0 at a and 1 at b.
            float t = (point[0] - a[0]) * (b[0] - a[0]) + (point[1] - a[1]) * (b[1] - a[1]);
            t /= lengthSquared;

            // Points that project beyond either end return float.MaxValue instead of the distance
            // to the nearer end, so they compare as farther than any real distance.
            if (t < 0 || t > 1)
                return float.MaxValue;

            Vector2 projectionPoint = new(a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t);
            return Distance(point, projectionPoint);
        }

        /// <summary>
        /// Returns None for a null list. Items at None are skipped. Among items whose PointId
        /// matches the point, the highest level by the enum's underlying value wins.
        /// </summary>
        public static FeedbackLevel HighestWarningLevelForPoint(BravodexPoint point, List<IFeedbackItem> warnings)
        {
            FeedbackLevel level = FeedbackLevel.None;
            if (warnings is null)
                return level;

            foreach (IFeedbackItem item in warnings)
            {
                if (item.FeedbackLevel == FeedbackLevel.None)
                    continue;

                if (item.PointId == point.ID && ((item.FeedbackLevel > level) || (level == FeedbackLevel.None)))
                    level = item.FeedbackLevel;
            }

            return level;
        }

        /// <summary>
        /// True only when the point has HasWarnings set and some item matches it on point id,
        /// feedback type and feedback level. Any null or empty argument gives false.
        /// </summary>
        public static bool DoesWarningApplyToPoint(BravodexPoint point, IFeedbackItem feedbackItem, List<IFeedbackItem> feedbackItems)
        {
            if (feedbackItem is null || feedbackItems is null || feedbackItems.Count == 0 || point is null)
                return false;

            if (point.HasWarnings)
            {
                foreach (IFeedbackItem item in feedbackItems)
                {
                    if (item.PointId == point.ID &&
                        item.FeedbackType == feedbackItem.FeedbackType &&
                        item.FeedbackLevel == feedbackItem.FeedbackLevel)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Warnings are compared by index, so the same warnings in a different order count as
        /// different.
        /// </summary>
        public static bool WarningsDifferent(List<BravodexWarning> a, List<BravodexWarning> b)
        {
            //  null checks
            if (a == null && b == null)
                return false;
            else if (a == null && b != null)
                return true;
            else if (a != null && b == null)
                return true;

            //  a.count and b.count must be equal to compare
            if (a.Count != b.Count)
                return true;

            for (int i = 0; i < a.Count; i++)
            {
                //  assume for now that warning timestamps are the only thing indicating warning uniqueness 
                if (a[i].Timestamp != b[i].Timestamp)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The normal need not be unit length because the dot product is divided by its length.
        /// Example: normal (0,0,2), plane point (0,0,5) and point (1,1,1) give |8| / 2 = 4.
        /// </summary>
        public static float DistancePointToPlane(Vector3 point, Vector3 plane, Vector3 normal) => Math.Abs(Vector3.Dot(normal, plane - point)) / normal.Length();

        /// <summary>
        /// Returns best scale value (for square) for Given SKImageInfo
        /// </summary>
        public static float GetCanvasScale(this SKImageInfo imageInfo) => GetCanvasScale(imageInfo.Width, imageInfo.Height);

        /// <summary>
        /// Returns best scale value (for square) for Given Width/Height
        /// </summary>
        public static float GetCanvasScale(int width, int height)
        {
            // The shorter side is used. Example: 800×600 gives 600, while 500×500 gives 450
            // because square canvases are scaled by 0.9.
            float scale = width < height ? width : height; //SKImageInfo based on which is smallest/largest
            if (width == height) // if square
                scale *= 0.9f; // brings circle inside of view

            return scale;

        }

        /// <summary>
        /// Builds a new matrix from the given matrix's Values array.
        /// </summary>
        public static SKMatrix Copy(this SKMatrix matrix)
        {
            return new SKMatrix(matrix.Values);
        }

        //bravodex lib conversions
        public static Vector3 ToVector3(this BravodexPoint point)
            => point == null ? Vector3.Zero : new Vector3((float)point.XYZ[0], (float)point.XYZ[1], (float)point.XYZ[2]);

        /// <summary>
        /// Uses ProjXYZ_Display rather than XYZ; a null point gives Vector2.Zero.
        /// </summary>
        public static Vector2 ToProjDisplayVector2(this BravodexPoint point)
            => point == null ? Vector2.Zero : new Vector2((float)point.ProjXYZ_Display[0], (float)point.ProjXYZ_Display[1]);

        /// <summary>
        /// A null array or one with fewer than three elements gives Vector3.Zero; extra elements
        /// are ignored.
        /// </summary>
        public static Vector3 ToVector3(this double[] point)
            => point == null || point.Length < 3 ? Vector3.Zero : new Vector3((float)point[0], (float)point[1], (float)point[2]);

        /// <summary>
        /// The array is read as W, X, Y, Z, so element 0 becomes W. A null or short array gives
        /// Quaternion.Zero, not Identity.
        /// </summary>
        public static Quaternion ToQuaternion(this double[] point)
            => point == null || point.Length < 4 ? Quaternion.Zero : new Quaternion((float)point[1], (float)point[2], (float)point[3], (float)point[0]);

        public static Vector2 ToVector2(this BravodexPoint point)
            => point == null ? Vector2.Zero : new Vector2((float)point.XYZ[0], (float)point.XYZ[1]);

        public static Vector2 ToVector2(this double[] point)
            => point == null || point.Length < 2 ? Vector2.Zero : new Vector2((float)point[0], (float)point[1]);

        public static Vector2 ToVector2(this SKPoint point)
            => new(point.X, point.Y);

        /// <summary>
        /// Returns the point that lies length units from vector in direction angle (in radians);
        /// the input vector is not turned. Example: (1,1) with angle 0 and length 2 gives (3,1).
        /// </summary>
        public static Vector2 RotateBy(this Vector2 vector, double angle, float length)
            => new((float)(vector.X + (length * Math.Cos(angle))), (float)(vector.Y + (length * Math.Sin(angle))));

        /// <summary>
        /// The manifest resource name is fontLocation joined directly to fontName; null is returned
        /// when no such resource is embedded.
        /// </summary>
        public static SKTypeface GetTypeFace(string fontName, string fontLocation)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(fontLocation + fontName);

            return stream != null ? SKTypeface.FromStream(stream) : null;
        }

        /// <summary>
        /// A paint with no typeface is left alone if the default typeface covers the text.
        /// Otherwise the theme's CopyTypeface is used when it covers every glyph, and
        /// FallbackTypeface is used when it does not. A paint that already has a typeface is always
        /// replaced by one of these two.
        /// </summary>
        public static void HandleFontFallback(string text, SKPaint paint, SkiaTheme theme)
        {
            if (paint.Typeface is null && SKTypeface.Default.ContainsGlyphs(text))
                return;

            if (theme.CopyTypeface.ContainsGlyphs(text))
            {
                paint.Typeface = theme.CopyTypeface;
            }
            else
            {
                paint.Typeface = theme.FallbackTypeface;
            }
        }

        /// <summary>
        /// Same decision as the single-string overload, but a typeface counts only if it covers
        /// every string in the list.
        /// </summary>
        public static void HandleFontFallback(List<string> text, SKPaint paint, SkiaTheme theme)
        {
            if (paint.Typeface is null && text.All(SKTypeface.Default.ContainsGlyphs))
                return;

            if (text.All(theme.CopyTypeface.ContainsGlyphs))
            {
                paint.Typeface = theme.CopyTypeface;
            }
            else
            {
                paint.Typeface = theme.FallbackTypeface;
            }
        }

        public static Vector3 GetMidPoint(Vector3 startPoint, Vector3 endPoint)
        {
            return new Vector3((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2, (startPoint.Z + endPoint.Z) / 2);
        }

        public static List<int> All_POI_IDs = new List<int>();

        /// <summary>
        /// Twelve edges of the box as index pairs: four join bottom vertices 0, 5, 6, 7 to top
        /// vertices 1, 2, 3, 4, followed by the top ring and the bottom ring.
        /// </summary>
        public static (int, int)[] Module_WireFrame =
            [
            (0, 1), //Side Edges Start
            (5, 2),
            (6, 3),
            (7, 4), //Side Edges End

            (1, 2), //Top Face Start
            (2, 3),
            (3, 4),
            (4, 1), //Top Face End

            (0, 5), //Bottom Face Start
            (5, 6),
            (6, 7),
            (7, 0) //Bottom Face End
            ];

        /// <summary>
        /// Six quads: bottom, top, then four sides. Each side lists two top vertex indices followed
        /// by two bottom ones.
        /// </summary>
        public static (int, int, int, int)[] Module_Faces =
            [
            BottomFace,
            TopFace,
            (2, 1, 0, 5),
            (3, 2, 5, 6),
            (4, 3, 6, 7),
            (1, 4, 7, 0)];

        /// <summary>
        /// Values are distinct powers of two, so modes combine with |; for example, Points | Edges
        /// is 3.
        /// </summary>
        [Flags]
        public enum DrawMode
        {
            Points = 1,
            Edges = 2,
            Faces = 4,
            LED = 8
        }

        public static bool FastPointInsideLocalClipRegion(SKRect localClipRect, float x, float y)
            => localClipRect.Contains(x, y);

        /// <summary>
        /// Checks run from cheapest to costliest: an endpoint inside the rectangle returns true,
        /// both endpoints beyond the same side return false, and only then is the edge tested
        /// against each of the four sides.
        /// </summary>
        public static bool FastEdgeIntersectWithLocalClipRegion(SKRect localClipRect, float px1, float py1, float px2, float py2)
        {
            //  Check if a point from the edge is inside the target local clip region
            if (FastPointInsideLocalClipRegion(localClipRect, px1, py1))
                return true;
            else if (FastPointInsideLocalClipRegion(localClipRect, px2, py2))
                return true;

            //  Check if the endpoints for the edge are far beyond the local clip region
            if (px1 < localClipRect.Left && px2 < localClipRect.Left)
                return false;
            else if (px1 > localClipRect.Right && px2 > localClipRect.Right)
                return false;
            if (py1 < localClipRect.Top && py2 < localClipRect.Top)
                return false;
            else if (py1 > localClipRect.Bottom && py2 > localClipRect.Bottom)
                return false;

            //  Check for intersects to 4 edges of local clip region
            if (Intersect(px1, py1, px2, py2,
                localClipRect.Left, localClipRect.Top, localClipRect.Left, localClipRect.Bottom))
                return true;
            else if (Intersect(px1, py1, px2, py2,
                localClipRect.Left, localClipRect.Top, localClipRect.Right, localClipRect.Top))
                return true;
            else if (Intersect(px1, py1, px2, py2,
                localClipRect.Left, localClipRect.Bottom, localClipRect.Right, localClipRect.Bottom))
                return true;
            else if (Intersect(px1, py1, px2, py2,
                localClipRect.Right, localClipRect.Top, localClipRect.Right, localClipRect.Bottom))
                return true;

            return false;
        }

        //  intersection - fast
        //  http://ideone.com/PnPJgb
        private static bool Intersect(float p0_x, float p0_y, float p1_x, float p1_y,
                                     float p2_x, float p2_y, float p3_x, float p3_y)
        {
            // s = (e1-s1);    // directional vector of L1
            s1_x = p1_x - p0_x;
            s1_y = p1_y - p0_y;
            // v = (e2-s2);    // directional vector of L2
            s2_x = p3_x - p2_x;
            s2_y = p3_y - p2_y;

            // N = (-sy, sx);  // normal to S
            // d = -dot(N, v); 
            d = -s2_x * s1_y + s1_x * s2_y;

            //  on parallel lines, no intersects
            if (Math.Abs(d) < 0.000001)
            {
                // d near zero covers both parallel and collinear segments, and either case returns
                // false.
                return false;
            }

            //  calculate s
            s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / d;
            // s is where the lines meet along the second segment p2→p3: 0 at p2 and 1 at p3.
            // Outside that range the crossing misses that segment.
            if (s < 0f || s > 1f)
            {
                return false;
            }

            //  calculate t
            t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / d;
            // t is the same position along the first segment p0→p1. Both values in 0..1, endpoints
            // included, mean the segments share a point.
            if ((t >= 0f) && (t <= 1f))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the distance orientation follows the distance projection setting; the gradient
        /// orientation is always taken in GradientView. Both run between the result's own start and
        /// finish points.
        /// </summary>
        public static DistanceInformation CalculateDistanceValues(BravodexResult result)
        {
            if (result is null) return null;

            var measKind = BravodexOrientationView.PlanView;
            int distMode = Settings.MeasurementModeOptionSettings.MMO_Distance_Projection;

            // Only the gradient projection setting selects GradientView; any other value falls
            // back to PlanView.
            measKind = distMode switch
            {
                Settings.MeasurementModeOptionSettings.DistanceProjectionGradient => BravodexOrientationView.GradientView,// XY
                _ => BravodexOrientationView.PlanView,// XYZ
            };

            BravodexOrientation distanceOrientation = result.GetBravodexOrientation(result, result.StartPoint, result, result.FinishPoint, measKind);
            BravodexOrientation gradientOrientation = result.GetBravodexOrientation(result, result.StartPoint, result, result.FinishPoint, BravodexOrientationView.GradientView);

            return GenerateOrientationData(distanceOrientation, gradientOrientation, result);
        }

        /// <summary>
        /// Same as the overload above, but between chosen points on chosen layers via
        /// GenerateOrientation. Any invalid layer or point index ends in null.
        /// </summary>
        public static DistanceInformation CalculateDistanceValues(BravodexResult result, int fromLayer, int fromPoint, int toLayer, int toPoint)
        {
            var measKind = BravodexOrientationView.PlanView;
            int distMode = Settings.MeasurementModeOptionSettings.MMO_Distance_Projection;

            measKind = distMode switch
            {
                Settings.MeasurementModeOptionSettings.DistanceProjectionGradient => BravodexOrientationView.GradientView,// XY
                _ => BravodexOrientationView.PlanView,// XYZ
            };

            BravodexOrientation distanceOrientation = GenerateOrientation(measKind, result, fromLayer, fromPoint, toLayer, toPoint);
            BravodexOrientation gradientOrientation = GenerateOrientation(BravodexOrientationView.GradientView, result, fromLayer, fromPoint, toLayer, toPoint);

            return GenerateOrientationData(distanceOrientation, gradientOrientation, result);
        }

        /// <summary>
        /// Layer 0 is the result itself, and layer n from 1 up selects sub-layer n−1. For example,
        /// fromLayer 2 picks GetSubLayers()[1]. An out-of-range layer, an out-of-range point index,
        /// or the same point on the same layer returns null.
        /// </summary>
        public static BravodexOrientation GenerateOrientation(BravodexOrientationView orientationView, BravodexResult result, int fromLayer, int fromPoint, int toLayer, int toPoint)
        {
            var measurement = result;
            var subLayers = result?.GetSubLayers();
            var fromMeasurement = fromLayer == 0 ? measurement : fromLayer - 1 >= 0 && fromLayer - 1 < subLayers?.Count ? subLayers[fromLayer - 1] : null;
            var toMeasurement = toLayer == 0 ? measurement : toLayer - 1 >= 0 && toLayer - 1 < subLayers?.Count ? subLayers[toLayer - 1] : null;

            if (fromMeasurement is null || toMeasurement is null)
                return null;
            if (fromMeasurement.Points is null || fromMeasurement.Points.Count <= fromPoint)
                return null;
            if (toMeasurement.Points is null || toMeasurement.Points.Count <= toPoint)
                return null;
            if ((fromMeasurement == toMeasurement) && (fromPoint == toPoint))
                return null;
            
            BravodexPoint from = fromMeasurement.Points?[fromPoint], to = toMeasurement.Points?[toPoint];
            if (from is null || to is null)
                return null;

            //  return the orientations
            return fromMeasurement.GetBravodexOrientation(fromMeasurement, from, toMeasurement, to, orientationView);
        }

        /// <summary>
        /// Rise and run come from the distance orientation. The gradient comes from the gradient
        /// orientation's GradientResult, and the angle comes from that orientation's two points.
        /// </summary>
        private static DistanceInformation GenerateOrientationData(BravodexOrientation distanceOrientation, BravodexOrientation gradientOrientation, BravodexResult result)
        {
            if (result is null || distanceOrientation is null || gradientOrientation is null)
                return null;

            //  distance string
            Vector2 dP1 = ToVector2(distanceOrientation.Point1);
            Vector2 dP2 = ToVector2(distanceOrientation.Point2);

            Vector2 gP1 = ToVector2(gradientOrientation.Point1);
            Vector2 gP2 = ToVector2(gradientOrientation.Point2);

            // Both are absolute differences of the 2D points, so they carry no sign.
            float rise = MathF.Abs(dP2.Y - dP1.Y);
            float run = MathF.Abs(dP2.X - dP1.X);
            
            float gradient = (float)gradientOrientation.GradientResult.Gradient;
            // Atan2 gives radians between -π and π, converted here to degrees. Example: gP1 (0,0)
            // and gP2 (4,3) give about 36.87°; (4,-3) gives about -36.87°, which is shown as 36.87
            // because the label uses the absolute value.
            double angle = Math.Atan2(gP2.Y - gP1.Y, gP2.X - gP1.X);
            angle *= (180 / Math.PI);

            // The display name of the gradient unit chosen in settings is shown inside the
            // gradient label.
            int option = Settings.MeasuringUnitsSettings.GradientId;
            UnitGradient sUnit = Units.FindGradientWithID(option);

            var resultInformation = new DistanceInformation
            {
                RunText = $"{Strings.Localisation.Cross_Section_Run} = {GetLengthText(run)}",
                RiseText = $"{Strings.Localisation.Cross_Section_Rise} = {GetLengthText(rise)}",
                GradientText = $"{Strings.Localisation.Cross_Section_Gradient} ({sUnit.Display}) = {GetGradientText(gradient)}",
                AngleText = $"{Strings.Localisation.Cross_Section_Adjacent} (θ) = {GetAngleText(Math.Abs(angle))}"
            };
            return resultInformation;
        }
    }
}
