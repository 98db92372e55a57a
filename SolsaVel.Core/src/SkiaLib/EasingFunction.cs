namespace SolsaVel.Core.SkiaLib
{
    public enum EasingFunction
    {
        Linear,
        EaseInOut
    }
}
