/*
 * Holds two shared selection lists; the properties cannot be reassigned, but any holder of the
 * service can change their contents.
 */
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.FileService;
using System.Collections.Generic;

namespace SolsaVel.Core.Services
{
    public class SelectedItemsService : ISelectedItemsService
    {
        public List<BaseLoadItem> SelectedItems { get; } = new List<BaseLoadItem>();
        public List<MeasurementLoadResult> SelectedMeasurements { get; } = new List<MeasurementLoadResult>();
    }
}
