namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// Outcome of a load: the measurement, or a message saying why there is none.
    /// </summary>
    public class LoadResult
    {
        public MeasurementLoadResult Result { get; }

        public string Message { get; set; }

        public LoadResult(MeasurementLoadResult result)
        {
            Result = result;
        }
    }
}
