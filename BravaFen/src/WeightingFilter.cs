namespace BravaFen
{
    /// <summary>
    /// Weighted moving average over the last samples; it does its own averaging, so it is enabled.
    /// </summary>
    internal class WeightingFilter : Filter
    {
        private readonly double[] weights;
        private double[] history;
        private int count;

        public WeightingFilter(double[] coefficients)
        {
            weights = coefficients;
            Reset();
        }

        public WeightingFilter(double length) : this(Uniform((int)System.Math.Max(1, System.Math.Round(length))))
        {
        }

        private static double[] Uniform(int n)
        {
            var w = new double[n];
            for (int i = 0; i < n; i++) w[i] = 1.0 / n;
            return w;
        }

        public override void Reset()
        {
            history = new double[weights.Length];
            count = 0;
            Order = weights.Length / 2;
            IsEnabled = true;
        }

        public override double Transform(double value)
        {
            System.Array.Copy(history, 1, history, 0, history.Length - 1);
            history[history.Length - 1] = value;
            if (count < history.Length) count++;
            double sum = 0, norm = 0;
            for (int i = history.Length - count; i < history.Length; i++)
            {
                sum += weights[i] * history[i];
                norm += weights[i];
            }
            return norm != 0 ? sum / norm : value;
        }
    }
}
