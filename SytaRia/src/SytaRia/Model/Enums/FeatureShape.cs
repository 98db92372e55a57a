 namespace SytaRia.Model.Enums;

/// <summary>
/// Only applies to features.
/// </summary>
public enum FeatureShape
{
    None,
    /// <summary>
    /// Bulge outwards
    /// </summary>
    Convex,
    
    /// <summary>
    /// Bulge inwards
    /// </summary>
    Concave
}
