using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    /// <summary>
    /// Corners taken out of order make two edges cross; taken in order the shape is a room.
    /// </summary>
    public class CrossOverTipExampleRenderer(SkiaTheme theme) : SketchWarningExampleRenderer(theme)
    {
        protected override int StepCount => 2;

        protected override (Vector2[] Points, bool Closed, bool ShowGap, int[] ErrorEdges) Sketch(int step) => step == 0
            ? ([new(-4, -3), new(4, -3), new(-4, 3), new(4, 3)], true, false, [1, 3])
            : ([new(-4, -3), new(4, -3), new(4, 3), new(-4, 3)], true, false, []);
    }
}
