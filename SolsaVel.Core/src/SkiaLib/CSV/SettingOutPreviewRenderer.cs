/*
 * Draws a preview of setting-out targets: a dotted reference line from datum A at the origin to
 * datum B on the x axis and on to the first target, a dashed line through the targets in list
 * order, a distance label on each leg, and numbered target circles. Render records the scale and
 * canvas matrix that the private drawing steps read, then DoRender calls those steps back to
 * front. Target circles are drawn large or small depending on how crowded the on-screen targets
 * are. The first draw picks the size, and each camera zoom re-tests it and eases the radius
 * through the shared animator when the answer changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Timers;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using MvvmCross;
using SkiaSharp;
using SkiaScene;
using System.Drawing;

namespace SolsaVel.Core.SkiaLib.CSV
{
	public class SettingOutPreviewRenderer:ISKSceneRenderer, ISkiaCameraRenderer, ISkiaAnimateableRenderer, IDisposable
	{
		private readonly SKPath _skPath = new SKPath();
		private float CurrentScale { get; set; } = 1.0f;
		SKMatrix CanvasMatrix { get; set; } = SKMatrix.Identity;

		private readonly SkiaTheme _skiaTheme=new TargetPreviewTheme();
		SKPoint _point;
		
		/// <summary>
		/// Datum B is placed this far along the x axis from datum A, a quarter of the camera size.
		/// </summary>
		private float DatumLength =>_camera.Size * 0.25f;

		private readonly List<Target> _targets = new List<Target>();
		private readonly SkiaCamera _camera=new SkiaCamera();
		public SkiaCamera Camera => _camera;
		private SKImageInfo _imageInfo=SKImageInfo.Empty;
		public SKImageInfo ImageInfo
		{
			get =>_imageInfo; 
			set
			{
				// Only a width or height change resizes the camera and reframes the view on the
				// targets; a value of the same size is ignored entirely, so the current pan and
				// zoom are kept.
				if (_imageInfo.Height != value.Height || 
				    _imageInfo.Width != value.Width)
				{
					_imageInfo = value;
					_camera?.SetCanvasSize(value);
					Reset();
				}
			}
		}
		
		public bool IsDrawingVisible { get; set; } = false;

		public EventHandler OnAnimationTick { get; set; }
		private readonly ISkiaAnimator _animator;

		public SettingOutPreviewRenderer(List<Target> targets)
		{
			_animator = Mvx.IoCProvider.Resolve<ISkiaAnimator>();
			_animator.OnAnimationTick += (_, _) => { OnAnimationTick?.Invoke(this, EventArgs.Empty); };
			
			_targets = targets;
			_bounds = targets.GetBounds();
			
			// Kick off the DensityScale in the theme (always!)
			_skiaTheme.PrepareDensityScale(forceRefresh: false);
			
			// Pull any fresh colours etc
			RebuildTheming();
			_camera.SetScreenRotation(MathHelpers.DegreesToRadians(90.0f));
			_camera.LookAt(_bounds);

			// Subscribe tot he Zoom event on the camera
			_camera.DidZoom += (_, _) => {
				// Set a boolean for whether or not targets should be shrunk!
				var overlaps = CheckForRequiredShrinkState();
				// Does nothing until RenderTargets has made the first choice (_shrinkTargets still
				// null), and a zoom that leaves the answer unchanged does not restart the
				// animation.
				if (_shrinkTargets is not null && _shrinkTargets != overlaps)
				{
					float largeRadius = _skiaTheme.NodeRadius * 1.25f;
					float smallRadius = largeRadius / 3.0f;
					_shrinkTargets = overlaps;
					
					_animator?.Cancel();
					// Animate from zero to 1
					_animator?.Animate(
						duration: TimeSpan.FromSeconds(0.3f),
						EasingFunction.EaseInOut,
						(p) => {
							// Progress
							var progress = overlaps ? 1.0f - p.Progress : p.Progress;
							_targetRadius = smallRadius + ((largeRadius - smallRadius) * progress);
						},
						() => {
							// Finished
							_targetRadius = overlaps ? smallRadius : largeRadius;
						}
					);
				}
			};
		}

		~SettingOutPreviewRenderer()
		{
			Dispose();
		}
		
		public void SetOrientation(ViewInformation viewInformation) { }
		
		public void SaveToBundle(IDictionary<string, object> bundle) { }
		
		public void RestoreFromBundle(IDictionary<string, object> bundle) { }
		
		public void Reset() => _camera.Reset(_bounds, ViewInformation.CreateWithAngle(-MathHelpers.DegreesToRadians(90.0f)));
        
		public bool DidHandlePan(SKPoint canvasPoint, Vector2 vector) => false;
        
		public bool DidHandleRotation(Vector2 pivot, float radians) => false;
        
		public bool DidHandleZoom(Vector2 pivot, float scale) => false;

		public void RebuildTheming()
		{
			_skiaTheme?.OnDarkModeChanged();
			_skiaTheme?.OnFontSizesChanged();
		}

		/// <summary>
		/// CanvasMatrix is captured for RenderLabel's text-direction check. CurrentScale is divided
		/// into stroke widths and text scaling so that lines and labels keep the same on-screen
		/// size at any zoom.
		/// </summary>
		public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
		{
			if(_skiaTheme == null)
				return;
				
			// By default we no longer disable this
			IsDrawingVisible = false;

			// Tell our theme about the current scale;
			CurrentScale = scale;
			_skiaTheme.Scale(scale);
			
			// What is our total matrix? We only use pan, zoom and skew, no rotation for this bad boy...
			CanvasMatrix = canvas.TotalMatrix;
			
			// Render the stuff... Yay!
			if (_skiaTheme.BackgroundColor is not null)
				canvas.Clear(_skiaTheme.BackgroundColor.Value);
			else canvas.Clear();
			
			DoRender(canvas);
		}

		/// <summary>
		/// With a null or empty target list nothing is drawn, not even the datum markers; only
		/// Render's background clear remains.
		/// </summary>
		private void DoRender(SKCanvas canvas)
		{
			// Early return if no points are defined
			if (_targets is null || !_targets.Any())
				return;
			
			// Start with the layout

			using (_ = new SKAutoCanvasRestore(canvas))
			{
				// Later draws cover earlier ones, so the lines and edge labels go first and the
				// target circles last, on top of the lines that meet them.
				RenderStartPath(canvas);
				RenderTargetsPath(canvas);
				RenderEdgeLengths(canvas);
				RenderDatumPoints(canvas);
				RenderTargets(canvas);
			}
		}
		
		/// <summary>
		/// Each datum gets a light-grey ring and then a filled disc of the same radius over it,
		/// which leaves only the outer half of the ring stroke visible.
		/// </summary>
		private void RenderDatumPoints(SKCanvas canvas)
		{
			// Get the nodesize
			var radius = _skiaTheme.NodeRadius;
			
			var datumZeroOne = Vector2.Zero.ToProjVector2(Camera);
			var datumZeroTwo= new Vector2(DatumLength, 0.0f).ToProjVector2(Camera);
			var positions = new List<Vector2>{datumZeroOne, datumZeroTwo};
			var labels = new List<string>{"A", "B"};
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Stroke;
				paint.IsAntialias = true;
				paint.StrokeWidth = _skiaTheme.LineWidth / 2.0f / CurrentScale;

				for (int i = 0; i < positions.Count; i++)
				{
					var position = positions[i];
					paint.Style = SKPaintStyle.Stroke;
					paint.Color = SKColors.LightGray;
					canvas.DrawCircle(position.X, position.Y, radius, paint);
					
					paint.Style = SKPaintStyle.Fill;
					paint.Color = _skiaTheme.DottedLinePaint.Color;
					canvas.DrawCircle(position.X, position.Y, radius, paint);
					
					RenderNodeText(canvas, position.X, position.Y, labels[i]);
				}
			}
			
			var previousColor = _skiaTheme.BoldLabelText.Color;
			_skiaTheme.BoldLabelText.Color = _skiaTheme.DottedLinePaint.Color;
			var adjustment =  _skiaTheme.BoldLabelText.FontMetrics.CapHeight / 2.0F  ;
			var radiusAdjustment = _skiaTheme.NodeRadius * 2.0f;
			var x = datumZeroOne.X;
			var y = datumZeroOne.Y;
			using (_ = new SKAutoCanvasRestore(canvas))
			{
				canvas.Scale(1.0f/CurrentScale, 1.0f/CurrentScale, x, y);
				// The caption uses the shared bold paint, recoloured and then restored. The
				// translate runs in the 1/CurrentScale space, so half the cap height stays in text
				// units while 2 × NodeRadius × CurrentScale comes back to 2 × NodeRadius canvas
				// units, which places "0,0" below marker A.
				canvas.Translate(0, adjustment + (radiusAdjustment* CurrentScale) );
				canvas.DrawText("0,0", x, y, _skiaTheme.BoldLabelText);
			}
			_skiaTheme.BoldLabelText.Color = previousColor;
		}

		private void RenderTargets(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			{
				paint.IsAntialias = true;
				paint.StrokeWidth = _skiaTheme.LineWidth / CurrentScale;
				// Compute the to-be-returned nodeRadius
				var largeRadius = _skiaTheme.NodeRadius * 1.25f; 
				var smallRadius = largeRadius / 3.0f;
				// First draw only: the start radius comes straight from the overlap test with no
				// animation. After this, the zoom handler keeps _shrinkTargets and _targetRadius
				// up to date.
				if (_shrinkTargets is null)
				{
					var overlaps = CheckForRequiredShrinkState();
					_targetRadius = overlaps ? smallRadius : largeRadius;
					_shrinkTargets = overlaps;
				}

				for (int i = 0; i < _targets.Count; i++)
				{
					var point = _targets[i];
					// Ok we need to alter the size of our circle nodes based on scale...
					var radius = _targetRadius;

					var vec2 = point.ToProjVector2(_camera);
					
					paint.StrokeWidth = _skiaTheme.LineWidth / CurrentScale;
					paint.Style = SKPaintStyle.Stroke;
					paint.Color = _skiaTheme.SkiaColor;
					canvas.DrawCircle(
						vec2.X, vec2.Y,
						radius,
						paint);
					
					paint.Style = SKPaintStyle.Fill;
					paint.Color = SKColors.Black;
					if (_shrinkTargets == true) paint.StrokeWidth /= 2.0f;
					canvas.DrawCircle(
						vec2.X, vec2.Y,
						radius,
						paint);
					
					// Label opacity follows the radius, 1 at the large size and 0 at the small
					// one, so the P labels fade with the circles; with sizes 10 and 3.33, a radius
					// of 6.67 gives 0.5.
					var textAlpha = (_targetRadius - smallRadius) / (largeRadius - smallRadius);
					RenderNodeText(canvas, vec2.X, vec2.Y, $"P{i + 1}", textAlpha);
				}
			}
		}
		
		/// <summary>
		/// Moving the baseline down by half the cap height centres capitals vertically on (x, y).
		/// The 1/CurrentScale scale keeps the text size fixed on screen, and the shared paint's
		/// colour is put back afterwards.
		/// </summary>
		private void RenderNodeText(SKCanvas canvas, float x, float y, string text, float textAlpha = 1.0f)
		{
			var previousColor = _skiaTheme.BoldLabelText.Color;
			var adjustmentAmount =  _skiaTheme.BoldLabelText.FontMetrics.CapHeight / 2.0F  ;
			_skiaTheme.BoldLabelText.Color = SKColors.Black.WithAlpha(textAlpha);
			using (_ = new SKAutoCanvasRestore(canvas))
			{
				canvas.Scale(1.0f/CurrentScale, 1.0f/CurrentScale, x, y);
				canvas.Translate(0, adjustmentAmount);
				canvas.DrawText(text, x, y, _skiaTheme.BoldLabelText);
			}
			_skiaTheme.BoldLabelText.Color = previousColor;
		}

		/// <summary>
		/// The shared _skPath is reset because RenderTargetsPath reuses it. The axis caption goes
		/// on the A–B leg; with ellipsis off, the caption is left out when that leg is too short
		/// for it.
		/// </summary>
		private void RenderStartPath(SKCanvas canvas)
		{
			var datumZeroOne = Vector2.Zero.ToProjVector2(Camera);
			var datumZeroTwo= new Vector2(DatumLength, 0.0f).ToProjVector2(Camera);
			
			_skPath.Reset();
			_skPath.MoveTo(datumZeroOne.X, datumZeroOne.Y);
			_skPath.LineTo(datumZeroTwo.X, datumZeroTwo.Y);

			var targetOne = _targets.FirstOrDefault();
			if (targetOne is not null)
			{
				var targetOnePos = targetOne.ToProjVector2(Camera);
				_skPath.LineTo(targetOnePos.X, targetOnePos.Y);
			}

			canvas.DrawPath(_skPath, _skiaTheme.DottedLinePaint);
			
			var previousColor = _skiaTheme.BoldLabelText.Color;
			_skiaTheme.BoldLabelText.Color = _skiaTheme.DottedLinePaint.Color;
			RenderLabel(canvas, 
				datumZeroOne.FlipY(), datumZeroTwo.FlipY(), 
				Localisation.Setting_Out_Axis_Ref, false, 
				textPaint: _skiaTheme.BoldLabelText);
			_skiaTheme.BoldLabelText.Color = previousColor;

		}
		
		/// <summary>
		/// Builds an open polyline in list order. A single target produces only a MoveTo, so
		/// nothing visible is stroked.
		/// </summary>
		private void RenderTargetsPath(SKCanvas canvas)
		{
			_skPath.Reset();
			bool isFirst = true;
			foreach (var point in _targets.Select(point => point.ToProjVector2(_camera)))
			{
				if (isFirst) _skPath.MoveTo(point.X, point.Y);
				else _skPath.LineTo(point.X, point.Y);
				isFirst = false;
			}

			canvas.DrawPath(_skPath, _skiaTheme.DashedLinePaint);
		}
		
		/// <summary>
		/// n targets give n - 1 labels, one per consecutive pair. The later target of each pair
		/// picks the unit: its default Unit value means metres, and any other value means feet.
		/// </summary>
		private void RenderEdgeLengths(SKCanvas canvas)
		{
			#region Render Edge Labels

			
			var prevTarget = _targets.FirstOrDefault();
			foreach (var nextTarget in _targets.Skip(1))
			{
				// Render a vector from x to y
				var distance = prevTarget!.DistanceTo(nextTarget);
				var unit = nextTarget.Unit == default
					? MeasuringUnitsSettings.DefaultLinearMeters
					: MeasuringUnitsSettings.DefaultLinearFeet;
				var text = SkiaLibUtils.GetLengthText(distance, false, false, 0, unit);
				RenderLabel(canvas, 
					prevTarget.ToProjVector2(_camera).FlipY(), nextTarget.ToProjVector2(_camera).FlipY(), 
					text, false, textPaint: _skiaTheme.BoldLabelText);

				prevTarget = nextTarget;
			}
			
			#endregion
		}

		public void Dispose()
		{
			_skiaTheme?.Dispose();
		}
		#region LabelHelpers
		
		/// <summary>
		/// Places text at the segment midpoint, rotated along the segment and offset sideways by
		/// the text height plus two line widths. The text is drawn only if its box diagonal, in
		/// canvas units, squared is at most 0.75 × the segment length squared. For example, a
		/// 100-unit leg with 60 × 20 text gives 4000 ≤ 7500, so the text is drawn. 90 × 40 text
		/// gives 9700, so it is dropped, or shown as "..." when ellipsisSupport is true. Returns
		/// whether the full text was drawn.
		/// </summary>
		private bool RenderLabel(
			SKCanvas canvas, Vector2 start, Vector2 end, string text, bool ellipsisSupport, SKPaint textPaint)
		{
			// Take ownership of the paint for now
			var paint = textPaint ?? _skiaTheme.LabelText;

			float deltaY = end.Y - start.Y;
			float deltaX = end.X - start.X;
			float vectorLengthSquared =  (deltaX * deltaX) + (deltaY * deltaY);

			var rect = SKRect.Empty;
			var textWidth = paint.MeasureText(text, ref rect) / CurrentScale;
			var textHeight = rect.Height / CurrentScale;

			var textLengthSquared = (textWidth * textWidth) + (textHeight * textHeight);
			// is small enough that we want to render? 75% 
			var renderText = textLengthSquared <= 0.75f* vectorLengthSquared;
			
			if (!renderText && ellipsisSupport == false) return false;
			
			_point.X = (start.X + end.X) * 0.5f;
			_point.Y = -(start.Y + end.Y) * 0.5f; 
			
			var spacer = rect.Height + _skiaTheme.LineWidth * 2.0f;
			// Rotation Angle
			float angle = (float)Math.Atan2(deltaY, deltaX);
			
			// Both ends are mapped to the screen through the captured matrix. If the start lands
			// right of the end, the angle turns by π so the text does not read upside down.
			_projectedPointOne = CanvasMatrix.MapPoint(start.X, -start.Y);
			_projectedPointTwo = CanvasMatrix.MapPoint(end.X, -end.Y);
			
			if (_projectedPointOne.X > _projectedPointTwo.X)
				angle += (float) Math.PI;
			
			using (_ = new SKAutoCanvasRestore(canvas))
			{
				canvas.Scale(1.0f/CurrentScale, 1.0f/CurrentScale, _point.X, _point.Y);
				canvas.RotateRadians(-angle, _point.X, _point.Y);
				canvas.Translate(0, spacer);
				canvas.DrawText(renderText ? text : "...", _point, paint);
			}

			return renderText;
		}
		
		#endregion
		
		#region TargetShrinker

		private SKPoint _projectedPointOne;
		private SKPoint _projectedPointTwo;
		/// <summary>
		/// Null until the first RenderTargets, then holds whether targets are drawn small;
		/// _targetRadius holds the radius in use, including values mid-animation.
		/// </summary>
		private bool? _shrinkTargets = null;
		private float _targetRadius = 0.0f;

		private readonly BoxF _bounds;

		/// <summary>
		/// Counts close pairs among the targets inside the camera's screen bounds. Each on-screen
		/// target adds the number of earlier on-screen targets within two large radii of it, and
		/// once the count passes 3 the remaining targets are skipped. Three bunched targets give 1
		/// + 2 = 3 pairs and stay large; a fourth bunched target adds 3 more, and the targets
		/// shrink.
		/// </summary>
		private bool CheckForRequiredShrinkState()
		{
			RectangleF screenBounds = _camera.ScreenBounds;
			int numberOnceOverlapping = 0;
			int maxOverlaps = 3; // Any more than 3 (4) overlapping 
			List<(int, Vector2)> overlaps = new List<(int, Vector2)>();
			var largeRadius = _skiaTheme.NodeRadius * 1.25f;
			// Can we do this in a single pass?
			for (int i = 0; i < _targets.Count; i++)
			{
				var point = _targets[i];
				var pos = point.ToProjVector2(_camera);
				// We can't shrink if offscreen, right?
				if (!screenBounds.Contains(pos.X, pos.Y))
					continue;
				
				// Early return if we've already reached the max overlaps
				if (numberOnceOverlapping > maxOverlaps)
					continue;
				
				// We need to shrink (provided we are over the maximum overlaps
				numberOnceOverlapping += overlaps.Count(x => SkiaLibUtils.Distance(x.Item2, pos) < largeRadius * 2.0f);
				overlaps.Add((i, pos));
			}

			// Final check
			return numberOnceOverlapping > maxOverlaps;
		}
		#endregion
	}
}
