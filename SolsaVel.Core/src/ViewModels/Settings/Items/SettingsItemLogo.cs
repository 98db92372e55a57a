/*
 * A settings row showing an account email, a logo image path and a caller-supplied upload command.
 * The path is read from LogoPathFunc at construction and again on each ReloadData. Every LogoPath
 * assignment raises a change, even when the value is the same.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemLogo : BaseSettingsItem
    {
        public override string Key => "Logo";

        public string Email { get; private set; }

        public IMvxAsyncCommand UploadCommand { get; private set; }

        public string LogoPath
        {
            get => _logoPath;
            set
            {
                _logoPath = value;
                RaisePropertyChanged(() => LogoPath);
            }
        }

        private string _logoPath;

        public Func<string> LogoPathFunc
        {
            get => _logoPathFunc;
            set => _logoPathFunc = value;
        }

        private Func<string> _logoPathFunc;

        public SettingsItemLogo(string email, IMvxAsyncCommand uploadCommand, Func<string> logoPathFunc, bool enabled = true) : base(enabled)
        {
            Email = email;
            UploadCommand = uploadCommand;
            LogoPathFunc = logoPathFunc;
            // The function is invoked unconditionally here, so it has to be supplied; ReloadData
            // checks it for null.
            LogoPath = logoPathFunc.Invoke();
        }

        public override void ReloadData(bool recreateUI = true)
        {
            if (LogoPathFunc != null)
                LogoPath = LogoPathFunc.Invoke();
            base.ReloadData(recreateUI);
        }
    }
}
