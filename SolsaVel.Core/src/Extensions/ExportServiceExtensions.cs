/*
 * Resolves whether export is allowed by asking the export service first and returning at once on
 * Granted. For any other state it opens the subscription screen and awaits its result. A true
 * result upgrades the answer to Granted, while a null or false result returns the original state,
 * such as Expired.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Measurement;
using MvvmCross.Navigation;

namespace SolsaVel.Core.Extensions
{
    public static class ExportServiceExtensions
    {
        public static async Task<ExportSubscriptionState> GetExportSubscriptionState(this IExportService exportService, IMvxNavigationService navigationService)
        {
            var tokenSource = new System.Threading.CancellationTokenSource();
            var state = await exportService.CanExport(tokenSource.Token);

            switch (state)
            {
                case ExportSubscriptionState.Granted:

                    return state;
            }

            // The await finishes only when ExportSubscriptionViewModel closes with a result, so
            // this call waits on the user.
            var result = await navigationService.Navigate<ExportSubscriptionViewModel, ExportSubscriptionResult>();
            if (result?.Result ?? false)
                return ExportSubscriptionState.Granted;

            return state;
        }
    }
}
