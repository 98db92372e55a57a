/*
 * Draws stair openings on a floorplan and keeps two settings for each one, an orientation and a
 * feature type, both keyed by the opening's Id. RestoreFromBundle clears both dictionaries and
 * refills them by looking up each StairOpening in the plan's rooms in the bundle. SaveToBundle
 * appends entries to the bundle's lists, keyed by the opening's start point or zero when there is
 * none, without clearing those lists first. RenderStairs draws mitres and then, only for the
 * default stairs type, a staircase. The staircase is a filled band beside the opening, two side
 * lines, four faint cross lines and an arrow whose direction follows the orientation. Drawing uses
 * the Camera, Theme, selection state and room index map from FloorDetailRenderer.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public class StairsRenderer : FloorDetailRenderer, IStairsRenderer
{
	private readonly Dictionary<int, StairsOrientation> _stairOrientations = new();
	private readonly Dictionary<int, FloorPlanFeatureType> _stairTypes = new();

	public override void RestoreFromBundle(FloorplanInformation data, FloorPlan plan)
	{
		_stairOrientations.Clear();
		_stairTypes.Clear();
		
		foreach (var stairOpening in plan?.Rooms?.SelectMany(x => x?.Walls?.OfType<StairOpening>() ?? Enumerable.Empty<StairOpening>())
			?? Enumerable.Empty<StairOpening>())
		{
			var orientation = data?.GetStairOrientation(stairOpening);
			if (orientation.HasValue)
				_stairOrientations.Update(stairOpening.Id, orientation.Value);

			var type = data?.GetWallType(stairOpening);
			if (type.HasValue)
				_stairTypes.Update(stairOpening.Id, type.Value);
		}
	}

	public override void SaveToBundle(FloorplanInformation data, FloorPlan plan)
	{
		foreach (var stairOpening in plan?.Rooms?.SelectMany(x => x?.Walls?.OfType<StairOpening>() ?? Enumerable.Empty<StairOpening>())
			?? Enumerable.Empty<StairOpening>())
		{
			if (_stairOrientations.TryGetValue(stairOpening.Id, out StairsOrientation orientation))
			{
				data?.StairOrientations?.Add((stairOpening.StartXy ?? Vector2.Zero, orientation));
			}
			if (_stairTypes.TryGetValue(stairOpening.Id, out FloorPlanFeatureType type))
			{
				data?.WallTypes?.Add((stairOpening.StartXy ?? Vector2.Zero, type));
			}
		}
	}

	public void CycleStairsOrientation(StairOpening stairs)
	{
		if (stairs == null)
			return;

		// Stairs with no stored orientation start from UpLeft. The value steps by one, or by two
		// for symmetrical types, and wraps modulo 4. For example, 3 becomes 0, or 1 for a
		// symmetrical type.
		var orientation = (int)_stairOrientations.GetValueOrDefault(stairs.Id, StairsOrientation.UpLeft);
		orientation++;
		var type = GetStairsType(stairs);
		if (type is not null && type.Value.IsSymetrical())
			orientation++;
		orientation %= 4;
		_stairOrientations.Update(stairs.Id, (StairsOrientation)orientation);
	}

	public void SetStairsType(StairOpening stairs, FloorPlanFeatureType type)
	{
		// Types that IsStairs rejects are ignored, so the stored type is always a stairs type.
		if (stairs == null || !type.IsStairs())
			return;

		_stairTypes.Update(stairs.Id, type);
	}

	public FloorPlanFeatureType? GetStairsType(StairOpening stairs)
	{
		if (stairs == null)
			return null;

		// Stairs with no stored type report Stairs_Default, so they are still drawn as a
		// staircase.
		if (_stairTypes.TryGetValue(stairs.Id, out FloorPlanFeatureType type))
			return type;
		else
			return FloorPlanFeatureType.Stairs_Default;
	}

	public void RenderStairs(SKCanvas canvas, StairOpening stairs, Room room, bool dim)
	{
		if (stairs == null)
			return;

		var inCurrentRoom = !FloorDetailExtensions.IsElementSelected(stairs, HasSelection, SelectedElement, room, SelectedRoom);
		RenderMitres(canvas, stairs, dim, inCurrentRoom);
		
		var type = GetStairsType(stairs);
		// Only Stairs_Default has a drawing here; any other type gets mitres only.
		switch (type)
		{
			case FloorPlanFeatureType.Stairs_Default:
				RenderStaircase(canvas, stairs, room, dim);
				break;
		}
	}

	private void RenderStaircase(SKCanvas canvas, StairOpening stairs, Room room, bool dim)
	{
		if (stairs.StartXy is null)
			return;

		// DownLeft and DownRight count as descending, which only reverses the arrow. A missing
		// entry counts as UpLeft, which is ascending.
		var descending = _stairOrientations.GetValueOrDefault(stairs.Id, StairsOrientation.UpLeft) switch
		{
			StairsOrientation.DownLeft => true,
			StairsOrientation.DownRight => true,
			_ => false,
		};

		var start = GetStart(stairs, true);
		var end = GetEnd(stairs, true);
		var wallThicknessBase = FloorDetailExtensions.ProjectedThickness(stairs, Camera);
		// stepSize sets how deep the band reaches on the side opposite the wall, three thicknesses
		// in screen units.
		var stepSize = stairs.Thickness * 3f * Camera.UnitLength;

		var stepFillPaint = new SKPaint
		{
			Style = SKPaintStyle.Fill,
			ColorF = RoomColourController.GetRoomColour(RoomToIndexDict[room], stairs),
		};
		using var stepPaintFill = stepFillPaint;

		using SKPaint linePaint = new SKPaint
		{
			Style = SKPaintStyle.Stroke,
			Color = Theme.TextColor,
			StrokeCap = SKStrokeCap.Butt,
			IsAntialias = true
		};
		using SKPaint arrowPaint = new SKPaint
		{
			Style = SKPaintStyle.Stroke,
			Color = Theme.TextColor,
			StrokeCap = SKStrokeCap.Round,
			IsAntialias = true,
		};
		using SKPaint dashPaint = new SKPaint
		{
			Style = SKPaintStyle.Stroke,
			Color = Theme.TextColor.WithAlpha(64),
			StrokeCap = SKStrokeCap.Butt,
			IsAntialias = true
		};

		var inCurrentRoom = !FloorDetailExtensions.IsElementSelected(stairs, HasSelection, SelectedElement, room, SelectedRoom);
		linePaint.StrokeWidth = wallThicknessBase / 4;
		linePaint.AlphaPaintForSelectedUI(inCurrentRoom);
		arrowPaint.StrokeWidth = Theme.LinePaint.StrokeWidth;
		arrowPaint.AlphaPaintForSelectedUI(inCurrentRoom);
		dashPaint.StrokeWidth = Theme.LinePaint.StrokeWidth / 2;
		dashPaint.AlphaPaintForSelectedUI(inCurrentRoom, 32, 64);

		if (dim)
		{
			linePaint.AlphaColorForInProgressLayer(false);
			arrowPaint.AlphaColorForInProgressLayer(false);
			dashPaint.AlphaColorForInProgressLayer(false);
			stepPaintFill.AlphaColorForInProgressLayer(false);

		}

		var direction = end - start;
		var directionNormal = Vector2.Normalize(direction.Perpendicular());
		{
			using var stepPolygon = new SKPath();

			// The band runs the full length of the opening, from half the wall thickness on the
			// normal side to stepSize on the opposite side.
			stepPolygon.MoveTo(start.X + (directionNormal.X * wallThicknessBase / 2),
				start.Y + (directionNormal.Y * wallThicknessBase / 2));
			stepPolygon.LineTo(end.X + (directionNormal.X * wallThicknessBase / 2),
				end.Y + (directionNormal.Y * wallThicknessBase / 2));
			stepPolygon.LineTo(end.X - (directionNormal.X * stepSize),
				end.Y - (directionNormal.Y * stepSize));
			stepPolygon.LineTo(start.X - (directionNormal.X * stepSize),
				start.Y - (directionNormal.Y * stepSize));
			stepPolygon.Close();

			canvas.DrawPath(stepPolygon, stepPaintFill);
		}

		
		var lineStart = start + (directionNormal * wallThicknessBase / 2);
		var lineStartEnd = start - (directionNormal * stepSize);
		// These two lines close off the band at the start and end of the opening.
		canvas.DrawLine(lineStart.X, lineStart.Y, lineStartEnd.X, lineStartEnd.Y, linePaint);
		
		var lineEnd = end + (directionNormal * wallThicknessBase / 2);
		var lineEndEnd = end - (directionNormal * stepSize);
		canvas.DrawLine(lineEnd.X, lineEnd.Y, lineEndEnd.X, lineEndEnd.Y, linePaint);

		
		// The dash end points are pulled in by half the dash stroke width so the outer dashes sit
		// inside the band edges.
		var dotStart = lineStart - (directionNormal * dashPaint.StrokeWidth / 2);
		var dotEnd = lineEnd - (directionNormal * dashPaint.StrokeWidth / 2);
		var dotStartEnd = lineStartEnd + (directionNormal * dashPaint.StrokeWidth / 2);
		var dotEndEnd = lineEndEnd + (directionNormal * dashPaint.StrokeWidth / 2);

		// Splitting at thirds gives four evenly spaced lines across the band, including both
		// edges. For example, a band 30 px deep gets lines at 0, 10, 20 and 30.
		var dotSplitStart = dotStart + ((dotStartEnd - dotStart) / 3);
		var dotSplitEnd = dotEnd + ((dotEndEnd - dotEnd) / 3);
		var dotSplitStartFurther = dotStart + ((dotStartEnd - dotStart) * 2 / 3);
		var dotSplitEndFurther = dotEnd + ((dotEndEnd - dotEnd) * 2 / 3);

		canvas.DrawLine(dotStart.X, dotStart.Y,
			dotEnd.X, dotEnd.Y,
			dashPaint);
		canvas.DrawLine(dotSplitStart.X, dotSplitStart.Y,
			dotSplitEnd.X, dotSplitEnd.Y,
			dashPaint);
		canvas.DrawLine(dotSplitStartFurther.X, dotSplitStartFurther.Y,
			dotSplitEndFurther.X, dotSplitEndFurther.Y,
			dashPaint);
		canvas.DrawLine(dotStartEnd.X, dotStartEnd.Y,
			dotEndEnd.X, dotEndEnd.Y,
			dashPaint);
		
		// The arrow crosses the band through the midpoints of the first and last dash lines. It is
		// then extended by a quarter of the wall thickness at each end.
		var arrowBegin = dotStart + ((dotEnd - dotStart) / 2);
		var arrowEnd = dotStartEnd + ((dotEndEnd - dotStartEnd) / 2);

		arrowBegin -= directionNormal * wallThicknessBase / 4;
		arrowEnd += directionNormal * wallThicknessBase / 4;

		// The arrowhead is drawn at the second point, so descending stairs point back toward the
		// wall side.
		RenderDirectionArrow(canvas, arrowPaint, descending
			? arrowEnd
			: arrowBegin, descending
			? arrowBegin
			: arrowEnd);
	}

	private void RenderDirectionArrow(SKCanvas canvas, SKPaint arrowPaint, Vector2 arrowBegin, Vector2 arrowEnd)
	{
		var arrowDirection = arrowEnd - arrowBegin;
		var arrowLength = arrowDirection.Length();
		canvas.DrawLine(arrowBegin.X, arrowBegin.Y, arrowEnd.X, arrowEnd.Y, arrowPaint);

		// Two head strokes start at the tip, turned 135 degrees each way from the arrow direction,
		// each one third of the arrow length. For example, a 30 px arrow gets 10 px strokes.
		var arrowSideALine = Vector2.Normalize(arrowDirection.Rotate(-3 * Math.PI / 4));
		var arrowSideAEnd = arrowEnd + (arrowSideALine) * arrowLength / 3;
		var arrowSideBLine = Vector2.Normalize(arrowDirection.Rotate(3 * Math.PI / 4));
		var arrowSideBEnd = arrowEnd + (arrowSideBLine) * arrowLength / 3;
		
		canvas.DrawLine(arrowEnd.X, arrowEnd.Y, arrowSideAEnd.X, arrowSideAEnd.Y, arrowPaint);
		canvas.DrawLine(arrowEnd.X, arrowEnd.Y, arrowSideBEnd.X, arrowSideBEnd.Y, arrowPaint);
	}
}
