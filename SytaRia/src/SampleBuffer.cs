/// <summary>
/// Samples is sized at construction and never null; FinalResiduals and Residuals may stay null.
/// </summary>
internal class SampleBuffer
{
    public double MinValue;
    public double MaxValue;
    public int SampleCount;
    public int Channel;
    public int Stride;
    public int StartOffset;
    public int EndOffset;
    public int Mode;
    public int Version;
    public double[]? FinalResiduals;
    public double[] Samples;
    public double[]? Residuals;
    public string? Name;

    public SampleBuffer(int size)
    {
        Samples = new double[size];
    }
}
