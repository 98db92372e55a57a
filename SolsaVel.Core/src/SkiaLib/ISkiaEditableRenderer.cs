using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Describes an <see cref="ISkiaRenderer"/> that can be edited using the <see cref="ISkaWalkMeasureViewModel"/>
    /// </summary>
    public interface ISkiaEditableRenderer : ISkiaSelectableRenderer
    {
        /// <summary>
        /// Which edit mode the renderer is currently in
        /// </summary>
        public EditMode CurrentEditMode { get; set; }

        /// <summary>
        /// In path edit mode, indicates which path the edit handles are displayed for
        /// </summary>
        public int EditStartPoint { get; set; }

        /// <summary>
        /// In polygon line drag mode, indicates which polygon line the edit handles are displayed for
        /// </summary>
        public int EditStartLayer { get; set; }
    }
}
