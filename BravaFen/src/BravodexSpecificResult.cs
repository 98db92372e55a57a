/*
 * Base for specific results, holding the warning list that derived results fill. AddAverageWarning
 * appends an Average warning marked as coming from a specific result, unless it is called with
 * false.
 */
using BravaFen.BentleyOttmann;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    public class BravodexSpecificResult
    {
        public List<BravodexWarning> Warnings;

        internal BravodexSpecificResult()
        {
            Warnings = new List<BravodexWarning>();
        }

        public void AddAverageWarning(bool addWarning = true)
        {
            if (addWarning)
            {
                Warnings.Add(new BravodexWarning()
                {
                    WarningType = BravodexWarning.BravodexWarningType.Average,
                    FromSpecificResult = true
                });
            }
        }
    }
}
