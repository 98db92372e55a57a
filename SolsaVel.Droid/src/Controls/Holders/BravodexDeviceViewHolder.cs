// A found device in a device list: shows its name; tapping it marks it selected and hands it to the select command.
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;
using SolsaVel.Droid.Controls.Adapters.ViewHolders;

namespace SolsaVel.Droid.Controls.Holders
{
    public class BravodexDeviceViewHolder : BaseBravodexDeviceViewHolder
    {
        public BravodexDeviceViewHolder(View itemView, IMvxAndroidBindingContext context, ICommand selectCommand) : base(itemView, context)
        {
            var name = itemView.FindViewById<TextView>(Resource.Id.name);
            itemView.Click += (s, e) =>
            {
                IsSelected = true;
                selectCommand?.Execute(DataContext as BravodexBleDevice);
            };
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<BravodexDeviceViewHolder, BravodexBleDevice>();
                set.Bind(name).For(v => v.Text).To(device => device.DisplayName);
                set.Apply();
            });
        }
    }
}
