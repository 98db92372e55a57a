using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Describes an <see cref="ISkiaRenderer"/> that has the ability to render warnings of type <see cref="IFeedbackItem"/> on the canvas.
    /// </summary>
    public interface ISkiaCoachableRenderer
    {
        bool ShouldShowWarnings { get; set; }
        /// <summary>
        /// current is nullable, so a warning list can be set with no current item.
        /// </summary>
        void SetWarnings(List<IFeedbackItem> warnings, IFeedbackItem? current);
    }
}
