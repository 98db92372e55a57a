using System;
using System.Collections.Generic;

namespace MPFitLib
{
    /// <summary>
    /// Levenberg-Marquardt least squares with forward-difference derivatives. On return xall holds
    /// the fitted parameters and result.Parameters, when given, the residuals.
    /// </summary>
    internal static class Fitter
    {
        internal static int Solve(mp_func func, int m, int npar, double[] xall, ParameterInfo[] pars, FitConfig config, object prv, ref FitResult result, System.IO.TextWriter log)
        {
            double ftol = config?.Ftol > 0 ? config.Ftol : 1e-10, xtol = config?.Xtol > 0 ? config.Xtol : 1e-10;
            int maxfev = config?.MaxFev > 0 ? config.MaxFev : 200 * (npar + 1);
            double eps = Math.Sqrt(Math.Max(config?.Epsfcn ?? 0, 2.2e-16));
            var f = new double[m];
            int nfev = 0, status = 0, iter = 0;
            Func<double[], double[], int> eval = (x, fv) => { nfev++; return func(x, fv, null, prv); };
            if (eval(xall, f) < 0) status = -1;
            double norm = SumSq(f), orig = norm, lambda = 1e-3;
            var jac = new double[m, npar];
            var fh = new double[m];
            while (status == 0 && nfev < maxfev)
            {
                iter++;
                for (int j = 0; j < npar; j++)
                {
                    double h = eps * Math.Abs(xall[j]);
                    if (h == 0) h = eps;
                    double keep = xall[j];
                    xall[j] = keep + h;
                    int rc = eval(xall, fh);
                    xall[j] = keep;
                    if (rc < 0) { status = -1; break; }
                    for (int i = 0; i < m; i++) jac[i, j] = (fh[i] - f[i]) / h;
                }
                if (status != 0) break;
                var a = new double[npar, npar];
                var g = new double[npar];
                for (int j = 0; j < npar; j++)
                {
                    for (int i = 0; i < m; i++) g[j] -= jac[i, j] * f[i];
                    for (int k = 0; k < npar; k++)
                        for (int i = 0; i < m; i++) a[j, k] += jac[i, j] * jac[i, k];
                }
                bool improved = false;
                while (!improved && lambda < 1e12 && nfev < maxfev)
                {
                    var damped = (double[,])a.Clone();
                    for (int j = 0; j < npar; j++) damped[j, j] += lambda * (a[j, j] > 0 ? a[j, j] : 1);
                    double[] dx = SolveLinear(damped, (double[])g.Clone());
                    if (dx == null) { lambda *= 10; continue; }
                    var xn = new double[npar];
                    for (int j = 0; j < npar; j++) xn[j] = xall[j] + dx[j];
                    if (eval(xn, fh) < 0) { status = -1; break; }
                    double nn = SumSq(fh);
                    if (nn < norm)
                    {
                        improved = true;
                        lambda = Math.Max(lambda / 10, 1e-12);
                        double step = 0, size = 0;
                        for (int j = 0; j < npar; j++) { step += dx[j] * dx[j]; size += xn[j] * xn[j]; }
                        Array.Copy(xn, xall, npar);
                        Array.Copy(fh, f, m);
                        bool small = norm - nn <= ftol * norm || Math.Sqrt(step) <= xtol * (Math.Sqrt(size) + xtol);
                        norm = nn;
                        if (small) status = 1;
                    }
                    else lambda *= 10;
                }
                if (!improved && status == 0) status = 2;
            }
            if (status == 0) status = 5;
            result.Status = status;
            result.BestNorm = norm;
            result.OrigNorm = orig;
            result.NIter = iter;
            result.NFev = nfev;
            result.NFunc = m;
            result.NFreeParams = npar;
            if (result.Parameters != null) Array.Copy(f, result.Parameters, Math.Min(m, result.Parameters.Length));
            return status;
        }

        private static double SumSq(double[] v)
        {
            double s = 0;
            foreach (var x in v) s += x * x;
            return s;
        }

        private static double[] SolveLinear(double[,] a, double[] b)
        {
            int n = b.Length;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-300) return null;
                for (int k = 0; k < n; k++) { var t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t; }
                var tb = b[c]; b[c] = b[p]; b[p] = tb;
                for (int r = c + 1; r < n; r++)
                {
                    double fct = a[r, c] / a[c, c];
                    for (int k = c; k < n; k++) a[r, k] -= fct * a[c, k];
                    b[r] -= fct * b[c];
                }
            }
            var x = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = b[r];
                for (int k = r + 1; k < n; k++) s -= a[r, k] * x[k];
                x[r] = s / a[r, r];
            }
            return x;
        }
    }
}
