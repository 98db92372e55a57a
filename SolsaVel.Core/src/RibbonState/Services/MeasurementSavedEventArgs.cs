/*
 * Carries a completed save to subscribers. It holds the saved measurement entry and the view
 * information stored with it, both set once in the constructor.
 */
using System;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.RibbonState.Services
{
    public class MeasurementSavedEventArgs : EventArgs
    {
        public MeasurementEntry Entry { get; private set; }
        public ViewInformation View { get; private set; }

        public MeasurementSavedEventArgs(MeasurementEntry entry, ViewInformation view)
        {
            Entry = entry;
            View = view;
        }
    }
}
