using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    /// <summary>
    /// A room measured slightly out of square, then the same room squared up.
    /// </summary>
    public class SquareUpTipExampleRenderer(SkiaTheme theme) : SketchWarningExampleRenderer(theme)
    {
        protected override int StepCount => 2;

        protected override (Vector2[] Points, bool Closed, bool ShowGap, int[] ErrorEdges) Sketch(int step) => step == 0
            ? ([new(-4, -3), new(4.3f, -2.6f), new(3.7f, 3.2f), new(-4, 3)], true, false, [1, 2])
            : ([new(-4, -3), new(4, -3), new(4, 3), new(-4, 3)], true, false, []);
    }
}
