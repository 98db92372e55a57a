/*
 * Maps input and gesture feature kinds to wall feature types, and groups walls whose center lines
 * lie close together. GroupConnectedWalls partitions a wall list with AreWallsMergeable, which
 * combines GetAngleBetween with GetSignedSeparation. The sign of that separation comes from
 * AreNormalsOpposing and SharesVertex. Each resulting group is keyed by a center line fitted
 * through its members' center functions. The remaining helpers classify a wall by its feature or
 * by the rooms on its halves, and log group sizes.
 */
using SytaRia.Logging;
using SytaRia.Model.Enums;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Settings;

internal static class WallUtilities
{
	/// <summary>
	/// Only the three start markers map to openings; any other input kind becomes Wall.
	/// </summary>
	public static FeatureType ToWallFeatureType(this InputFeatureType t) => t switch
	{
		InputFeatureType.DoorStart => FeatureType.Door,
		InputFeatureType.WindowStart => FeatureType.Window,
		InputFeatureType.StairsStart => FeatureType.Stairs,
		_ => FeatureType.Wall,
	};

	public static FeatureType GestureToWallFeatureType(this GestureType t) => t switch
	{
		GestureType.Door => FeatureType.Door,
		GestureType.Window => FeatureType.Window,
		GestureType.Stairs => FeatureType.Stairs,
		_ => FeatureType.Wall,
	};

	/// <summary>
	/// Any feature other than None and Wall counts as an opening, so Door, Window and Stairs return
	/// true.
	/// </summary>
	public static bool HasOpening(this CoreWall w) => w.Feature switch
	{
		FeatureType.None => false,
		FeatureType.Wall => false,
		_ => true,
	};

	public static List<IGrouping<LinearFunction, CoreWall>> GroupConnectedWalls(this List<CoreWall> walls)
	{
		List<List<CoreWall>> wallGroups = [];

		// Each wall is merged with every existing group holding at least one mergeable wall, so
		// groups are connected components of the mergeable relation, not sets where every pair
		// matches. If A and B are not mergeable but both match C, A and B first form separate
		// groups and C then joins them into [C, A, B].
		foreach (CoreWall wall in walls)
		{
			List<List<CoreWall>> matchingGroups = [];
			foreach (List<CoreWall> group in wallGroups)
			{
				bool isMatch = false;
				foreach (CoreWall groupWall in group)
				{
					if (AreWallsMergeable(wall, groupWall))
					{
						isMatch = true;
						break;
					}
				}

				if (isMatch)
				{
					matchingGroups.Add(group);
				}
			}

			// Merged groups are removed and re-added at the end, so group order does not follow
			// input order.
			if (matchingGroups.Count > 1)
			{
				List<CoreWall> mergedGroup = [wall];
				foreach (List<CoreWall> g in matchingGroups)
				{
					foreach (CoreWall w in g)
					{
						if (!mergedGroup.Contains(w))
						{
							mergedGroup.Add(w);
						}
					}

					wallGroups.Remove(g);
				}

				wallGroups.Add(mergedGroup);
			}
			else if (matchingGroups.Count > 0)
			{
				List<CoreWall> mergedGroup = [wall];
				List<CoreWall> otherGroup = matchingGroups.Single();
				foreach (CoreWall w in otherGroup)
				{
					if (!mergedGroup.Contains(w))
					{
						mergedGroup.Add(w);
					}
				}

				wallGroups.Remove(otherGroup);
				wallGroups.Add(mergedGroup);
			}
			else
			{
				List<CoreWall> newGroup = [wall];
				wallGroups.Add(newGroup);
			}
		}

		List<IGrouping<LinearFunction, CoreWall>> groupings = [];

		foreach (List<CoreWall> wallGroup in wallGroups)
		{
			List<LinearFunction> wallCenters = [];
			foreach (CoreWall wall in wallGroup)
			{
				// Walls without a center function are left out of the fit but stay in the group.
				if (wall.CenterFunction != null)
				{
					wallCenters.Add(wall.CenterFunction);
				}
			}

			// The group's key is whatever center line LineIntersections.FindCenterFunction
			// computes from the members' center functions.
			LinearFunction optimalCenter = LineIntersections.FindCenterFunction(wallCenters);
			IGrouping<LinearFunction, CoreWall> grouping = wallGroup.ToGrouping(optimalCenter);
			groupings.Add(grouping);
		}

		return groupings;
	}

	public static float GetAngleBetween(CoreWall w1, CoreWall w2)
	{
		if (w1.CenterFunction == null || w2.CenterFunction == null)
		{
			throw new InvalidOperationException(
				"Cannot get angle between two CoreWalls whose " + "CenterFunction has not been defined.");
		}

		LinearFunction cw1 = w1.CenterFunction;
		LinearFunction cw2 = w2.CenterFunction;
		// The signed angle between the unit normals is converted to degrees, passed through
		// ToAcuteAngle and made non-negative before it is compared with the angular threshold.
		return float.Abs(cw1.UnitNormal.SignedAngle2D(cw2.UnitNormal).ToDegrees(false).ToAcuteAngle());
	}

	public static float GetSignedSeparation(CoreWall w1, CoreWall w2)
	{
		if (w1.CenterFunction == null || w2.CenterFunction == null)
		{
			throw new InvalidOperationException(
				"Cannot get separation between two CoreWalls whose " + "CenterFunction has not been defined.");
		}

		LinearFunction cw1 = w1.CenterFunction;
		LinearFunction cw2 = w2.CenterFunction;
		float separation = LineIntersections.ShortestDistance(cw1, cw2);

		bool areNormalsOpposing = AreNormalsOpposing(w1, w2);
		bool sharesVertex = SharesVertex(w1, w2);

		// The distance is negated only when the normals face each other and the walls have no
		// source in common; walls sharing a source keep the distance as returned even with
		// opposing normals.
		if (areNormalsOpposing && !sharesVertex)
		{
			return -1 * separation;
		}
		else
		{
			return separation;
		}
	}

	public static bool AreNormalsOpposing(CoreWall w1, CoreWall w2)
	{
		if (w1.CenterFunction == null || w2.CenterFunction == null)
		{
			throw new InvalidOperationException(
				"Cannot determine whether normals are opposing for two CoreWalls whose " +
				"CenterFunction has not been defined.");
		}

		LinearFunction cw1 = w1.CenterFunction;
		LinearFunction cw2 = w2.CenterFunction;
		// Each center line's normal line is intersected with the other center line; if either
		// intersection is null, the normals count as not opposing.
		var cw1ViolationPoint = LineIntersections.Intersect(LineIntersections.NormalLine(cw1), cw2);
		if (cw1ViolationPoint == null)
		{
			return false;
		}

		// The offset from the line's midpoint to that intersection must have positive cosine
		// similarity with the line's UnitDirection, and both walls must pass for the result to be
		// true.
		bool cw1NormalPointsTowardsCw2 =
			(cw1ViolationPoint.Value - cw1.MidPoint).CosineSimilarity2D(cw1.UnitDirection) > 0;
		var cw2ViolationPoint = LineIntersections.Intersect(LineIntersections.NormalLine(cw2), cw1);
		if (cw2ViolationPoint == null)
		{
			return false;
		}

		bool cw2NormalPointsTowardsCw1 =
			(cw2ViolationPoint.Value - cw2.MidPoint).CosineSimilarity2D(cw2.UnitDirection) > 0;
		return cw1NormalPointsTowardsCw2 && cw2NormalPointsTowardsCw1;
	}

	/// <summary>
	/// Walls share a vertex when their Sources have any element in common.
	/// </summary>
	public static bool SharesVertex(CoreWall w1, CoreWall w2) => w1.Sources.Intersect(w2.Sources).Any();

	/// <summary>
	/// Walls merge only when the angle is within AngularMergeThreshold and the signed separation
	/// lies between OverlappingWallMergeThreshold and WallMergeThreshold, both ends included.
	/// </summary>
	public static bool AreWallsMergeable(CoreWall w1, CoreWall w2)
	{
		if (w1.CenterFunction == null || w2.CenterFunction == null)
		{
			throw new InvalidOperationException(
				"Cannot determine equality for two CoreWalls whose " +
				"CenterFunction has not been defined.");
		}

		/* If the walls' center-lines don't approximately lie in the same direction, then they are not equivalent. */
		float dotthreshold = FloorPlanSettings.AngularMergeThreshold;
		if (GetAngleBetween(w1, w2) > dotthreshold)
		{
			return false;
		}

		/* If the orthogonal distance between the wall center lines is more than some threshold, then they are not
		 * equivalent. */
		float pointThreshold = FloorPlanSettings.WallMergeThreshold;
		float separation = GetSignedSeparation(w1, w2);
		if (separation > pointThreshold)
		{
			return false;
		}

		float overlappingThreshold = FloorPlanSettings.OverlappingWallMergeThreshold;
		// Opposing walls without a shared source get a negative separation, so this lower bound is
		// the check that limits how far apart they may lie.
		if (separation < overlappingThreshold)
		{
			return false;
		}

		// In all other cases, the walls are functionally equivalent.
		return true;
	}

	public static List<IGrouping<LinearFunction, CoreWall>> GroupByCenter(this List<CoreWall> walls)
	{
		// Walls without a center function are dropped, and the rest are grouped by LinearFunction
		// equality rather than by the merge tolerances used in GroupConnectedWalls.
		return [.. walls.Where(w => w.CenterFunction != null).GroupBy(w => w.CenterFunction!)];
	}

	public static void LogWallGroups(this List<IGrouping<LinearFunction, CoreWall>> groupings)
	{
		Diagnostics.LogDetailed($"{groupings.Sum(g => g.Count())} walls grouped into {groupings.Count} groups");
		foreach (var group in groupings)
		{
			// Rooms are counted as the distinct sources across the group's walls.
			int rooms = group.SelectMany(w => w.Sources).Distinct().Count();
			int walls = group.Count();
			Diagnostics.LogDetailed($"{group.Key}: ({rooms} rooms, {walls} walls)");
		}
	}

	public static WallType GetWallType(this CoreWall p_outline)
	{
		List<RoomData?> rooms = [];
		foreach (WallSegment half in p_outline.WallHalves)
		{
			RoomData? room = half.Room;
			if (!rooms.Contains(room))
			{
				rooms.Add(room);
			}
		}

		// A null room on any half marks the wall External, even when other halves name rooms.
		// Otherwise exactly two distinct rooms make it Shared, and one room, three or more, or no
		// halves at all give Partition.
		if (rooms.Contains(null))
		{
			return WallType.External;
		}
		if (rooms.Count == 2)
		{
			return WallType.Shared;
		}
		return WallType.Partition;
	}
}
