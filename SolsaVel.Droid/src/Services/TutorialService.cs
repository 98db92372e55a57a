// The head's tutorial tooltips: CheckElements shows the first unseen element on screen (by priority); dismissing it marks it
// seen. Seen tutorials, and whether they were skipped, are kept in the settings.
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Tutorial;

namespace SolsaVel.Droid.Services
{
    public class TutorialService : ITutorialService
    {
        const string SeenKey = "TutorialsSeen", SkippedKey = "TutorialsSkipped";
        readonly IPreferencesService _preferences;

        public TutorialService(IPreferencesService preferences) => _preferences = preferences;

        public TutorialElementBase Current { get; private set; }
        public bool IsActive => Current != null;

        List<string> Seen => _preferences.Get(SeenKey, new List<string>());

        public bool HasSeenTutorial(string key) => _preferences.Get(SkippedKey, false) || Seen.Contains(key);

        public void CheckElements(params TutorialElementBase[] elements)
        {
            if (!IsActive) Current = elements.Where(e => !HasSeenTutorial(e.Id) && e.IsVisible()).OrderBy(e => e.Priority).FirstOrDefault();
        }

        public void Dismiss()
        {
            if (Current is not { } element) return;
            Current = null;
            _preferences.Set(SeenKey, Seen.Append(element.Id).ToList());
            element.Dismiss();
        }

        public void ResetAll()
        {
            Current = null;
            _preferences.Remove(SeenKey);
            _preferences.Remove(SkippedKey);
        }

        public void SkipTutorials()
        {
            Current = null;
            _preferences.Set(SkippedKey, true);
        }
    }
}
