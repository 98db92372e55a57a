/*
 * Draws room labels in the front layer using a label controller, an optional selection flag and an
 * optional selected label, all supplied through delegates. Render reads all three on every pass
 * and returns early when there is no controller. It then draws each label, in the normal or the
 * dimmed style, and outlines the selected label's bounds.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System;

namespace SolsaVel.Core.SkiaLib.Floorplan.Decorators
{
    public class RoomLabelsDecoration : RendererDecoration
    {
        /// <summary>
        /// All three delegates are optional. A missing selection delegate counts as having no
        /// selection.
        /// </summary>
        private Func<IRoomLabelController> _roomLabelController;
        private Func<bool> _hasSelection;
        private Func<IRoomLabelController.LabelInformation> _selectedLabel;

        public RoomLabelsDecoration(Func<IRoomLabelController> getController = null,
                                    Func<bool> getHasSelection = null,
                                    Func<IRoomLabelController.LabelInformation> getSelectedLabel = null)
        {
            _roomLabelController = getController;
            _hasSelection = getHasSelection;
            _selectedLabel = getSelectedLabel;
        }

        public override DetailLayer RenderAt => DetailLayer.InFront;

        public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
        {
            var controller = _roomLabelController?.Invoke();
            if (controller is null) return;

            var hasSelection = _hasSelection?.Invoke() ?? false;
            var selected = _selectedLabel?.Invoke();

            controller.ClearLabels(true);

            // Every label uses the full LabelText paint while nothing is selected. When something
            // is selected, only the label equal to the selected one keeps it, and the rest use
            // UnselectedLayerLabelText.
            foreach (var label in controller.Labels)
                RenderLabel(label, canvas, theme, camera, !hasSelection || (selected is not null && selected == label));

            RenderSelectedLabelBounds(canvas, camera, theme, controller, selected);
        }

        private void RenderSelectedLabelBounds(SKCanvas canvas, SkiaCamera camera, SkiaTheme theme,
                                              IRoomLabelController controller,
                                              IRoomLabelController.LabelInformation selectedLabel)
        {
            if (selectedLabel is null || controller is null) return;

            var bounds = controller.LabelBounds(selectedLabel, theme, camera);

            if (bounds.IsEmpty) return;

            // The shared ErrorLinePaint is drawn fully opaque for the outline, and its previous
            // alpha is restored afterwards.
            byte alpha = theme.ErrorLinePaint.Color.Alpha;

            theme.ErrorLinePaint.Color = theme.ErrorLinePaint.Color.WithAlpha(255);
            canvas.DrawPath(bounds, theme.ErrorLinePaint);
            theme.ErrorLinePaint.Color = theme.ErrorLinePaint.Color.WithAlpha(alpha);
        }

        private void RenderLabel(IRoomLabelController.LabelInformation label,
                                 SKCanvas canvas, SkiaTheme theme, SkiaCamera camera, bool showAsSelected)
        {
            if (!theme.RenderText || String.IsNullOrEmpty(label.Text)) return;

            // The canvas is scaled so the font's size maps to the label's MetricHeight. Scale =
            // MetricHeight × UnitLength / TextSize. Example: TextSize 20, UnitLength 100 and
            // height 0.5 give 0.5 / 0.2 = 2.5, so the text is drawn 50 pixels high.
            float unscaledFontSize = theme.LabelText.TextSize;
            float textHeight = label.MetricHeight;
            float pixelToMetric = unscaledFontSize / camera.UnitLength;
            float fontScale = textHeight / pixelToMetric;
            SKPaint paint = showAsSelected ? theme.LabelText : theme.UnselectedLayerLabelText;
            var point = label.Location.ToProjVector2(camera);

            // Scaling, rotation and translation all pivot on the projected location and are undone
            // when this block ends. The offset comes after the scale, so the cap height is scaled
            // together with the glyphs.
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.Scale(fontScale, fontScale, point.X, point.Y);

                // Subtracting the label angle from the camera roll keeps the text's orientation
                // tied to both the view and the label.
                canvas.RotateRadians(camera.ActiveCamera.Roll() - label.Angle, point.X, point.Y);
                canvas.Translate(0, theme.LabelText.FontMetrics.CapHeight / 2.0f); //Text is rendered with the baseline where the Y pos of the location is.
                canvas.DrawText(label.Text, point.X, point.Y, paint);
            }
        }
    }
}
