/*
 * Holds an array of samples and a flag marking whether it has been initialized.
 */
namespace BravaFen
{
    internal class SeriesData
    {
        public double[] Samples;

        public bool IsInitialized;
    }
}
