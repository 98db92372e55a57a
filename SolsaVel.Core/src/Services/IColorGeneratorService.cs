/*
 * Turns an integer into a MAUI Graphics Color.
 */
using Microsoft.Maui.Graphics;

namespace SolsaVel.Core.Services
{
    public interface IColorGeneratorService
    {
        Color GenerateColorFromInt(int number);
    }
}
