/*
 * Extends the 2D camera for editing a background. While IsEditingBackground is true, pan and zoom
 * no longer change V, because Apply returns early. Instead they raise DidChange with an equivalent
 * SKMatrix in canvas-normalised units, rotated by ScreenRotation. When not editing it behaves like
 * Camera2D and raises nothing. SetTranslation and LookAt write V without Apply, so they still move
 * the view during editing.
 */
using System;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;
using SkiaSharp;
using static SolsaVel.Core.Utilities.VectorUtilities;

namespace SolsaVel.Core.Geometry;

public class CameraBackgroundEdit : Camera2D
{
    public bool IsEditingBackground { get; set; }
    public event EventHandler<SKMatrix> DidChange;
    
    public override void MoveBy(Vector2 vector)
    {
        base.MoveBy(vector);
        if (!IsEditingBackground) return;
        
        var vectorCopy = vector;
        // Divides by CanvasBounds.Min() so the move is relative to the canvas size, then rotates
        // it by ScreenRotation to match the on-screen orientation.
        vectorCopy /= CanvasBounds.Min();
        vectorCopy = vectorCopy.Rotate(ScreenRotation);
        var move = SKMatrix.CreateTranslation(vectorCopy.X, vectorCopy.Y);
        DidChange?.Invoke(this, move);
    }

    public override void ZoomBy(Vector2 pivot, float scale)
    {
        base.ZoomBy(pivot, scale);

        if (!IsEditingBackground) return;
        
        pivot.X -= CanvasBounds.Width / 2.0f;
        pivot.Y -= CanvasBounds.Height / 2.0f;

        // Unlike the base zoom, Y is not flipped here.
        var vectorResult = -pivot;

        vectorResult /= CanvasBounds.Min();

        vectorResult = vectorResult.Rotate(ScreenRotation);

        var inversePivot = SKMatrix.CreateTranslation(vectorResult.X, vectorResult.Y);
        var zoom = SKMatrix.CreateScale(scale, scale);
        var pivotB = SKMatrix.CreateTranslation(-vectorResult.X, -vectorResult.Y);
        // PostConcat order gives translate, then scale, then translate back, so the pivot stays
        // fixed.
        var view = inversePivot.PostConcat(zoom).PostConcat(pivotB);
        
        DidChange?.Invoke(this, view);
    }

    public override void Apply(Matrix4x4 viewChange)
    {
        if (IsEditingBackground) return;
        base.Apply(viewChange);
    }
}
