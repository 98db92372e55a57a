using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using BravaFen;
using SkiaSharp;
using System;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib
{
	/// <summary>
	/// Wraps another renderer's drawing for export and draws the account logo and the result footer
	/// over it.
	/// </summary>
	public class ImageExportRenderer : SkiaRenderer, IExportMeasurementWrapper
	{
		public ISkiaRenderer MeasurementRenderer { get; private set; }

		public ImageExportRenderer(ISkiaRenderer measurementRenderer, SkiaTheme theme)
			: base(theme)
		{
			// The wrapped drawing is already on the canvas when this renderer's own pass runs, so
			// this pass does not clear it.
			ClearOnRender = false;
			MeasurementRenderer = measurementRenderer;
		}

		public override void OnDrawingDataChanged(SkiaDrawingEventArgs e)
		{
			base.OnDrawingDataChanged(e);

			MeasurementRenderer?.OnDrawingDataChanged(e);
		}

		public override void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
		{
			// The measurement is drawn first so the logo and footer land on top of it.
			MeasurementRenderer?.Render(canvas, angleInRadians, center, scale);

			base.Render(canvas, angleInRadians, center, scale);
		}

		protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
		{
			RenderLogo(canvas);
			RenderFooter(canvas);
		}

		private void RenderFooter(SKCanvas canvas)
		{
			//don't draw footer if theme doesn't have it
			if (!Theme.RenderBanner)
				return;

			using (new SKAutoCanvasRestore(canvas))
			{
				//have to reset canvas matrix so the text can keep a constant size
				canvas.ResetMatrix();

				var width = ImageInfo.Width;
				var height = ImageInfo.Height;

				float paddingFloat = Theme.ScaleByDensity(4f);
				// Two label lines plus three paddings. For example, a 14 px label and 4 px padding
				// give 40 px.
				float footerHeight = Theme.LabelTextSize * 2f + paddingFloat * (3f);

				//if we have an original scale, modify the resolution of the logo to match the resolution of the label
				if (OriginalScale.HasValue)
				{
					//opposite of the code below, we want to try and match the logo to the text as a base point
					footerHeight /= OriginalScale.Value;
					// Rescales from the original scale to the current one. For example, original 2
					// and current 1 halve the footer.
					footerHeight *= _currentScale;
				}

				// Disposed in the finally block, which also runs on the early return when there is
				// no logo.
				var paint = new SKPaint
				{
					Style = SKPaintStyle.Fill,
					Color = new SKColor(230, 255, 247, 255).WithAlpha(200),
				};

				try
				{
					var logo = Theme.GetBannerBravodexLogo(ExportBitmapHandler);
					// Without a usable logo, no footer is drawn at all, neither background nor
					// text.
					if (logo == null || logo.Width == 0 || logo.Height == 0)
						return;

					//containers for bottom right corner rect
					var logoScaledHeight = footerHeight * 0.9f;
					// The logo is 90% of the footer height, capped at a quarter of the image
					// width, and the height is recomputed to keep its aspect ratio. For example, a
					// 40 px footer and a 200x50 logo give 144x36. A 400 px wide image caps that at
					// 100x25.
					var logoScale = logoScaledHeight / logo.Height;
					var logoScaleWidth = logo.Width * logoScale;
					if (logoScaleWidth > width * 0.25f)
					{
						logoScaleWidth = width * 0.25f;
						logoScale = logoScaleWidth / logo.Width;
						logoScaledHeight = logoScale * logo.Height;
					}
					// Right margin is half the footer height, and the logo is centred vertically
					// in the footer.
					var right = width - footerHeight / 2f;
					var left = right - logoScaleWidth;
					var bottom = height - (footerHeight - logoScaledHeight) / 2f;
					var top = bottom - logoScaledHeight;
					var rect = new SKRect(left, top, right, bottom);

					//draw footer
					canvas.DrawRect(0f, height - footerHeight, width, footerHeight, paint);
					canvas.DrawBitmap(logo, rect, Theme.BitmapPaintHighQuality);

					//normal text things, vert center in pos
					var currentTextSize = Theme.BannerText.TextSize;

					//if we have an original scale, reduce rendering size by it
					//remember, we want the render size to be closeish to the photo size not the full screen size
					if (OriginalScale.HasValue)
					{
						// BannerText belongs to the shared theme, so its original size is put back
						// after the text is drawn.
						Theme.BannerText.TextSize /= OriginalScale.Value;
						Theme.BannerText.TextSize *= _currentScale;
					}

					var hasFileName = !string.IsNullOrEmpty(FileName);
					var text0 = GetBannerResultText();
					SkiaLibUtils.HandleFontFallback(text0, Theme.BannerText, Theme);
					var point0 = footerHeight / 2f;
					// With a file name, the result baseline is about a third of the way down the
					// footer and the file name about two thirds. Without one, the result is
					// centred.
					var point1 = height - footerHeight * 0.666f;
					if (!hasFileName)
						point1 = height - footerHeight / 2f;
					point1 -= hasFileName ? paddingFloat / 2f : 0f;

					canvas.DrawText(text0, point0, point1, Theme.BannerText);

					//add lil filename thing if there
					if (hasFileName)
					{
						SkiaLibUtils.HandleFontFallback(FileName, Theme.BannerText, Theme);
						point1 = height - footerHeight * 0.3333f;
						point1 += paddingFloat / 2f;
						var measurement = Theme.BannerText.MeasureText(FileName);
						// The file name must end half a footer height left of the logo.
						var maxSpace = rect.Left - (footerHeight / 2f);
						var defFileName = FileName;
						if (measurement > maxSpace)
						{
							//approximate letters per space
							var perLetter = measurement / defFileName.Length;
							// Estimates how many characters fit from the average character width
							// and keeps three fewer plus "...". For example, 30 characters
							// measuring 300 px with 150 px free give 12 characters plus "...".
							var metLetters = (int)Math.Floor(maxSpace / perLetter);

							if (defFileName.Length > metLetters)
								defFileName = defFileName.Substring(0, Math.Max(0, metLetters - 3)) + "...";
						}

						canvas.DrawText(defFileName, point0, point1, Theme.BannerText);
					}

					//restore font size
					Theme.BannerText.TextSize = currentTextSize;
				}
				finally
				{
					paint?.Dispose();
				}
			}
		}

		/// <summary>
		/// Order of precedence: the wrapped renderer's own text, then a result by type, then the
		/// first layer's distance, and finally a generic caption.
		/// </summary>
		private string GetBannerResultText()
		{
			//custom result override for single param text
			if (MeasurementRenderer is IExportResultProvider resultProvider)
			{
				var res = resultProvider.GetResultText();
				if (!string.IsNullOrEmpty(res))
					return res;
			}

			//we could override these in the skia renderers, but that doesn't make sense within the parameters
			//	of 'rendering' thus I'll do it here
			if (MeasurementRenderer is SingleLayerSkiaRenderer specificRenderer)
			{
				if (specificRenderer.SpecificResult is BravodexAngularResult angularResult)
				{
					switch (specificRenderer.Mode)
					{
						// An angle between lines does not apply when the surfaces are flagged as
						// separate, and an angle between surfaces applies only then. Other modes
						// fall through to the checks below.
						case MeasurementMode.AngleBetweenLines:
							if (angularResult.FlagSeparateSurface)
								return Localisation.Common_Not_Applicable_Short;

							return SkiaLibUtils.GetAngleText(angularResult.AngleLines);
						case MeasurementMode.AngleBetweenSurfaces:
							if (!angularResult.FlagSeparateSurface)
								return Localisation.Common_Not_Applicable_Short;

							return SkiaLibUtils.GetAngleText(angularResult.AngleSurface);
						case MeasurementMode.DigitalLevel:
							return SkiaLibUtils.GetAngleText(MeasurementModeOptionSettings.MMO_Digital_Notch_Enabled
								? angularResult.AngleNotch : angularResult.AngleFlat);
					}
				}

				if (specificRenderer.SpecificResult is BravodexGradientResult gradientResult)
					return SkiaLibUtils.GetGradientText(gradientResult.Gradient);

				if (specificRenderer.SpecificResult is BravodexP2PResult p2pResult)
					return SkiaLibUtils.GetLengthText(p2pResult.Distance);
			}

			// With no layer or result, the generic caption is used.
			var firstLayerData = Layers?.FirstOrDefault();
			if (firstLayerData?.Result == null)
				return Localisation.Save_MadeWithBravodex;

			//default to normal
			var text = SkiaLibUtils.GetLengthText(firstLayerData.Result.DistanceToDate);

			//account for polygon area
			if (firstLayerData.Result.DisplayArea()
				&& firstLayerData.SpecificResult is BravodexPolygonAreaResult polygonResult)
			{
				text += $" ({SkiaLibUtils.GetAreaText(polygonResult.Area)})";
			}

			return text;
		}

		private void RenderLogo(SKCanvas canvas)
		{
			//don't draw logo if theme doesn't have it
			if (!Theme.RenderLogo || !ConfigureImageSettings.ShowLogo)
				return;

			using (new SKAutoCanvasRestore(canvas))
			{
				//have to reset canvas matrix so the text can keep a constant size
				canvas.ResetMatrix();

				var width = ImageInfo.Width;
				var height = ImageInfo.Height;

				// The padding here is three times the footer's padding.
				float paddingFloat = Theme.ScaleByDensity(4f) * 3f;
				float textLogoHeight = Theme.LabelTextSize * 2f + paddingFloat * (3f);

				//if we have an original scale, modify the resolution of the logo to match the resolution of the label
				if (OriginalScale.HasValue)
				{
					//opposite of the code below, we want to try and match the logo to the text as a base point
					textLogoHeight /= OriginalScale.Value;
					textLogoHeight *= _currentScale;
				}

				var logo = Theme.GetBannerAccountLogo(ExportBitmapHandler);
				if (logo != null && logo.Width > 0 && logo.Height > 0)
				{
					// The rectangle is computed only while the theme holds an empty one. After
					// that, the stored rectangle is reused as it is.
					if (Theme.BannerAccountLogoRect == SKRect.Empty)
					{
						var logoScaledHeight = textLogoHeight;
						var logoScaledWidth = logoScaledHeight * 2f;
						var logoRatio = (float)logo.Height / logo.Width;
						// Logos at least twice as wide as tall get a box 2h wide, with the height
						// reduced to fit. All others get full height. For example, with h = 60, a
						// 300x100 logo gives 120x40 and a 150x100 logo gives 90x60.
						if (logo.Width > logo.Height && logoScaledWidth * logoRatio <= logoScaledHeight)
						{
							logoScaledWidth = logoScaledHeight * 2f;
							logoScaledHeight = logoScaledWidth * logoRatio;
						}
						else
						{
							logoScaledHeight = textLogoHeight;
							logoScaledWidth = logoScaledHeight / logoRatio;
						}

						// Right margin is half the logo height, and the logo sits one padding
						// below the top.
						var right = (width - textLogoHeight / 2f);
						var left = right - logoScaledWidth;
						var top = paddingFloat;
						var bottom = top + logoScaledHeight;
						var rect = new SKRect(left, top, right, bottom);

						Theme.ResizeBannerAccountLogo(rect);
					}

					canvas.DrawBitmap(logo, Theme.BannerAccountLogoRect, Theme.BitmapPaintHighQuality);
				}

			}
		}
	}
}
