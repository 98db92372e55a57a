/*
 * Draws door symbols into a DXF model for each door in a floor plan. Build first lets the base
 * class call RestoreFromBundle, which refills two per-door dictionaries keyed by door Id with the
 * saved orientation and feature type. It then places every door on a shared layer, adds its mitre
 * outlines and picks a drawing routine by type. Each routine uses the orientation to pick which
 * opening end is the start and which way the leaves swing, then lays lines, quarter-turn arcs and
 * window panes along the opening.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs.Walls;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;

namespace SolsaVel.Core.Exporters.CAD.Floorplan;

public class DoorCadGenerator : FloorDetailCadGenerator
{
    /// <summary>
    /// Both dictionaries are emptied first so values from an earlier plan do not carry over; a null
    /// plan, room list or wall list leaves them empty. An entry is stored only when the saved
    /// information returns a value, so doors without saved data fall back to defaults when drawn.
    /// </summary>
    public override void RestoreFromBundle(Services.Models.FileService.FloorplanInformation data, SytaRia.Model.Outputs.FloorPlan plan)
    {
        _doorOrientations.Clear();
        _doorTypes.Clear();
        foreach (var door in plan?.Rooms?.SelectMany(room => room?.Walls ?? []).OfType<Door>() ?? [])
        {
            var orientation = data?.GetDoorOrientation(door);
            if (orientation.HasValue)
                _doorOrientations.Update(door.Id, orientation.Value);

            var type = data?.GetWallType(door);
            if (type.HasValue)
                _doorTypes.Update(door.Id, type.Value);
        }
    }

    public override void Build(SytaRia.Model.Outputs.FloorPlan floorPlan, Services.Models.FileService.FloorplanInformation information, DxfModel model)
    {
        base.Build(floorPlan, information, model);
        // Doors here come from the plan's own wall list, not from the rooms used to restore state.
        // With no doors, the method returns before the Doors layer is created or recoloured.
        var doors = floorPlan.Walls.OfType<Door>().ToList();
        if (!doors.Any())
            return;

        var doorLayer = model.EnsureLayerExists("Doors", LineWeight);
        doorLayer.Color = DoorColor.ToColor();
        foreach (var door in doors)
        {
            // Mitre outlines are added for every door, even when the symbol routine below returns
            // early because the door has no StartXy.
            AddFeatureMitres(model, doorLayer, door);
            var type = GetDoorType(door);
            switch (type)
            {
                // A null type, meaning no saved type and no StartXy, falls into default and is
                // drawn as a single door.
                case FloorPlanFeatureType.Door_Single:
                default:
                    GenerateSingleDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_Double:
                    GenerateDoubleDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_TwoThird:
                    GenerateTwoThirdDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_French:
                    GenerateFrenchDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_Patio:
                    GeneratePatioDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_Bifold:
                    GenerateBifoldDoor(model, doorLayer, door);
                    break;
                case FloorPlanFeatureType.Door_Open:
                    GenerateOpenDoor(model, doorLayer, door);
                    break;
            }
        }
    }

    private FloorPlanFeatureType? GetDoorType(Door door)
    {
        if (door == null)
            return null;

        // A saved type wins; only otherwise is the type derived from the door's length, which
        // needs StartXy.
        if (_doorTypes.TryGetValue(door.Id, out var type))
            return type;
        
        if (!door.StartXy.HasValue)
            return null;
        
        return DoorRenderer.GetDoorTypeFromLength(door);
    }

    private void GenerateOpenDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        const short lineWeight = -1;
        var startPoint = GetStart(door);
        var endPoint = GetEnd(door);
        // Any non-empty line type makes AddLine use the dotted type, so this is one dotted line
        // straight across the opening.
        AddLine(startPoint, endPoint, model, layer, DoorColor, lineWeight, "DOTTED");
    }
    
    private void GenerateSingleDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        // Doors with no saved orientation default to StartOut. EndIn and EndOut swap the opening
        // ends so the hinge sits at the far end; StartOut and EndOut give a negative quarter-turn
        // sweep, the In cases a positive one.
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);
        GenerateSwingDoor(model, layer, startPoint, endPoint, swingStart ? -_sweep : _sweep);
    }
    
    private void GenerateDoubleDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);
        // Two leaves meet at the midpoint, hinged at opposite ends with opposite sweeps; a 1.6
        // long opening gives two 0.8 leaves.
        var divisionPoint = startPoint + (endPoint - startPoint) / 2f;
        GenerateSwingDoor(model, layer, startPoint, divisionPoint, swingStart ? -_sweep : _sweep);
        GenerateSwingDoor(model, layer, endPoint, divisionPoint, swingStart ? _sweep : -_sweep);
    }
    
    private void GenerateTwoThirdDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);
        // The leaf covers the two thirds nearest the hinge and a window pane fills the rest: a 1.2
        // opening gives a 0.8 leaf and a 0.4 pane.
        var divisionPoint = startPoint + 2f * (endPoint - startPoint) / 3f;
        GenerateSwingDoor(model, layer, startPoint, divisionPoint, swingStart ? -_sweep : _sweep);
        GenerateWindowPanel(model, layer, orientation, divisionPoint, endPoint, door);
    }
    
    private void GenerateFrenchDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);
        var centerPoint = startPoint + (endPoint - startPoint) / 2f;
        // Each end fifth is a window pane. From 2.4 up, two leaves hinged at the one-fifth and
        // four-fifth points meet at the centre (3.0 gives 0.6 panes and 0.9 leaves); below that,
        // one leaf hinged at one fifth spans the middle three fifths (2.0 gives one 1.2 leaf).
        var isWide = door.Length() >= 2.4f;
        var division = (endPoint - startPoint) / 5;
        if (isWide)
        {
            GenerateSwingDoor(model, layer, startPoint + division, centerPoint, swingStart ? -_sweep : _sweep);
            GenerateSwingDoor(model, layer, endPoint - division, centerPoint, swingStart ? _sweep : -_sweep);
        }
        else
        {
            GenerateSwingDoor(model, layer, startPoint + division, endPoint - division, swingStart ? -_sweep : _sweep);
        }
        GenerateWindowPanel(model, layer, orientation, startPoint, startPoint + division, door);
        GenerateWindowPanel(model, layer, orientation, endPoint - division, endPoint, door);
    }
    
    private void GeneratePatioDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        const short lineWeight = -1;
        var wallThickness = door.Thickness;
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);
        
        // Fixed panels fill the outer quarter at each end on the opening line. The sliding panels
        // are quarter-length segments moved a quarter of the wall thickness sideways, to the side
        // set by swingStart, and an eighth inward, so on a length of 1 they run from 0.125 to
        // 0.375 and from 0.875 to 0.625.
        var division = (endPoint - startPoint) / 4;
        var offset = - new Vector2(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
        var normalPerp = Vector2.Normalize(offset.Perpendicular());

        AddLine(startPoint, startPoint + division, model, layer, DoorColor, lineWeight);
        AddLine(endPoint, endPoint - division, model, layer, DoorColor, lineWeight);
        
        var innerTrack = wallThickness * 0.25f * normalPerp;
        if (swingStart)
            innerTrack = -innerTrack;
        
        var innerTrackOffset = (endPoint - startPoint) / 8f;
        AddLine(startPoint + innerTrack + innerTrackOffset, startPoint + division + innerTrack + innerTrackOffset, model, layer, DoorColor, lineWeight);
        AddLine(endPoint + innerTrack - innerTrackOffset, endPoint + innerTrack - division - innerTrackOffset, model, layer, DoorColor, lineWeight);
    }
    
    private void GenerateBifoldDoor(DxfModel model, DxfLayer layer, Door door)
    {
        if (!door.StartXy.HasValue)
            return;
        
        const short lineWeight = -1;
        var wallThickness = door.Thickness;
        var orientation = _doorOrientations.GetValueOrDefault(door.Id, DoorOrientation.StartOut);
        var flipped = orientation == DoorOrientation.EndIn || orientation == DoorOrientation.EndOut;
        var swingStart = orientation == DoorOrientation.StartOut || orientation == DoorOrientation.EndOut;
        var startPoint = GetStart(door, flipped);
        var endPoint = GetEnd(door, flipped);

        // Three segments, each a third of the opening, zigzag between directions turned 36 degrees
        // to either side, the first and third sharing one. On a 0.9 opening each is 0.3 long,
        // together they reach about 0.73 along it, and they end about 0.18 off the opening line.
        // swingStart mirrors both turns.
        var offset = endPoint - startPoint;
        var length = offset.Length() / 3f;

        var sign = 36 * (Math.PI / 180);
        var signs = -sign;
        if (swingStart)
            sign = -sign;
        if (swingStart)
            signs = -signs;
        
        var leftNormal = Vector2.Normalize(offset.Rotate(sign));
        var rightNormal = Vector2.Normalize(offset.Rotate(signs));
        var nextPoint = startPoint;
        var endOfPoint = nextPoint + leftNormal * length;
        AddLine(nextPoint, endOfPoint, model, layer, DoorColor, lineWeight);
        nextPoint = endOfPoint;
        endOfPoint = nextPoint + rightNormal * length;
        AddLine(nextPoint, endOfPoint, model, layer, DoorColor, lineWeight);
        nextPoint = endOfPoint;
        endOfPoint = nextPoint + leftNormal * length;
        AddLine(nextPoint, endOfPoint, model, layer, DoorColor, lineWeight);
    }

    /// <summary>
    /// Draws one leaf hinged at startPoint: the panel is the closed vector from startPoint to
    /// endPoint turned by sweep at the same length, and a dotted arc of that radius centred on the
    /// hinge spans from the closed to the open position.
    /// </summary>
    private void GenerateSwingDoor(DxfModel model, DxfLayer layer, Vector2 startPoint, Vector2 endPoint, double sweep)
    {
        const short lineWeight = -1;
        var offset = endPoint - startPoint;

        var rotatedDoorEnd = Vector2.Normalize(offset.Rotate(sweep));
        var trueDoorPanelEnd = startPoint + rotatedDoorEnd * offset.Length();
        AddLine(startPoint, trueDoorPanelEnd, model, layer, DoorColor, lineWeight);

        var radius = offset.Length();
        var center = startPoint;
        var startAngle = center + new Vector2(radius, 0f);
        // Both angles are measured from the positive X axis around the hinge; for a negative sweep
        // they are swapped, so which position gives the arc's start angle follows the sweep
        // direction, as a DXF arc runs counterclockwise from start to end angle.
        var angle = VectorUtilities.AngleBetweenPivots(startAngle - center, endPoint - center);
        var innerAngle = VectorUtilities.AngleBetweenPivots(startAngle - center, trueDoorPanelEnd - center);
        if (sweep < 0)
            (innerAngle, angle) = (angle, innerAngle);
        
        var arc = new DxfArc(center.ToPoint3D(Unit), (double)radius, (double)angle, (double)innerAngle)
        {
            Color = DoorColor,
            Layer = layer,
            LineWeight = -1,
            LineType = model.LineTypes.FirstOrDefault(x => x.Name == BaseCadExporter.DOTTED_LINE),
        };
        model.Entities.Add(arc);
    }
    
    private void GenerateWindowPanel(DxfModel model, DxfLayer layer, DoorOrientation orientation, Vector2 startPoint, Vector2 endPoint, Door door)
    {
        // Orientations opening Out give an In pane; the In cases and any other value give an Out
        // pane, which the window generator draws on this layer.
        var stair = orientation switch
        {
            DoorOrientation.StartOut or DoorOrientation.EndOut => WindowOrientation.In,
            DoorOrientation.StartIn or DoorOrientation.EndIn => WindowOrientation.Out,
            _ => WindowOrientation.Out
        };

        _windowCadGenerator.GenerateWindowPane(model, layer, door, startPoint, endPoint, stair);
    }

    /// <summary>
    /// Static, so every instance draws doors and recolours the Doors layer in the same light blue.
    /// </summary>
    private static EntityColor DoorColor = EntityColors.LightBlue;
    /// <summary>
    /// Filled by RestoreFromBundle on each build and read by the drawing routines, keyed by door
    /// Id.
    /// </summary>
    private readonly Dictionary<int, DoorOrientation> _doorOrientations = new();
    private readonly Dictionary<int, FloorPlanFeatureType> _doorTypes = new();
    private readonly WindowCadGenerator _windowCadGenerator = new WindowCadGenerator();
    /// <summary>
    /// A quarter turn in radians; the orientation only chooses its sign.
    /// </summary>
    private readonly double _sweep = Math.PI / 2.0;
}
