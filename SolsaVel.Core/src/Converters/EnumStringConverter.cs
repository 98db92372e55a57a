/*
 * Turns enum values from the export, sorting, file-action and settings menus into display strings,
 * mostly localized resource text and some fixed literals. Bindings reach the protected Convert
 * through the MvvmCross base class, and code can call the public two-argument overload, which
 * forwards into the same method. The protected method switches first on the runtime enum type and
 * then on the member, returning at the first match. The optional parameter matters only for
 * PdfExportScale, where it selects the unit system, and for ImageFormat.SVG, where a true bool
 * drops the subtitle. A value that is not listed, including null, leaves the switch and yields
 * null.
 */
using System;
using System.Globalization;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Typed on Enum rather than one concrete enum, so one converter class can label any of the
    /// enum types handled below, with the member's runtime type choosing the branch.
    /// </summary>
    public class EnumStringConverter : MvxValueConverter<Enum, string>
    {
        /// <summary>
        /// Gives view models and other code the same label without a binding. targetType and
        /// culture are passed as null, and the protected method never reads either of them.
        /// Example: Convert(PdfExportScale._48, PdfExportScaleType.ImperialArch) returns 1/4" =
        /// 1'-0", while Convert(PdfExportScale._48) with no parameter returns null.
        /// </summary>
        public string Convert(Enum value, object param = null)
        {
            return Convert(value, null, param, null);
        }

        /// <summary>
        /// Every inner switch either returns or breaks to the final return null. A member added to
        /// one of these enums without a matching case therefore yields null rather than an
        /// exception. The culture argument is ignored, and Localisation properties are returned as
        /// they are.
        /// </summary>
        protected override string Convert(
            Enum value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Type patterns such as case PdfExportPaperSize paperSize never match null, and each
            // enum type has only one section, so the order of the sections does not change the
            // result. Reusing variable names such as viewType, type and action compiles because
            // each pattern variable is scoped to its own switch section.
            switch (value)
            {
                // The label is the member's underlying integer followed by the unit, so a member
                // whose value is 10 shows as "10 pt". For this to be correct, each member's number
                // must equal the point size it stands for.
                case PdfExportFontPointSize size:
                    return $"{(int) size} pt";
                // Every paper size, including short codes such as A4 and ANSIC, is routed through
                // a Localisation resource rather than a literal, so each label can be translated
                // separately.
                case PdfExportPaperSize paperSize:
                    switch (paperSize)
                    {
                        case PdfExportPaperSize.Letter:
                            return Localisation.Export_Measurement_Configure_PDF_Letter;
                        case PdfExportPaperSize.Legal:
                            return Localisation.Export_Measurement_Configure_PDF_Legal;
                        case PdfExportPaperSize.Tabloid:
                            return Localisation.Export_Measurement_Configure_PDF_Tabloid;
                        case PdfExportPaperSize.LargePoster:
                            return Localisation.Export_Measurement_Configure_PDF_LargePoster;
                        case PdfExportPaperSize.A0:
                            return Localisation.Export_Measurement_Configure_PDF_A0;
                        case PdfExportPaperSize.A1:
                            return Localisation.Export_Measurement_Configure_PDF_A1;
                        case PdfExportPaperSize.A2:
                            return Localisation.Export_Measurement_Configure_PDF_A2;
                        case PdfExportPaperSize.A3:
                            return Localisation.Export_Measurement_Configure_PDF_A3;
                        case PdfExportPaperSize.A4:
                            return Localisation.Export_Measurement_Configure_PDF_A4;
                        case PdfExportPaperSize.A5:
                            return Localisation.Export_Measurement_Configure_PDF_A5;
                        case PdfExportPaperSize.ANSIC:
                            return Localisation.Export_Measurement_Configure_PDF_ANSIC;
                        case PdfExportPaperSize.ANSID:
                            return Localisation.Export_Measurement_Configure_PDF_ANSID;
                        case PdfExportPaperSize.ANSIE:
                            return Localisation.Export_Measurement_Configure_PDF_ANSIE;
                    }
                    break;
                // Of the sections here, this one and the SVG case read parameter. Here it must be
                // a boxed PdfExportScaleType that names the unit system the scale belongs to.
                case PdfExportScale scale:
                    // The as-cast to a nullable type gives null when parameter is null or of any
                    // other type. Every comparison below then fails, and the method returns null.
                    var exportScaleType = parameter as PdfExportScaleType?;
                    // Metric scales print as a plain ratio of drawing length to real length, so
                    // _50 becomes "1:50". _1 and _2 also appear under ImperialArch, so the
                    // parameter alone decides between "1:2" and 6" = 1'-0".
                    if (scale == PdfExportScale._1 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:1";
                    if (scale == PdfExportScale._2 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:2";
                    if (scale == PdfExportScale._5 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:5";
                    if (scale == PdfExportScale._10 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:10";
                    if (scale == PdfExportScale._20 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:20";
                    if (scale == PdfExportScale._25 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:25";
                    if (scale == PdfExportScale._50 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:50";
                    if (scale == PdfExportScale._100 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:100";
                    if (scale == PdfExportScale._150 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:150";
                    if (scale == PdfExportScale._200 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:200";
                    if (scale == PdfExportScale._250 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:250";
                    if (scale == PdfExportScale._500 && exportScaleType == PdfExportScaleType.Metric)
                        return "1:500";
                    // Architectural scales show the drawing length that stands for one foot, or 12
                    // inches, so the member number is 12 divided by that length in inches.
                    // Example: _48 gives 12 / (1/4) = 48, shown as 1/4" = 1'-0". _8 gives 12 / 1.5
                    // = 8. _1 shows a foot on paper for a foot in reality.
                    if (scale == PdfExportScale._1 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1' = 1'-0\"";
                    if (scale == PdfExportScale._2 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "6\" = 1'-0\"";
                    if (scale == PdfExportScale._4 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "3\" = 1'-0\"";
                    if (scale == PdfExportScale._8 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1 1/2\" = 1'-0\"";
                    if (scale == PdfExportScale._12 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1\" = 1'-0\"";
                    if (scale == PdfExportScale._16 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "3/4\" = 1'-0\"";
                    if (scale == PdfExportScale._24 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/2\" = 1'-0\"";
                    if (scale == PdfExportScale._32 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "3/8\" = 1'-0\"";
                    if (scale == PdfExportScale._48 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/4\" = 1'-0\"";
                    if (scale == PdfExportScale._64 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "3/16\" = 1'-0\"";
                    if (scale == PdfExportScale._96 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/8\" = 1'-0\"";
                    if (scale == PdfExportScale._128 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "3/32\" = 1'-0\"";
                    if (scale == PdfExportScale._192 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/16\" = 1'-0\"";
                    if (scale == PdfExportScale._384 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/32\" = 1'-0\"";
                    if (scale == PdfExportScale._768 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/64\" = 1'-0\"";
                    if (scale == PdfExportScale._1536 && exportScaleType == PdfExportScaleType.ImperialArch)
                        return "1/128\" = 1'-0\"";
                    // Engineering scales show one inch for a number of feet, so the member number
                    // is that number of feet times 12. _120 is 1 inch to 10 feet, and _6000 is 1
                    // inch to 12 × 500 = 6000 inches, or 500 feet.
                    if (scale == PdfExportScale._120 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=10'";
                    if (scale == PdfExportScale._240 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=20'";
                    if (scale == PdfExportScale._360 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=30'";
                    if (scale == PdfExportScale._480 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=40'";
                    if (scale == PdfExportScale._600 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=50'";
                    if (scale == PdfExportScale._720 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=60'";
                    if (scale == PdfExportScale._840 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=70'";
                    if (scale == PdfExportScale._960 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=80'";
                    if (scale == PdfExportScale._1080 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=90'";
                    if (scale == PdfExportScale._1200 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=100'";
                    if (scale == PdfExportScale._1800 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=150'";
                    if (scale == PdfExportScale._2400 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=200'";
                    if (scale == PdfExportScale._3600 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=300'";
                    if (scale == PdfExportScale._4800 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=400'";
                    if (scale == PdfExportScale._6000 && exportScaleType == PdfExportScaleType.ImperialEng)
                        return "1\"=500'";
                    // Reached when the scale and the unit system form no listed pair, such as _12
                    // with Metric or _120 with ImperialArch. Because of this, a scale list must be
                    // shown together with its own unit system to get labels.
                    break;
                // Unlike most sections, these unit-system names are fixed English literals rather
                // than Localisation resources.
                case PdfExportScaleType scaleType:
                    switch (scaleType)
                    {
                        case PdfExportScaleType.Metric:
                            return "Metric";
                        case PdfExportScaleType.ImperialArch:
                            return "Imperial (Arch)";
                        case PdfExportScaleType.ImperialEng:
                            return "Imperial (Eng)";
                    }

                    break;
                // Both orientations come from Localisation. Any other value of the enum breaks out
                // to the null return.
                case PdfOrientation orientation:
                    switch (orientation)
                    {
                        case PdfOrientation.Portrait:
                            return Localisation.Export_Measurement_Configure_PDF_Paper_Orientation_Portrait;
                        case PdfOrientation.Landscape:
                            return Localisation.Export_Measurement_Configure_PDF_Paper_Orientation_Landscape;
                    }

                    break;
                // The format names DXF and DWG are returned as fixed literals. Only the legacy DXF
                // variant has a localized label.
                case CadFileType fileType:
                    switch (fileType)
                    {
                        case CadFileType.DXF:
                            return "DXF";
                        case CadFileType.DXF_Legacy:
                            return Localisation.Export_Measurement_DXF_Legacy;
                        case CadFileType.DWG:
                            return "DWG";
                    }

                    break;
                // "3D" is returned as a literal. 2D, Contour and Surface use Localisation
                // resources, so the labels in this list are not all translated the same way.
                case CadViewType viewType:
                    switch (viewType)
                    {
                        case CadViewType._2D:
                            return Localisation.Export_Measurement_DXF_2D;
                        case CadViewType._3D:
                            return "3D";
                        case CadViewType.Contour:
                            return Localisation.Export_Measurement_DXF_Contour;
                        case CadViewType.Surface:
                            return Localisation.Export_Measurement_DXF_Surface;
                    }

                    break;
                // CadIgnorePoints, CadLabelPoints and CadRoomColors all map On to Common_Show and
                // Off to Common_Hide, so these three toggles show identical option text. Read this
                // way, On for CadIgnorePoints displays as Show.
                case CadIgnorePoints ignorePoints:
                    switch (ignorePoints)
                    {
                        case CadIgnorePoints.On:
                            return Localisation.Common_Show;
                        case CadIgnorePoints.Off:
                            return Localisation.Common_Hide;
                    }

                    break;
                case CadLabelPoints labelPoints:
                    switch (labelPoints)
                    {
                        case CadLabelPoints.On:
                            return Localisation.Common_Show;
                        case CadLabelPoints.Off:
                            return Localisation.Common_Hide;
                    }

                    break;
                case CadRoomColors roomColors:
                    switch (roomColors)
                    {
                        case CadRoomColors.On:
                            return Localisation.Common_Show;
                        case CadRoomColors.Off:
                            return Localisation.Common_Hide;
                    }

                    break;
                // The two wall formats map to their own CAD floorplan resources. Any other member
                // returns null.
                case CadFloorplanWallFormat wallFormat:
                    switch (wallFormat)
                    {
                        case CadFloorplanWallFormat.Filled:
                            return Localisation.Export_Measurement_CAD_Floorplan_Wall_Format_Filled;
                        case CadFloorplanWallFormat.Outline:
                            return Localisation.Export_Measurement_CAD_Floorplan_Wall_Format_Outline;
                    }

                    break;
                // Plan, BestFit, 3D, Contour and Surface use the export-configuration title
                // resources. The angle, distance, arc and circle views reuse Icon_ resources, so
                // their option text matches those icon labels.
                case ImageViewType viewType:
                    switch (viewType)
                    {
                        case ImageViewType.Plan:
                            return Localisation.Export_Measurement_Configure_Plan_Title;
                        case ImageViewType.BestFit:
                            return Localisation.Export_Measurement_Configure_Best_Fit_Title;
                        case ImageViewType._3D:
                            return Localisation.Export_Measurement_Configure_3D_Title;
                        case ImageViewType.Contour:
                            return Localisation.Export_Measurement_Configure_Contour_Title;
                        case ImageViewType.Surface:
                            return Localisation.Export_Measurement_Configure_Surface_Title;
                        case ImageViewType.AngleSurfaces:
                            return Localisation.Icon_Angles_Surfaces;
                        case ImageViewType.AngleLines:
                            return Localisation.Icon_Angles_Lines;
                        case ImageViewType.DistanceGradient:
                            return Localisation.Icon_Projection_Gradient;
                        case ImageViewType.DistancePlan:
                            return Localisation.Icon_Projection_PlanView;
                        case ImageViewType.DistanceSide:
                            return Localisation.Icon_Projection_SideView;
                        case ImageViewType.Arc:
                            return Localisation.Icon_CircleArc_Arc;
                        case ImageViewType.Circle:
                            return Localisation.Icon_CircleArc_Circle;
                    }

                    break;
                // Pixel sizes are fixed text with an asterisk between the two numbers. The order
                // follows the member name, so _600x800 and _800x600 give different strings even
                // though they cover the same area.
                case ImageSize imageSize:
                    switch (imageSize)
                    {
                        case ImageSize._512x512:
                            return "512*512";
                        case ImageSize._600x800:
                            return "600*800";
                        case ImageSize._800x600:
                            return "800*600";
                        case ImageSize._1080x1080:
                            return "1080*1080";
                        case ImageSize._1200x1800:
                            return "1200*1800";
                        case ImageSize._1500x2100:
                            return "1500*2100";
                        case ImageSize._1800x1200:
                            return "1800*1200";
                        case ImageSize._2100x1500:
                            return "2100*1500";
                        case ImageSize._2400x2400:
                            return "2400*2400";
                        case ImageSize._4800x4800:
                            return "4800*4800";
                    }

                    break;
                // PNG and JPG return fixed text. SVG is the only format whose label depends on the
                // parameter.
                case ImageFormat format:
                    switch (format)
                    {
                        case ImageFormat.PNG:
                            return "PNG";
                        case ImageFormat.JPG:
                            return "JPG";
                        case ImageFormat.SVG:
                            // Only a boxed true bool suppresses the subtitle. Null, false, or a
                            // value of another type, such as a PdfExportScaleType, gives "SVG "
                            // followed by the localized subtitle.
                            var svgOnly = parameter is bool isSvgOnly && isSvgOnly;
                            return svgOnly
                                ? "SVG"
                                : "SVG " + Localisation.Export_Measurement_IMG_SVG_Subtitle;
                    }

                    break;
                // These two sections are constant patterns that compare against specific MSRFormat
                // values rather than matching the whole type. Any other MSRFormat member matches
                // no section and returns null.
                case MSRFormat.MFILE:
                    return Localisation.Export_Measurement_MSR_MFILE_Subtitle;
                case MSRFormat.MZIP:
                    return Localisation.Export_Measurement_MSR_MZIP_Subtitle;
                // Each sort key maps to its own Sort_Filter resource. Unlisted members break out
                // to the null return.
                case SortBy type:
                    switch (type)
                    {
                        case SortBy.Name:
                            return Localisation.Sort_Filter_Name;
                        case SortBy.Creation:
                            return Localisation.Sort_Filter_Creation;
                        case SortBy.LastModified:
                            return Localisation.Sort_Filter_Last_Modified;
                        case SortBy.LastOpened:
                            return Localisation.Sort_Filter_Last_Opened;
                    }

                    break;
                // Filter labels share the Sort_Filter resource family with the sort keys above.
                case FilterBy type:
                    switch (type)
                    {
                        case FilterBy.HasLayers:
                            return Localisation.Sort_Filter_Has_Layers;
                        case FilterBy.HasFloorplan:
                            // HasFloorplan gets a label only when both
                            // FeatureToggle.FloorPlanPrototypeSupported and
                            // DeveloperSettings.FloorplanOptionEnabled are true. Otherwise it
                            // returns null, the same result as an unknown value. The condition is
                            // evaluated on each call, so the label follows the current flag
                            // values.
                            return FeatureToggle.FloorPlanPrototypeSupported && DeveloperSettings.FloorplanOptionEnabled ? Localisation.Sort_Filter_Has_Floorplan : null;
                    }

                    break;
                // Ascending and descending map to their own resources. A cast integer outside
                // these two members returns null.
                case SortDirection direction:
                    switch (direction)
                    {
                        case SortDirection.Asc:
                            return Localisation.Sort_Filter_Sort_Direction_Ascending;
                        case SortDirection.Desc:
                            return Localisation.Sort_Filter_Sort_Direction_Descending;
                    }

                    break;
                // Rename, Export and Delete use File_Actions resources, which the CsvActions
                // section below also uses.
                case MeasurementFoldersViewModel.FileActions action:
                    switch (action)
                    {
                        case MeasurementFoldersViewModel.FileActions.Rename:
                            return Localisation.File_Actions_Rename;
                        case MeasurementFoldersViewModel.FileActions.MoveTo:
                            return Localisation.File_Actions_Move_To;
                        case MeasurementFoldersViewModel.FileActions.Export:
                            return Localisation.File_Actions_Export;
                        case MeasurementFoldersViewModel.FileActions.Delete:
                            return Localisation.File_Actions_Delete;
                        case MeasurementFoldersViewModel.FileActions.Color:
                            return Localisation.File_Actions_Color;
                        case MeasurementFoldersViewModel.FileActions.Layout:
                            // The " (beta)" suffix is a literal appended after the localized text,
                            // so it is the same whatever language the resource is in.
                            return Localisation.File_Actions_Layout + " (beta)";
                        case MeasurementFoldersViewModel.FileActions.Floorplan:
                            return Localisation.File_Actions_Floorplan;
                    }

                    break;
                // Labels come from three resource prefixes: the layer context menu, the
                // load-measurement context menu for Export, and Layer_Actions for Colour.
                case MeasurementLayersViewModel.LayerActions action:
                    switch (action)
                    {
                        case MeasurementLayersViewModel.LayerActions.Rename:
                            return Localisation.Measurement_Layers_Context_Menu_Rename;
                        case MeasurementLayersViewModel.LayerActions.Export:
                            return Localisation.Load_Measurement_Context_Menu_Export;
                        case MeasurementLayersViewModel.LayerActions.Delete:
                            return Localisation.Measurement_Layers_Context_Menu_Delete;
                        case MeasurementLayersViewModel.LayerActions.Layout:
                            // As with the file action above, " (beta)" is appended as fixed text
                            // after the localized resource.
                            return Localisation.Measurement_Layers_Context_Menu_Layout + " (beta)";
                        case MeasurementLayersViewModel.LayerActions.Colour:
                            return Localisation.Layer_Actions_Color;
                    }

                    break;
                // Rename, Export and Delete reuse the same File_Actions resources as the file
                // menu, so those items read identically in both menus. Duplicate appears only
                // here.
                case MeasurementFoldersViewModel.CsvActions action:
                    switch (action)
                    {
                        case MeasurementFoldersViewModel.CsvActions.Rename:
                            return Localisation.File_Actions_Rename;
                        case MeasurementFoldersViewModel.CsvActions.Duplicate:
                            return Localisation.File_Actions_Duplicate;
                        case MeasurementFoldersViewModel.CsvActions.Export:
                            return Localisation.File_Actions_Export;
                        case MeasurementFoldersViewModel.CsvActions.Delete:
                            return Localisation.File_Actions_Delete;
                    }

                    break;
                // Each double-tap level maps to its own resource, and any other value returns
                // null.
                case DoubleTapLevel level:
                    switch (level)
                    {
                        case DoubleTapLevel.High:
                            return Localisation.Double_Tap_High;
                        case DoubleTapLevel.Medium:
                            return Localisation.Double_Tap_Medium;
                        case DoubleTapLevel.Low:
                            return Localisation.Double_Tap_Low;
                    }

                    break;
                // The returned strings come from _Desc resources, so the label is the descriptive
                // text for each rate rather than a short name.
                case DataTransferRate type:
                    switch (type)
                    {
                        case DataTransferRate.Low:
                            return Localisation.Transfer_Rate_Low_Desc;
                        case DataTransferRate.High:
                            return Localisation.Transfer_Rate_High_Desc;
                    }

                    break;
                // As with the transfer rate, both durations map to _Desc resources.
                case TimerBarDuration timerBarDuration:
                    switch (timerBarDuration)
                    {
                        case TimerBarDuration.Default:
                            return Localisation.Timer_Bar_Duration_Default_Desc;
                        case TimerBarDuration.Extended:
                            return Localisation.Timer_Bar_Duration_Extended_Desc;
                    }

                    break;

                // The two setting-out view modes, Origin and Relative, each map to their
                // Setting_Out_ViewMode resource.
                case MeasuringUnitsSettings.SettingOutRelativism relativism:
                    switch (relativism)
                    {
                        case MeasuringUnitsSettings.SettingOutRelativism.Origin:
                            return Localisation.Setting_Out_ViewMode_Origin;
                        case MeasuringUnitsSettings.SettingOutRelativism.Relative:
                            return Localisation.Setting_Out_ViewMode_Relative;
                    }

                    break;
                // Each line-label option maps to an MMO_LineLabels resource. The Dimension member
                // uses the plural Dimensions resource.
                case MeasurementModeOptionSettings.LineLabels type:
                    switch (type)
                    {
                        case MeasurementModeOptionSettings.LineLabels.None:
                            return Localisation.MMO_LineLabels_None;
                        case MeasurementModeOptionSettings.LineLabels.Dimension:
                            return Localisation.MMO_LineLabels_Dimensions;
                        case MeasurementModeOptionSettings.LineLabels.SideNumber:
                            return Localisation.MMO_LineLabels_SideNumber;
                    }

                    break;
            }

            // Shared exit for null input, enum types not handled above, and members without a
            // case. Callers and bindings receive null here, never the enum member's name.
            return null;
        }
    }
}
