/*
 * Backs one RecyclerView row for a measurement layer. A tap on the row's icon image is re-raised
 * as VisibilityOptionClick with this holder as sender. IsSelected is bound to the MeasurementLayer
 * item's IsSelected and shows selection as a row background colour.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;


namespace SolsaVel.Droid.Controls.Adapters.ViewHolders
{
    public class BackgroundLayerViewHolder : MvxRecyclerViewHolder, ILayerViewHolder {
        protected virtual void OnVisibilityItemClick(object sender, EventArgs e)
        {
            // The sender is swapped from the ImageView to this holder, so subscribers can tell
            // which row was tapped.
            VisibilityOptionClick?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> VisibilityOptionClick;
        ImageView _visibilityIcon;

        bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                this._isSelected = value;

                if (ItemView != null)
                {
                    // A selected row gets the colorbackground resource colour and an unselected
                    // row goes transparent.
                    ItemView.SetBackgroundColor(value ? new Android.Graphics.Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.colorbackground)) : Android.Graphics.Color.Transparent);
                }
            }
        }

        public BackgroundLayerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context) {

            _visibilityIcon = itemView.FindViewById<ImageView>(Resource.Id.layerImage);
            if (_visibilityIcon != null)
            {
                // Detaching first keeps the handler attached at most once to this icon.
                _visibilityIcon.Click -= OnVisibilityItemClick;
                _visibilityIcon.Click += OnVisibilityItemClick;
            }           

            // DelayBind waits until the row's data context is set, so the binding targets the
            // current MeasurementLayer.
            this.DelayBind(() => {
                var set = this.CreateBindingSet<BackgroundLayerViewHolder, MeasurementLayer>();
                set.Bind(this).For(v => v.IsSelected).To(vm => vm.IsSelected);
                set.Apply();
            });

        }
    }

}
