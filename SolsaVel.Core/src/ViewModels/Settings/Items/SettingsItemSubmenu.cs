/*
 * A settings row that shows a title and a value text and opens a submenu of child items when
 * tapped. The tap hands the title and the child list to the supplied open function inside a
 * SubmenuParameters. ReloadData reloads every child before it refreshes the row's own value from
 * ValueFunc.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemSubmenu : BaseSettingsItem
    {
        public override string Key => Title;

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value, nameof(Title));
        }

        private string _title;

        public string Value
        {
            get => _value;
            private set => SetProperty(ref _value, value, nameof(Value));
        }

        private string _value;

        public Func<string> ValueFunc
        {
            get => valueFunc;
            private set => SetProperty(ref valueFunc, value);
        }

        private Func<string> valueFunc;
        private readonly List<BaseSettingsItem> _menuItems;

        public SettingsItemSubmenu(string title, Func<string> valueFunc, Func<SubmenuParameters, Task> openSubmenuFunc, bool enabled = true, List<BaseSettingsItem> menuItems = null) : base(true)
        {
            Title = title;
            Enabled = enabled;
            ValueFunc = valueFunc;
            _menuItems = menuItems;

            // The command captures the constructor's title and list, not later property values.
            SelectedCommand = new MvxAsyncCommand(() => openSubmenuFunc?.Invoke(new SubmenuParameters(title, menuItems)));

            Value = valueFunc?.Invoke();
        }

        public override void ReloadData(bool recreateUI = true)
        {
            base.ReloadData(recreateUI);
            if (_menuItems != null)
            {
                foreach (var item in _menuItems)
                {
                    item.ReloadData(recreateUI);
                }
            }
            // A null ValueFunc leaves Value null after each reload.
            Value = ValueFunc?.Invoke();
        }
    }
}
