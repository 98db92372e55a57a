/*
 * Holds the tags a measurement list is filtered by; the filter counts as active once any tag is
 * present.
 */
using SolsaVel.Core.Database.Models;
using System.Collections.Generic;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class MeasurementFilter
    {
        public List<Tag> Tags { get; set; } = new List<Tag>();
        public bool IsActive
        {
            get { return Tags.Count > 0; }
        }
    }
}
