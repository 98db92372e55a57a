namespace SytaRia.Optimizer;

/// <summary>
/// Levenberg-Marquardt least squares: moves the parameters until the squared residuals written by
/// the callback stop falling. The Jacobian is taken numerically.
/// </summary>
internal static class Solver
{
    /// <summary>
    /// m residuals, n parameters in x (changed in place). config.MaxIterations caps the iterations,
    /// config.CostTolerance is the relative cost change and config.StepTolerance the parameter
    /// step that count as converged. The final residuals go to result.FinalResiduals. Returns 1
    /// when the cost settles, 2 when the step does, 5 at the iteration cap, -1 when the callback
    /// fails.
    /// </summary>
    public static int mp_lm(mp_func f, int m, int n, double[] x, ScanRecord[] pars, LayoutMetrics config, object prv, ref SampleBuffer result, Action<string> log)
    {
        var r = new double[m];
        if (f(x, r, null, prv) != 0) return -1;
        double cost = r.Sum(v => v * v), lambda = 1e-3;
        int status = 5, iterations = config?.MaxIterations > 0 ? config.MaxIterations : 200, iteration = 0;
        for (; iteration < iterations && status == 5; iteration++)
        {
            var jacobian = new double[m, n];
            var trial = new double[m];
            for (var j = 0; j < n; j++)
            {
                var h = 1e-7 * Math.Max(1, Math.Abs(x[j]));
                x[j] += h;
                if (f(x, trial, null, prv) != 0) return -1;
                x[j] -= h;
                for (var i = 0; i < m; i++) jacobian[i, j] = (trial[i] - r[i]) / h;
            }
            // (JᵀJ + λ·diag JᵀJ) step = -Jᵀr
            var system = new double[n, n + 1];
            for (var a = 0; a < n; a++)
            {
                for (var b = 0; b < n; b++)
                    for (var i = 0; i < m; i++) system[a, b] += jacobian[i, a] * jacobian[i, b];
                for (var i = 0; i < m; i++) system[a, n] -= jacobian[i, a] * r[i];
                system[a, a] += lambda * system[a, a] + 1e-12;
            }
            var step = Solve(system, n);
            var next = x.Select((v, j) => v + step[j]).ToArray();
            if (f(next, trial, null, prv) != 0) return -1;
            var nextCost = trial.Sum(v => v * v);
            if (nextCost < cost)
            {
                if ((cost - nextCost) <= (config?.CostTolerance ?? 1e-10) * cost) status = 1;
                else if (step.Max(Math.Abs) <= (config?.StepTolerance ?? 1e-10) * Math.Max(1, x.Max(Math.Abs))) status = 2;
                Array.Copy(next, x, n);
                Array.Copy(trial, r, m);
                cost = nextCost;
                lambda /= 10;
            }
            else if ((lambda *= 10) > 1e16) status = 2;
        }
        result.FinalResiduals = r;
        log?.Invoke($"mp_lm: status {status} after {iteration} iterations, cost {cost}");
        return status;
    }

    // Gauss-Jordan elimination with partial pivoting on the augmented n x (n+1) system.
    static double[] Solve(double[,] s, int n)
    {
        for (var c = 0; c < n; c++)
        {
            var p = c;
            for (var i = c + 1; i < n; i++) if (Math.Abs(s[i, c]) > Math.Abs(s[p, c])) p = i;
            for (var k = 0; k <= n; k++) (s[c, k], s[p, k]) = (s[p, k], s[c, k]);
            for (var i = 0; i < n; i++)
            {
                if (i == c) continue;
                var q = s[i, c] / s[c, c];
                for (var k = c; k <= n; k++) s[i, k] -= q * s[c, k];
            }
        }
        return Enumerable.Range(0, n).Select(i => s[i, n] / s[i, i]).ToArray();
    }
}
