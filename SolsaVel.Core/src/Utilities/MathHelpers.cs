using System;

namespace SolsaVel.Core.Utilities
{
    public static class MathHelpers
    {
        public static float DegreesToRadians(float degrees) => degrees * MathF.PI / 180f;
    }
}
