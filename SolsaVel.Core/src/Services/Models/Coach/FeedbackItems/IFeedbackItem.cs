
namespace SolsaVel.Core.Services.Models.Coach.FeedbackItems
{
    /// <summary>
    /// No member has a setter. ShouldBeShown is a predicate over FeedbackTypeStatistics, so whether
    /// an item is shown can depend on earlier showings without changing the item.
    /// </summary>
    public interface IFeedbackItem
    {
        /// <summary>
        /// Ranking uses FeedbackLevel first and then FeedbackLevelDetail within it. Step, PointId
        /// and MeasurementId are nullable, so null means the item is not tied to a step, corner or
        /// measurement.
        /// </summary>
        FeedbackContext FeedbackContext { get; }
        FeedbackType FeedbackType { get; }
        FeedbackLevel FeedbackLevel { get; }
        FeedbackPeriod FeedbackPeriod { get; }
        /// <summary>
        /// None is this enum's zero value and suggests no follow-up action.
        /// </summary>
        FeedbackAction FeedbackAction { get; }

        /// <summary>
        /// Each measurement has a uniqueid, useful when filtering feedback for a measurement
        /// that indicates measurement tests will add/changes/edit suggestions in FeedbackSummaryStateMachine
        /// </summary>
        Guid? MeasurementId { get; }

        /// <summary>
        /// If this feedback item relates to a particular step, set this.
        /// It powers the UI for showing feedback item marks for each step
        /// </summary>
        int? Step { get; }

        /// <summary>
        /// If this feedback item relates to a particular PointId, set this.
        /// It powers the UI for showing feedback item marks for each corner
        /// </summary>
        int? PointId { get; }

        /// <summary>
        /// Used to sort feedback within a given FeedbackLevel, and filter out less important feedback if there is a lot in a measurement
        /// The higher this number, the higher the significance ranking of this item, where 'more important' FeedbackLevel items are relative to the items metrics.
        /// </summary>
        int FeedbackLevelDetail { get; }

        /// <summary>
        /// The smart string the overview will use for feedback summary
        /// </summary>
        string SummaryString { get; }

        /// <summary>
        /// Whether to show the title string along with the SummaryString on the feedback summary overview
        /// </summary>
        bool ShowTitleInOverview { get; }

        /// <summary>
        /// Returns whether the coach should autoexpand because of this feedback item type
        /// Typically, certain FeedbackTypes will open a coach UI we need the user to act on
        /// e.g. low quality - open paths tab so they can remeasure
        /// It's sort of a shortcut that can bypass the global coach-yapper-suppression rule e.g. only autoexpand once training has been shown
        /// </summary>
        bool AutoExpand { get; }

        /// <summary>
        /// Banner feedback items are special, in that the hotspot is removed if the user interacts with it in some way
        /// It's only for the banner coach use case - other feedback items have fixed hotspots that stay for the duration
        /// </summary>
        bool CollapseBannerOnInteraction { get; }

        /// <summary>
        /// Whether to show this IFeedbackItem based on the user behaviour, e.g. we may show tips once, or only a certain number
        /// of times.
        /// </summary>
        Predicate<FeedbackTypeStatistics> ShouldBeShown { get; }
    }
}
