/*
 * Turns contour data into drawable Skia contours, each with a label span, a height colour and a
 * text label. An SKContour is built either from a closed perimeter of triangulation edges or from
 * a contour line. Both constructors pass their points to Initialise, which copies the points and
 * takes the longest segment as the label span; the span's midpoint gives MidPoint and Elevation.
 * SetColour then maps a height to a colour between the layer's bounds, optionally in grey.
 * SKContourGroup builds one SKContour per contour line, adds the perimeter after them, and records
 * the smallest gap between neighbouring midpoints.
 */
using AutoMapper;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.SurfaceMesh;
using BravaFen.Delaunay;
using SkiaSharp;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib
{
    public struct SKContour
    {
        public List<Vector3> Points { get; }

        //  label start/end
        public Vector3 LabelStart { readonly get; private set; }
        public Vector3 LabelEnd { readonly get; private set; }
        /// <summary>
        /// Halfway between LabelStart and LabelEnd; its Z becomes Elevation.
        /// </summary>
        public Vector3 MidPoint { readonly get; private set; }

        public string Label { readonly get; set; }
        public SKColor Colour { readonly get; set; }
        /// <summary>
        /// True only for contours built from perimeter edges.
        /// </summary>
        public bool IsPerimeter { readonly get; private set; }
        public float Elevation { readonly get; private set; }

        public SKContour(List<Edge> line)
        {
            Points = new List<Vector3>();
            LabelStart = Vector3.Zero;
            LabelEnd = Vector3.Zero;
            MidPoint = Vector3.Zero;
            Label = string.Empty;
            Colour = SKColor.Empty;
            IsPerimeter = true;
            Elevation = 0;

            // Each edge contributes only its Vector1, and the first point is appended again so the
            // ring closes. For example, edges whose Vector1 values are A, B and C give A, B, C, A.
            List<Vector3> pointsList = line?.Select(x => x.Vector1)?.ToList();
            if (pointsList?.Count > 0)
                pointsList.Add(pointsList.FirstOrDefault());
            Initialise(pointsList);
        }

        /// <summary>
        /// Sets IsPerimeter to false and uses the line's points as given, with no closing point
        /// added.
        /// </summary>
        public SKContour(ContourLine line)
        {
            Points = new List<Vector3>();
            LabelStart = Vector3.Zero;
            LabelEnd = Vector3.Zero;
            MidPoint = Vector3.Zero;
            Label = string.Empty;
            Colour = SKColor.Empty;
            IsPerimeter = false;
            Elevation = 0;

            Initialise(line.Points);
        }

        /// <summary>
        /// Copies every point into Points and finds the segment between consecutive points that is
        /// longest in the X-Y plane. It compares squared lengths and ignores Z. Example: (0,0),
        /// (3,4), (3,5) give squared lengths 25 and 1, so the span is (0,0)→(3,4) and MidPoint is
        /// (1.5,2). On a tie the earlier segment wins because the test is strict. With fewer than
        /// two points the span, MidPoint and Elevation stay zero.
        /// </summary>
        private void Initialise(List<Vector3> points)
        {
            //  work out label start/end
            Vector3 startPoint = Vector3.Zero;
            Vector3 endPoint = Vector3.Zero;
            float greatestDistance = 0;
            Vector3? lastpoint = null;
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 point = points[i];

                float x = point.X;
                float y = point.Y;
                float z = point.Z;

                Points.Add(point);

                // The first point only seeds lastpoint, because there is no segment yet.
                if (lastpoint == null)
                {
                    lastpoint = point;
                    continue;
                }

                float lx = lastpoint.Value.X;
                float ly = lastpoint.Value.Y;

                float distance = (lx - x) * (lx - x) + (ly - y) * (ly - y);
                if (i > 0 && distance > greatestDistance)
                {
                    startPoint = new(lastpoint.Value.X, lastpoint.Value.Y, lastpoint.Value.Z);
                    endPoint = new(x, y, z);
                    greatestDistance = distance;
                }
                lastpoint = point;
            }

            LabelStart = startPoint;
            LabelEnd = endPoint;
            MidPoint = SkiaLibUtils.GetMidPoint(startPoint, endPoint);
            // Elevation is the Z halfway along the label span, not an average over all points.
            Elevation = MidPoint.Z;
        }

        /// <summary>
        /// Maps contourZ to a fraction t of the bound on its side. Non-negative heights are divided
        /// by maximumZ and negative ones by minimumZ. A zero bound is replaced by 1, so the divisor
        /// is never zero. Example: contourZ 5 with maximumZ 20 gives t = 0.25. Each channel of the
        /// colour from CalculateHeightColour is multiplied by 255 and cast to a byte.
        /// </summary>
        public void SetColour(SkiaTheme theme, float contourZ, float minimumZ, float maximumZ)
        {
            // calculate shade between min / max contour
            float max = maximumZ == 0 ? 1 : maximumZ;
            float min = minimumZ == 0 ? 1 : minimumZ;
            float t = Math.Abs(contourZ) / (contourZ >= 0 ? max : min);
            var col = GLModelData.CalculateHeightColour(t);
            if (theme?.GreyscaleBitmaps ?? false)
            {
                // turn into greyscale
                double luminance = 0.2126f * col.X + 0.7152f * col.Y + 0.0722 * col.Z; // chromium's luminance reference
                // The same weighted sum goes into all three channels, so the colour is a grey.
                Colour = new SKColor((byte)(luminance * 255), (byte)(luminance * 255), (byte)(luminance * 255));
            }
            else
                Colour = new SKColor((byte)(col.X * 255), (byte)(col.Y * 255), (byte)(col.Z * 255));
        }
    }

    /// <summary>
    /// Groups the contours of one measurement layer for drawing, together with the spacing of their
    /// label midpoints.
    /// </summary>
    public struct SKContourGroup
    {
        private static readonly Converters.BravodexResultToTextConverter TextConverter = new();
        /// <summary>
        /// The contours for this group.
        /// </summary>
        public List<SKContour> Contours { get; }

        /// <summary>
        /// Minimum distance between <see cref="Contours"/> midpoints.
        /// </summary>
        public float MinimumSpacing { get; }

        public SKContourGroup(SkiaTheme theme, GarneRio.Models.MeasurementContourLayer contour, float minimumZ, float maximumZ, float contourStepAmount)
        {
            Contours = new List<SKContour>();
            MinimumSpacing = 0;

            // The unit id is read once from settings and used for every label in the group.
            int optionUnit = Settings.MeasuringUnitsSettings.GetContourStepUnit();

            if (contour.Contours.Count > 0)
            {
                foreach (var theContour in contour.Contours)
                {
                    // Null entries in the layer are skipped.
                    if (theContour == null) continue;
                    var skContour = new SKContour(theContour);

                    // Each line is coloured by its own Z against the bounds given for the whole
                    // group.
                    skContour.SetColour(theme, theContour.Z, minimumZ, maximumZ);

                    skContour.Label = TextConverter.GetDistanceString(theContour.Z, false, optionUnit);
                    Contours.Add(skContour);
                }
            }
            
            //  add perimeter
            if (contour.Perimeter.Count > 0)
            {
                // The perimeter's label height is its lowest Vector1.Z rounded toward zero to a
                // multiple of contourStepAmount, because C# % keeps the sign of the dividend.
                // Example: minZ 7.3 with step 2 gives remainder 1.3 and midZ 6; minZ -7.3 gives
                // -1.3 and -6.
                float minZ = contour.Perimeter.MinOrDefault(x => x.Vector1.Z);
                float remainder = minZ % contourStepAmount;
                float midZ = minZ - remainder;

                var skContour = new SKContour(contour.Perimeter);
                skContour.Label = TextConverter.GetDistanceString(midZ, false, optionUnit);
                // The perimeter is height-coloured only when the layer has no contour lines;
                // otherwise it takes the theme's text colour.
                if (contour.Contours.Count == 0)
                    skContour.SetColour(theme, midZ, minimumZ, maximumZ);
                else
                    skContour.Colour = theme.TextColor;
                // Added after the loop, so the perimeter comes after every contour line.
                Contours.Add(skContour);
            }

            //  get minimum spacing
            var mids = Contours.Select(x => x.MidPoint).ToList();
            var distances = new List<float>();
            // Only neighbours in list order are compared, not every pair, so the result depends on
            // the order of contour.Contours.
            for (int i = 1; i < mids.Count; i++)
            {
                Vector3 a = mids[i - 1];
                Vector3 b = mids[i];
                float distance = Vector3.Distance(a, b);
                distances.Add(distance);
            }
            MinimumSpacing = distances.MinOrDefault();
        }
    }
}
