using System.Numerics;
using SolsaVel.Core.Utilities;
using static SolsaVel.Core.Utilities.VectorUtilities;

namespace SolsaVel.Core.Geometry;

/// <summary>
/// This camera removes all input (and rotation). It's useful as a complete optimization when you need essentially
/// a frozen camera in a transition.
/// </summary>
public class CameraTransition : Camera2D
{
    /// <summary>
    /// Returns a fresh camera, not a copy of this one's matrices.
    /// </summary>
    public override Camera Clone() => new CameraTransition();
    public override void MoveBy(Vector2 vector) { }
    public override void RotateBy(Vector2 pivot, float radians) { }
    public override void SetRotation(float radians) { }
    public override void ZoomBy(Vector2 pivot, float scale) { }
    public override void Reset(BoxF bounds, float screenRotation) { }
    /// <summary>
    /// Returning V makes LookAt build on the current view instead of recomputing it from Target.
    /// </summary>
    protected override Matrix4x4 GetViewMatrix() => V;
}
