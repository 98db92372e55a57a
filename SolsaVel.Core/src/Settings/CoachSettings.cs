/*
 * Keeps coaching-tip state in a preferences service that is resolved lazily from the MvvmCross IoC
 * container. The global ShowTips flag goes through SettingsExtensions with a nullable backing
 * field. Per-FeedbackType counters, accessed flags and dismissed flags are read and written
 * directly under keys made of a prefix plus the enum member name. MigrateCoachSettings copies the
 * old ShowTip* preferences into the dismissed keys once, and the legacy ShowTip* properties then
 * present each dismissed flag inverted.
 */
using System.Diagnostics.CodeAnalysis;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.Settings;

public static class CoachSettings
{
    private static IPreferencesService? _preferencesService;
    /// <summary>
    /// Resolved on first use and kept once non-null, so the IoC container must be set up before any
    /// member that touches Preferences is called.
    /// </summary>
    private static IPreferencesService? Preferences => _preferencesService ??= MvvmCross.Mvx.IoCProvider.Resolve<IPreferencesService>();

    private static bool _showTipsDefault = true;
    private static bool? _showTips;
    public static bool ShowTips
    {
        // The backing field is passed by ref with the key "ShowTips" and a default of true.
        // Because the key comes from nameof, renaming the property changes which stored value it
        // reads.
        get => SettingsExtensions.GetPreference(ref _showTips, nameof(ShowTips), _showTipsDefault);
        set
        {
            SettingsExtensions.SetPreference(ref _showTips, nameof(ShowTips), value);
        }
    }
    
    public static int GetFeedbackShownCount(FeedbackType feedbackType)
    {
        // The key is the prefix plus the enum name, so SmallErrorTip gives
        // "FeedbackCountSmallErrorTip"; renaming an enum member orphans its stored value. An unset
        // key reads as 0.
        string key = $"FeedbackCount{feedbackType}";
        int count = Preferences.Get(key, 0);
        return count;
    }
    
    public static void IncrementFeedbackShownCount(FeedbackType feedbackType)
    {
        string key = $"FeedbackCount{feedbackType}";
        // Read, add one, write back: an absent key goes from 0 to 1, and a stored 2 becomes 3.
        int count = Preferences.Get(key, 0);
        count = count + 1;
        Preferences.Set(key, count);
    }

    public static bool GetFeedbackFeatureAccessed(FeedbackType feedbackType)
    {
        string key = $"FeedbackFeature{feedbackType}";
        bool accessed = Preferences.Get(key, false);
        return accessed;
    }
    
    public static void SetFeedbackFeatureAccessed(FeedbackType feedbackType, bool accessed)
    {
        Logger.Singleton.Info(nameof(CoachSettings), $"Setting {feedbackType} accessed to {accessed}");
        string key = $"FeedbackFeature{feedbackType}";
        Preferences.Set(key, accessed);
    }
    
    public static bool GetFeedbackDismissed(FeedbackType feedbackType)
    {
        // Defaults to false, so a tip never stored as dismissed counts as shown; the legacy
        // ShowTip* getters depend on this.
        string key = $"FeedbackDismissed{feedbackType}";
        bool dismissed = Preferences.Get(key, false);
        return dismissed;
    }

    public static void SetFeedbackDismissed(FeedbackType feedbackType, bool value)
    {
        Logger.Singleton.Info(nameof(CoachSettings), $"Setting {feedbackType} dismissed to {value}");
        string key = $"FeedbackDismissed{feedbackType}";
        Preferences.Set(key, value);
    }

    private static bool? _tipSettingsMigrated;
    public static bool TipSettingsMigrated
    {
        get => SettingsExtensions.GetPreference(ref _tipSettingsMigrated, nameof(TipSettingsMigrated), false);
        set => SettingsExtensions.SetPreference(ref _tipSettingsMigrated, nameof(TipSettingsMigrated), value);
    }

    public static void MigrateCoachSettings()
    {
        // The flag is set only after all six writes, so an exception part way through leaves it
        // false and the whole copy repeats on the next call.
        if (!TipSettingsMigrated)
        {
            Logger.Singleton.Info(nameof(CoachSettings), "Migrating coach settings...");
                // Each old key defaults to true and is inverted. A stored ShowTipRotate of false
                // writes FeedbackDismissedRotationTooFast = true, and an absent old key writes
                // false.
                SetFeedbackDismissed(FeedbackType.ReqSupportTip, !Preferences.Get("ShowTipSupport", true));
                SetFeedbackDismissed(FeedbackType.SmallErrorTip, !Preferences.Get("ShowTipSmallError", true));
                SetFeedbackDismissed(FeedbackType.RotationTooFast, !Preferences.Get("ShowTipRotate", true));
                SetFeedbackDismissed(FeedbackType.VeryLargeError, !Preferences.Get("ShowTipVeryLargeError", true));
                SetFeedbackDismissed(FeedbackType.StartFinishSamePointAutoJoin, !Preferences.Get("ShowTipIncAccuracy", true));
                SetFeedbackDismissed(FeedbackType.ChangePathType, !Preferences.Get("ShowTipChangePathType", true));
                TipSettingsMigrated = true;
                Logger.Singleton.Info(nameof(CoachSettings), "Coach settings migrated.");
        }
    }
    
    //legacy settings
    public static bool ShowTipSupport
    {
        // An inverted view over the dismissed key: setting ShowTipSupport to false writes
        // FeedbackDismissedReqSupportTip = true and logs the change.
        get => !GetFeedbackDismissed(FeedbackType.ReqSupportTip);
        set => SetFeedbackDismissed(FeedbackType.ReqSupportTip, !value);
    }
    
    public static bool ShowTipSmallError
    {
        get => !GetFeedbackDismissed(FeedbackType.SmallErrorTip);
        set => SetFeedbackDismissed(FeedbackType.SmallErrorTip, !value);
    }
    
    public static bool ShowTipRotate
    {
        get => !GetFeedbackDismissed(FeedbackType.RotationTooFast);
        set => SetFeedbackDismissed(FeedbackType.RotationTooFast, !value);
    }
    
    public static bool ShowTipVeryLargeError
    {
        get => !GetFeedbackDismissed(FeedbackType.VeryLargeError);
        set => SetFeedbackDismissed(FeedbackType.VeryLargeError, !value);
    }
    public static bool ShowTipIncAccuracy
    {
        get => !GetFeedbackDismissed(FeedbackType.StartFinishSamePointAutoJoin);
        set => SetFeedbackDismissed(FeedbackType.StartFinishSamePointAutoJoin, !value);
    }
    
    public static bool ShowTipChangePathType
    {
        get => !GetFeedbackDismissed(FeedbackType.ChangePathType);
        set => SetFeedbackDismissed(FeedbackType.ChangePathType, !value);
    }

    public static bool ShowTipSquareUp
    {
        // SquareUpTip has no old key copied in MigrateCoachSettings, so it reads as shown until
        // something dismisses it.
        get => !GetFeedbackDismissed(FeedbackType.SquareUpTip);
        set => SetFeedbackDismissed(FeedbackType.SquareUpTip, !value);
    }
}
