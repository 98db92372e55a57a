/*
 * Gives the caption for each ribbon button, keyed on the RibbonItem's Item enum and, for toggle
 * buttons, its Alt flag. Captions come from Localisation and are uppercased. They are grouped by
 * ribbon tab: edit, file, layers, view, paths, floor plan and help. Several enum values share a
 * caption. A null item or an unmapped value gives the short not-applicable text, which is returned
 * without uppercasing.
 */
using System.Globalization;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class RibbonItemToTitleConverter : MvxValueConverter<RibbonItem, string>
    {
        protected override string Convert(RibbonItem value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null item returns early so that Item is never read from null.
            if (value == null)
                return Localisation.Common_Not_Applicable_Short;

            switch (value.Item)
            {
                // EDIT
                case RibbonTypeEnum.Edit:
                    // ToUpper with no arguments uses the current culture, so the uppercase form
                    // can differ by locale, as with the dotted and dotless i in Turkish.
                    return Localisation.Icon_Edit.ToUpper();
                case RibbonTypeEnum.Edit_AutoIgnore:
                    return Localisation.tools_autoignore.ToUpper();
                case RibbonTypeEnum.Edit_InterpolateZ:
                    // When Alt is true this shows the uninterpolate caption; when false, the
                    // interpolate caption.
                    return value.Alt ? Localisation.Icon_UninterpolateZ.ToUpper() : Localisation.Icon_InterpolateZ.ToUpper();
                case RibbonTypeEnum.Edit_CompleteTool:
                    // When Alt is true this shows the show-area-off caption; when false, the
                    // show-area-on caption.
                    return value.Alt ? Localisation.Icon_ShowArea_Off.ToUpper(): Localisation.Icon_ShowArea_On.ToUpper();
                case RibbonTypeEnum.Edit_ExtrapolateCorner:
                    // Alt chooses between the two corner extrapolation captions: tools_extrap2
                    // when true, tools_extrap1 when false.
                    return value.Alt ? Localisation.tools_extrap2.ToUpper() : Localisation.tools_extrap1.ToUpper();
                case RibbonTypeEnum.Edit_CutAndFill:
                    return Localisation.Measurement_CutAndFill_Title.ToUpper();
                case RibbonTypeEnum.Edit_Depth:
                    return Localisation.Measurement_Depth_Title.ToUpper();
                case RibbonTypeEnum.Edit_EditBackground:
                    return Localisation.tools_editBackground.ToUpper();
                case RibbonTypeEnum.Edit_EditLabel:
                    return Localisation.tools_label.ToUpper();
                case RibbonTypeEnum.Edit_Paths:
                    // Edit_Paths uses the same Icon_Paths caption as the Paths tab button further
                    // down.
                    return Localisation.Icon_Paths.ToUpper();
                case RibbonTypeEnum.Edit_Reset:
                    return Localisation.Measurement_Edit_Mode_Paths_Reset.ToUpper();
                case RibbonTypeEnum.Edit_SquareUp:
                    return Localisation.tools_squareup.ToUpper();
                // The high, low, medium and off square-up levels each have their own caption,
                // separate from the Edit_SquareUp button.
                case RibbonTypeEnum.Edit_SquareUp_High:
                    return Localisation.Tools_Square_Up_High.ToUpper();
                case RibbonTypeEnum.Edit_SquareUp_Low:
                    return Localisation.Tools_Square_Up_Low.ToUpper();
                case RibbonTypeEnum.Edit_SquareUp_Med:
                    return Localisation.Tools_Square_Up_Medium.ToUpper();
                case RibbonTypeEnum.Edit_SquareUp_Off:
                    return Localisation.Tools_Square_Up_Off.ToUpper();
                case RibbonTypeEnum.Edit_StartPoint:
                    return Localisation.Icon_Start_Point.ToUpper();
                case RibbonTypeEnum.Edit_ToggleIgnore:
                    // When Alt is true this shows the unignore-point caption; when false, the
                    // ignore-point caption.
                    return value.Alt ? Localisation.Icon_Unignore_Point.ToUpper() : Localisation.Icon_Ignore_Point.ToUpper();
                // FILE
                case RibbonTypeEnum.File:
                    return Localisation.Icon_File.ToUpper();
                case RibbonTypeEnum.File_EmptyTrash:
                    return Localisation.Icon_Empty_Trash.ToUpper();
                case RibbonTypeEnum.File_Export:
                    return Localisation.Measurement_Mode_Tool_Bar_Export.ToUpper();
                case RibbonTypeEnum.File_Multi_Export:
                    return Localisation.Measurement_Mode_Tool_Bar_Multi_Export.ToUpper();
                case RibbonTypeEnum.File_Open:
                    return Localisation.Measurement_Mode_Tool_Bar_Open.ToUpper();
                case RibbonTypeEnum.File_Save:
                    // File_Save takes its caption from Save_key rather than from the tool bar
                    // strings used for Open and Export.
                    return Localisation.Save_key.ToUpper();
                case RibbonTypeEnum.File_Import:
                    return Localisation.Import_Title.ToUpper();
                // LAYERS
                case RibbonTypeEnum.Layers:
                    return Localisation.Icon_Layers.ToUpper();
                // VIEW
                case RibbonTypeEnum.View:
                    return Localisation.Icon_View.ToUpper();
                case RibbonTypeEnum.View_3D:
                    // The projection buttons take their captions from the Icon_Projection strings.
                    return Localisation.Icon_Projection_Free3D.ToUpper();
                case RibbonTypeEnum.View_Angle_Lines:
                    return Localisation.Icon_Angles_Lines.ToUpper();
                case RibbonTypeEnum.View_Angle_Surface:
                    return Localisation.Icon_Angles_Surfaces.ToUpper();
                case RibbonTypeEnum.View_Arc:
                    return Localisation.Icon_CircleArc_Arc.ToUpper();
                case RibbonTypeEnum.View_Circle:
                    return Localisation.Icon_CircleArc_Circle.ToUpper();
                case RibbonTypeEnum.View_CrossSection:
                    return Localisation.Cross_Section_Button_Title.ToUpper();
                case RibbonTypeEnum.View_Surface:
                    return Localisation.Surface_View_Button_Title.ToUpper();
                case RibbonTypeEnum.View_Contours:
                    return Localisation.Contours_View_Button_Title.ToUpper();
                case RibbonTypeEnum.View_Distance_Gradient:
                    return Localisation.Icon_Projection_Gradient.ToUpper();
                case RibbonTypeEnum.View_Distance_Plan:
                    // View_Distance_Plan and View_Plan both show the plan view caption, so the two
                    // buttons read the same.
                    return Localisation.Icon_Projection_PlanView.ToUpper();
                case RibbonTypeEnum.View_Fit:
                    return Localisation.Icon_Projection_BestFit.ToUpper();
                case RibbonTypeEnum.View_Plan:
                    return Localisation.Icon_Projection_PlanView.ToUpper();
                // PATHS
                case RibbonTypeEnum.Paths:
                    return Localisation.Icon_Paths.ToUpper();
                case RibbonTypeEnum.Paths_Points:
                    // These captions reuse the Path_Type strings that
                    // PathTypeOptionToTextConverter shows, here uppercased. Only points,
                    // dot-to-dot, trace, arc, circle, wall and null have a Paths_ case.
                    return Localisation.Path_Type_Points.ToUpper();
                case RibbonTypeEnum.Paths_Dot2Dot:
                    return Localisation.Path_Type_Dot2Dot.ToUpper();
                case RibbonTypeEnum.Paths_Trace:
                    return Localisation.Path_Type_Trace.ToUpper();
                case RibbonTypeEnum.Paths_Arc:
                    return Localisation.Path_Type_Arc.ToUpper();
                case RibbonTypeEnum.Paths_Circle:
                    return Localisation.Path_Type_Circle.ToUpper();
                case RibbonTypeEnum.Paths_Wall:
                    return Localisation.Path_Type_Wall.ToUpper();
                case RibbonTypeEnum.Paths_Null:
                    return Localisation.Path_Type_Null.ToUpper();
                // FLOORPLAN
                case RibbonTypeEnum.Floor:
                // Floor and Floor_Measure share the Icon_Floor caption.
                case RibbonTypeEnum.Floor_Measure:
                    return Localisation.Icon_Floor.ToUpper();
                case RibbonTypeEnum.Floor_AddRoom:
                    return Localisation.Icon_Floor_AddRoom.ToUpper();
                case RibbonTypeEnum.Floor_ChangeStyle:
                    return Localisation.Icon_Floor_ChangeStyle.ToUpper();
                case RibbonTypeEnum.Floor_Orientation:
                    return Localisation.Icon_Floor_Orientation.ToUpper();
                case RibbonTypeEnum.Floor_ChangeColour:
                    return Localisation.Icon_Floor_Colour.ToUpper();
                case RibbonTypeEnum.Floor_CreateLabel:
                    return Localisation.Icon_Floor_Create_Label.ToUpper();
                case RibbonTypeEnum.Floor_EditLabel:
                    return Localisation.Icon_Floor_Edit_Label.ToUpper();
                case RibbonTypeEnum.Floor_DeleteLabel:
                    return Localisation.Icon_Floor_Delete_Label.ToUpper();
                case RibbonTypeEnum.Floor_Replay:
                    // The replay caption is a fixed English literal, so it is the same in every
                    // language.
                    return "REPLAY"; // There's no icon
                case RibbonTypeEnum.Floor_ModeWall:
                    // The wall, window, door and stairs drawing modes take their captions from the
                    // Measurement_Floorplan_Mode strings.
                    return Localisation.Measurement_Floorplan_Mode_Wall.ToUpper();
                case RibbonTypeEnum.Floor_ModeWindow:
                    return Localisation.Measurement_Floorplan_Mode_Window.ToUpper();
                case RibbonTypeEnum.Floor_ModeDoor:
                    return Localisation.Measurement_Floorplan_Mode_Door.ToUpper();
                case RibbonTypeEnum.Floor_ModeStairs:
                    return Localisation.Measurement_Floorplan_Mode_Stairs.ToUpper();
                // HELP
                case RibbonTypeEnum.View_Help:
                case RibbonTypeEnum.File_Help:
                case RibbonTypeEnum.Edit_Help:
                case RibbonTypeEnum.Paths_Help:
                    // The help buttons on the view, file, edit and paths tabs all share the
                    // learn-more caption.
                    return Localisation.Ribbon_Learn_More.ToUpper();
                default:
                    // Unmapped values return the not-applicable text without ToUpper, unlike every
                    // mapped caption.
                    return Localisation.Common_Not_Applicable_Short;
            }
        }
    }
}
