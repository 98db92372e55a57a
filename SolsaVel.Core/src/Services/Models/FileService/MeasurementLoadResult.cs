using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// A measurement read back from storage or an imported file, ready to show.
    /// </summary>
    public class MeasurementLoadResult
    {
        public MeasurementMode Mode { get; set; }

        public List<MeasurementResult> Results { get; set; } = new List<MeasurementResult>();

        public MeasurementResult Result => Results?.FirstOrDefault();

        public BackgroundImage Background { get; set; }

        public ViewInformation ViewInformation { get; set; }

        public ViewInformation CachedCamera { get; set; }

        public bool IsSurface { get; set; }

        public List<TargetPointInformation> TargetStatus { get; set; } = new List<TargetPointInformation>();

        public MeasurementEntry DatabaseEntries { get; set; }

        public Grouping Grouping { get; set; }
    }
}
