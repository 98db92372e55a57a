using Microsoft.Maui.Graphics;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// The same number always gives the same colour; neighbouring numbers are spread round the hue
    /// circle by the golden ratio.
    /// </summary>
    public class ColorGeneratorService : IColorGeneratorService
    {
        public Color GenerateColorFromInt(int number)
        {
            var hue = (number * 0.618033988749895) % 1;
            return Color.FromHsla(hue < 0 ? hue + 1 : hue, 0.6, 0.5);
        }
    }
}
