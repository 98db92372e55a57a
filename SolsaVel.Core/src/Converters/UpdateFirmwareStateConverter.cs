/*
 * Maps the firmware update screen's state to a visibility for each named view, with the view's
 * name passed as the binding parameter. Each state shows its own state layout plus the labels or
 * buttons that belong to it, and every other name collapses. The update button is visible in one
 * state only, UpdateAvailable.
 */
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Settings;
using MvvmCross.Commands;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;
using SolsaVel.Core.Services.Models;

namespace SolsaVel.Core.Converters
{
    public class UpdateFirmwareStateConverter : MvxBaseVisibilityValueConverter<UpdateFirmwareViewState>
    {
        protected override MvxVisibility Convert(UpdateFirmwareViewState value, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException for a non-string parameter; a null parameter
            // matches no name and falls to the default branches, so the view collapses.
            string viewName = (string)parameter;
            switch (value)
            {
                case UpdateFirmwareViewState.UpToDate:
                    // Only the centered version label is shown here, not the old-to-new version
                    // labels used in the update states.
                    switch (viewName)
                    {
                        case "uptodate_state_layout":
                        case "_versionCenteredLabel":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Collapsed;
                        default:
                            return MvxVisibility.Collapsed;
                    }
                // The one state that shows update_button, so the user can start an update only
                // when a newer version exists.
                case UpdateFirmwareViewState.UpdateAvailable:
                    switch (viewName)
                    {
                        case "updateavailable_state_layout":
                        case "_versionLabel":
                        case "_versionArrowLabel":
                        case "_newVersionLabel":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Visible;
                        default:
                            return MvxVisibility.Collapsed;
                    }
                // Keeps the old and new version labels from UpdateAvailable but hides
                // update_button so an update cannot be started twice.
                case UpdateFirmwareViewState.Updating:
                    switch (viewName)
                    {
                        case "updating_state_layout":
                        case "_versionLabel":
                        case "_versionArrowLabel":
                        case "_newVersionLabel":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Collapsed;
                        default:
                            return MvxVisibility.Collapsed;
                    }
                // Any state value without its own label, including ones not named in this switch,
                // shows the connecting layout.
                case UpdateFirmwareViewState.Connecting:
                default:
                    switch (viewName)
                    {
                        case "connecting_state_layout":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Collapsed;
                        default:
                            return MvxVisibility.Collapsed;
                    }
                // Still reached for ConnectionError although it follows default, since C# picks
                // the section whose constant label matches, whatever its position.
                case UpdateFirmwareViewState.ConnectionError:
                    switch (viewName)
                    {
                        case "connection_error_state_layout":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Collapsed;
                        default:
                            return MvxVisibility.Collapsed;
                    }
                // The only state that shows recover_button, next to the error layout.
                case UpdateFirmwareViewState.Error:
                    switch (viewName)
                    {
                        case "error_state_layout":
                        case "recover_button":
                            return MvxVisibility.Visible;
                        case "update_button":
                            return MvxVisibility.Collapsed;
                        default:
                            return MvxVisibility.Collapsed;
                    }
            }
        }
    }
}
