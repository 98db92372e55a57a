/*
 * Classifies a wall as external, shared or partition, defaulting to None.
 */
namespace SytaRia.Model.Outputs.Walls;

public enum WallType
{
    None,
    External,
    Shared,
    Partition
}
