/*
 * Holds one warning: its type, severity, timestamp, period, whether processing can continue,
 * whether it concerns a layer, and an optional point.
 */
using System.Diagnostics.CodeAnalysis;
using static GarvoLix.WarningTypes;
using SytaRia.Model.Core;

namespace SytaRia.Model.Outputs
{
    public class Warning
    {
        public WarningTypesEnum WarningType { get; set; }
        public int Severity { get; set; }
        public float Timestamp { get; set; }
        public int Period { get; set; }
        public bool CanContinue { get; set; }
        public bool LayerWarning { get; set; }
        public CorePoint? Point { get; set; }

        public override string ToString()
        {
            // The text leaves out LayerWarning and Point.
            return $"[{WarningType}, {Severity}, {Timestamp}, {Period}, {CanContinue}]";
        }

    }
}
