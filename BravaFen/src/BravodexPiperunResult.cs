using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Piperun measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexPiperunResult : BravodexSpecificResult
    {
        /// <summary>
        /// The total piperun distance (without redundant points).
        /// </summary>
        public double Distance;

        public BravodexPiperunResult()
        {
            Distance = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Piperun result
        /// </summary>
        internal BravodexPiperunResult(BravodexResult Result)
        {
            // The lengths of every path are summed. No paths gives 0.
            Distance = 0;

            foreach(BravodexPath P in Result.Paths)
            {
                //
                // Get the distances for each path.
                //
                Distance += P.GetPathLength(Result.ProjectionMode == ProjectionModeEnum.Free3D, false);
            }
        }
    }
}
