/*
 * A settings row with no content of its own, keyed by the fixed string "Separator".
 */
namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemSeparator : BaseSettingsItem
    {
        public override string Key => "Separator";

        public SettingsItemSeparator() : base(true)
        {

        }
    }
}
