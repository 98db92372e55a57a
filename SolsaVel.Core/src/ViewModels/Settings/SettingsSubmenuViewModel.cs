/*
 * Shows a titled submenu whose rows are supplied ready-made by the caller in SubmenuParameters.
 * Initialize adds those row objects to Settings once, and nothing in this class changes the list
 * afterwards.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class SubmenuParameters
    {
        public SubmenuParameters(string title, List<BaseSettingsItem> submenuItems)
        {
            Title = title;
            SubmenuItems = submenuItems;
        }

        public string Title { get; }
        public List<BaseSettingsItem> SubmenuItems { get; }
    }

    public class SettingsSubmenuViewModel : BaseViewModel<SubmenuParameters>
    {
        private BravodexObservableCollection<BaseSettingsItem> _settings = new BravodexObservableCollection<BaseSettingsItem>();
        public BravodexObservableCollection<BaseSettingsItem> Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        protected override bool CloseOnRestoreFromProcessDeath => true;

        public bool IsBusy => false;

        public string Title => Parameter?.Title;

        public SettingsSubmenuViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override Task Initialize()
        {
            // A null or empty list leaves Settings empty. Otherwise the caller's item objects
            // themselves are added in their given order, not rebuilt.
            if (Parameter?.SubmenuItems?.Count > 0)
                Settings.AddRange(Parameter.SubmenuItems);
            return base.Initialize();
        }
    }
}
