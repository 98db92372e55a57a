using System.Collections.Generic;

namespace MPFitLib
{
    /// <summary>
    /// The user function to be minimized must be implemented in this
    /// format.</summary>
    /// <remarks>
    /// Arguments:  \n
    /// a     : input array of initial-guesses/result-values
    /// fvec  : output differences between model function and observed data
    ///         Evaluate parameter's function and compare to observations at the
    ///         given parameters
    /// dvec  : output array of derivatives for each evaluated parameter (n-dim vector)
    ///         Evaluate parameter's derivative of function at given parameter values
    /// prv   : needed or preserved data between function calls
    /// </remarks>
    public delegate int mp_func(double[] a, double[] fvec, IList<double>[] dvec, object prv);
}
