namespace SolsaVel.Core.Services.Models.Coach
{
    /// <summary>
    /// The recommended action for the user to take in response to the Feedback, e.g. open the ribbon to the paths tab to fix low quality
    /// </summary>
    public enum FeedbackAction
    {
        /// <summary>
        /// None is zero and marks that no follow-up action applies.
        /// </summary>
        None,
        OpenRibbonToPaths,
        Try3d,
        SettingOutSlope
    }
}
