using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    /// <summary>
    /// The same walk as the large error example, finishing just short of the start.
    /// </summary>
    public class SmallErrorTipExampleRenderer(SkiaTheme theme) : LargeErrorTipExampleRenderer(theme)
    {
        protected override Vector2 Finish => new(-3.7f, -2.8f);
    }
}
