using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// An SKMatrix stored as its nine values, so it survives JSON.
    /// </summary>
    public class SerialisableSKMatrix
    {
        public SerialisableSKMatrix() { }

        public SerialisableSKMatrix(SKMatrix? matrix) => Values = matrix?.Values;

        public float[] Values { get; set; }

        public SKMatrix? ToMatrix() => Values?.Length == 9 ? new SKMatrix(Values) : null;
    }
}
