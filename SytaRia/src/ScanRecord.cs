/// <summary>
/// Holds an identifier, a label, numeric parameters, and two-element index and value arrays that
/// each instance allocates for itself.
/// </summary>
internal class ScanRecord
{
    public int Id;
    public string? Label;
    public double Offset;
    public double Scale;
    public int Kind;
    public int State;
    public double Weight;
    public double Threshold;
    public int[] Indices = new int[2];
    public double[] Values = new double[2];
}
