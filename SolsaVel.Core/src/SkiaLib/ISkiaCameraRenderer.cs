using SolsaVel.Core.SkiaLib.Camera;
using SkiaSharp;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Describes an <see cref="ISkiaRenderer"/> that has camera (pan, zoom, etc) functionality.
    /// </summary>
    public interface ISkiaCameraRenderer
    {
        /// <summary>
        /// The <see cref="SkiaCamera"/> for this renderer
        /// </summary>
        public SkiaCamera Camera { get; }

        /// <summary>
        /// Handles a zoom action, with the supplied pivot and scale factor.
        /// </summary>
        /// <param name="pivot"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public bool DidHandleZoom(Vector2 pivot, float scale);

        /// <summary>
        /// Handles a pan action relative to the pivot specified in the vector.
        /// </summary>
        /// <param name="canvasPoint"></param>
        /// <param name="vector"></param>
        /// <returns></returns>
        public bool DidHandlePan(SKPoint canvasPoint, Vector2 vector);

        /// <summary>
        /// Handles a rotation in radians.
        /// </summary>
        /// <param name="pivot"></param>
        /// <param name="radians"></param>
        /// <returns></returns>
        public bool DidHandleRotation(Vector2 pivot, float radians);

        /// <summary>
        /// Resets the <see cref="SkiaCamera"/> for this renderer.
        /// </summary>
        public void Reset();

        /// <summary>
        /// Sets the <see cref="SkiaCamera"/> to the SpatialView style that mimics earlier builds of the Android/iOS apps. 
        /// <para/>
        /// See <see cref="SkiaCamera.SpatialView"/>
        /// </summary>
        /// <param name="viewInformation"></param>
        public void SetOrientation(ViewInformation viewInformation);

        /// <summary>
        /// Saves the current state of the <see cref="SkiaCamera"/> to a dictionary.
        /// </summary>
        /// <param name="bundle"></param>
        public void SaveToBundle(IDictionary<string, object> bundle);

        /// <summary>
        /// Restores the state of the <see cref="SkiaCamera"/> from a dictionary.
        /// </summary>
        /// <param name="bundle"></param>
        public void RestoreFromBundle(IDictionary<string, object> bundle);
    }
}
