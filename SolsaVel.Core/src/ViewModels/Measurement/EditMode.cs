/*
 * Edit modes of the measurement view, with None as the default value.
 */
namespace SolsaVel.Core.ViewModels.Measurement;

public enum EditMode
{
    None,
    Paths,
    Start,
    CrossSection,
    Fullscreen,
    Background,
    Nodes,
    Wall,
    WallWorkingUp,
    WallWorkingDown,
    EditMoveMode,
    EditRemovePoint
}
