// Written from its caller (SupportSettingsService): the tutorial tooltip keys, named as their Localisation titles (Tutorial_Tooltip_Title_<key>).
namespace SolsaVel.Core.Services.Models.Tutorial
{
    public static class TutorialConstants
    {
        public static string[] AllKeys() => new[]
        {
            "StartButton", "Settings", "Help", "Paths", "ChangePath", "ShowArea", "ProjectionMode", "AnglesMode", "ArcCircleMode",
            "LayersButton", "CurrentLayer", "SelectedElement", "IgnorePoint", "CritiqueBanner", "TipSmallErrorId", "TipSquareUpId", "TipSupportId"
        };
    }
}
