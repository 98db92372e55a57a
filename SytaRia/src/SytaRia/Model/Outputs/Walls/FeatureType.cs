/*
 * Explicit values: negatives for contradiction and error, None 0, Wall 1, Door 3, Window 5, Stairs
 * 7.
 */
namespace SytaRia.Model.Outputs.Walls;

public enum FeatureType
{
    Contradiction = -2,
    Error = -1,
    None,
    Wall,
    Door = 3,
    Window = 5,
    Stairs = 7,
}
