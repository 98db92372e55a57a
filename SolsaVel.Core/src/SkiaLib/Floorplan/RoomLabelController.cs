/*
 * Keeps the list of text labels placed on a floorplan, each with a plan-space location, a height,
 * an angle and text, and turns them into on-screen touch areas. Labels are read from and written
 * back to a FloorplanInformation bundle. OnDataUpdated records the camera scale for a view framed
 * on given bounds. MoveLabel divides drag distances by the current scale relative to that recorded
 * scale, so the recorded scale should be set before labels are dragged. LabelBounds reuses one
 * shared path, so each call overwrites the path returned by the previous call.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public class RoomLabelController : IRoomLabelController, IDisposable
{
	private readonly List<IRoomLabelController.LabelInformation> _labels = [];
	private readonly SKPath _touchContainer = new SKPath();
	private float? _originalScale;

	public ReadOnlyCollection<IRoomLabelController.LabelInformation> Labels => _labels.AsReadOnly();

	public void Dispose()
	{
		_touchContainer?.Dispose();
		_labels?.Clear();
	}
	public void ResetState()
	{
		_labels?.Clear();
	}

	public void RestoreFromBundle(FloorplanInformation data)
	{
		// Labels with a MetricHeight of zero are dropped on restore; a null bundle or null label
		// list leaves the collection empty.
		_labels?.ReplaceWith(data?.LabelInformation?.Where(x => x.MetricHeight != 0).ToList()
			?? new List<IRoomLabelController.LabelInformation>());
	}

	public void SaveToBundle(FloorplanInformation data)
	{
		data?.LabelInformation?.ReplaceWith(_labels ?? new List<IRoomLabelController.LabelInformation>());
	}

	public void OnDataUpdated(SkiaCamera camera, BoxF bounds)
	{
		var originalCamera = camera.ActiveCamera.Clone();
		originalCamera.LookAt(bounds);
		var flatMatrix = (Matrix4x4)originalCamera;
		// The length of the matrix's first row is the scale along that axis with rotation taken
		// out; it becomes the reference for MoveLabel.
		var scale = new Vector3(flatMatrix.M11, flatMatrix.M12, flatMatrix.M13).Length();
		_originalScale = scale;
	}

	public SKPath LabelBounds(IRoomLabelController.LabelInformation label, SkiaTheme theme, SkiaCamera camera)
	{
		var layoutBounds = SKRect.Empty;
		// The X added on each side widens the measured box by about two characters, so the touch
		// area reaches a little past the text; only the aspect ratio is kept.
		theme.LabelText.MeasureText("X" + label.Text + "X", ref layoutBounds);

		var aspectRatio = layoutBounds.Width / layoutBounds.Height;
		var height = label.MetricHeight;
		// Example: text measured at 100 by 20 gives an aspect ratio of 5, so a MetricHeight of 0.5
		// gives a width of 2.5 plan units.
		var width = height * aspectRatio;

		var projectedMidTop = (label.Location).ToProjVector2(camera);
		// Corners are offset from Location in plan space and then projected, so the label's
		// rotation is applied afterwards in screen space.
		var projectedBotLeft = (new Vector2(label.Location.X - width / 2, label.Location.Y + height / 2)).ToProjVector2(camera);
		var projectedBotRight = (new Vector2(label.Location.X + width / 2, label.Location.Y + height / 2)).ToProjVector2(camera);
		var projectedTopRight = (new Vector2(label.Location.X + width / 2, label.Location.Y - height / 2)).ToProjVector2(camera);
		var projectedTopLeft = (new Vector2(label.Location.X - width / 2, label.Location.Y - height / 2)).ToProjVector2(camera);

		_touchContainer?.Rewind();
		_touchContainer?.MoveTo(projectedBotLeft.X, projectedBotLeft.Y);
		_touchContainer?.LineTo(projectedBotRight.X, projectedBotRight.Y);
		_touchContainer?.LineTo(projectedTopRight.X, projectedTopRight.Y);
		_touchContainer?.LineTo(projectedTopLeft.X, projectedTopLeft.Y);
		_touchContainer?.Close();
		// The rectangle is turned by -Angle radians about the projected Location, which matches
		// RotateLabel subtracting from Angle.
		_touchContainer?.Transform(SKMatrix.CreateRotation(-label.Angle, projectedMidTop.X, projectedMidTop.Y));

		// Callers get the shared path and must use it before calling this method again.
		return _touchContainer;
	}

	public void MoveLabel(IRoomLabelController.LabelInformation label, SkiaCamera camera, Vector2 vector)
	{
		var flatMatrix = (Matrix4x4)camera;
		var quaternion = flatMatrix;
		var scale = new Vector3(flatMatrix.M11, flatMatrix.M12, flatMatrix.M13).Length();
		var roll = quaternion.Roll();

		// The screen drag is flipped in Y, scaled by ScaleFactor, halved, then divided by
		// current/original scale; with scale twice the original, a drag of 10 becomes 5 and then
		// 2.5 before rotation by the camera roll.
		var unrolledVector = vector.FlipY();
		unrolledVector *= camera.ActiveCamera.ScaleFactor;
		unrolledVector /= 2;
		// If OnDataUpdated has not run, the reference scale counts as 1.
		unrolledVector /= scale / (_originalScale ?? 1f);

		label.Location += unrolledVector.Rotate(roll);
	}

	public void ZoomLabel(IRoomLabelController.LabelInformation label, float scale)
	{
		label.MetricHeight *= scale;
	}

	public void RotateLabel(IRoomLabelController.LabelInformation label, float radians)
	{
		label.Angle -= radians;
	}

	public void ClearLabels(bool emptyOnly = false)
	{
		// With emptyOnly, only labels whose text is null or empty are removed.
		if (emptyOnly)
			_labels?.RemoveAll(x => string.IsNullOrEmpty(x.Text));
		else
			_labels?.Clear();
	}

	public IRoomLabelController.LabelInformation AddLabel(SkiaCamera camera, string dimensionLabel)
	{
		// height is one plan unit in screen pixels and size is 5% of canvas height, so a new label
		// first appears 5% of the canvas tall: a 1000 px canvas with 100 px per unit gives
		// MetricHeight 0.5.
		var height = camera.UnitLength * camera.CanvasScale;
		var size = camera.CanvasBounds.Height * 0.05f;
		var roll = (camera.ActiveCamera).Roll();
		// The inverse camera maps the view origin back to plan space, which becomes the new
		// label's location.
		var location = Vector3.Transform(Vector3.Zero, camera.ActiveCamera.Inverted);

		var newLabel = new IRoomLabelController.LabelInformation
		{
			Location = location.XY(),
			Text = dimensionLabel,
			Angle = roll,
			MetricHeight = size / height
		};
		_labels?.Add(newLabel);
		return newLabel;
	}

	public void DeleteLabel(IRoomLabelController.LabelInformation label)
	{
		_labels?.Remove(label);
	}

	public bool PointOnLabel(SkiaCamera camera, SkiaTheme theme, Vector2 point, out IRoomLabelController.LabelInformation labelClickedOn)
	{
		// Labels are tested in list order against the screen point, and the first whose touch area
		// contains it is returned.
		foreach (var label in _labels)
		{
			var path = LabelBounds(label, theme, camera);
			if (!path.Contains(point.X, point.Y))
				continue;
			labelClickedOn = label;
			return true;
		}
		labelClickedOn = null;
		return false;
	}
}
