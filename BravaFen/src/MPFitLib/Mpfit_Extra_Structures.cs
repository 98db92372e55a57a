/*
 * Holds two plain data classes whose public fields all start at zero or null: FitConfig has
 * numeric tolerances and integer counters, and ParameterInfo has per-parameter values.
 * ParameterInfo's LimitedFlags and LimitValues each hold exactly two entries.
 */
namespace MPFitLib
{
    internal class FitConfig
    {
        public double Ftol = 0;
        public double Xtol = 0;
        public double Gtol = 0;
        public double Epsfcn = 0;
        public double StepFactor = 0;
        public double CovTol = 0;
        public int MaxFev = 0;
        public int NPrint = 0;
        public int Mode = 0;
        public int NFree = 0;
        public int NPegged = 0;
    }

    internal class ParameterInfo
    {
        public int[] LimitedFlags = new int[2];
        public double[] LimitValues = new double[2];
        public int Side = 0;
        public string ParamName = null;
        public double Step = 0;
        public double RelStep = 0;
        public int Fixed = 0;
        public int DerivDebug = 0;
        public double ParamValue = 0;
        public double ParamError = 0;
    }
}
