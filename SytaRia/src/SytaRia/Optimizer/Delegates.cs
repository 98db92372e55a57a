/*
 * Declares mp_func, an int-returning callback over arrays p and fvec, optional dvec, and prv.
 */
namespace SytaRia.Optimizer;

public delegate int mp_func(
    double[] p, 
    double[] fvec, 
    IList<double>[]? dvec, 
    object? prv);
