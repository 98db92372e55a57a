// Base of the settings rows: holds the row's item, runs the item's command when an enabled row is tapped, and
// refreshes the row when its item reloads.
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Droid.Views.Home
{
    public class SettingsItemViewHolder : RecyclerView.ViewHolder
    {
        public SettingsItemViewHolder(View itemView) : base(itemView)
        {
            itemView.Click += (s, e) =>
            {
                if (DataContext?.Enabled == true) DataContext.SelectedCommand?.Execute(null);
            };
        }

        public BaseSettingsItem DataContext { get; private set; }

        public void Bind(BaseSettingsItem item)
        {
            if (DataContext != null) DataContext.DataReloaded -= OnDataReloaded;
            DataContext = item;
            if (item != null) item.DataReloaded += OnDataReloaded;
        }

        void OnDataReloaded(object sender, bool recreateUI) => Refresh(recreateUI);

        public virtual void Refresh(bool rebuildUI = true) { }
    }
}
