/*
 * Names every ribbon menu and item. Each top-level entry, such as View, File, Edit, Layers, Paths
 * or Floor, is followed by its items, named with the menu as a prefix and an underscore.
 */
namespace SolsaVel.Core.ViewModels.Measurement.Models;

public enum RibbonTypeEnum
{
    /// <summary>
    /// Values are implicit and sequential from None at 0, so inserting a member shifts the number
    /// of every later one and changes any stored or compared integers.
    /// </summary>
    None,
    
    View,
    View_Plan,
    View_Fit,
    View_3D,
    View_Distance_Plan,
    View_Distance_Gradient,
    View_Angle_Surface,
    View_Angle_Lines,
    View_Circle,
    View_Arc,
    View_CrossSection,
    View_Surface,
    View_Contours,
    View_Help,
    File,
    File_Open,
    File_Save,
    File_Import,
    File_Export,
    File_Multi_Export,
    File_EmptyTrash,
    File_Help,
    
    Edit,
    Edit_CompleteTool,
    Edit_InterpolateZ,
    Edit_SquareUp,
    /// <summary>
    /// Off, Low, Med and High are the levels under Edit_SquareUp.
    /// </summary>
    Edit_SquareUp_Off,
    Edit_SquareUp_Low,
    Edit_SquareUp_Med,
    Edit_SquareUp_High,
    Edit_ExtrapolateCorner,
    Edit_EditBackground,
    Edit_CutAndFill,
    Edit_Depth,
    Edit_EditLabel,
    Edit_ToggleIgnore,
    Edit_AutoIgnore,
    Edit_StartPoint,
    Edit_Paths,
    Edit_Reset,
    Edit_Help,
    
    /// <summary>
    /// Layers has no prefixed items after it.
    /// </summary>
    Layers,
    
    Paths,
    Paths_Points,
    Paths_Dot2Dot,
    Paths_Trace,
    Paths_Arc,
    Paths_Circle,
    Paths_Null,
    Paths_Wall,
    Paths_Help,
    
    Floor,
    Floor_AddRoom,
    Floor_ChangeStyle,
    Floor_Orientation,
    Floor_ChangeColour,
    Floor_CreateLabel,
    Floor_EditLabel,
    Floor_DeleteLabel,
    
    /// <summary>
    /// Styles under Floor_ChangeStyle, each naming the feature kind it applies to.
    /// </summary>
    Floor_ChangeStyle_Single_Door,
    Floor_ChangeStyle_Double_Door,
    Floor_ChangeStyle_Two_Third_Door,
    Floor_ChangeStyle_French_Door,
    Floor_ChangeStyle_Patio_Door,
    Floor_ChangeStyle_Bifold_Door,
    Floor_ChangeStyle_Open_Door,
    Floor_ChangeStyle_Double_Opening_Window,
    Floor_ChangeStyle_Default_Stairs,
    Floor_ChangeStyle_Default_Wall,
    
    /// <summary>
    /// Floor_Measure and the Floor_Mode items follow the style items in the Floor group.
    /// </summary>
    Floor_Measure,
    Floor_ModeWall,
    Floor_ModeWindow,
    Floor_ModeDoor,
    Floor_ModeStairs,
    
    Floor_Replay
}
