using System.Linq;
using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    /// <summary>
    /// A room walked edge by edge whose finish lands far from the start: the gap is the error.
    /// </summary>
    public class LargeErrorTipExampleRenderer(SkiaTheme theme) : SketchWarningExampleRenderer(theme)
    {
        protected virtual Vector2 Finish => new(-2.4f, -1.4f);

        protected override int StepCount => 5;

        protected override (Vector2[] Points, bool Closed, bool ShowGap, int[] ErrorEdges) Sketch(int step)
        {
            Vector2[] walk = [new(-4, -3), new(4, -3), new(4, 3), new(-4, 3), Finish];
            var shown = System.Math.Min(step + 2, walk.Length);
            return (walk.Take(shown).ToArray(), false, shown == walk.Length, shown == walk.Length ? [3] : []);
        }
    }
}
