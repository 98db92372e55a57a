/*
 * An item that reports through CanDrag whether it may be dragged.
 */
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Models
{
    public interface IDraggableItem
    {
        bool CanDrag { get; }
    }
}
