using System.Collections.Generic;

namespace SolsaVel.Core.Converters.Models
{
    /// <summary>
    /// A result as one summary line plus its (title, value) parts.
    /// </summary>
    public class BravodexTextConverterResult
    {
        public BravodexTextConverterResult(string summaryString, List<(string Title, string Value)> values = null)
        {
            SummaryString = summaryString;
            Values = values ?? new List<(string, string)>();
        }

        public string SummaryString { get; }
        public List<(string Title, string Value)> Values { get; }

        public override string ToString() => SummaryString;
    }
}
