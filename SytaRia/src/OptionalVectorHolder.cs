/*
 * Wraps one nullable 2D vector that stays null until assigned.
 */
using System.Numerics;

internal class OptionalVectorHolder
{
    public Vector2? Vector { get; set; }
}
