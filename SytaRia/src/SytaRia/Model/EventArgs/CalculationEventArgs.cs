/*
 * Reports a calculation's outcome: the measurement, the resulting edges and a success flag. Only
 * this assembly can create it, and handlers can only read it.
 */
using System.Collections.Generic;
using SytaRia.Model.Outputs;

namespace SytaRia.Model.EventArgs;

public class CalculationEventArgs : System.EventArgs
{
    internal CalculationEventArgs
        (Measurement measurement, List<Edge> edges, bool success)
    {
        Measurement = measurement;
        Edges = edges;
        Success = success;
    }

    public bool Success { get; private set; }

    public Measurement Measurement { get; private set; }
    public List<Edge> Edges { get; private set; }
}
