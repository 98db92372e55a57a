/*
 * Records which tutorials have been seen, checks elements for display, and can reset, dismiss or
 * skip tutorials.
 */
using SolsaVel.Core.Services.Models.Tutorial;

namespace SolsaVel.Core.Services
{
    public interface ITutorialService
    {
        bool IsActive { get; }

        bool HasSeenTutorial(string key);

        void CheckElements(params TutorialElementBase[] elements);

        void ResetAll();

        void Dismiss();

        void SkipTutorials();
    }
}
