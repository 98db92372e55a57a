/*
 * Settings result types: an abstract base that only subclasses can construct, and one subclass
 * carrying a measurement load result.
 */
using SolsaVel.Core.Services.Models;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Settings
{
    public abstract class SettingsResult
    {
        protected SettingsResult () { }
    }

    public class OpenSettingsResult : SettingsResult
    {
        public Services.Models.FileService.MeasurementLoadResult Result { get; set; }

        public OpenSettingsResult () { }
    }
}
