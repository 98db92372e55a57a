using System;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Core;
using MvvmCross.ViewModels;

#if __IOS__
using MvvmCross.iOS.Views;
#endif
#if __ANDROID__
using Android.Runtime;
using MvvmCross.Droid.Support.V7.AppCompat;
#endif

using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

using SolsaVel.Core.Logging;

namespace SolsaVel.Core.ViewModels
{
    public abstract class BaseViewModelResult <TResult> : BaseViewModel, IMvxViewModelResult<TResult> where TResult : class
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }
        public TResult Result { get; set; }

        public BaseViewModelResult (IMvxNavigationService navigationService) : base(navigationService)
        {

        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && CloseCompletionSource?.Task?.IsCompleted == false && !CloseCompletionSource.Task.IsFaulted)
            {
                Logger.Singleton.Info(GetType().Name, "CloseCompletionSource Being Fired in ViewDestory");
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override async Task Close()
        {
            Logger.Singleton.Info(GetType().Name, "Closing");
            IsClosing = true;
            await NavigationService.Close(this, Result);
        }

        protected Task CloseWithResult (TResult result)
        {
            Logger.Singleton.Info(GetType().Name, $"Closing with Result {result}");
            Result = result;
            return Close();
        }
    }

    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModelResult<TResult>, IMvxViewModel<TParameter, TResult> where TResult : class
    {
        TParameter _parameter;
        public TParameter Parameter 
        {
            get => _parameter;
            set => SetProperty (ref _parameter, value);
        }

        protected virtual bool CloseOnRestoreFromProcessDeath
            => false;

        protected bool CloseOnLoad { get; private set; }

        public BaseViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public void Prepare(TParameter parameter)
        {
            Logger.Singleton.Info(GetType().Name, $"Preparing with {parameter}");
            Parameter = parameter;
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            if (CloseOnRestoreFromProcessDeath)
            {
                var closeStr = state.Data["close"];
                if (!string.IsNullOrEmpty(closeStr) &&
                    bool.TryParse(closeStr, out var close) &&
                    close)
                    CloseOnLoad = true;
            }
            else
            {
                var param = state.Data["Parameter"];
                if (!string.IsNullOrEmpty(param))
                    Parameter = Newtonsoft.Json.JsonConvert.DeserializeObject<TParameter>(param);
            }
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);

            if (CloseOnRestoreFromProcessDeath)
                bundle.Data["close"] = bool.TrueString;
            else
                bundle.Data["Parameter"] = Newtonsoft.Json.JsonConvert.SerializeObject(Parameter);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (CloseOnLoad)
                Task.Run(async () =>
                {
                    await CloseCommand?.ExecuteAsync ();
                });
        }
    }
}
