using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;

namespace SolsaVel.Core.Factories
{
    public interface ISettingsFactory
    {
        /// <summary>
        /// Commands are MvvmCross IMvxAsyncCommand. isEnabled defaults to true.
        /// </summary>
        SettingsItemIconCommand CreateIconCommand(SettingsIcon icon, string title, string substitle, IMvxAsyncCommand command, bool isEnabled = true);
        SettingsItemCommand CreateCommand(string title, string substitle, IMvxAsyncCommand command, bool isEnabled = true);

        BaseSettingsItem CreateSeparator();
    }
}
