// The device list of the register-device screen: lists the devices its view model finds (the view model is the data
// context of the binding context the screen shares) and hands a tapped one to its DeviceSelectedCommand.
using Android.Content;
using Android.Views;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Droid.Controls.Holders;

namespace SolsaVel.Droid.Controls.Adapters
{
    public class BravodexDeviceAdapter : MvxRecyclerAdapter
    {
        readonly Context _context;
        RegisterBravodexDeviceViewModel_NewOnBoarding _viewModel;

        public BravodexDeviceAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _context = context;
            bindingContext.DataContextChanged += (s, e) => Follow(bindingContext.DataContext);
            Follow(bindingContext.DataContext);
        }

        void Follow(object dataContext)
        {
            _viewModel = dataContext as RegisterBravodexDeviceViewModel_NewOnBoarding;
            ItemsSource = _viewModel?.Devices;
        }

        public override int GetItemViewType(int position) => Resource.Layout.vbravodexdevice;

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(_context, BindingContext.LayoutInflaterHolder);
            return new BravodexDeviceViewHolder(itemBindingContext.BindingInflate(viewType, parent, false), itemBindingContext, _viewModel?.DeviceSelectedCommand);
        }
    }
}
