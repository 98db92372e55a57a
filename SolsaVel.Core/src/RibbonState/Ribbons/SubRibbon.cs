/*
 * Abstract base for the sub-ribbons. Subclasses supply Build, which creates the items, and
 * OnItemSelected, which SelectRibbonItemCommand wraps as an async command. Subclasses signal the
 * hosting ribbon through the protected Do* helpers, each of which raises one of the public events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public abstract class SubRibbon
    {
        private IAnalyticsService _analyticsService;
        private IMvxAsyncCommand<RibbonItem> _selectRibbonItemCommand;
        
        public abstract List<RibbonItem> Build();
        protected abstract Task OnItemSelected(RibbonItem item);

        /// <summary>
        /// Resolved from the MvvmCross IoC container on first access and cached in the field
        /// afterwards.
        /// </summary>
        protected IAnalyticsService AnalyticsService => _analyticsService = _analyticsService ?? Mvx.IoCProvider.Resolve<IAnalyticsService>();
        public bool IsDuringMeasurement { get; set; }

        #region Events
        public event EventHandler CollapseAllItems;
        public event EventHandler ClearRibbonSelection;
        public event EventHandler RefreshRibbon;
        public event EventHandler<RibbonItem> ExpandItem;
        public event EventHandler<string> OpenBrowserUrl;
        #endregion
        #region Commands
        /// <summary>
        /// Created once on first access, so every binding shares the same command instance wrapping
        /// OnItemSelected.
        /// </summary>
        public IMvxAsyncCommand<RibbonItem> SelectRibbonItemCommand
            => _selectRibbonItemCommand = _selectRibbonItemCommand ?? new MvxAsyncCommand<RibbonItem>(OnItemSelected);
        #endregion
        /// <summary>
        /// Each Do* helper raises its event only when there is a subscriber; with none, the call
        /// does nothing.
        /// </summary>
        protected void DoCollapseAllItems()
        {
            CollapseAllItems?.Invoke(this, EventArgs.Empty);
        }
        protected void DoClearRibbonSelection()
        {
            ClearRibbonSelection?.Invoke(this, EventArgs.Empty);
        }
        protected void DoRefreshRibbon()
        {
            RefreshRibbon?.Invoke(this, EventArgs.Empty);
        }
        protected void DoExpandItem(RibbonItem item)
        {
            ExpandItem?.Invoke(this, item);
        }
        protected void DoOpenBrowserUrl(string url)
        {
            OpenBrowserUrl?.Invoke(this, url);
        }
    }
}
