/*
 * Loads the software licences page from an HTML file embedded in the assembly and rewrites its
 * body tag so the colours match light or dark mode. Loading runs in the background from Initialize
 * and clears Loading when it ends. Each appearance change repeats the colour rewrite on the HTML
 * already loaded.
 */
using System.Threading.Tasks;
using MvvmCross.Navigation;
using SolsaVel.Core.Logging;
using System.IO;
using System.Reflection;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class SoftwareLicensesViewModel : BaseViewModel
    {
        public string HTML
        {
            get => _html;
            set => SetProperty(ref _html, value);
        }


        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        /// <summary>
        /// Holds the exact body tag currently in the text. It starts as the tag expected in the
        /// embedded file and is replaced after each rewrite, so the next rewrite can find it.
        /// </summary>
        string _currentThemeingString = "<body style=\"background-color:white;color:black;\">";
        const string DarkBackground = "141218";
        const string LightBackground = "FFFFFF";
        const string DarkForeground = "white";
        const string LightForeground = "black";

        string _html;
        bool _loading = true;

        public SoftwareLicensesViewModel(IMvxNavigationService navigationService) : base(navigationService) {
        }
        public override Task Initialize()
        {
            // Initialize does not wait for this task, so the screen starts with Loading true and
            // HTML null.
            Task.Run(async () => {
                await LoadHtml();
            });
            return base.Initialize();
        }
        async Task LoadHtml()
        {
            try
            {
                string text = string.Empty;
                // Load html from embedded file
                var assembly = typeof(SoftwareLicensesViewModel).GetTypeInfo().Assembly;
                // A missing resource gives a null stream, which makes the StreamReader constructor
                // throw. The exception is logged, HTML stays null and Loading still becomes false.
                var resource = assembly.GetManifestResourceStream("SolsaVel.Core.Assets.software_licenses.html");
                using (var reader = new StreamReader(resource))
                {
                    text = await reader.ReadToEndAsync();
                }
                HTML = await UpdateHTMLForTheming(text);
            }
            catch (System.Exception exception)
            {
                Logger.Singleton.LogException(exception);
            }
            Loading = false;
        }


        public override async void ViewAppearanceChanged()
        {
            base.ViewAppearanceChanged();
            // There is nothing to rewrite before loading finishes or after it has failed.
            if (HTML == null)
                return;
            HTML = await UpdateHTMLForTheming(HTML);
        }
        async Task<string> UpdateHTMLForTheming(string text)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Background
                var colour = (DarkModeService?.IsDarkMode ?? false) ? DarkBackground : LightBackground;
                // A missing DarkModeService counts as light mode.
                var colourForeground = (DarkModeService?.IsDarkMode ?? false) ? DarkForeground : LightForeground;

                var targetString = $"<body style=\"background-color:#{colour};color:{colourForeground};\">";

                // Worked case: in light mode, the first pass replaces the starting tag, whose
                // background is written as white, with one that uses #FFFFFF. Every later pass
                // then looks for that new tag.
                text = text.Replace(_currentThemeingString, targetString);
                _currentThemeingString = targetString;
            });

            return text;
        }
    }
}
