/*
 * Binds rows of a RecyclerView through MvvmCross, inflating every row from one fixed layout. Each
 * row gets its own binding context, and its view holder also receives the connect-device view
 * model passed into the adapter.
 */
using Android.Content;
using Android.Views;
using Context = Android.Content.Context;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Droid.Controls.Adapters.ViewHolders;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace SolsaVel.Droid.Controls.Adapters
{
    public class OnboardingRegisterDeviceAdapter : MvxRecyclerAdapter
    {
        private readonly Context _context;
        private readonly OnBoardingConnectDeviceViewModel _viewModel;
        public OnboardingRegisterDeviceAdapter(OnBoardingConnectDeviceViewModel viewModel, Context context, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
            _context = context;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Every position returns the same layout id, so RecyclerView treats all rows as a single
        /// view type and hands that id to OnCreateViewHolder as viewType to inflate.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return Resource.Layout.vbravodexdevice;
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // A fresh binding context per row, sharing the adapter's inflater, keeps each row's
            // bindings separate from the others.
            var itemBindingContext = new MvxAndroidBindingContext(_context, BindingContext.LayoutInflaterHolder);

            // Passing false leaves the view unattached, because RecyclerView attaches rows itself
            // and an already-parented view would fail when it does.
            var itemView = itemBindingContext.BindingInflate(viewType, parent, false);
            return new OnboardingBravodexModuleViewHolder(itemView, itemBindingContext, _viewModel);
        }
    }
}
