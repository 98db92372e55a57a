/*
 * A settings row holding subtitle text. Its key is the text with "Subtitle_" in front, for example
 * "Subtitle_Units", so each distinct subtitle gets its own key.
 */
namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemSubtitle : BaseSettingsItem
    {
        public override string Key => "Subtitle_" + Subtitle;

        public string Subtitle
        {
            get => _subtitle;
            protected set => SetProperty(ref _subtitle, value, nameof(Subtitle));
        }

        private string _subtitle;

        public SettingsItemSubtitle(string subtitle) : base(true)
        {
            Subtitle = subtitle;
        }
    }
}
