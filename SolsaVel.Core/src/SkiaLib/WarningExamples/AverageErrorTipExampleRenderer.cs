/*
 * Animates a warning example of up to four horizontal edges with length labels, adding one edge
 * per cycle. Every second the base timer calls OnCycleElapsed, which steps _cycleIndex through 0
 * to 5, and then rebuilds the points for that index under the points lock. Indexes 0, 1 and 2 show
 * one, two and three edges, and indexes 3 to 5 hold all four edges for three ticks before the loop
 * restarts. The fourth edge, its nodes and its label use the theme's error paints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    public class AverageErrorTipExampleRenderer : BaseWarningExampleRenderer
    {
        protected override bool HasCycle => true;
        protected override double CycleDuration => 1000;

        /// <summary>
        /// Imported only to obtain a BravodexResult; BuildPoints replaces its points straight away.
        /// </summary>
        private readonly string Example = "{\"dt\": 637371483264428030,\"Version\": \"3.0.3 b82\",\"raw\": \"\\\"RVNnvvEgh4n9c83A+fsSSObguzkY5YI7W36FMRkYMzo=\\\"\",\"Type\": \"B,32,0,32\",\"data\": \"\\\"nef3A6mtoqE/SRRfdGRtYUjF+v+jhzTjC81LWV4bU/zjsMRCmPwcFJr79MiZb7kkJ65B5GSbk0yklZkbeFK4VaVD411IpE6M3ELFOhNyD1tUnizEIzt+0uhbq2eRT/c53Kk/UaHVSFsPfRSEDXVgRWcp5aXcZF+VLFD8Td7V2E1Wsa2INXwJ3mO+y+Y6ogG3rHrmMADWr++vUiXxbnrRofMQgZo814175qSAgckdSseXMnmNorMw9qenxdwB96CyLOW2EngbVZChlrlIEaBoyt9F1ePnvA8WIw5dOpUqxQgD7B2EJ1s1ZlaBm+QE1p9Oq+PLNaK12zjPHvfr+u0zd4IRwvd36KcfTDHkWfcphVKF08q/juibxmTmS0r1Ls+eagf0Qem8RK1deZRKjisUWuRZhjJqWoU7kPewkReUUdicvRkpstUFlaf1byeKZekS9Rl1NMpYdcLyFDpo82/v0jKPJkPaSk2Kh/hO6+SJ2Q96RM6mD+s8L2UUqyZHZ3tO1zP/+f6P0HCK7oKpobNvLi9EKrgiVoPqCuDoYfz7IyzsK7npbgBSDOcwA4/slF4ppoBUbPZWFF3qw5MQgBDG0v6l4cb6AZne+fvh9Yslrv1oBkPb5pDFcZ3ijbE7ymuo1j8Ql3YpRBv3+qHyJtSH3Gu6IWsPGKyX26LEd+lCk8quO4LfhLQXYlsrGnn2zDphJo++JY9Gr4so+EZ/SLTSB4P1EYWIkMmSX4GoSmkmpGmMo8T8zCoCnDUmZQgl8NxnXgY/eP7SYkPyOC4B8PaGDBcC46TwJ3lNLp9Eazb+4yq3hUBMfUb9icbghf2Pq/rQc+I78aj3gQx7Z25NpnAqDbX0cvUnTm1T5TByYNPmOc427kN9QcS/oN3EFs2Dho6Jz9nLvUgCQIaDarFSU4tXOsaHCxZbb08m6cq1vpwMw5cTwUJAuQrueu6aGP2gzMIam+lnOZgccooGqmjlKka78Efa1AsLvJRlh1Kdxwy+vi9gawucCLFqWjHLNVVAmPKJfO1OSN2x+Gz4d3gnPYJher3isLAHtu1FQpyF4VHwOOtQjCga4Eo98/rZFXhanA84KC0unm/9cGnx5EEQC7guufGWt+hEOqTX+VR5xOlzG4olT3M4uvCb4mjsxl2XuUuGLVUWCslB2/f5rCZzWJteHXBlApc5LFjrfqHOfuSNn6+Ik4V5fgDamGBW6ySUVI8lVij17kEnv5o96kUmnv2Xp0WrzLQREH+SmG+wrFKtVnwzGzHzqCHzzhDJHt9MkOF5xef+IQC3g/ga7MfjPq/wwSxHik3DhpLvI5WVhUOJjLFKde1aK4NBIXsK8AA9aMU1ClM1DmqcUdsC/iXOX/ePUMb1OjKMeH9P/j2SUAnlHOzlkag7H5mzBttZ5YL1mMmXICpidWtx/6sbLQWmM1ZGf1Nv/eV2Mjx9YKf5OJdjCKZjbhfpo4P3YGulKr0zygCb/YSy1gL/5XElOJ3tuppP/v3HMCX451zN53n00fsRyWparB6kDsEbh/n8mJyjMX841Fa5J/e1CzMTfbkuBWlFcH7jF66tGpH6eMvshbMfGXeDiNr6ADHnFXVNms7c4Sd/hhcNOs7yILG2CECDRVndixcqalptrzocvhMtez6o3TJB5t1W/V4KrERA8I7Z/CVWS+hTvc64XjmnpljzUUxnsk5W29ZQhP45Bj5kc+XrAeE8xUT/8AbmuqIgek12mdPJ7pdOSR+Ukhc3GzK24THjZaH8fuXddILGbtJ8MqrT9aaVr6bYx3vU9tq6fN7dYjqfLLd2Z5AFMWy8F11hHnn2G11u++g9/K5GmN7+sZO65qXUY7a1jdVbNrJwf/etl/k7Uad5xr7RnXZRKTFtuUNNkW+cp+9PQYB+6D6HlNKy62rxYZqV4zOqPpQFmyFINuH10b42LhvlL5v2r5z15oEqsbBOatrCTPGVBJH8xUfvYjeX3Wz5T4AoiI0NgY7hWs2LJsfrOxz1rgPpHs2bLt/Cu5We9261wjNOGN3XmzDmnUpFz93bE+rEX0Y1tZZB2DwZJcfT0LT989PKhRU/51Di9w==\\\"\"}";
        
        /// <summary>
        /// Holds one formatted length per edge, in edge order; RenderEdgeLengths reads entry i / 2
        /// for the edge that starts at point i.
        /// </summary>
        private List<string> _lengths = new List<string>();
        /// <summary>
        /// Animation step from 0 to 5, which BuildPoints reads to decide how many edges to add.
        /// </summary>
        private int _cycleIndex = 0;
        private BravodexResultToTextConverter _converter = new BravodexResultToTextConverter();

        /// <summary>
        /// Field initializers run before the base constructor, which already calls BuildPoints, so
        /// _lengths, _converter and Example are ready then, while _cycleIndex is still 0.
        /// </summary>
        public AverageErrorTipExampleRenderer() : base() {}

        public AverageErrorTipExampleRenderer(SkiaTheme theme) : base(theme) {}

        protected override void BuildPoints()
        {
            var result = BravodexResult.Import(Example, string.Empty);
            result.Points = new List<BravodexPoint>();
            // Points are added in start/end pairs, one pair per edge, so the edge loops can step
            // by two.
            result.Points.Add(new BravodexPoint(new double[] { -0.6, 0.6, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
            result.Points.Add(new BravodexPoint(new double[] { 0.3, 0.6, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));

            if (_cycleIndex > 0)
            {
                result.Points.Add(new BravodexPoint(new double[] { -0.6, 0.2, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
                result.Points.Add(new BravodexPoint(new double[] { 0.35, 0.2, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
            }

            if (_cycleIndex > 1)
            {
                result.Points.Add(new BravodexPoint(new double[] { -0.6, -0.2, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
                result.Points.Add(new BravodexPoint(new double[] { 0.25, -0.2, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
            }

            if (_cycleIndex > 2)
            {
                result.Points.Add(new BravodexPoint(new double[] { -0.6, -0.6, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
                result.Points.Add(new BravodexPoint(new double[] { 0.8, -0.6, 0 }, BravodexPoint.BravodexPointTypeEnum.Default, 0));
            }

            // These two corner points always come last. The edge loops stop before this final pair
            // and RenderNodes stops at the first of them, but both still take part in the bounds
            // computed below.
            result.Points.Add(new BravodexPoint(new double[] { 1, 1, 0 }, BravodexPoint.BravodexPointTypeEnum.IgnorePoint, 0));
            result.Points.Add(new BravodexPoint(new double[] { -1, -1, 0 }, BravodexPoint.BravodexPointTypeEnum.IgnorePoint, 0));

            // All four labels are built even when fewer edges are shown; the extra entries are
            // never read.
            _lengths.Clear();
            _lengths.Add(_converter.GetDistanceString(3.3));
            _lengths.Add(_converter.GetDistanceString(3.4));
            _lengths.Add(_converter.GetDistanceString(3.2));
            _lengths.Add(_converter.GetDistanceString(4.3));

            // The single layer holds only points, and the base Points property reads this layer.
            Layers.Clear();
            Layers.Add(new SkiaLayerData { Points = result.Points });

            // Bounds fall back to BoxF.Empty when there is no layer or no point list.
            BoxF bounds = Layers?.FirstOrDefault()?.Points?.GetBounds() ?? BoxF.Empty;
            _camera?.OnDataSet(Layers?.FirstOrDefault()?.Result, MeasurementMode.MultiPath);
            _camera?.SetProjection(ProjectionModeEnum.Free3D, bounds);
        }

        /// <summary>
        /// This runs before the base rebuilds the points, so BuildPoints sees the new index; 5
        /// increments to 6 and wraps to 0.
        /// </summary>
        protected override void OnCycleElapsed()
        {
            base.OnCycleElapsed();

            _cycleIndex++;
            if (_cycleIndex > 5) _cycleIndex = 0;
        }

        /// <summary>
        /// Edges are drawn first, then nodes over them, then labels on top.
        /// </summary>
        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            // Draw edges
            RenderEdges(canvas);

            // Draw points
            RenderNodes(canvas);

            // Draw edge lengths
            RenderEdgeLengths(canvas);
        }

        /// <summary>
        /// Points 6 and 7 belong to the fourth edge and take the error paint. The return ends the
        /// whole loop, which works because the ignore points are appended last.
        /// </summary>
        protected override void RenderNodes(SKCanvas canvas)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint) return;

                SKPaint p = Theme.PointPaint;
                if (i > 5) p = Theme.ErrorPointPaint;

                Vector2 coords = Points[i].ToProjVector2(_camera);
                canvas.DrawCircle(coords.X, coords.Y, Theme.NodeRadius, p);
            }
            
        }

        private void RenderEdges(SKCanvas canvas)
        {
            if (!(Points?.Count > 0)) return;

            // With n edges Count is 2n + 2, so i runs 0, 2, ... 2n - 2; i = 6 is the fourth edge
            // and uses the error line paint.
            for (int i = 0; i < Points.Count - 2; i += 2)
            {
                SKPaint p = Theme.LinePaint;
                if (i > 5) p = Theme.ErrorLinePaint;

                Vector2 start = Points[i].ToProjVector2(_camera);
                Vector2 end = Points[i + 1].ToProjVector2(_camera);
                canvas.DrawLine(start.X, start.Y, end.X, end.Y, p);
            }
        }

        private void RenderEdgeLengths(SKCanvas canvas)
        {
            if (!(Points?.Count > 0)) return;

            // Uses the same pairing as RenderEdges; at i = 6 the label is _lengths[3], formatted
            // from 4.3, in the error text paint.
            for (int i = 0; i < Points.Count - 2; i += 2)
            {
                SKPaint p = Theme.LabelText;
                if (i > 5) p = Theme.ErrorLabelText;

                Vector2 start = Points[i].ToProjVector2(_camera);
                Vector2 end = Points[i + 1].ToProjVector2(_camera);
                SkiaText.RenderTextOnEdgeFixedSide(_lengths[i / 2], start.X, -start.Y, end.X, -end.Y, canvas, Theme, p);
            }
        }
    }
}
