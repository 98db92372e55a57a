/// <summary>
/// Plain field bag; the optimizer reads MaxIterations, CostTolerance and StepTolerance. No field
/// is checked here.
/// </summary>
internal class LayoutMetrics
{
    public double StepTolerance;
    public double Top;
    public double Right;
    public double Bottom;
    public double Width;
    public double CostTolerance;
    public int MaxIterations;
    public int EndIndex;
    public int Depth;
    public int Level;
    public int Flags;
}
