/*
 * Draws an angle measurement on a Skia canvas, or a centred message when the angle is not valid
 * for the current mode. When the drawing data changes, it fetches the orientation for the mode's
 * view, then re-centres the orientation's 2D points on its centre point and scales them so the
 * farthest point fits. Each render then draws wall lines, module glyphs, the arc with its label,
 * the two arms and the key points. It also marks the drawing visible if any point or arm touches
 * the local clip region. Stored coordinates are y-up, so every draw call negates Y for Skia's
 * downward y axis.
 */
using BravaFen;
using SkiaSharp;
using System.Numerics;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.SkiaLib
{
	public class AngleRenderer : SingleLayerSkiaRenderer
	{
		/// <summary>
		/// Wrapped lines for the invalid-angle overlay. They are cleared on every data change and
		/// rebuilt on the next render, so wrapping uses the image width current at that render.
		/// </summary>
		private List<string> _errorLines = new();
		private BravodexOrientation _orientation;
		private BravodexOrientationView _orientationView;
		private BravodexAngularResult _angleResult;

		private Vector2 _point1;
		private Vector2 _point2;
		private Vector2 _center;
		private Vector2 _intersection;

		private Vector2 _wall1Start;
		private Vector2 _wall1End;
		private Vector2 _wall2Start;
		private Vector2 _wall2End;

		private float _radius;
		/// <summary>
		/// Fixed scale for module glyphs, independent of the fit scale applied to the points.
		/// </summary>
		private float _moduleScale;

		public AngleRenderer()
		{
		}

		public AngleRenderer(SkiaTheme theme) : base(theme)
		{
		}

		protected override void DoDrawingDataChanged()
		{
			base.DoDrawingDataChanged();

			// If the result is not angular, the cached orientation, points and message lines all
			// keep their previous values.
			_angleResult = SpecificResult as BravodexAngularResult;
			if(_angleResult is not null)
			{
				// Every mode except AngleBetweenLines asks for the surface view.
				switch (Mode)
				{
					case MeasurementMode.AngleBetweenLines:
						_orientationView = BravodexOrientationView.AngleBetweenLines;
						break;

					default:
						_orientationView = BravodexOrientationView.AngleBetweenSurfaces;
						break;
				}

				// If no orientation comes back, the vectors below keep the values from the
				// previous data.
				_orientation = Result.GetBravodexOrientation(Result.StartPoint, Result.FinishPoint, _orientationView);
				if (_orientation is not null)
				{
					// Points
					_point1 = _orientation.Point1.ToVector2();
					_point2 = _orientation.Point2.ToVector2();
					_intersection = _orientation.PIPoint.ToVector2();
					_center = _orientation.PtC.ToVector2();

					// Walls
					_wall1Start = _orientation.WV1_P1.ToVector2();
					_wall1End = _orientation.WV1_P2.ToVector2();
					_wall2Start = _orientation.WV2_P1.ToVector2();
					_wall2End = _orientation.WV2_P2.ToVector2();
					
					// Misc
					_radius = (float)_orientation.Radius;
					// Fit scale: with MaxDistance 2 the factor is 1/(2.5*2) = 0.2, so a point 2
					// units from the centre lands 0.4 from the origin. A MaxDistance of zero or
					// less keeps the fallback of 0.4.
					float scaleFactor = 0.4f;
					if(_orientation.MaxDistance > 0)
					{
						scaleFactor = (1.0f / (2.5f * (float)_orientation.MaxDistance));
					}
					
					// Scale to fit target graphics view
					_moduleScale = 0.1f;

					// Centre
					_point1 -= _center;
					_point2 -= _center;
					_intersection -= _center;
					_wall1Start -= _center;
					_wall1End -= _center;
					_wall2Start -= _center;
					_wall2End -= _center;

					// Scale
					_point1 *= scaleFactor;
					_point2 *= scaleFactor;
					_intersection *= scaleFactor;
					_wall1Start *= scaleFactor;
					_wall1End *= scaleFactor;
					_wall2Start *= scaleFactor;
					_wall2End *= scaleFactor;

					// The radius is a length, so it is scaled but never translated.
					_radius *= scaleFactor;
				}

				// Emptying the list makes DoRender rebuild the message for the new mode.
				_errorLines.Clear();
			}
		}

		protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
		{
			// Filled once per data change. For modes other than the two angle modes no text is
			// added, so this check repeats on each render.
			if (_errorLines.Count == 0)
			{
				if(Mode == MeasurementMode.AngleBetweenLines)
				{
					_errorLines.AddRange(WrapOverlayLines(Localisation.Measurement_Angle_Lines_Different_Surfaces));
				}
				else if(Mode == MeasurementMode.AngleBetweenSurfaces)
				{
					_errorLines.AddRange(WrapOverlayLines(Localisation.Measurement_Angle_Surfaces_Same_Surface));
				}
			}

			Render(canvas, angleInRadians);
			RenderOverlay(canvas);

			// When the angle is invalid, Render draws nothing, so the drawing is marked visible
			// here to keep the message overlay shown.
			if (!ValidAngle())
			{
				IsDrawingVisible = true;
			}
		}

		private void Render(SKCanvas canvas, float angleInRadians)
		{
			// Invalid angles draw no geometry; RenderOverlay shows the message instead.
			if (_orientation is null || !ValidAngle())
			{
				return;
			}

			// Drawing
			SKPaint pointPaint = Theme.PointPaint;
			SKPaint linePaint = Theme.LinePaint;
			SKPaint intersectionPointPaint = Theme.SecondaryPointPaint;
			SKPaint wallLinesPaint = Theme.DottedLinePaint;
			SKPaint angleTextPaint = Theme.BoldLabelText;

			// Coach paint replaces only the key point and arm paints; walls, arc and text keep
			// their theme paints.
			if (Theme.HighlightWarnings)
			{
				if (AnyErrors || AnyWarnings)
				{
					pointPaint = Theme.CoachPaint;
					linePaint = Theme.CoachPaint;
				}
			}

			// Walls
			if (_orientation.WallVector1 is not null)
			{
				// Wall lines are drawn only when the orientation has the matching wall vector.
				canvas.DrawLine(_wall1Start.X, -_wall1Start.Y, _wall1End.X, -_wall1End.Y, wallLinesPaint);
			}
			if (_orientation.WallVector2 is not null)
			{
				canvas.DrawLine(_wall2Start.X, -_wall2Start.Y, _wall2End.X, -_wall2End.Y, wallLinesPaint);
			}

			// Modules
			SkiaLibUtils.DrawMode drawMode = SkiaLibUtils.DrawMode.Edges | SkiaLibUtils.DrawMode.Faces | SkiaLibUtils.DrawMode.LED;
			DrawMoasures(drawMode, _orientation, _point1, _point2, canvas, _moduleScale, (Theme.NodeRadius / 2.0f));

			// Arc
			if (_orientation.PIPoint is not null)
			{
				// Square of side 2*radius centred on the intersection, in flipped-Y canvas space.
				SKRect cirlceRect = new SKRect(
					_intersection.X - _radius,
					- _intersection.Y - _radius,
					_intersection.X + _radius,
					- _intersection.Y + _radius);
				
				SKPath arcPath = new SKPath();
				// Start and sweep are negated to match the negated Y, so the arc runs the same way
				// as in the y-up source coordinates.
				arcPath.AddArc(cirlceRect, -(float)_orientation.AngleStartDeg, -(float)_orientation.AngleSweepDeg);
				canvas.DrawPath(arcPath, Theme.DashedLinePaint);

				// Modes other than the two angle modes label the arc with 0.
				double angleTextDeg = 0.0;
				switch (Mode)
				{
					case MeasurementMode.AngleBetweenLines:
						angleTextDeg = _angleResult.AngleLines;
						break;

					case MeasurementMode.AngleBetweenSurfaces:
						angleTextDeg = _angleResult.AngleSurface;
						break;

					default:
						break;
				}
				DrawAngleText(angleTextPaint, angleTextDeg, arcPath, _intersection, canvas, angleInRadians);

				// Lines
				canvas.DrawLine(_point1.X, -_point1.Y, _intersection.X, -_intersection.Y, linePaint);
				canvas.DrawLine(_point2.X, -_point2.Y, _intersection.X, -_intersection.Y, linePaint);

				// Intersection point
				canvas.DrawCircle(_intersection.X, -_intersection.Y, Theme.NodeRadius, intersectionPointPaint);
			}

			// Key points
			canvas.DrawCircle(_point1.X, -_point1.Y, Theme.NodeRadius, pointPaint);
			canvas.DrawCircle(_point2.X, -_point2.Y, Theme.NodeRadius, pointPaint);

			// Each test runs only while nothing has yet marked the drawing visible. The point
			// tests come first, and the first hit ends the chain.
			if(!IsDrawingVisible)
			{
				IsDrawingVisible = FastPointInsideLocalClipRegion(_point1) ? true : false;
			}
			if(!IsDrawingVisible)
			{
				IsDrawingVisible = FastPointInsideLocalClipRegion(_point2) ? true : false;
			}
			if (!IsDrawingVisible)
			{
				IsDrawingVisible = FastPointInsideLocalClipRegion(_intersection) ? true : false;
			}
			if(!IsDrawingVisible)
			{
				IsDrawingVisible = FastEdgeIntersectWithLocalClipRegion(_point1, _intersection) ? true : false;
			}
			if(!IsDrawingVisible)
			{
				IsDrawingVisible = FastEdgeIntersectWithLocalClipRegion(_point2, _intersection) ? true : false;
			}
		}

		private void RenderOverlay(SKCanvas canvas)
		{
			BravodexAngularResult angularResult = SpecificResult as BravodexAngularResult;

			// The overlay appears only for an invalid angle, the inverse of the condition used in
			// Render.
			if (!Theme.RenderText || angularResult is null || ValidAngle())
			{
				return;
			}

			using (new SKAutoCanvasRestore(canvas))
			{
				// The matrix is reset so the message is placed in device pixels;
				// SKAutoCanvasRestore restores the view transform afterwards.
				canvas.ResetMatrix();

				float widthCenter = ImageInfo.Width / 2;
				float heightCenter = ImageInfo.Height / 2;

				// Shifts the block up so the lines sit around the middle. With 4 lines and spacing
				// 20 it moves up 20*(2-1) = 20; with 1 line, (0.5-1) moves it down half a spacing.
				heightCenter -= Theme.LabelText.FontSpacing * ((_errorLines.Count / 2.0f) - 1.0f);

				float headingPadding = Theme.ScaleByDensity(16.0f);

				// The title sits one large-text spacing plus 16 density-scaled units above the
				// first message line.
				canvas.DrawText(Localisation.Measurement_Angle_Invalid_Title, widthCenter, heightCenter - Theme.LabelLargeText.FontSpacing - headingPadding, Theme.LabelLargeText);

				foreach (string errorLine in _errorLines)
				{
					canvas.DrawText(errorLine, widthCenter, heightCenter, Theme.LabelText);

					heightCenter += Theme.LabelText.FontSpacing;
				}
			}
		}

		private void DrawAngleText(SKPaint textPaint, double angleTextDegrees, SKPath arcPath, Vector2 center, SKCanvas canvas, float canvasAngle)
		{
			if (!Theme.RenderText)
			{
				return;
			}

			// Text position
			string text = SkiaLibUtils.GetAngleText(angleTextDegrees);

			// Text size is divided by _currentScale to express it in drawing units, the same units
			// as the arc bounds it is compared with.
			SKRect textRect = arcPath.ComputeTightBounds();
			double textRectDiagonal = Math.Sqrt((textRect.Width * textRect.Width) + (textRect.Height * textRect.Height));
			float textWidth = textPaint.MeasureText(text) / _currentScale;
			float textHeight = textPaint.TextSize / _currentScale;
			double textTextRectDiag = Math.Sqrt((textWidth * textWidth) + (textHeight * textHeight));

			float thresholdRatio = 1.25f;

			float maxDistanceFAromIntersection = Math.Max(Vector2.Distance(_point1, _intersection), Vector2.Distance(_point2, _intersection));
			float textOffsetFromPI = _radius * 1.50f;
			// The label moves out to 1.1 times the longer arm when its diagonal exceeds 1.25 times
			// the arc's bounding diagonal, or when the angle is under 30 degrees. Otherwise it
			// sits at 1.5 times the radius. For example, with an arc diagonal of 0.1 and a text
			// diagonal of 0.15 (above 0.125), the label moves out.
			if (textTextRectDiag > thresholdRatio * textRectDiagonal || angleTextDegrees < 30)
			{
				textOffsetFromPI = maxDistanceFAromIntersection * 1.1f;
			}

			using (new SKAutoCanvasRestore(canvas))
			{
				// Mid-angle of the arc: a start of 30 and a sweep of 60 give 60 degrees, about
				// 1.047 rad. The text position comes from the intersection, this angle and the
				// chosen offset.
				double angleContDeg = _orientation.AngleStartDeg + (_orientation.AngleSweepDeg / 2.0);
				double angleContRad = angleContDeg * (Math.PI / 180.0); // Deg to rad = val * (pi / 180)
				Vector2 textPosition = SkiaLibUtils.RotateBy(center, angleContRad, textOffsetFromPI);

				// Scaling by 1/_currentScale about the text point cancels the view zoom, so the
				// label keeps its pixel size. The rotation by the negated canvas angle about the
				// same point keeps it upright.
				canvas.Scale(1.0f / _currentScale, 1.0f / _currentScale, textPosition.X, -textPosition.Y);
				canvas.RotateRadians(-canvasAngle, textPosition.X, -textPosition.Y);
				// In y-up terms, lowering Y by half the text size moves the baseline half a text
				// height down on screen.
				textPosition.Y -= textPaint.TextSize / 2;
				canvas.DrawText(text, textPosition.X, -textPosition.Y, textPaint);
			}
		}

		private bool ValidAngle()
		{
			BravodexAngularResult angularResult = SpecificResult as BravodexAngularResult;

			if (angularResult is not null)
			{
				// Surface mode is always valid. Line mode is valid only when the lines are not
				// flagged as on separate surfaces. Any other mode, or a non-angular result, is
				// invalid.
				return Mode == MeasurementMode.AngleBetweenSurfaces || (Mode == MeasurementMode.AngleBetweenLines && !angularResult.FlagSeparateSurface);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Greedy word wrap at 75% of the image width: with width 400, words are added until the
		/// next one would push the line past 300. Each word keeps a trailing space, which counts in
		/// its width. If the very first word is too wide, an empty line is emitted before it.
		/// </summary>
		private List<string> WrapOverlayLines(string longLine)
		{
			List<string> lines = new();

			float currentLineWidth = 0;

			string currentLine = "";

			string[] words = longLine.Split(' ');

			foreach (string word in words)
			{
				string wordString = word + " ";

				float wordWidth = Theme.LabelText.MeasureText(wordString);

				if (currentLineWidth + wordWidth > ImageInfo.Width * 0.75f)
				{
					lines.Add(currentLine);

					currentLine = wordString ?? "";

					currentLineWidth = wordWidth;
				}
				else
				{
					currentLine += wordString;
					currentLineWidth += wordWidth;
				}
			}

			lines.Add(currentLine);

			return lines;
		}


		/// <summary>
		/// The glyph for ModuleAtPoint1 is drawn at start and the one for ModuleAtPoint2 at end. A
		/// module without 2D points is skipped.
		/// </summary>
		protected void DrawMoasures(SkiaLibUtils.DrawMode mode, BravodexOrientation orientation, Vector2 start, Vector2 end, SKCanvas canvas, float moduleScale, float pointSize)
		{
			if (!AppDeviceSettings.ShowModulesInMeasurements || !Theme.RenderModules)
			{
				return;
			}

			BravodexModulePoints modulePoints = orientation.ModuleAtPoint1;
			if (modulePoints is not null && modulePoints.Points2D is not null)
			{
				DrawModule(mode, canvas, start, modulePoints, orientation, moduleScale, pointSize);
			}

			modulePoints = orientation.ModuleAtPoint2;
			if (modulePoints is not null && modulePoints.Points2D is not null)
			{
				DrawModule(mode, canvas, end, modulePoints, orientation, moduleScale, pointSize);
			}
		}

		private void DrawModule(SkiaLibUtils.DrawMode mode, SKCanvas canvas, Vector2 pos, BravodexModulePoints modulePoints, BravodexOrientation orientation, float moduleScale, float pointSize)
		{
			if (!AppDeviceSettings.ShowModulesInMeasurements || !Theme.RenderModules)
			{
				return;
			}

			bool scaleAndOffset = true;

			bool drawFaces = (mode & SkiaLibUtils.DrawMode.Faces) != 0;
			bool drawPoints = (mode & SkiaLibUtils.DrawMode.Points) != 0;
			bool drawEdges = (mode & SkiaLibUtils.DrawMode.Edges) != 0;
			bool drawLedLines = (mode & SkiaLibUtils.DrawMode.LED) != 0;

			// The LED anchor lies 15% of the way from 2D point 1 to point 3. For example, (0,0)
			// and (1,0) give (0.15,0), which becomes 0.015 plus pos after module scaling.
			Vector2 center = modulePoints.Points2D[1].ToVector2();
			Vector2 centerEdge = modulePoints.Points2D[3].ToVector2();

			Vector2 center2Edge = (centerEdge - center);
			float centerOffsetFactor = 0.15f;

			Vector2 offset = (center + (center2Edge * centerOffsetFactor));
			if (scaleAndOffset)
			{
				offset *= moduleScale;
				offset += pos;
			}

			float offsetRadius = 0.05f * moduleScale;

			int pIndex = -1;
			double pDistance = Double.MaxValue;
			double maxPointDistance = Double.MinValue;
			double pEdgeCenterDistance = Double.MaxValue;

			// A plane is placed 10 units along the view vector from Point1, with the negated view
			// vector as its normal. The vertex nearest it becomes pIndex. A vertex that lowers the
			// minimum is not counted toward the maximum, and vertex 1's distance is kept for the
			// LED size.
			for (int i = 0; i < modulePoints.PointsXYZ.Count; i++)
			{
				Vector3 p = modulePoints.PointsXYZ[i].ToVector3();

				Vector3 translatedViewVector = -orientation.ViewVector.ToVector3();
				Vector3 pOnPlane = orientation.Point1.ToVector3();
				pOnPlane = pOnPlane + (10.0f * -translatedViewVector); // Offset the plane point far enough away to get front most point

				double distanceToPlane = SkiaLibUtils.DistancePointToPlane(p, pOnPlane, translatedViewVector);

				if (distanceToPlane < pDistance)
				{
					pIndex = i;
					pDistance = distanceToPlane;
				}
				else if (distanceToPlane > maxPointDistance)
				{
					maxPointDistance = distanceToPlane;
				}

				if (i == 1)
				{
					pEdgeCenterDistance = distanceToPlane;
				}
			}

			// Faces from Module_Faces that use the nearest vertex. Where never yields null, so the
			// LED counts as at the back exactly when TopFace is not among them.
			var frontFace = SkiaLibUtils.Module_Faces.Where(x => x.Item1 == pIndex || x.Item2 == pIndex || x.Item3 == pIndex || x.Item4 == pIndex).ToArray();
			bool ledIsAtBack = (frontFace is null || !frontFace.Any(x => x == SkiaLibUtils.TopFace)) ? true : false;

			if (ledIsAtBack && drawLedLines)
			{
				// Draw LED line
				float innerLine = moduleScale / 4.0f;
				float outerLine = innerLine / 2.0f;
				double startAngle = Math.PI / 4;
				double rotationAngle = 0.0;
				// Eight spokes at 45 degree steps around the anchor. With moduleScale 0.1 they run
				// from 0.0125 to 0.025 out.
				for (int i = 0; i < 8; i++)
				{
					rotationAngle = startAngle * i;

					Vector2 from = SkiaLibUtils.RotateBy(offset, rotationAngle, outerLine);
					Vector2 to = SkiaLibUtils.RotateBy(offset, rotationAngle, innerLine);
					canvas.DrawLine(from.X, -from.Y, to.X, -to.Y, Theme.ModuleLEDLine);
				}
			}

			if (drawFaces)
			{
				SKPath[] facePaths = new SKPath[frontFace.Length];

				for (int p = 0; p < frontFace.Length; p++)
				{
					using SKPath skPath = new SKPath();

					Vector2 p1 = modulePoints.Points2D[frontFace[p].Item1].ToVector2();
					Vector2 p2 = modulePoints.Points2D[frontFace[p].Item2].ToVector2();
					Vector2 p3 = modulePoints.Points2D[frontFace[p].Item3].ToVector2();
					Vector2 p4 = modulePoints.Points2D[frontFace[p].Item4].ToVector2();

					if (scaleAndOffset)
					{
						p1 *= moduleScale;
						p2 *= moduleScale;
						p3 *= moduleScale;
						p4 *= moduleScale;

						p1 += pos;
						p2 += pos;
						p3 += pos;
						p4 += pos;
					}

					skPath.MoveTo(p1.X, -p1.Y);
					skPath.LineTo(p2.X, -p2.Y);
					skPath.LineTo(p3.X, -p3.Y);
					skPath.LineTo(p4.X, -p4.Y);
					skPath.LineTo(p1.X, -p1.Y);
					skPath.Close();
					facePaths[p] = skPath;

					SKPaint skPaint;
					// Top and bottom faces get their own paints. Other faces alternate between
					// side A and side B by their index in frontFace.
					if (frontFace[p] == SkiaLibUtils.TopFace)
					{
						skPaint = Theme.ModuleFaceTop;
					}
					else if (frontFace[p] == SkiaLibUtils.BottomFace)
					{
						skPaint = Theme.ModuleFaceBottom;
					}
					else if (p % 2 == 0)
					{
						skPaint = Theme.ModuleFaceSideA;
					}
					else
					{
						skPaint = Theme.ModuleFaceSideB;
					}

					canvas.DrawPath(facePaths[p], skPaint);
				}
			}
			if (drawPoints)
			{
				for (int p = 0; p < modulePoints.Points2D.Count; p++)
				{
					Vector2 point = modulePoints.Points2D[p].ToVector2();

					// Only vertices belonging to some front face are drawn.
					if (frontFace is not null && !frontFace.Any(f => f.Item1 == p || f.Item2 == p || f.Item3 == p || f.Item4 == p))
					{
						continue;
					}

					if (scaleAndOffset)
					{
						point *= moduleScale;
						point += pos;
					}

					canvas.DrawCircle(point.X, -point.Y, pointSize, Theme.ModuleWireframeNode);
				}
			}
			if (drawEdges)
			{
				(int, int)[] moduleWireFrameArr = SkiaLibUtils.Module_WireFrame;
				for (int i = 0; i < moduleWireFrameArr.Length; i++)
				{
					// Only draw edges around the front face
					(int, int) edge = moduleWireFrameArr[i];
					// An edge is drawn only when both of its ends belong to the same front face.
					if (frontFace is not null && !frontFace.Any(f =>
						(f.Item1 == edge.Item1 || f.Item2 == edge.Item1 || f.Item3 == edge.Item1 || f.Item4 == edge.Item1) &&
						(f.Item1 == edge.Item2 || f.Item2 == edge.Item2 || f.Item3 == edge.Item2 || f.Item4 == edge.Item2)))
					{
						continue;
					}

					Vector2 p1 = modulePoints.Points2D[edge.Item1].ToVector2();
					if (scaleAndOffset)
					{
						p1 *= moduleScale;
						p1 += pos;
					}

					Vector2 p2 = modulePoints.Points2D[edge.Item2].ToVector2();
					if (scaleAndOffset)
					{
						p2 *= moduleScale;
						p2 += pos;
					}

					canvas.DrawLine(p1.X, -p1.Y, p2.X, -p2.Y, Theme.ModuleWireframeEdge);
				}
			}

			if (!ledIsAtBack && drawLedLines)
			{
				// Draw LED point
				float innerCircleSize = offsetRadius;
				float outerCircleSize = offsetRadius * 0.66f;
				// Vertex 1's depth is normalised between the nearest and farthest distances, then
				// inverted. With min 1, max 3 and a depth of 2 the weight is 0.5. With
				// offsetRadius 0.005 the size becomes 0.0033 + (0.005-0.0033)*0.5, about 0.0042.
				pEdgeCenterDistance -= pDistance;
				pEdgeCenterDistance /= (maxPointDistance - pDistance);
				pEdgeCenterDistance = 1.0 - pEdgeCenterDistance;
				double interpolatedSize = outerCircleSize + ((innerCircleSize - outerCircleSize) * pEdgeCenterDistance);
				canvas.DrawCircle(offset.X, -offset.Y, (float)interpolatedSize, Theme.ModuleLED);
			}
		}
	}
}
