using SolsaVel.Core.GarneRio.Models;
using System;


namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// The result from the BravodexController when it's finished taking measurements
    /// </summary>
    public class MeasurementControllerResult : EventArgs
    {
        /// <summary>
        /// Results from the last measurement
        /// </summary>
        public MeasurementResult Result { get; private set; }

        /// <summary>
        /// Construct a new Result
        /// </summary>
        /// <param name="result"></param>
        public MeasurementControllerResult(MeasurementResult result) => Result = result;
    }
}
