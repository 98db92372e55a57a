/*
 * Layers ribbon with no items of its own: Build returns an empty list and selection is ignored.
 * Its only action opens the layers view through the weakly held IRibbonLayers view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class LayersSubRibbon : SubRibbon
    {
        private readonly WeakReference<IRibbonLayers> _viewModel;
        private IRibbonLayers ViewModel => _viewModel != null && _viewModel.TryGetTarget(out var target) ? target : null;
        public LayersSubRibbon(IRibbonViewModel viewModel)
        {
            if (viewModel is IRibbonLayers v)
                _viewModel = new WeakReference<IRibbonLayers>(v);
        }

        #region Overrides
        public override List<RibbonItem> Build() => new List<RibbonItem>() ;

        protected override Task OnItemSelected(RibbonItem item)
        {
            return Task.CompletedTask;
        }

        #endregion

        public void ShowLayersViewModel()
        {
            // Started on the thread pool and not awaited, so the caller returns at once and does
            // not observe the task's outcome.
            Task.Run(ShowLayersAsync);
        }
        
        private async Task ShowLayersAsync()
        {
            // The ?? covers both a missing view model and a null task, so there is always
            // something to await.
            await (ViewModel?.OnShowLayersCommand() ?? Task.CompletedTask);
        }
    }
}
