using System;

namespace SolsaVel.Core.Extensions
{
    public static class FloatExtensions
    {
        public const float RAD_45 = MathF.PI / 4;
        public const float RAD_90 = MathF.PI / 2;
    }
}
