/*
 * Carries the options of one deep-link request and is read by the handlers. The constructor fixes
 * the defaults, and Mode derives the measurement mode from AutoStart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using static BravaFen.BravodexPath;
using Newtonsoft.Json;

namespace SolsaVel.Core.DeepLink.Models;

public class DeepLinkQuery
{
    /// <summary>
    /// Data and AutoStart are not set here, so both start as null and Mode is null too.
    /// SquareUpLevel starts at None rather than null.
    /// </summary>
    public DeepLinkQuery(string url)
    {
        Url = url;
        ReturnLink = null;
        Command = null;
        ColdStart = false;
        IsDeepLink = true;
        Device = null;
        AppName = null;
        OutputFormat = DeepLinkOutputFormat.Default;
        SquareUpLevel = DeepLinkSquareUpLevel.None;
        AutoIgnore = null;
        PathType = null;
        ClearLastMeasurement = false;
        ProjectionMode = null;
        EncodedTargets = null;
        DecodedTargets = null;
    }

    public string Url { get; }
    public string ReturnLink { get; set; }
    public DeepLinkCommand? Command { get; set; }
    public string Data { get; set; }
    public bool ColdStart { get; set; }
    public bool IsDeepLink { get; set; }
    public string Device { get; set; }
    public string AppName { get; set; }
    public DeepLinkOutputFormat OutputFormat { get; set; }
    public DeepLinkSquareUpLevel? SquareUpLevel { get; set; }
    public DeepLinkAutoStart? AutoStart { get; set; }
    public bool? AutoIgnore { get; set; }
    public BravodexPathType? PathType { get; set; }
    public bool ClearLastMeasurement { get; set; }
    public BravaFen.ProjectionModeEnum? ProjectionMode { get; set; }
    public string EncodedTargets { get; set; }
    public List<Target> DecodedTargets { get; set; }

    /// <summary>
    /// Excluded from JSON, so JObject.FromObject on a query leaves Mode out.
    /// </summary>
    [JsonIgnore]
    public MeasurementMode? Mode
    {
        get
        {
            // For example, ClosedShape gives MultiPath and P2P gives Object. Floorplan gives
            // Floorplan only while the floor-plan prototype toggle is on, and otherwise gives
            // null, like any unmapped value.
            return AutoStart switch
            {
                DeepLinkAutoStart.OpenShape or DeepLinkAutoStart.ClosedShape => MeasurementMode.MultiPath,
                DeepLinkAutoStart.Angle => MeasurementMode.AngleBetweenSurfaces,
                DeepLinkAutoStart.P2P => MeasurementMode.Object,
                DeepLinkAutoStart.Target => MeasurementMode.Target,
                DeepLinkAutoStart.Floorplan when FeatureToggle.FloorPlanPrototypeSupported => MeasurementMode.Floorplan,
                _ => null,
            };
        }
    }
}
