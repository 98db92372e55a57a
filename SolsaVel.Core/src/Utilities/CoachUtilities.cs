/*
 * Turns BravodexWarning objects into coach feedback items and prepares lists of those items for
 * display. Extension methods map a warning's type, level and period enums to the feedback enums,
 * with a fallback for unmatched values. The filter predicates drop tips using CoachSettings: the
 * master tips toggle plus per-type shown, accessed and dismissed values. FilterFeedbackItems
 * applies one of these predicates, rewrites the text of summary items with per-level counts, and
 * returns null when only summaries remain. ConsolidateAndSort merges items of the same type per
 * level, FindHighestPriorityFeedbackItemForLastStep picks one item from the latest step, and
 * AllFeedbackItems lazily builds a shared list of heuristics.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Services.Models.Coach.FeedbackHeuristics;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using BravaFen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVel.Core.Utilities
{
    public static class CoachUtilities
    {
        /// <summary>
        /// Backing store for AllFeedbackItems; it stays null until the getter first runs and is
        /// then kept for the rest of the process.
        /// </summary>
        private static List<IFeedbackHeuristic> _allFeedbackItems;

        /// <summary>
        /// Converts a BravodexWarning object into a FeedbackItem
        /// </summary>
        /// <param name="bravodexWarning"></param>
        /// <param name="feedbackContext"></param>
        /// <param name="measurementId">Due to being unable to access the child's parental method, the measurement Id will be predetermined prior. If empty, it will use Measurement.Id</param>
        /// <returns></returns>
        public static IFeedbackItem ToFeedbackItem(this BravodexWarning bravodexWarning, FeedbackContext feedbackContext, Guid? measurementId = null)
        {
            // A null warning yields null rather than an item, and measurementId is passed on
            // exactly as given, including null.
            if (bravodexWarning == null) return null;
            else return new BravodexWarningFeedbackItem(feedbackContext, measurementId, bravodexWarning);
        }

        /// <summary>
        /// Maps BravodexWarningType to FeedbackType
        /// </summary>
        /// <param name="bravodexWarningType"></param>
        /// <returns></returns>
        public static FeedbackType MapToFeedbackType(this BravodexWarning.BravodexWarningType bravodexWarningType)
        {
            // Each listed warning type maps to the feedback type of the same name; any value not
            // listed falls to FeedbackType.None.
            return bravodexWarningType switch
            {
                BravodexWarning.BravodexWarningType.Average => FeedbackType.Average,
                BravodexWarning.BravodexWarningType.ChangePathType => FeedbackType.ChangePathType,
                BravodexWarning.BravodexWarningType.CorruptDataAcc => FeedbackType.CorruptDataAcc,
                BravodexWarning.BravodexWarningType.CorruptDataGyr => FeedbackType.CorruptDataGyr,
                BravodexWarning.BravodexWarningType.CrashImpact => FeedbackType.CrashImpact,
                BravodexWarning.BravodexWarningType.DitheringHorizontal => FeedbackType.DitheringHorizontal,
                BravodexWarning.BravodexWarningType.DitheringOther => FeedbackType.DitheringOther,
                BravodexWarning.BravodexWarningType.ExcessBodyYaw => FeedbackType.ExcessBodyYaw,
                BravodexWarning.BravodexWarningType.ExcessPitchRoll => FeedbackType.ExcessPitchRoll,
                BravodexWarning.BravodexWarningType.Gimbal => FeedbackType.Gimbal,
                BravodexWarning.BravodexWarningType.LargeError => FeedbackType.LargeError,
                BravodexWarning.BravodexWarningType.LowSpeed => FeedbackType.LowSpeed,
                BravodexWarning.BravodexWarningType.ReqSupportTip => FeedbackType.ReqSupportTip,
                BravodexWarning.BravodexWarningType.RotationTooFast => FeedbackType.RotationTooFast,
                BravodexWarning.BravodexWarningType.ShapeCrossover => FeedbackType.ShapeCrossover,
                BravodexWarning.BravodexWarningType.SmallErrorTip => FeedbackType.SmallErrorTip,
                BravodexWarning.BravodexWarningType.SquareUpTip => FeedbackType.SquareUpTip,
                BravodexWarning.BravodexWarningType.StartFinishSamePointAutoJoin => FeedbackType.StartFinishSamePointAutoJoin,
                BravodexWarning.BravodexWarningType.Summary => FeedbackType.Summary,
                BravodexWarning.BravodexWarningType.Time => FeedbackType.Time,
                BravodexWarning.BravodexWarningType.UnexpectedMovement => FeedbackType.UnexpectedMovement,
                BravodexWarning.BravodexWarningType.UnexpectedRotation => FeedbackType.UnexpectedRotation,
                BravodexWarning.BravodexWarningType.VeryLargeError => FeedbackType.VeryLargeError,
                _ => FeedbackType.None,
            };
        }

        /// <summary>
        /// Maps BravodexWarningType.WarningLevel to FeedbackLevel
        /// </summary>
        /// <param name="warningLevel"></param>
        /// <returns></returns>
        public static FeedbackLevel MapToFeedbackLevel(this BravodexWarning.WarningLevel warningLevel)
        {
            // Error, Warning and Tip map one to one; any other value becomes FeedbackLevel.None.
            return warningLevel switch
            {
                BravodexWarning.WarningLevel.Error => FeedbackLevel.Error,
                BravodexWarning.WarningLevel.Warning => FeedbackLevel.Warning,
                BravodexWarning.WarningLevel.Tip => FeedbackLevel.Tip,
                _ => FeedbackLevel.None,
            };
        }

        /// <summary>
        /// Maps BravodexWarningPeriod to FeedbackPeriod
        /// </summary>
        /// <param name="bravodexWarningPeriod"></param>
        /// <returns></returns>
        public static FeedbackPeriod MapToFeedbackPeriod(this BravodexWarning.BravodexWarningPeriod bravodexWarningPeriod)
        {
            // Unlike the other two maps, an unmatched period does not become a None value but
            // falls back to WholeMeasurement, so the item is still treated as covering the whole
            // measurement.
            return bravodexWarningPeriod switch
            {
                BravodexWarning.BravodexWarningPeriod.Launch => FeedbackPeriod.Launch,
                BravodexWarning.BravodexWarningPeriod.Flight => FeedbackPeriod.Flight,
                BravodexWarning.BravodexWarningPeriod.Landing => FeedbackPeriod.Landing,
                _ => FeedbackPeriod.WholeMeasurement,
            };
        }

        /// <summary>
        /// Removes all tips except those of type ChangePathType, then applies the usual user-rejected tips filtering.
        /// </summary>
        /// <param name="feedbackItem"></param>
        /// <returns></returns>
        public static bool PredicateRemoveUserRejectedTipsExceptChangePathType(IFeedbackItem feedbackItem)
        {
            // A null item is logged and excluded instead of throwing, so a null inside a list
            // passed to FilterFeedbackItems is simply dropped.
            if (feedbackItem == null)
            {
                Logger.Singleton.Warn(nameof(CoachUtilities), $"PredicateRemoveUserRejectedTipsExceptChangePathType called with null Warning!");
                return false;
            }

            // Only a tip whose type is not ChangePathType is rejected here. A ChangePathType tip
            // must still pass the master toggle and its per-type statistics below, and every
            // non-tip passes straight through.
            if (feedbackItem.FeedbackLevel == FeedbackLevel.Tip)
                if (feedbackItem.FeedbackType != FeedbackType.ChangePathType)
                    return false;

            return PredicateRemoveUserRejectedTips(feedbackItem);
        }

        /// <summary>
        /// This is the default predicate of FilterFeedbackItems. Errors, warnings and any other
        /// non-tip level are always kept, while a tip is kept only if tips are switched on and the
        /// item's own ShouldBeShown accepts the stored statistics for its type.
        /// </summary>
        public static bool PredicateRemoveUserRejectedTips(IFeedbackItem feedbackItem)
        {
            if (feedbackItem == null)
            {
                Logger.Singleton.Warn(nameof(CoachUtilities), $"PredicateRemoveUserRejectedTips called with null Warning!");
                return false;
            }

            if (feedbackItem.FeedbackLevel != FeedbackLevel.Tip)
                return true;

            // If user hits the master toggle, don't allow tips:
            if (CoachSettings.ShowTips == false)
                return false;

            // The statistics are read from settings on every call, so filtering a list with
            // several tips reads the settings once per tip.
            FeedbackTypeStatistics feedbackTypeStatistics = GetFeedbackTypeStatistics(feedbackItem.FeedbackType);

            return feedbackItem.ShouldBeShown(feedbackTypeStatistics);
        }

        /// <summary>
        /// The standard tip rules run first and return false for null before any member is read.
        /// Five feedback types are then dropped at every level, so a VeryLargeError at error level
        /// is excluded as well.
        /// </summary>
        public static bool PredicateRemoveUserRejectedTipsForTargetMode(IFeedbackItem feedbackItem)
        {
            if (PredicateRemoveUserRejectedTips(feedbackItem))
            {
                return ( feedbackItem.FeedbackType != FeedbackType.ShapeCrossover
                    && feedbackItem.FeedbackType != FeedbackType.SmallErrorTip
                    && feedbackItem.FeedbackType != FeedbackType.SquareUpTip
                    && feedbackItem.FeedbackType != FeedbackType.VeryLargeError
                    && feedbackItem.FeedbackType != FeedbackType.ChangePathType);
            }
            else
                return false;
        }

        /// <summary>
        /// Returns null for a null list and also when no non-summary item survives, so callers must
        /// treat null as nothing to show. Otherwise it returns a new list and leaves the input list
        /// unchanged, although summary items are modified in place.
        /// </summary>
        public static List<IFeedbackItem> FilterFeedbackItems(this List<IFeedbackItem> feedbackItems, Func<IFeedbackItem, bool> predicate = null)
        {
            if (feedbackItems == null)
                return null;

            // 1. First filter results based on what the user has dismissed etc:
            if (predicate == null)
                predicate = (IFeedbackItem feedbackItem) => PredicateRemoveUserRejectedTips(feedbackItem);

            // ToList runs the predicate once, so the counts and the loop below all see the same
            // surviving set.
            var filteredItems = feedbackItems.Where(predicate).ToList();

            // 2. Then if there's more than 1 item, update the summary warning to indicate the count of items:
            if (filteredItems.Count > 1)
            {
                // This block only runs when at least two items survive, so a lone item keeps its
                // existing text. Every item of type Summary must be a SummaryFeedbackItem, because
                // the foreach casts each one.
                foreach (SummaryFeedbackItem summaryFeedbackItem in filteredItems.Where(x => x.FeedbackType == FeedbackType.Summary))
                {
                    // The counts leave out the summary items themselves and items at level None.
                    // They are the same for every summary item in the list.
                    int levelOneCount = filteredItems.Count(x => x.FeedbackLevel == FeedbackLevel.Error && x.FeedbackType != FeedbackType.Summary);
                    int levelTwoCount = filteredItems.Count(x => x.FeedbackLevel == FeedbackLevel.Warning && x.FeedbackType != FeedbackType.Summary);
                    int levelThreeCount = filteredItems.Count(x => x.FeedbackLevel == FeedbackLevel.Tip && x.FeedbackType != FeedbackType.Summary);

                    string summaryString = string.Empty;

                    // The separator goes between the text so far and the new part, and it is empty
                    // while the text is still empty. For example, two errors and one tip give the
                    // level-1 text for 2, then ", ", then the level-3 text for 1, with no warning
                    // part.
                    if (levelOneCount > 0)
                        summaryString = string.Join((string.IsNullOrEmpty(summaryString) ? string.Empty : ", "), summaryString, string.Format(Localisation.Warning_Level_1_Count_Format, levelOneCount));

                    if (levelTwoCount > 0)
                        summaryString = string.Join((string.IsNullOrEmpty(summaryString) ? string.Empty : ", "), summaryString, string.Format(Localisation.Warning_Level_2_Count_Format, levelTwoCount));

                    if (levelThreeCount > 0)
                        summaryString = string.Join((string.IsNullOrEmpty(summaryString) ? string.Empty : ", "), summaryString, string.Format(Localisation.Warning_Level_3_Count_Format, levelThreeCount));

                    summaryFeedbackItem.SummaryString = summaryString;
                }
            }

            // 3. Make sure we return null if there's nothing left to display apart from a summary warning.
            if (filteredItems.Any(x => x.FeedbackType != FeedbackType.Summary) == false)
                return null;

            return filteredItems;
        }

        /// <summary>
        /// Groups warnings by type (and then level). The warnings within each grouping are sorted descending level, and consolidated into a temp model (IFeedbackItem)...
        /// </summary>
        /// <param name="feedbackItems"></param>
        /// <returns></returns>
        public static List<IFeedbackItem> ConsolidateAndSort(this List<IFeedbackItem> feedbackItems)
        {
            // Null or empty input gives a new empty list, not null, unlike FilterFeedbackItems.
            if (feedbackItems == null || feedbackItems.Count == 0)
                return new List<IFeedbackItem>();

            var items = new List<IFeedbackItem>();
            var feedbackTypes = new List<FeedbackType>();

            // 1. Get a unique list of feedback types:

            foreach (var feedbackItem in feedbackItems)
            {
                // Types are kept in order of first appearance. The final sort is stable, so output
                // items with equal FeedbackLevelDetail keep this order.
                if (!feedbackTypes.Contains(feedbackItem.FeedbackType))
                {
                    feedbackTypes.Add(feedbackItem.FeedbackType);
                }
            }

            // 2. For each feedback type, group all similar ones together (then process them into a single feedback item):

            foreach (FeedbackType feedbackType in feedbackTypes)
            {
                // Each group is sorted by FeedbackLevelDetail descending, so every consolidated
                // item receives its members highest detail first.
                var matchingFeedbackItemsSorted = new List<IFeedbackItem>(feedbackItems.FindAll(item => item.FeedbackType == feedbackType).OrderByDescending(item => item.FeedbackLevelDetail));

                // A lone item of a type is kept as it is, whatever its level.
                if (matchingFeedbackItemsSorted.Count == 1)
                {
                    items.Add(matchingFeedbackItemsSorted.First());
                }
                else if (matchingFeedbackItemsSorted.Count > 1)
                {
                    // We have multiple items:

                    List<IFeedbackItem> level1Items = matchingFeedbackItemsSorted.Where(x => x.FeedbackLevel == FeedbackLevel.Warning).ToList();
                    // With two or more items of one type, the members are split into Warning,
                    // Error and Tip sublists, giving one ConsolidatedFeedbackItem per non-empty
                    // sublist; members at any other level are left out. For example, two
                    // CrashImpact errors and one CrashImpact tip give two consolidated items, the
                    // second holding only the tip.
                    if (level1Items != null && level1Items.Any())
                        items.Add(new ConsolidatedFeedbackItem(level1Items));

                    List<IFeedbackItem> level2Items = matchingFeedbackItemsSorted.Where(x => x.FeedbackLevel == FeedbackLevel.Error).ToList();
                    if (level2Items != null && level2Items.Any())
                        items.Add(new ConsolidatedFeedbackItem(level2Items));

                    List<IFeedbackItem> level3Items = matchingFeedbackItemsSorted.Where(x => x.FeedbackLevel == FeedbackLevel.Tip).ToList();
                    if (level3Items != null && level3Items.Any())
                        items.Add(new ConsolidatedFeedbackItem(level3Items));
                }
            }

            // The final order uses each output item's own FeedbackLevelDetail, as reported by the
            // consolidated items.
            return items.OrderByDescending(item => item.FeedbackLevelDetail).ToList();
        }

        /// <summary>
        /// Used to be FilterAndTranslateWarningsForLastStep
        /// Works off a list of IFeedbackItem. Uses the most recent step and returns the highest priority item for it.
        /// </summary>
        /// <param name="feedbackItems"></param>
        /// <returns></returns>
        public static IFeedbackItem FindHighestPriorityFeedbackItemForLastStep(this List<IFeedbackItem> feedbackItems)
        {
            // Null or empty input gives null. Max over the nullable Step skips nulls; if every
            // Step is null, then step is null, and null == null is true under lifted equality, so
            // all items compete. On equal FeedbackLevelDetail the stable sort returns the earliest
            // item in the list.
            if (feedbackItems == null || !feedbackItems.Any())
                return null;

            // Use the most recent step:
            int? step = feedbackItems.Max(item => item.Step);

            // item is current step and has highest level priority:
            return feedbackItems.Where(item => item.Step == step)
                .OrderByDescending(item => item.FeedbackLevelDetail)
                .FirstOrDefault();
        }

        /// <summary>
        /// The list is built on the first read and the same instance is returned afterwards, so any
        /// change a caller makes to it is seen by every later reader.
        /// </summary>
        public static List<IFeedbackHeuristic> AllFeedbackItems
        {
            get
            {
                if (_allFeedbackItems == null)
                {
                    _allFeedbackItems = new List<IFeedbackHeuristic>
                    {
                        new Try3dFeedbackHeuristic(),
                        new Warn_Setting_Out_SlopeFeedbackHeuristic(),
                    };
                }

                return _allFeedbackItems;
            }
        }

        /// <summary>
        /// Fetches the FeedbackTypeStatistics for that feedback type from the coach settings.
        /// </summary>
        /// <param name="feedbackType"></param>
        /// <returns></returns>
        private static FeedbackTypeStatistics GetFeedbackTypeStatistics(FeedbackType feedbackType)
        {
            // Reads three separate per-type values from CoachSettings on each call and packs them
            // with the type for ShouldBeShown; nothing is cached.
            int shownCount = CoachSettings.GetFeedbackShownCount(feedbackType);
            bool featureAccessed = CoachSettings.GetFeedbackFeatureAccessed(feedbackType);
            bool dismissed = CoachSettings.GetFeedbackDismissed(feedbackType);

            return new FeedbackTypeStatistics(feedbackType, shownCount, featureAccessed, dismissed);
        }
    }
}
