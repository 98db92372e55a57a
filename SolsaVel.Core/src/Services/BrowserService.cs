using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Opens links in the system browser. The help addresses are localised strings.
    /// </summary>
    public class BrowserService : IBrowserService
    {
        public static string AddDepthHelpUrl => Localisation.Url_Add_Depth_Help;
        public static string BravodexOneUrl => Localisation.Url_Bravodex_One;
        public static string ClosedShapeErrorHelpUrl => Localisation.Url_Help_Rate_Measurement;
        public static string CutAndFillHelpUrl => Localisation.Url_Cut_And_Fill_Help;
        public static string EditHelpUrl => Localisation.Url_Help_Edit;
        public static string ExampleLayoutCSVFileUrl => Localisation.Url_Example_Layout_CSV;
        public static string ExportNoSubscriptionHelpUrl => Localisation.Url_Help_Export_No_Subscription;
        public static string ExportWithSubscriptionHelpUrl => Localisation.Url_Help_Export_With_Subscription;
        public static string FileHelpUrl => Localisation.Url_Help_File;
        public static string GeneralHelpUrl => Localisation.Url_Help_General;
        public static string HelpCenterUrl => Localisation.Url_Help_Center;
        public static string IntegrationsUrl => Localisation.Url_Integrations;
        public static string InterpZHelpUrl => Localisation.Url_Interp_Z_Help;
        public static string LayersCalculatorHelpUrl => Localisation.Url_Layers_Calculator_Help;
        public static string LayersHelpUrl => Localisation.Url_Help_Layers;
        public static string LayoutModeAboutUrl => Localisation.Url_Layout_Mode_About;
        public static string LayoutModeDisabledDialogUrl => Localisation.Url_Layout_Mode_Disabled;
        public static string MeasurementTypeHelpUrl => Localisation.Start_Measurement_Options_Help_Url;
        public static string PathsHelpUrl => Localisation.Url_Help_Paths;
        public static string PrivacyPolicyUrl => Localisation.Url_Privacy_Policy;
        public static string TimerBarLearnMoreUrl => Localisation.Url_Timer_Bar_Learn_More;
        public static string TurnOnMethodHelpUrl => Localisation.Turn_On_Method_Link_URL;
        public static string TutorialUrl => Localisation.Url_Help_Tutorial;
        public static string UserGuideUrl => Localisation.Url_User_Guide;
        public static string ViewHelpUrl => Localisation.Url_Help_View;
        public static string WhatsNewUrl => Localisation.Url_Whats_New;

        public async Task OpenBrowser(string url)
        {
            if (string.IsNullOrEmpty(url) || !await Browser.OpenAsync(url))
                Logger.Singleton.Warn(nameof(BrowserService), $"Could not open '{url}'");
        }
    }
}
