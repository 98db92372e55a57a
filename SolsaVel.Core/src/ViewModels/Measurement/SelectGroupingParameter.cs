/*
 * Carries a database Grouping together with a MeasurementLoadItem as one parameter object.
 */
using SolsaVel.Core.Services.Models.FileService;

namespace SolsaVel.Core.ViewModels.Measurement {
    public class SelectGroupingParameter {
        public Database.Models.Grouping Grouping { get; set; }
        public MeasurementLoadItem LoadItem { get; set; }
    }
}
