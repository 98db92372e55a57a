/*
 * Holds the measurement result handed to a view model as its navigation parameter.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Buffers.Text;
using SolsaVel.Core.ViewModels;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;


namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementDepthViewModelParameter
    {
        /// <summary>
        /// Json.NET skips this property, so the result is not carried when the parameter is
        /// serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public MeasurementResult Parent { get; set; }
    }
}
