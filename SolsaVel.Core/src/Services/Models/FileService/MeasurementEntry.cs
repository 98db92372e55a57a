using SolsaVel.Core.Database.Models;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// A measurement row with the folder it is in.
    /// </summary>
    public class MeasurementEntry
    {
        public Measurement MeasurementDto { get; set; }

        public Grouping Grouping { get; set; }
    }
}
