/*
 * Provides the shared base for settings screens. A derived view model supplies its rows through
 * GenerateSettings, and Initialize appends them to the Settings collection. ReloadSettings then
 * asks each existing row to refresh its data after a change. The class also holds the busy and
 * title properties, plus the yes/no and show/hide option arrays with helpers that map booleans to
 * their labels and indexes. The non-generic class fixes the parameter type to object, for screens
 * that take no navigation parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.Controls;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Strings;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.Settings;

public abstract class BaseSettingsViewModel : BaseSettingsViewModel<object>
{
    protected BaseSettingsViewModel(IMvxNavigationService navigationService)
        : base(navigationService)
    {
    }
}

public abstract class BaseSettingsViewModel<T> : BaseViewModel<T>
{
    private bool _isBusy = false;
    public bool IsBusy
    {
        get => _isBusy;
        // OnIsBusyUpdated runs on every set, even when the value is unchanged, because
        // SetProperty's result is not checked.
        set
        {
            SetProperty(ref _isBusy, value);

            OnIsBusyUpdated();
        }
    }

    private string _title;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private BravodexObservableCollection<BaseSettingsItem> _settings = new BravodexObservableCollection<BaseSettingsItem>();

    public BravodexObservableCollection<BaseSettingsItem> Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

	/// <summary>
	/// Order matters: index 0 is Yes and 1 is No, which matches GetYesNoIndex and the analytics
	/// toggle handler.
	/// </summary>
	protected readonly string[] _yesNoOptions =
	[
		Localisation.Common_Yes,
		Localisation.Common_No,
	];

	protected readonly string[] _showHideOptions =
	[
		Localisation.Common_Show,
		Localisation.Common_Hide,
	];

	public BaseSettingsViewModel(IMvxNavigationService navigationService)
        : base(navigationService)
    {
    }

    protected virtual void OnIsBusyUpdated()
    {
    }

    /// <summary>
    /// Rows are appended rather than replaced, so a second call would duplicate them. To rebuild
    /// the list, clear Settings first.
    /// </summary>
    public override Task Initialize()
    {
        Settings.AddRange(GenerateSettings());

        return base.Initialize();
    }

    /// <summary>
    /// recreateOptions is passed unchanged to every row.
    /// </summary>
    protected void ReloadSettings(bool recreateOptions = true)
    {
        foreach (var setting in Settings)
            setting.ReloadData(recreateOptions);
    }

    protected string GetYesNoString(bool value) => value ? Localisation.Common_Yes : Localisation.Common_No;

    protected string GetShowHideString(bool value) => value ? Localisation.Common_Show : Localisation.Common_Hide;

    protected int GetYesNoIndex(bool value) => value ? 0 : 1;

    protected abstract List<BaseSettingsItem> GenerateSettings();

    /// <summary>
    /// Submenu rows call this to open the shared submenu screen with their parameters. Derived
    /// classes may override it.
    /// </summary>
    protected virtual Task OpenSubmenuFunction(SubmenuParameters parameters)
    {
        return NavigationService.Navigate<SettingsSubmenuViewModel, SubmenuParameters>(parameters);
    }
}
