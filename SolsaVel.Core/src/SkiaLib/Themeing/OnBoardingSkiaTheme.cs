namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// Tutorial examples: the app theme without axis, grid or scale marker.
    /// </summary>
    public class OnBoardingSkiaTheme : AppSkiaTheme
    {
        public override bool RenderAxis => false;
        public override bool RenderGrid { get; set; } = false;
        public override bool RenderScaleMarker { get; set; } = false;
    }
}
