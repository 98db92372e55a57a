/*
 * Shows a list of settings choices built from the values of an enum, optionally split into tabs
 * taken from a second enum, and closes with the chosen value as its result. ListParameters carries
 * the enum types, the selected tab and three predicates. SetupList reads them to fill TabItems
 * with tab names and Items with one row per visible value that has text under the selected tab.
 * SetSelectedTab writes a new tab back into the parameters and rebuilds the list. Each row holds
 * CloseList, so picking a row closes the screen with that row's enum value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Converters;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class ListParameters
    {
        public ListParameters(string title, Type listItemEnumType, Type tabEnumType = null, Enum selectedTab = null)
        {
            Title = title;
            ListItemEnumType = listItemEnumType;
            TabEnumType = tabEnumType;
            SelectedTab = selectedTab;
        }

        public string Title { get; }
        public Type ListItemEnumType { get; }
        public Type TabEnumType { get; }
        public Enum SelectedTab { get; set; }

        /// <summary>
        /// By default every value is shown, every value is enabled and none is greyed, so a caller
        /// sets only the predicates it needs.
        /// </summary>
        public Predicate<Enum> IsVisible { get; set; } = _ => true;
        public Predicate<Enum> IsEnabled { get; set; } = _ => true;
        public Predicate<Enum> IsGrey { get; set; } = _ => false;

        /// <summary>
        /// This is the only setter that returns the instance, so it is the one that can be chained
        /// onto the constructor call.
        /// </summary>
        public ListParameters WithIsVisible(Predicate<Enum> predicate) { IsVisible = predicate; return this; }
        public void WithIsEnabled(Predicate<Enum> predicate) => IsEnabled = predicate;
        public void WithIsGrey(Predicate<Enum> predicate) => IsGrey = predicate;
    }

    public class SettingsListViewModel : BaseViewModelReturn<ListParameters, Enum>
    {
        private BravodexObservableCollection<SettingsItemListString> _items = new BravodexObservableCollection<SettingsItemListString>();
        public BravodexObservableCollection<SettingsItemListString> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }
        private BravodexObservableCollection<string> _tabItems = new BravodexObservableCollection<string>();
        public BravodexObservableCollection<string> TabItems
        {
            get => _tabItems;
            set => SetProperty(ref _tabItems, value);
        }

        readonly EnumStringConverter _converter = new EnumStringConverter();

        public SettingsListViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override bool WaitToFullyClose => true;
        protected override bool CloseOnRestoreFromProcessDeath => true;

        public bool IsBusy => false;
        public bool HasTabs => TabItems.Any();

        public string Title => Parameter?.Title;

        public override Task Initialize()
        {
            SetupList();

            return base.Initialize();
        }

        private void SetupList()
        {
            // Without parameters, both lists stay as they are.
            if (Parameter == null) return;
            var enumValues = Enum.GetValues(Parameter.ListItemEnumType).OfType<Enum>();
            if (Parameter.TabEnumType != null)
            {
                var tabValues = Enum.GetValues(Parameter.TabEnumType).OfType<Enum>();
                TabItems.Clear();
                TabItems.AddRange(tabValues.Select(x => _converter.Convert(x, null)));
                // When no tab was passed in, the first tab value becomes the selection, so rows
                // are always converted against some tab whenever tabs exist.
                if (Parameter.SelectedTab == null)
                    Parameter.SelectedTab = tabValues.First();
            }
            Items.Clear();
            // A value is dropped when IsVisible rejects it, or when the converter gives null or
            // empty text for it under the selected tab. A tab can therefore hide values simply by
            // having no text for them.
            var newItems = enumValues.Where(x => Parameter?.IsVisible(x) == true &&
                    !string.IsNullOrEmpty(_converter.Convert(x, Parameter?.SelectedTab)))
                .Select(x => new SettingsItemListString(x, _converter.Convert(x, Parameter?.SelectedTab), Parameter.IsEnabled(x),
                    Parameter.IsGrey(x), CloseList));
            // Clear has already emptied the old collection; assigning the new one through the
            // Items setter then raises a change for the property.
            Items = new BravodexObservableCollection<SettingsItemListString>(newItems);
        }

        public int GetSelectedTabIndex()
        {
            // Without a tab enum or a selection, index 0 is returned. Otherwise IndexOf gives the
            // position in declaration order, or -1 when the selection is not among the tab values.
            if (Parameter?.TabEnumType?.IsEnum != true || Parameter?.SelectedTab == null)
                return 0;
            var tabValuesList = Enum.GetValues(Parameter.TabEnumType).OfType<Enum>().ToList();
            return tabValuesList.IndexOf(Parameter.SelectedTab);
        }

        public void SetSelectedTab(string selection)
        {
            if (Parameter == null) return;
            var tabValuesList = Enum.GetValues(Parameter.TabEnumType).OfType<Enum>().ToList();
            // The string is matched against the same converter text used to fill TabItems. When
            // nothing matches, SelectedTab becomes null, and SetupList then resets it to the first
            // tab value.
            var selectedTab = tabValuesList.Where(x => _converter.Convert(x, null) == selection).FirstOrDefault();
            Parameter.SelectedTab = selectedTab;
            SetupList();
        }

        private async Task CloseList(Enum value)
        {
            await CloseWithResult(value);
        }
    }
}
