/*
 * Finds the last core edge whose end point's timestamp lies within a tolerance of a given time.
 */
using SytaRia.Model;
using SytaRia.Model.Core;

internal static class CoreLookupExtensions
{
    public static CoreEdge FindLastWithinTolerance(this List<CoreEdge> entries, float timestamp, float tolerance = 0.0005f)
	{
		CoreEdge result = null;
		// NaN, infinite or negative timestamps return null without searching the list.
		if (float.IsFinite(timestamp) && timestamp >= 0f)
		{
			result = entries.FindLast((CoreEdge entry) => NullableComparison.ApproximatelyEqual(entry.EndPoint.Timestamp, timestamp, tolerance));
		}
		return result;
	}
}
