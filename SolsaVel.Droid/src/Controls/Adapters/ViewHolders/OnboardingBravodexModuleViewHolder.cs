// A nearby device in the onboarding list: shows the device's name; tapping it registers that device.
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.ViewModels.OnBoarding;

namespace SolsaVel.Droid.Controls.Adapters.ViewHolders
{
    public class OnboardingBravodexModuleViewHolder : BaseBravodexDeviceViewHolder
    {
        public OnboardingBravodexModuleViewHolder(View itemView, IMvxAndroidBindingContext context, OnBoardingConnectDeviceViewModel viewModel) : base(itemView, context)
        {
            var name = itemView.FindViewById<TextView>(Resource.Id.name);
            itemView.Click += (s, e) => viewModel.RegisterDeviceCommand.Execute(DataContext as IDevice);
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<OnboardingBravodexModuleViewHolder, IDevice>();
                set.Bind(name).For(v => v.Text).To(device => device.Name);
                set.Apply();
            });
        }
    }
}
