/*
 * A settings row that shows an enum value as text and opens a selection list when tapped. The
 * current value comes from ValueFunc, together with ParamFunc's result when that delegate is set.
 * An EnumStringConverter turns the pair into Value at construction and on every ReloadData.
 * Tapping runs OpenListFunc, which calls the supplied open-list delegate with the row title and,
 * in the tabbed form, the currently selected tab.
 */
using SolsaVel.Core.Converters;
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemList : BaseSettingsItem
    {
        private readonly EnumStringConverter converter = new EnumStringConverter();

        /// <summary>
        /// The title doubles as the key that identifies this row.
        /// </summary>
        public override string Key => Title;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value, nameof(Title));
        }

        private string _title;

        public Enum SelectedTab
        {
            get => _selectedTab;
            protected set => SetProperty(ref _selectedTab, value, nameof(SelectedTab));
        }

        private Enum _selectedTab;

        public string Value
        {
            get => _value;
            protected set => SetProperty(ref _value, value, nameof(Value));
        }

        private string _value;

        public Func<Enum> ValueFunc
        {
            get => valueFunc;
            protected set => SetProperty(ref valueFunc, value);
        }

        private Func<Enum> valueFunc;

        public Func<object> ParamFunc
        {
            get => paramFunc;
            protected set => SetProperty(ref paramFunc, value);
        }

        private Func<object> paramFunc;

        public Action OpenListFunc { get; }

        public SettingsItemList(string title, Func<Enum> valueFunc, Func<string, Task> openListFunc) : base(true)
        {
            Title = title;
            ValueFunc = valueFunc;

            // Title is read when the row is tapped, not captured here, so a later title change is
            // what gets passed.
            OpenListFunc = async () => await openListFunc?.Invoke(Title);

            SelectedCommand = new MvxCommand(OpenListFunc);

            Value = ValueToString();
        }

        public SettingsItemList(string title, Enum selectedTab, Func<Enum> valueFunc, Func<object> paramFunc, Func<string, Enum, Task> openListFunc) : base(true)
        {
            Title = title;
            SelectedTab = selectedTab;
            ValueFunc = valueFunc;
            ParamFunc = paramFunc;

            // SelectedTab is read at tap time, so a tab set later through SetSelectedTab is the
            // one passed on.
            OpenListFunc = async () => await openListFunc?.Invoke(Title, SelectedTab);

            SelectedCommand = new MvxCommand(OpenListFunc);

            Value = ValueToString();
        }

        public void SetSelectedTab(Enum selectedTab)
        {
            SelectedTab = selectedTab;
        }

        public override void ReloadData(bool recreateUI = true)
        {
            base.ReloadData(recreateUI);

            Value = ValueToString();
        }

        /// <summary>
        /// Either delegate may be unset, and then null goes to the converter in that argument's
        /// place.
        /// </summary>
        public string ValueToString() => converter.Convert(ValueFunc?.Invoke(), ParamFunc?.Invoke());
    }
}
