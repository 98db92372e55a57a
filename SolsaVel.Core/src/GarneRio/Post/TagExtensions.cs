/*
 * Converts a solver result into a post-processing input layer and manages the semicolon-separated
 * user tags that mark where doors, windows and stairs start and end. ToPostLayer flattens the
 * points of every path and attaches to each point a feature type parsed from its tag string. The
 * list helpers edit a tag list split by GetTags and joined back by ToTagString. Start tags are
 * swapped as the floor-plan mode changes, end tags are added on returning to Wall mode, and
 * matching start/end pairs are removed.
 */
using SytaRia.Model;
using SytaRia.Model.Inputs;
using SolsaVel.Core.SkiaLib;
using BravaFen;

namespace SolsaVel.Core.GarneRio.Post;

public static class TagExtensions
{
    public static string TAG_DOOR_START = "#START_DOOR";
    public static string TAG_DOOR_END = "#END_DOOR";
    public static string TAG_STAIRS_START = "#START_STAIRS";
    public static string TAG_STAIRS_END = "#END_STAIRS";
    public static string TAG_WINDOW_START = "#START_WINDOW";
    public static string TAG_WINDOW_END = "#END_WINDOW";
    public static char TAG_DELIMINATOR = ';';

    public static InputLayer ToPostLayer(this BravodexResult result, int index, string name, bool inProgress, Anchor ? anchor = null, int? replayStopAt = null)
    {
        // A null result or null Paths gives an empty point list.
        var cage = (result?.Paths?.SelectMany(x => x.m_PointsPause)?.ToList()) ?? new();
        // Truncates only when replayStopAt is below the point count. With 10 points and
        // replayStopAt 4 the first 4 are kept; with replayStopAt 12 all 10 are kept.
        var cage2 = ((replayStopAt != null && replayStopAt < cage.Count) ? cage.Take((int)replayStopAt) : cage);

        return new InputLayer(
            index,
            name,
            inProgress,
            cage2?.Select(x => new InputPoint(
                        x.ID,
                        SkiaLibUtils.ToVector3(x.XYZ),
                        SkiaLibUtils.ToQuaternion(x.Quat),
                        SkiaLibUtils.ToVector3(x.Normal),
                        x.UserTag,
                        ParseTags(x.UserTag)))
                     .ToList() ?? new List<InputPoint>(),
            anchor);
    }

    /// <summary>
    /// Start tags are matched case-insensitively and checked in door, window, stairs order, so a
    /// string holding several start tags reports the first of these. Any end tag, matched
    /// case-sensitively, maps to WallStart.
    /// </summary>
    private static InputFeatureType? ParseTags(string tags)
    {
        if (string.IsNullOrEmpty(tags))
            return null;

        if (tags.Contains(TAG_DOOR_START, StringComparison.OrdinalIgnoreCase))
            return InputFeatureType.DoorStart;

        if (tags.Contains(TAG_WINDOW_START, StringComparison.OrdinalIgnoreCase))
            return InputFeatureType.WindowStart;

        if (tags.Contains(TAG_STAIRS_START, StringComparison.OrdinalIgnoreCase))
            return InputFeatureType.StairsStart;

        if ((tags.Contains(TAG_DOOR_END) ||
             tags.Contains(TAG_WINDOW_END) ||
             tags.Contains(TAG_STAIRS_END)))
            return InputFeatureType.WallStart;

        return null;
    }

    public static bool ContainsStartTag(this string userTag) => userTag.Contains(TAG_DOOR_START) || userTag.Contains(TAG_WINDOW_START) || userTag.Contains(TAG_STAIRS_START);

    public static List<string>? GetTags(this string userTag) => userTag?.Split(TAG_DELIMINATOR).ToList();

    /// <summary>
    /// Keeps only the start tag that matches the current mode by removing the other two. Wall and
    /// any other mode leave the list untouched.
    /// </summary>
    public static void RemoveErroneousStartTags(this List<string> tags, FloorPlanMode current)
    {
        switch (current)
        {
            case FloorPlanMode.Door:
                tags.RemoveStartTags(FloorPlanMode.Window, FloorPlanMode.Stairs);
                break;

            case FloorPlanMode.Window:
                tags.RemoveStartTags(FloorPlanMode.Door, FloorPlanMode.Stairs);
                break;

            case FloorPlanMode.Stairs:
                tags.RemoveStartTags(FloorPlanMode.Door, FloorPlanMode.Window);
                break;
        }
    }

    public static void RemoveStartTags(this List<string> tags, params FloorPlanMode[] removeTypes)
    {
        foreach (var rt in removeTypes)
        {
            var tag = rt switch
            {
                FloorPlanMode.Door      => TAG_DOOR_START,
                FloorPlanMode.Window    => TAG_WINDOW_START,
                FloorPlanMode.Stairs    => TAG_STAIRS_START,
                _                       => String.Empty
            };

            tags.Remove(tag);
        }
    }

    public static void SafeAddStartTag(this List<string> tags, FloorPlanMode type)
    {
        var tag = type switch
        {
            FloorPlanMode.Door      => TAG_DOOR_START,
            FloorPlanMode.Window    => TAG_WINDOW_START,
            FloorPlanMode.Stairs    => TAG_STAIRS_START,
            _                       => String.Empty
        };

        if (String.IsNullOrEmpty(tag))
            return;

        // Adds at most one copy of each start tag. Modes without a start tag, such as Wall, return
        // before this point and add nothing.
        if (! tags.Contains(tag)) tags.Add(tag);
    }

    /// <summary>
    /// End tags are added only when the mode is Wall, one for each start tag found in lastTags, and
    /// existing copies in tags are not checked.
    /// </summary>
    public static void SafeAddEndTag(this List<string> tags, List<string> lastTags, FloorPlanMode type)
    {
        if (type != FloorPlanMode.Wall)
            return;

        if (lastTags.Contains(TAG_DOOR_START))      tags.Add(TAG_DOOR_END);
        if (lastTags.Contains(TAG_WINDOW_START))    tags.Add(TAG_WINDOW_END);
        if (lastTags.Contains(TAG_STAIRS_START))    tags.Add(TAG_STAIRS_END);
    }

    public static void RemoveTagPairings(this List<string> tags)
    {
        RemovePairings(tags, TAG_DOOR_START, TAG_DOOR_END);
        RemovePairings(tags, TAG_WINDOW_START, TAG_WINDOW_END);
        RemovePairings(tags, TAG_STAIRS_START, TAG_STAIRS_END);
    }

    /// <summary>
    /// For each start tag, finds the first matching end tag at or after it and removes both. The
    /// end tag goes first so that index i still points at the start tag, and i-- makes the loop
    /// re-examine whatever shifted into position i. For example, [S, E, S, E] becomes [S, E] and
    /// then [].
    /// </summary>
    private static void RemovePairings(IList<string> tags, string tagStart, string tagEnd)
    {
        // The last element is skipped as a start candidate because no end tag can follow it.
        for (int i = 0; i < tags.Count - 1; i++)
        {
            if (tags[i] != tagStart)
                continue;

            for (var j = i; j < tags.Count; j++)
            {
                if (tags[j] != tagEnd)
                    continue;

                tags.RemoveAt(j);
                tags.RemoveAt(i);

                i--;
                break;
            }
        }
    }

    public static string ToTagString(this List<string> tags)
    {
        return String.Join(TAG_DELIMINATOR, tags);    
    }
}
