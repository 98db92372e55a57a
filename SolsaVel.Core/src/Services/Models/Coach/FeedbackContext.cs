namespace SolsaVel.Core.Services.Models.Coach
{
    /// <summary>
    /// Provides the context in which we should interpret feedback, e.g. slow movement during InProgress might indicate measurement failure, while at rest may be normal
    /// </summary>
    public enum FeedbackContext
    {
        /// <summary>
        /// None is zero, so an unset context reads as None.
        /// </summary>
        None,
        InProgress,
        Editing,
        TargetMode
    }
}
