/*
 * Runs a fourth-order recursive filter one sample at a time. Each Transform shifts a five-slot
 * history of scaled inputs and outputs. The new output is the 1-4-6-4-1 weighted sum of the last
 * five inputs plus four weighted past outputs. History persists between calls until Reset clears
 * it.
 */
namespace BravaFen
{
    internal class LowPassFilterLarge : Filter
    {
        private const int ZeroCount = 4;
        private const int PoleCount = 4;
        /// <summary>
        /// Equals 16 divided by one minus the sum of yCoefficients (about 0.00224), so a constant
        /// input settles to the same constant output.
        /// </summary>
        private const double Gain = 7139.674717;
        private readonly int[] xCoefficients = new[]
        {
            1, 4, 6, 4, 1
        };

        private readonly double[] yCoefficients = new double[]
        {
            -0.4754955444,
            2.2671885493,
            -4.0800349994,
            3.2861009961
        };

        private double[] inputs;
        private double[] outputs;

        public LowPassFilterLarge()
        {
            Reset();
        }

        public override void Reset()
        {
            inputs = (new double[5]);
            outputs = (new double[5]);
            Order = 15;
            IsEnabled = false;
        }

        public override double Transform(double input)
        {
            for (int i = 0; i < 4; i++)
            {
                inputs[i] = inputs[i + 1];
            }
            inputs[4] = input / Gain;
            for (int j = 0; j < 4; j++)
            {
                outputs[j] = outputs[j + 1];
            }
            outputs[4] = 0.0;
            for (int k = 0; k <= 4; k++)
            {
                outputs[4] += xCoefficients[k] * inputs[k];
            }
            for (int l = 0; l < 4; l++)
            {
                // yCoefficients[3] weights the most recent previous output and [0] the oldest.
                outputs[4] += yCoefficients[l] * outputs[l];
            }
            return outputs[4];
        }
    }
}
