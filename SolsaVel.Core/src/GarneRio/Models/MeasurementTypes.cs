/*
 * Maps each measurement type to the analytics event name reported for it. It is written as an
 * extension method on MeasurementType, and the switch expression returns constants from
 * AnalyticsConstants.UserEvents.
 */
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.GarneRio.Models;

public static class MeasurementTypes
{
	/// <summary>
	/// Any value not listed here falls back to the closed-shape event name rather than throwing.
	/// </summary>
	public static string ToFriendlyString(this MeasurementType me) => me switch
	{
		MeasurementType.ClosedShape		        => AnalyticsConstants.UserEvents.ClosedShapeEvent,
		MeasurementType.OpenShape		        => AnalyticsConstants.UserEvents.OpenShapeEvent,
		MeasurementType.PointToPoint	        => AnalyticsConstants.UserEvents.PointToPointEvent,
		MeasurementType.Angle				    => AnalyticsConstants.UserEvents.AngleEvent,
        MeasurementType.API					    => AnalyticsConstants.UserEvents.APIEvent,
        MeasurementType.Layer				    => AnalyticsConstants.UserEvents.LayerEvent,
        MeasurementType.Target                  => AnalyticsConstants.UserEvents.TargetEvent,
        MeasurementType.FloorPlan               => AnalyticsConstants.UserEvents.FloorPlan,
        MeasurementType.FloorPlanAddRoom        => AnalyticsConstants.UserEvents.FloorPlanAddRoom,
        _ => AnalyticsConstants.UserEvents.ClosedShapeEvent,
	};
}
