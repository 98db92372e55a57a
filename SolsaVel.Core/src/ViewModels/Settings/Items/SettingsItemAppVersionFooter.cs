using SolsaVel.Core.Services;
using MvvmCross;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemAppVersionFooter: BaseSettingsItem
    {
        private string? _versionText;
        public string? VersionText
        {
            get => _versionText;
            set => SetProperty(ref _versionText, value);
        }

        private string? _copyrightText;
        public string? CopyrightText
        {
            get => _copyrightText;
            set => SetProperty(ref _copyrightText, value);
        }

        private string? _patentText;
        public string? PatentText
        {
            get => _patentText;
            set => SetProperty(ref _patentText, value);
        }

        public override string Key => $"{VersionText}_{CopyrightText}_{PatentText}";

        public SettingsItemAppVersionFooter(bool enabled = true) : base(enabled)
        {
            // The version service is resolved from the IoC container at construction, so it must
            // already be registered when this row is built.
            var appVersionService = Mvx.IoCProvider.Resolve<IAppVersionService>();
            VersionText = string.Format(Strings.Localisation.Settings_Version_Format, appVersionService.GetVersionString());
            CopyrightText = Strings.Localisation.About_Copyright1;
        }
    }
}
