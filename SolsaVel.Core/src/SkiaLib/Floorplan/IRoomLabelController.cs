/*
 * Declares the contract for a floor plan's room labels: each label holds a location, text, height,
 * angle and ID, and the controller adds, moves, zooms, rotates, deletes, hit-tests, saves and
 * restores them, with most calls taking the camera.
 */
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Floorplan
{
    /// <summary>
    /// Holds the room labels of a floor plan.
    /// </summary>
    public interface IRoomLabelController : System.IDisposable
	{
		/// <summary>
		/// Text starts as an empty string, so a new label never has a null text.
		/// </summary>
		public class LabelInformation
		{
			public Vector2 Location { get; set; }
			public string Text { get; set; } = string.Empty;
			public float MetricHeight { get; set; }
			public float Angle { get; set; }
			public int ID { get; set; }
		}

		/// <summary>
		/// A ReadOnlyCollection wrapper blocks adding or removing labels through this property, so
		/// the label set changes through the methods below.
		/// </summary>
		System.Collections.ObjectModel.ReadOnlyCollection<LabelInformation> Labels { get; }

		void ResetState();
		void RestoreFromBundle(Services.Models.FileService.FloorplanInformation data);
		void SaveToBundle(Services.Models.FileService.FloorplanInformation data);
		void OnDataUpdated(Camera.SkiaCamera camera, Utilities.BoxF bounds);
		SkiaSharp.SKPath LabelBounds(LabelInformation label, Themeing.SkiaTheme theme, Camera.SkiaCamera camera);
		void MoveLabel(LabelInformation label, Camera.SkiaCamera camera, Vector2 vector);
		void ZoomLabel(LabelInformation label, float scale);
		void RotateLabel(LabelInformation label, float radians);
		void ClearLabels(bool emptyOnly = false);
		LabelInformation AddLabel(Camera.SkiaCamera camera, string dimensionLabel);
		void DeleteLabel(LabelInformation label);
		/// <summary>
		/// The bool result tells whether the point hit a label; the label itself comes back through
		/// the out parameter.
		/// </summary>
		bool PointOnLabel(Camera.SkiaCamera camera, Themeing.SkiaTheme theme, Vector2 point, out LabelInformation labelClickedOn);
    }
}
