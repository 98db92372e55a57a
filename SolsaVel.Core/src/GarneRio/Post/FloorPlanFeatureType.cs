/*
 * Kinds of floor plan feature, named by category then variant. None is 0, so it is the default
 * value.
 */
namespace SolsaVel.Core.GarneRio.Post
{
    public enum FloorPlanFeatureType
    {
        None,
        Door_Single,
        Door_Double,
        Door_TwoThird,
        Door_French,
        Door_Patio,
        Door_Bifold,
        Door_Open,
        Window_DoubleOpening,
        Stairs_Default,
        Wall_Default,
    }
}
