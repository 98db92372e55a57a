using System;
using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
	/// <summary>
	/// Draws a gradient result as a right triangle centred on the origin and scaled so its longest
	/// leg fills a fixed fraction of drawing space, with the rise, run, slope length, angle and
	/// optionally the end point coordinates as labels.
	/// </summary>
	public class GradientRenderer : SingleLayerSkiaRenderer
	{
		private string _horizontalText;
		private string _verticalText;
		private string _hypoText;
		private string _angleText;
		private string _firstPointXText;
		private string _firstPointYText;
		private string _firstPointZText;
		private string _lastPointXText;
		private string _lastPointYText;
		private string _lastPointZText;

		public bool DrawPointCoordinates { get; set; } = true;

		public GradientRenderer()
			: base()
		{
		}

		public GradientRenderer(SkiaTheme theme)
			: base(theme)
		{
			// DoDrawingDataChanged fills the coordinate texts only when the theme renders text, so
			// the coordinate labels are switched off to match.
			if (!Theme.RenderText)
				DrawPointCoordinates = false;
		}

		protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
		{
			RenderGradient(canvas, angleInRadians);
		}

		protected override void DoDrawingDataChanged()
		{
			base.DoDrawingDataChanged();

			//only care about renderer texts
			if (!Theme.RenderText)
				return;

			// The texts are built from absolute lengths, so the slope direction only comes from
			// the sign of Gradient.
			if (SpecificResult is BravodexGradientResult gradientResult)
			{
				var horizontal = (float)Math.Abs(gradientResult.Horizontal);
				var vertical = (float)Math.Abs(gradientResult.Vertical);
				var distance = (float)Math.Abs(gradientResult.Distance);

				_horizontalText = SkiaLibUtils.GetLengthText(horizontal);
				_verticalText = SkiaLibUtils.GetLengthText(vertical);
				_hypoText = SkiaLibUtils.GetLengthText(distance);

				var failedStart = -vertical;
				var failedFinish = vertical;

				var startX = -horizontal;
				var finishX = horizontal;

				var isPositiveGradient = gradientResult.Gradient >= 0;
				var correctStart = isPositiveGradient ? failedFinish : failedStart;
				var correctFinish = isPositiveGradient ? failedStart : failedFinish;

				// The angle from the absolute lengths, with the sign dropped. For example, run 4
				// and rise 3 give atan2(6, 8), about 36.87 degrees.
				var angleFloat = Math.Atan2(correctStart - correctFinish, finishX - startX);
				angleFloat = -angleFloat * (180.0 / Math.PI);
				_angleText = $"θ = {SkiaLibUtils.GetAngleText(Math.Abs(angleFloat))}";

				if (Result.StartPoint != null)
				{
					_firstPointXText = $"X: {SkiaLibUtils.GetLengthText(Result.StartPoint.XYZ[0])}";
					_firstPointYText = $"Y: {SkiaLibUtils.GetLengthText(Result.StartPoint.XYZ[1])}";
					_firstPointZText = $"Z: {SkiaLibUtils.GetLengthText(Result.StartPoint.XYZ[2])}";
				}

				if (Result.FinishPoint != null)
				{
					_lastPointXText = $"X: {SkiaLibUtils.GetLengthText(Result.FinishPoint.XYZ[0])}";
					_lastPointYText = $"Y: {SkiaLibUtils.GetLengthText(Result.FinishPoint.XYZ[1])}";
					_lastPointZText = $"Z: {SkiaLibUtils.GetLengthText(Result.FinishPoint.XYZ[2])}";
				}
			}
		}

		private void RenderGradient(SKCanvas canvas, float angleInRadians)
		{
			if (SpecificResult is BravodexGradientResult gradientResult)
			{
				var horizontal = (float)Math.Abs(gradientResult.Horizontal);
				var vertical = (float)Math.Abs(gradientResult.Vertical);
				var distance = (float)Math.Abs(gradientResult.Distance);

				// The longest leg maps to 0.5 to 0.8 units. For example, run 4, rise 3 with
				// coordinates shown gives 1/4 * 0.5 = 0.125, so x spans -0.25 to 0.25. Steep
				// triangles, with rise over twice the run, get a larger factor because they are
				// narrow.
				var largestLength = Math.Max(horizontal, vertical);
				var normaliseScale = 1f / largestLength;
				if (vertical > horizontal * 2f)
					normaliseScale *= DrawPointCoordinates ? 0.66f : 0.8f;
				else
					normaliseScale *= DrawPointCoordinates ? 0.5f : 0.7f;

				var failedStart = -vertical * normaliseScale / 2f;
				var failedFinish = vertical * normaliseScale / 2f;

				var startX = -horizontal * normaliseScale / 2f;
				var finishX = horizontal * normaliseScale / 2f;

				// For a positive gradient the start sits at +rise/2 in canvas Y, which points
				// down, and the finish at -rise/2, so the slope rises to the right.
				var isPositiveGradient = gradientResult.Gradient >= 0;
				var correctStart = isPositiveGradient ? failedFinish : failedStart;
				var correctFinish = isPositiveGradient ? failedStart : failedFinish;

				//hopefully make bigger value = pointing up
				var p0 = new Vector2(startX, -correctStart);
				// p0 is the start, p1 the right-angle corner and p2 the finish, all with Y negated
				// from canvas space. That is why Y is negated again wherever they are drawn or
				// mapped.
				var p1 = new Vector2(finishX, -correctStart);
				var p2 = new Vector2(finishX, -correctFinish);

				var angle = Math.Atan2(p2.Y - p0.Y, p2.X - p0.X);
				angle = -angle * (180.0 / Math.PI);
				// This is the negated angle in radians, used below to place the θ label halfway
				// between the horizontal leg and the slope.
				var angleRadians = angle * (Math.PI / 180.0);

				// Capped at 0.1 units and at half the run, so a short run keeps the arc inside the
				// triangle.
				var radius = Math.Min(0.1f, Math.Abs((finishX - startX) / 2f));
				var arcRect = new SKRect(p0.X - radius, -p0.Y - radius, p0.X + radius, -p0.Y + radius);

				var path = new SKPath();
				// The arc sweeps back from the slope direction to the horizontal, around the start
				// point.
				path.AddArc(arcRect, (float)angle, (float)-angle);
				canvas.DrawPath(path, Theme.DashedLinePaint);

				var pathBounds = path.ComputeTightBounds();
				var roughDiagonalLength = Math.Sqrt((pathBounds.Width * pathBounds.Width) + (pathBounds.Height * pathBounds.Height));

				if (Theme.RenderText)
				{
					// Text sizes are in pixels, so they are divided by the current scale to
					// compare them with the arc in drawing units.
					var letterSquareWidth = Theme.LabelText.MeasureText("θ") / _currentScale;
					var letterSquareHeight = Theme.LabelText.TextSize / _currentScale;
					var letterSquareLength = Math.Sqrt((letterSquareWidth * letterSquareWidth) + (letterSquareHeight * letterSquareHeight));

					var denominator = 0.9f;
					// θ is drawn only when its diagonal is at most 0.9 of the arc bounds'
					// diagonal. Otherwise it would not fit in the arc.
					var shouldRender = letterSquareLength <= denominator * roughDiagonalLength;
					if (shouldRender)
					{
						//bit of a magic number, but need to account for the fact that all these dashes get drawn ontop of each other because they are billboards and not 3D
						//		so need a bigger number to make sure the dashes go above the billboard that is drawn
						var labelDistance = radius * 1.25f;

						//find target angle
						var angleFromStart = -angleRadians / 2.0;

						//find point distance from p0 along the angle
						var point = p0.RotateBy(angleFromStart, labelDistance);
						point.Y *= -1;

						using (new SKAutoCanvasRestore(canvas))
						{
							//scale the char so it's the same size as before, adjust for screen background scaling
							canvas.Scale(1f / _currentScale, 1f / _currentScale, point.X, point.Y);

							//correct for rotation, using the movement we're about to do around the point our letter will be that we scaled above
							canvas.RotateRadians(-angleInRadians, point.X, point.Y);

							// Moves the baseline down half a text size so the glyph sits roughly
							// centred on the point.
							point.Y += Theme.LabelText.TextSize / 2;
							canvas.DrawText("θ", point.X, point.Y, Theme.LabelText);
						}
					}
				}

				//horizontal
				canvas.DrawLine(startX, correctStart, finishX, correctStart, Theme.DottedLinePaint);

				//vertical
				canvas.DrawLine(finishX, correctStart, finishX, correctFinish, Theme.DottedLinePaint);

				//guess the square angle indicator will have some magic number in it
				var shortestLineLength = Math.Min(Math.Abs(failedFinish - failedStart), Math.Abs(finishX - startX));
				// Side of the right-angle marker: at most 0.03 units and at most a third of the
				// shorter leg.
				var rightSize = Math.Min(0.03f, shortestLineLength / 3f);
				// Points the marker into the triangle: up for a rising slope, down otherwise.
				var yDifference = isPositiveGradient ? -rightSize : rightSize;

				// LinePaint belongs to the shared theme, so the halved width must be doubled back
				// before the slope line and any other renderer use it.
				Theme.LinePaint.StrokeWidth /= 2f;
				canvas.DrawLine(finishX - rightSize, correctStart, finishX - rightSize, correctStart + yDifference, Theme.LinePaint);
				canvas.DrawLine(finishX - rightSize, correctStart + yDifference, finishX, correctStart + yDifference, Theme.LinePaint);
				Theme.LinePaint.StrokeWidth *= 2f;

				//hypot
				canvas.DrawLine(startX, correctStart, finishX, correctFinish, Theme.LinePaint);

				//draw vert-horiz intersection point
				canvas.DrawCircle(finishX, correctStart, Theme.NodeRadius * 0.66f, Theme.SecondaryPointPaint);

				//draw points last so they render ontop of everything else
				canvas.DrawCircle(startX, correctStart, Theme.NodeRadius, Theme.PointPaint);
				canvas.DrawCircle(finishX, correctFinish, Theme.NodeRadius, Theme.PointPaint);

				//main labels and common render
				SkiaText.RenderTextOnEdgeFixedSide(_horizontalText, isPositiveGradient ? p1 : p0, isPositiveGradient ? p0 : p1, canvas, Theme);
				// The edge endpoints swap with the gradient sign so each label stays on the same
				// side of its edge whichever way the slope runs.
				SkiaText.RenderTextOnEdgeFixedSide(_verticalText, isPositiveGradient ? p2 : p1, isPositiveGradient ? p1 : p2, canvas, Theme);
				SkiaText.RenderTextOnEdgeFixedSide(_hypoText, isPositiveGradient ? p0 : p2, isPositiveGradient ? p2 : p0, canvas, Theme);

				//angle label
				var textSize = Theme.LabelLeftText.MeasureText(_angleText);
				// Pixel position at the bottom right, kept above the banner. Without a banner, and
				// once measuring has finished, it is lifted by another two label blocks.
				var anglePointX = ImageInfo.Width - (Theme.ScaleByDensity(32f) * 2f) - textSize;
				var anglePointY = ImageInfo.Height - Theme.ScaleByDensity(32f);
				anglePointY -= Theme.GetBannerHeight();
				if (!Theme.RenderBanner && !MeasurementInProgress)
					anglePointY -= (Theme.LabelTextSize * 2f + Theme.ScaleByDensity(12f)) * 2f;

				SkiaText.RenderTextAsOverlay(_angleText, anglePointX, anglePointY - Theme.LabelTextSize, canvas, Theme, Theme.LabelRightText);

				if (DrawPointCoordinates)
				{
					// false selects the start texts drawn at p0, and true the finish texts drawn
					// at p2.
					DrawPositionForPoint(false, p0, canvas, isPositiveGradient);
					DrawPositionForPoint(true, p2, canvas, isPositiveGradient);
				}

				//perform clip checks
				if (!IsDrawingVisible)
					IsDrawingVisible = FastPointInsideLocalClipRegion(startX, correctStart);
				// Once any vertex or edge is found inside the clip region, the remaining checks
				// are skipped. Cheap point tests run before the edge tests.
				if (!IsDrawingVisible)
					IsDrawingVisible = FastPointInsideLocalClipRegion(finishX, correctFinish);
				if (!IsDrawingVisible)
					IsDrawingVisible = FastPointInsideLocalClipRegion(finishX, correctStart);

				if (!IsDrawingVisible)
				{
					//check screen range intersects with each line direction
					IsDrawingVisible = FastEdgeIntersectWithLocalClipRegion(startX, correctStart, finishX, correctFinish);
				}

				if (!IsDrawingVisible)
				{
					//check screen range intersects with each line direction
					IsDrawingVisible = FastEdgeIntersectWithLocalClipRegion(startX, correctStart, finishX, correctStart);
				}

				if (!IsDrawingVisible)
				{
					//check screen range intersects with each line direction
					IsDrawingVisible = FastEdgeIntersectWithLocalClipRegion(finishX, correctStart, finishX, correctFinish);
				}
			}
		}

		private void DrawPositionForPoint(bool endPoint, Vector2 point, SKCanvas canvas, bool positiveGradient)
		{
			// The point is mapped to pixels through CanvasMatrix, and then the matrix is reset so
			// the labels keep a constant pixel size.
			using (new SKAutoCanvasRestore(canvas))
			{
				//have to reset canvas matrix so the text can keep a constant size
				canvas.ResetMatrix();

				//data from the chosen point
				var text0 = endPoint ? _lastPointXText : _firstPointXText;
				var text1 = endPoint ? _lastPointYText : _firstPointYText;
				var text2 = endPoint ? _lastPointZText : _firstPointZText;
				// The start block uses the right-aligned paint and the finish block the
				// left-aligned paint.
				var paint = endPoint ? Theme.LabelLeftText : Theme.LabelRightText;

				var textSize = paint.TextSize;
				var inlay = textSize / 3f;

				//end up with screen space coordinates, use it to draw text
				var mappedPoint = CanvasMatrix.MapPoint(point.X, -point.Y);
				mappedPoint.X -= inlay * 2f;

				// On a falling slope the start is the upper end, so its block is moved up two text
				// sizes.
				if (!endPoint)
				{
					//don't worry about rendering to the left as the text is right aligned and thus will render to the left anyway
					mappedPoint.Y -= positiveGradient ? 0 : textSize * 2f;
				}
				else
				{
					//need to check max width of the strings, and then position relative to that width
					var textWidth0 = paint.MeasureText(text0);
					var textWidth1 = paint.MeasureText(text1);
					var textWidth2 = paint.MeasureText(text2);
					var maxTextWidth = Math.Max(textWidth0, Math.Max(textWidth1, textWidth2));

					// Centres the finish block on its widest line. On a rising slope the finish is
					// the upper end, so the block moves up four text sizes and ends above the
					// point. Otherwise it moves down two text sizes, below the point.
					mappedPoint.X -= maxTextWidth / 2f;
					mappedPoint.Y -= positiveGradient ? textSize * 4f : -textSize * 2f;
				}

				canvas.DrawText(text0, mappedPoint, paint);
				// Line advance is 4/3 of the text size. For example, 12 px text gives 16 px.
				mappedPoint.Y += paint.TextSize + paint.TextSize / 3f;
				canvas.DrawText(text1, mappedPoint, paint);
				mappedPoint.Y += paint.TextSize + paint.TextSize / 3f;
				canvas.DrawText(text2, mappedPoint, paint);
			}
		}
	}
}
