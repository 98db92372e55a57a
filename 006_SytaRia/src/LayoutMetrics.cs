/// <summary>
/// Plain field bag for layout bounds, index range and nesting; no field is checked here.
/// </summary>
internal class LayoutMetrics
{
    public double Left;
    public double Top;
    public double Right;
    public double Bottom;
    public double Width;
    public double Height;
    public int StartIndex;
    public int EndIndex;
    public int Depth;
    public int Level;
    public int Flags;
}
