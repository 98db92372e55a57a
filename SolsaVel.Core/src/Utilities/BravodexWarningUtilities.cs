/*
 * Decides which coaching warnings to show and fills in the text of summary entries. FilterWarnings
 * drops tips through ShowTip, which reads the CoachSettings switches, then gives every Summary
 * warning a comma-separated count of the remaining errors, warnings and tips. HasVisibleTip uses
 * the same ShowTip rules to tell whether any non-summary tip would appear.
 */
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using BravaFen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVel.Core.Utilities
{
    public static class BravodexWarningUtilities
    {
        public static List<BravodexWarning> FilterWarnings(List<BravodexWarning> warnings,bool inProgress=false)
        {
            // A null list passes through as null.
            if (warnings == null) { return null; }
            var filtered = warnings.Where(x=>ShowTip(x,inProgress)).ToList();
            // With one or zero entries left there is nothing for a summary to count.
            if (filtered.Count > 1)
            {
                foreach (var sw in filtered.Where(x=> x.WarningType == BravodexWarning.BravodexWarningType.Summary))
                {
                    // Counts skip Summary entries and are the same on each pass, so every summary
                    // gets the same text.
                    var errorCount = filtered.Count(x => x.Level == BravodexWarning.WarningLevel.Error && x.WarningType!=BravodexWarning.BravodexWarningType.Summary);
                    var warnCount = filtered.Count(x => x.Level == BravodexWarning.WarningLevel.Warning && x.WarningType != BravodexWarning.BravodexWarningType.Summary);
                    var tipCount = filtered.Count(x => x.Level == BravodexWarning.WarningLevel.Tip && x.WarningType != BravodexWarning.BravodexWarningType.Summary);
                    var summaryString = String.Empty;
                    if (errorCount > 0)
                    {
                        // The separator is empty only while summaryString is still empty, so the
                        // first part is joined with nothing; for example, 2 errors and 1 tip give
                        // the error text, a comma and space, then the tip text.
                        summaryString = String.Join(String.IsNullOrEmpty(summaryString) ? String.Empty : ", ", summaryString, String.Format(Localisation.Warning_Level_1_Count_Format, errorCount));
                    }
                    if (warnCount > 0)
                    {
                        summaryString = String.Join(String.IsNullOrEmpty(summaryString) ? String.Empty : ", ", summaryString, String.Format(Localisation.Warning_Level_2_Count_Format, warnCount));
                    }
                    if (tipCount > 0)
                    {
                        summaryString = String.Join(String.IsNullOrEmpty(summaryString) ? String.Empty : ", ", summaryString, String.Format(Localisation.Warning_Level_3_Count_Format, tipCount));
                    }
                    sw.SummaryString = summaryString;
                }
            }
            // Returns null when only Summary entries survived, so callers get either null or a
            // list holding at least one real warning.
            return filtered.Any(x=> x.WarningType != BravodexWarning.BravodexWarningType.Summary) ? filtered : null;
        }

        public static bool ShowTip(BravodexWarning tip, bool inProgress=false)
        {
            // Errors and warnings are never hidden; only tips go through the settings below.
            if (tip.Level != BravodexWarning.WarningLevel.Tip) { return true; }
            if (!CoachSettings.ShowTips) { return false; }
            // While in progress only ChangePathType tips can show, and then only if their own
            // setting allows.
            if (inProgress && tip.WarningType != BravodexWarning.BravodexWarningType.ChangePathType) { return false; }
            switch (tip.WarningType)
            {
                case BravodexWarning.BravodexWarningType.ReqSupportTip:
                    return CoachSettings.ShowTipSupport;
                case BravodexWarning.BravodexWarningType.SmallErrorTip:
                    return CoachSettings.ShowTipSmallError;
                case BravodexWarning.BravodexWarningType.SquareUpTip:
                    return CoachSettings.ShowTipSquareUp;
                case BravodexWarning.BravodexWarningType.RotationTooFast:
                    return CoachSettings.ShowTipRotate;
                case BravodexWarning.BravodexWarningType.VeryLargeError:
                    return CoachSettings.ShowTipVeryLargeError;
                case BravodexWarning.BravodexWarningType.ChangePathType:
                    return CoachSettings.ShowTipChangePathType;
                // Tip types with no switch of their own follow only the global ShowTips setting.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Passes inProgress as false; unlike FilterWarnings it does not accept a null list, since
        /// Any throws on null.
        /// </summary>
        public static bool HasVisibleTip(List<BravodexWarning> warnings) => warnings.Any(x => x.WarningType != BravodexWarning.BravodexWarningType.Summary && x.Level == BravodexWarning.WarningLevel.Tip && ShowTip(x));
    }
}
