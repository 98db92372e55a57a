/*
 * Runs a fourth-order recursive filter whose gain, feedback coefficients and Order depend on a
 * sample rate. The constructor snaps the requested rate to the nearest of six supported rates and
 * calls Reset. Reset calls Configure to load that rate's settings and then clears the sample
 * history. Transform then filters one sample per call, shifting five-slot input and output
 * histories as the fixed-rate filters do. State carries across calls until the next Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    internal class ScheduledLowPassFilter : Filter
    {
        private const int ZeroCount = 4;
        private const int PoleCount = 4;


        /// <summary>
        /// Each gain equals 16 divided by one minus the sum of that rate's four feedback
        /// coefficients. For example, the 200 set sums to about 0.99983, giving about 95933. Either
        /// way, a constant input settles to the same constant output.
        /// </summary>
        private const double Gain100 = 7139.674717;
        private const double Gain200 = 95933.28499;
        private const double Gain250 = 225974.7797;
        private const double Gain400 = 1.402726871e+06;
        private const double Gain500 = 3.362734455e+06;
        private const double Gain800 = 2.144027974e+07;

        /// <summary>
        /// These hold the same values that Configure writes into yCoefficients[0] to [3] for each
        /// rate, in A to D order.
        /// </summary>
        private const double Coef100A = -0.4754955444;
        private const double Coef100B = 2.2671885493;
        private const double Coef100C = -4.0800349994;
        private const double Coef100D = 3.2861009961;

        private const double Coef200A = -0.689645242;
        private const double Coef200B = 3.0193679249;
        private const double Coef200C = -4.9654802217;
        private const double Coef200D = 3.6355907563;

        private const double Coef250A = -0.7428578687;
        private const double Coef250B = 3.1954036268;
        private const double Coef250C = -5.1599230905;
        private const double Coef250D = 3.707306528;

        private const double Coef400A = -0.8304616257;
        private const double Coef400B = 3.4775244579;
        private const double Coef400C = -5.4630615145;
        private const double Coef400D = 3.815987276;

        private const double Coef500A = -0.8618988499;
        private const double Coef500B = 3.5766230918;
        private const double Coef500C = -5.5672342595;
        private const double Coef500D = 3.8525052595;

        private const double Coef800A = -0.9112984382;
        private const double Coef800B = 3.7302282941;
        private const double Coef800C = -5.7264816796;
        private const double Coef800D = 3.9075510774;

        private double gain;
        private double[] yCoefficients;
        private double[] inputs;
        private double[] outputs;
        /// <summary>
        /// Kept so that each Reset can reload the same rate's settings.
        /// </summary>
        private int selectedRate;
        private readonly int[] xCoefficients = new[]
        {
            1, 4, 6, 4, 1
        };

        public ScheduledLowPassFilter(double sampleRate)
        {
            int[] supportedRates = new[]
            {
                100,
                200,
                250,
                400,
                500,
                800
            };
            // Keys are distances from the requested rate, so the first entry is the nearest
            // supported rate.
            SortedList<double, int> sortedList = new SortedList<double, int>();
            for (int i = 0; i < supportedRates.Length; i++)
            {
                double distance = Math.Abs(sampleRate - supportedRates[i]);
                // Add throws on a duplicate distance, and that exception is swallowed, so on a tie
                // the rate added first, the lower one, is kept. For example, 150 is 50 from both
                // 100 and 200, and 100 is chosen.
                try
                {
                    sortedList.Add(distance, supportedRates[i]);
                }
                catch (Exception) { }
            }
            // For example, 300 yields 250 (distance 50), and 1000 yields 800.
            selectedRate = sortedList.First().Value;
            Reset();
        }

        public override void Reset()
        {
            // Configure has to run before any Transform, because gain starts at 0 and
            // yCoefficients starts null until it does.
            Configure(selectedRate);
            inputs = (new double[5]);
            outputs = (new double[5]);
            IsEnabled = false;
        }

        private void Configure(int rate)
        {

            yCoefficients = (new double[4]);
            switch (rate)
            {
                case 100:
        {
                    gain = Gain100;
                    yCoefficients[0] = -0.4754955444;
                    yCoefficients[1] = 2.2671885493;
                    yCoefficients[2] = -4.0800349994;
                    yCoefficients[3] = 3.2861009961;
                    // Across the cases, Order is 0.12 times the rate: 12, 24, 30, 48, 60 and 96.
                    Order = 12;
                    return;
                }

                case 200:
        {
                    gain = Gain200;
                    yCoefficients[0] = -0.689645242;
                    yCoefficients[1] = 3.0193679249;
                    yCoefficients[2] = -4.9654802217;
                    yCoefficients[3] = 3.6355907563;
                    Order = 24;
                    return;
                }
                case 250:
        {
                    gain = Gain250;
                    yCoefficients[0] = -0.7428578687;
                    yCoefficients[1] = 3.1954036268;
                    yCoefficients[2] = -5.1599230905;
                    yCoefficients[3] = 3.707306528;
                    Order = 30;
                    return;
                }

                case 400:
        {
                    gain = Gain400;
                    yCoefficients[0] = -0.8304616257;
                    yCoefficients[1] = 3.4775244579;
                    yCoefficients[2] = -5.4630615145;
                    yCoefficients[3] = 3.815987276;
                    Order = 48;
                    return;
                }
                case 500:
        {
                    gain = Gain500;
                    yCoefficients[0] = -0.8618988499;
                    yCoefficients[1] = 3.5766230918;
                    yCoefficients[2] = -5.5672342595;
                    yCoefficients[3] = 3.8525052595;
                    Order = 60;
                    return;
                }

                case 800:
        {
                    gain = Gain800;
                    yCoefficients[0] = -0.9112984382;
                    yCoefficients[1] = 3.7302282941;
                    yCoefficients[2] = -5.7264816796;
                    yCoefficients[3] = 3.9075510774;
                    Order = 96;
                    return;
                }
            }
            // Any rate that matches no case gets the 100 settings.
            gain = Gain100;
            yCoefficients[0] = -0.4754955444;
            yCoefficients[1] = 2.2671885493;
            yCoefficients[2] = -4.0800349994;
            yCoefficients[3] = 3.2861009961;
            Order = 12;
        }

        public override double Transform(double input)
        {
            for (int i = 0; i < 4; i++)
            {
                inputs[i] = inputs[i + 1];
            }
            inputs[4] = input / gain;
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
                outputs[4] += yCoefficients[l] * outputs[l];
            }
            return outputs[4];
        }
    }
}
