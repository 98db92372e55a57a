using System;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// A saved measurement in the load list, dated by the list's sort.
    /// </summary>
    public class MeasurementLoadItem : BaseLoadItem
    {
        public MeasurementEntry Measurement { get; }

        public override string Name => Measurement?.MeasurementDto?.Name;

        public override DateTime? Date { get; protected set; }

        public override DateTime? CreatedAt => Measurement?.MeasurementDto?.GetCreatedAt();

        public override DateTime? LastModified => Measurement?.MeasurementDto?.GetLastModified();

        public MeasurementLoadItem(MeasurementEntry measurement, SortBy sort = SortBy.LastOpened)
        {
            Measurement = measurement;
            Date = measurement?.MeasurementDto?.GetDate(sort);
        }
    }
}
