namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkCommand
{
    DevList,
    Measure
}

public static class DeepLinkConstants
{
    public const string ColdStartIntent = "iscoldstart";
    public const string DevListAction = "com.moasure.solsavel.DevList";
    public const string MeasureAction = "com.moasure.solsavel.Measure";
    
    /// <summary>
    /// URL scheme prefix, including the :// separator.
    /// </summary>
    public const string Schema = "solsavel://";

    // Commands
    public const string ReturnLink = "return_link";
    /// <summary>
    /// Query key whose values devlist and measure correspond to the two DeepLinkCommand members.
    /// </summary>
    public const string Command = "cmd";
    public const string DevList = "devlist";
    public const string Measure = "measure";

    // Parameters
    public const string IsDeepLink = "deeplink";
    public const string Data = "data";
    public const string Device = "device";
    /// <summary>
    /// Same literal as Output_Default, so both keys use the word default for their default value.
    /// </summary>
    public const string Device_Default = "default";
    public const string AppName = "appname";
    /// <summary>
    /// Same literal ecsv as Output_eCSV: here it names a parameter, and there it is an output
    /// value.
    /// </summary>
    public const string EnhancedCSV = "ecsv";
    
    public const string Output = "output";
    public const string SquareUp = "squareup";
    public const string AutoStart = "autostart";
    public const string AutoIgnore = "ignore";
    public const string Targets = "targets";
    
    public const string PathType = "pathtype";
    public const string Clear = "clear";

    public const string ProjectionMode = "projmode";
    
    // Parameter Values
    public const string Output_Default = "default";
    /// <summary>
    /// The six Output_* values parallel the six DeepLinkOutputFormat members.
    /// </summary>
    public const string Output_eCSV = "ecsv";
    public const string Output_Floorplan_Basic = "floorbasic";
    public const string Output_Floorplan_Advanced = "flooradv";
    public const string Output_Floorplan_DWG = "floordwg";
    public const string Output_Floorplan_DXF = "floordxf";

    public const string ProjectionMode_PlanView = "planview";
    public const string ProjectionMode_BestFit = "bestfitplane";
    public const string ProjectionMode_Free3D = "full3d";
    
    public const string PathType_Straight = "straight";
    public const string PathType_Trace = "trace";
    public const string PathType_Wall = "wall";
    public const string PathType_Circle = "circle";
    public const string PathType_Arc = "arc";
    public const string PathType_Ignore = "ignore";
    public const string PathType_Points = "points";
    
    /// <summary>
    /// Six values, one per DeepLinkAutoStart member: open, closed, p2p, angle, target and
    /// floorplan.
    /// </summary>
    public const string AutoStart_Open = "open";
    public const string AutoStart_Closed = "closed";
    public const string AutoStart_P2P = "p2p";
    public const string AutoStart_Angle = "angle";
    public const string AutoStart_Target = "target";
    public const string AutoStart_Floorplan = "floorplan";
}
