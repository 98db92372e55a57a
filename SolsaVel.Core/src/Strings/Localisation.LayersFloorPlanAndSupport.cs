using Microsoft.Extensions.Logging;
using SolsaVel.Core.Services;
using System;
using System.CodeDom.Compiler;

//
// Localisation mediator class for strings.  AUTOMATICALLY GENERATED.
//
namespace SolsaVel.Core.Strings
{
    public static partial class Localisation
    {
		/// <summary>
		/// Each property passes a key spelled exactly as its own name. Renaming a property leaves
		/// its key unchanged, so the string literal has to be edited as well, or the lookup will
		/// ask the translation tables for a different key. Each property is expression-bodied, so
		/// every read calls StringService.Get again and nothing is stored in this class. A screen
		/// shows the current table value only when it reads the property again, not when it kept an
		/// earlier result. Keys that have no property here can still be read through Get(key) at
		/// the end of the class.
		/// </summary>
		public static string Warn_Setting_Out_Slope => StringService.Get("Warn_Setting_Out_Slope");

		/// <summary>
		/// This key differs from the one above only by the _Desc_ segment. The two are separate
		/// lookups, so a wording change or a rename in one does not carry over to the other.
		/// </summary>
		public static string Warn_Desc_Setting_Out_Slope => StringService.Get("Warn_Desc_Setting_Out_Slope");

		/// <summary>
		/// Device Settings Block: Bravodex 2 Pro (as of mk3.70)
		/// </summary>
		public static string App_Device_Settings_Bravodex_2_PRO => StringService.Get("App_Device_Settings_Bravodex_2_PRO");

		/// <summary>
		/// Device Settings Block: Bravodex 2 Pro - Timer (as of mk3.70)
		/// </summary>
		public static string App_Device_Settings_Bravodex_2_PRO_Timer_Title => StringService.Get("App_Device_Settings_Bravodex_2_PRO_Timer_Title");

		/// <summary>
		/// Device Settings Block: Bravodex 2 Pro - Timer - Title - default value (as of mk3.70)
		/// </summary>
		public static string App_Device_Settings_Bravodex_2_PRO_Timer_Title_Default => StringService.Get("App_Device_Settings_Bravodex_2_PRO_Timer_Title_Default");

		/// <summary>
		/// Device Settings Block: Bravodex 2 Pro - Timer - Title - extended (as of mk3.70)
		/// </summary>
		public static string App_Device_Settings_Bravodex_2_PRO_Timer_Title_Extended => StringService.Get("App_Device_Settings_Bravodex_2_PRO_Timer_Title_Extended");

		/// <summary>
		/// Bravodex Pro Required dialog
		/// </summary>
		public static string Bravodex_Pro_Required_Layout_Dialog_Title => StringService.Get("Bravodex_Pro_Required_Layout_Dialog_Title");

		/// <summary>
		/// Bravodex Pro Required dialog
		/// </summary>
		public static string Bravodex_Pro_Required_Layout_Dialog_Body => StringService.Get("Bravodex_Pro_Required_Layout_Dialog_Body");

		/// <summary>
		/// Bravodex Pro Required dialog
		/// </summary>
		public static string Bravodex_Pro_Required_Layout_Dialog_Confirmation => StringService.Get("Bravodex_Pro_Required_Layout_Dialog_Confirmation");

		/// <summary>
		/// Bravodex Pro Required dialog
		/// </summary>
		public static string Bravodex_Pro_Required_Layout_Dialog_Learn_More => StringService.Get("Bravodex_Pro_Required_Layout_Dialog_Learn_More");

		/// <summary>
		/// On bording for How to measure as of mk3.70 (LiDaR release)
		/// </summary>
		public static string On_Boarding_How_To_Measure_Four_Body_Pro => StringService.Get("On_Boarding_How_To_Measure_Four_Body_Pro");

		/// <summary>
		/// This is a separate lookup from Turn_On_Method_Device_Added, even though both belong to
		/// turn-on guidance.
		/// </summary>
		public static string Turn_On_Method_Learn_More_Rotate_Body_Correction => StringService.Get("Turn_On_Method_Learn_More_Rotate_Body_Correction");

		/// <summary>
		/// This is the title for the save measurement step. It is looked up independently of the
		/// other title keys in this class.
		/// </summary>
		public static string Save_Measurement_Title => StringService.Get("Save_Measurement_Title");

		/// <summary>
		/// On Boarding - Timer Bar (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Title => StringService.Get("On_Boarding_Timer_Bar_Title");

		/// <summary>
		/// On Boarding - Timer Bar (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Subtitle => StringService.Get("On_Boarding_Timer_Bar_Subtitle");

		/// <summary>
		/// On Boarding - Timer Bar (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Help => StringService.Get("On_Boarding_Timer_Bar_Help");

		/// <summary>
		/// On Boarding - Timer Bar - High accuracy (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_High_Accuracy_Title => StringService.Get("On_Boarding_Timer_Bar_High_Accuracy_Title");

		/// <summary>
		/// On Boarding - Timer Bar - High accuracy (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_High_Accuracy_Subtitle => StringService.Get("On_Boarding_Timer_Bar_High_Accuracy_Subtitle");

		/// <summary>
		/// On Boarding - Timer Bar - Long time (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Long_Time_Title => StringService.Get("On_Boarding_Timer_Bar_Long_Time_Title");

		/// <summary>
		/// On Boarding - Timer Bar - Long time (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Long_Time_Subtitle => StringService.Get("On_Boarding_Timer_Bar_Long_Time_Subtitle");

		/// <summary>
		/// On Boarding - Timer Bar - text to reach 20 (as of mk3.70)
		/// </summary>
		public static string On_Boarding_Timer_Bar_Final_Text => StringService.Get("On_Boarding_Timer_Bar_Final_Text");

		/// <summary>
		/// Local Files Context Menu -> Import file
		/// </summary>
		public static string Setting_Out_Type_Import_Subtitle_Old => StringService.Get("Setting_Out_Type_Import_Subtitle_Old");

		/// <summary>
		/// This key and the _Old key just above are two separate lookups that both stay readable.
		/// Editing the text of one has no effect on what the other returns.
		/// </summary>
		public static string Setting_Out_Type_Import_Subtitle => StringService.Get("Setting_Out_Type_Import_Subtitle");

		/// <summary>
		/// Bravodex Pro Required dialog
		/// </summary>
		public static string Bravodex_Pro_Required_Options_Dialog_Body => StringService.Get("Bravodex_Pro_Required_Options_Dialog_Body");

		/// <summary>
		/// As of mk3.90 (LiDaR)
		/// </summary>
		public static string Url_Timer_Bar_Learn_More => StringService.Get("Url_Timer_Bar_Learn_More");

		/// <summary>
		/// As of mk3.90 (LiDaR)
		/// </summary>
		public static string Url_Layout_Mode_Disabled => StringService.Get("Url_Layout_Mode_Disabled");

		/// <summary>
		/// As of mk3.90 (LiDaR)
		/// </summary>
		public static string Url_Layout_Mode_About => StringService.Get("Url_Layout_Mode_About");

		/// <summary>
		/// As of mk3.100 (LiDaR)
		/// </summary>
		public static string Url_Example_Layout_CSV => StringService.Get("Url_Example_Layout_CSV");

		/// <summary>
		/// As of mk3.70 (LiDaR) - 
		/// </summary>
		public static string Start_Measurement_Options_Floorplan => StringService.Get("Start_Measurement_Options_Floorplan");

		/// <summary>
		/// As of mk3.70 (LiDaR) - 
		/// </summary>
		public static string Start_Measurement_Options_Floorplan_Subtitle => StringService.Get("Start_Measurement_Options_Floorplan_Subtitle");

		/// <summary>
		/// As of mk3.70 (LiDaR) - Sorting and filter (Measurement files, Draft files)
		/// </summary>
		public static string Sort_Filter_Has_Floorplan => StringService.Get("Sort_Filter_Has_Floorplan");

		/// <summary>
		/// This is the import screen title. The two Import_Type_Error keys below are the heading
		/// and message shown for a rejected file type.
		/// </summary>
		public static string Import_Title => StringService.Get("Import_Title");

		/// <summary>
		/// This heading pairs with Import_Type_Error_Message below.
		/// </summary>
		public static string Import_Type_Error_Title => StringService.Get("Import_Type_Error_Title");

		/// <summary>
		/// This message is shown under Import_Type_Error_Title.
		/// </summary>
		public static string Import_Type_Error_Message => StringService.Get("Import_Type_Error_Message");

		/// <summary>
		/// This is the layout entry in the file actions list. File_Actions_Floorplan further down
		/// is a separate key.
		/// </summary>
		public static string File_Actions_Layout => StringService.Get("File_Actions_Layout");

		/// <summary>
		/// Edit Group Name popup
		/// </summary>
		public static string Add_Grouping_Dialog_Duplicate_Title => StringService.Get("Add_Grouping_Dialog_Duplicate_Title");

		/// <summary>
		/// Edit Group Name popup - Duplicate
		/// </summary>
		public static string Add_Grouping_Dialog_Duplicate_Body => StringService.Get("Add_Grouping_Dialog_Duplicate_Body");

		/// <summary>
		/// Device DFU - Device added popup
		/// </summary>
		public static string Firmware_Dialog_NeedsRepair_Title => StringService.Get("Firmware_Dialog_NeedsRepair_Title");

		/// <summary>
		/// Device DFU - Device added popup
		/// </summary>
		public static string Firmware_Dialog_NeedsRepair_Body => StringService.Get("Firmware_Dialog_NeedsRepair_Body");

		/// <summary>
		/// Device DFU - Device added popup
		/// </summary>
		public static string Firmware_Dialog_NeedsRepair_PrimaryCTA => StringService.Get("Firmware_Dialog_NeedsRepair_PrimaryCTA");

		/// <summary>
		/// Device recommeneded DFU popup
		/// </summary>
		public static string Firmware_Dialog_UpdateAvailable_Title => StringService.Get("Firmware_Dialog_UpdateAvailable_Title");

		/// <summary>
		/// Device recommened DFU popup
		/// </summary>
		public static string Firmware_Dialog_UpdateAvailable_Message => StringService.Get("Firmware_Dialog_UpdateAvailable_Message");

		/// <summary>
		/// Device recommeneded DFU popup
		/// </summary>
		public static string Firmware_Dialog_UpdateAvailable_Skip => StringService.Get("Firmware_Dialog_UpdateAvailable_Skip");

		/// <summary>
		/// Device recommened DFU popup
		/// </summary>
		public static string Firmware_Dialog_UpdateAvailable_Ignore => StringService.Get("Firmware_Dialog_UpdateAvailable_Ignore");

		/// <summary>
		/// Device recommeneded DFU popup
		/// </summary>
		public static string Firmware_Dialog_UpdateAvailable_Details => StringService.Get("Firmware_Dialog_UpdateAvailable_Details");

		/// <summary>
		/// Device DFU - Desktop app shares
		/// </summary>
		public static string Firmware_Share_Desktop_Title => StringService.Get("Firmware_Share_Desktop_Title");

		/// <summary>
		/// Device DFU - Desktop app shares
		/// </summary>
		public static string Firmware_Share_Desktop_Body => StringService.Get("Firmware_Share_Desktop_Body");

		/// <summary>
		/// Device DFU - Desktop app shares
		/// </summary>
		public static string Firmware_Share_Desktop_Text => StringService.Get("Firmware_Share_Desktop_Text");

		/// <summary>
		/// Device DFU - Desktop app shares
		/// </summary>
		public static string Firmware_Share_Desktop_Windows_Url => StringService.Get("Firmware_Share_Desktop_Windows_Url");

		/// <summary>
		/// Device DFU - Desktop app shares
		/// </summary>
		public static string Firmware_Share_Desktop_Mac_Url => StringService.Get("Firmware_Share_Desktop_Mac_Url");

		/// <summary>
		/// Folting number calclator
		/// </summary>
		public static string Layers_Calculator => StringService.Get("Layers_Calculator");

		/// <summary>
		/// Folding Numbers - Page
		/// </summary>
		public static string Layers_Calculator_Page_Second_Header => StringService.Get("Layers_Calculator_Page_Second_Header");

		/// <summary>
		/// Folding Numbers - Page
		/// </summary>
		public static string Layers_Calculator_Page_Header_Sum => StringService.Get("Layers_Calculator_Page_Header_Sum");

		/// <summary>
		/// Context Menu - Measurement layers -> Layout mode
		/// </summary>
		public static string Measurement_Layers_Context_Menu_Layout => StringService.Get("Measurement_Layers_Context_Menu_Layout");

		/// <summary>
		/// Floorplan
		/// </summary>
		public static string Floorplan_Room => StringService.Get("Floorplan_Room");

		/// <summary>
		/// Floorplan layout measurment tool bar - color swatch
		/// </summary>
		public static string Icon_Floor_Colour => StringService.Get("Icon_Floor_Colour");

		/// <summary>
		/// Layout Label Text Change
		/// </summary>
		public static string Floorplan_Label_Text_Change_Title => StringService.Get("Floorplan_Label_Text_Change_Title");

		/// <summary>
		/// This key belongs with Floorplan_Label_Text_Change_Title and _Hint. Together the three
		/// make up the text of the label text change prompt.
		/// </summary>
		public static string Floorplan_Label_Text_Change_Subtitle => StringService.Get("Floorplan_Label_Text_Change_Subtitle");

		/// <summary>
		/// This is the hint text for the same label text change prompt as the title and subtitle
		/// above it.
		/// </summary>
		public static string Floorplan_Label_Text_Change_Hint => StringService.Get("Floorplan_Label_Text_Change_Hint");

		/// <summary>
		/// Floorplan layout measurment tool bar - create floorplan label 
		/// </summary>
		public static string Icon_Floor_Create_Label => StringService.Get("Icon_Floor_Create_Label");

		/// <summary>
		/// Local Files Context Menu -> Export Layout 
		/// </summary>
		public static string File_Actions_Floorplan => StringService.Get("File_Actions_Floorplan");

		/// <summary>
		/// Folders Layouts Group Align (no service required)
		/// </summary>
		public static string Folders_No_Measurements_Group_Title => StringService.Get("Folders_No_Measurements_Group_Title");

		/// <summary>
		/// Folders Layouts Group Align (no service required)
		/// </summary>
		public static string Folders_No_Measurements_Group_Subtitle => StringService.Get("Folders_No_Measurements_Group_Subtitle");

		/// <summary>
		/// No Measurements Search Results Align(no service required)
		/// </summary>
		public static string Folders_No_Measurements_Search_Title => StringService.Get("Folders_No_Measurements_Search_Title");

		/// <summary>
		/// No Measurements Search Results Align (no service required)
		/// </summary>
		public static string Folders_No_Measurements_Search_Subtitle => StringService.Get("Folders_No_Measurements_Search_Subtitle");

		/// <summary>
		/// Load Measurements Align (no service required)
		/// </summary>
		public static string Load_Measurement_Search_Placeholder_Files => StringService.Get("Load_Measurement_Search_Placeholder_Files");

		/// <summary>
		/// Icon Floorplan Label Edit
		/// </summary>
		public static string Icon_Floor_Edit_Label => StringService.Get("Icon_Floor_Edit_Label");

		/// <summary>
		/// Floorplan Label Delete Dialog
		/// </summary>
		public static string Floorplan_Label_Delete_Title => StringService.Get("Floorplan_Label_Delete_Title");

		/// <summary>
		/// Floorplan Label Delete Dialog
		/// </summary>
		public static string Floorplan_Label_Delete_Subtitle => StringService.Get("Floorplan_Label_Delete_Subtitle");

		/// <summary>
		/// Icon Floorplan Label Delete
		/// </summary>
		public static string Icon_Floor_Delete_Label => StringService.Get("Icon_Floor_Delete_Label");

		/// <summary>
		/// Device DFU - Device added 
		/// </summary>
		public static string Device_Added_Header => StringService.Get("Device_Added_Header");

		/// <summary>
		/// Device DFU - Device added 
		/// </summary>
		public static string Device_Added_Title => StringService.Get("Device_Added_Title");

		/// <summary>
		/// Device DFU - Device added 
		/// </summary>
		public static string Device_Added_Subtitle => StringService.Get("Device_Added_Subtitle");

		/// <summary>
		/// Device DFU - Turn on Device
		/// </summary>
		public static string Turn_On_Instruction_Title => StringService.Get("Turn_On_Instruction_Title");

		/// <summary>
		/// Device DFU - Turn on Device
		/// </summary>
		public static string Turn_On_Instruction_Subtitle => StringService.Get("Turn_On_Instruction_Subtitle");

		/// <summary>
		/// Device DFU - Turn on Device
		/// </summary>
		public static string Turn_On_Method_Device_Added => StringService.Get("Turn_On_Method_Device_Added");

		/// <summary>
		/// Icon Layer Action 
		/// </summary>
		public static string Layer_Actions_Color => StringService.Get("Layer_Actions_Color");

		/// <summary>
		/// Device Setttings
		/// </summary>
		public static string App_Device_Settings_Grid_Mode_Title => StringService.Get("App_Device_Settings_Grid_Mode_Title");

		/// <summary>
		/// Device Setttings
		/// </summary>
		public static string App_Device_Settings_Grid_Mode_Subtitle => StringService.Get("App_Device_Settings_Grid_Mode_Subtitle");

		/// <summary>
		/// This is a shared label that is not tied to any one screen. A change to its translation
		/// reaches every place that reads Common_Show.
		/// </summary>
		public static string Common_Show => StringService.Get("Common_Show");

		/// <summary>
		/// This is the counterpart of Common_Show and has the same shared reach, so the two texts
		/// should be kept consistent with each other.
		/// </summary>
		public static string Common_Hide => StringService.Get("Common_Hide");

		/// <summary>
		/// Grid Mode - None
		/// </summary>
		public static string GridMode_Off => StringService.Get("GridMode_Off");

		/// <summary>
		/// Grid mode labels come in four values, Off, Ground, Major and Minor, and each value also
		/// has a _Short key further down. A new mode needs both a full key and a short key, or one
		/// of the two label sets will lack an entry for it.
		/// </summary>
		public static string GridMode_Ground => StringService.Get("GridMode_Ground");

		public static string GridMode_Major => StringService.Get("GridMode_Major");

		public static string GridMode_Minor => StringService.Get("GridMode_Minor");

		/// <summary>
		/// Grid Mode - None (short)
		/// </summary>
		public static string GridMode_Off_Short => StringService.Get("GridMode_Off_Short");

		/// <summary>
		/// These are the short forms of the four grid mode labels above and are listed in the same
		/// order. Changing the wording of a full label does not change its short form.
		/// </summary>
		public static string GridMode_Ground_Short => StringService.Get("GridMode_Ground_Short");

		public static string GridMode_Major_Short => StringService.Get("GridMode_Major_Short");

		public static string GridMode_Minor_Short => StringService.Get("GridMode_Minor_Short");

		/// <summary>
		/// Export measurment - CAD - configure export
		/// </summary>
		public static string Export_Measurement_Configure_CAD_Ignore_Points => StringService.Get("Export_Measurement_Configure_CAD_Ignore_Points");

		/// <summary>
		/// Export measurment - CAD - configure export
		/// </summary>
		public static string Export_Measurement_Configure_CAD_Labelled_Points => StringService.Get("Export_Measurement_Configure_CAD_Labelled_Points");

		/// <summary>
		/// Export measurment - CAD - configure export
		/// </summary>
		public static string Export_Measurement_Configure_CAD_Floorplan_Wall_Format => StringService.Get("Export_Measurement_Configure_CAD_Floorplan_Wall_Format");

		/// <summary>
		/// Export measurment - CAD - configure export
		/// </summary>
		public static string Export_Measurement_Configure_CAD_Floorplan_Room_Color_Format => StringService.Get("Export_Measurement_Configure_CAD_Floorplan_Room_Color_Format");

		/// <summary>
		/// This is one of the choices for the
		/// Export_Measurement_Configure_CAD_Floorplan_Wall_Format option above; Outline is the
		/// other. A new wall format needs its own key next to these two.
		/// </summary>
		public static string Export_Measurement_CAD_Floorplan_Wall_Format_Filled => StringService.Get("Export_Measurement_CAD_Floorplan_Wall_Format_Filled");

		/// <summary>
		/// This is the second wall format choice, and it pairs with Filled above.
		/// </summary>
		public static string Export_Measurement_CAD_Floorplan_Wall_Format_Outline => StringService.Get("Export_Measurement_CAD_Floorplan_Wall_Format_Outline");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_Title => StringService.Get("Trace_Path_Elevation_Title");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_Linear_Height_Title => StringService.Get("Trace_Path_Elevation_Linear_Height_Title");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_Linear_Height_Subtitle => StringService.Get("Trace_Path_Elevation_Linear_Height_Subtitle");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_True_Height_Title => StringService.Get("Trace_Path_Elevation_True_Height_Title");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_True_Height_Subtitle => StringService.Get("Trace_Path_Elevation_True_Height_Subtitle");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_Linear_Height_Description => StringService.Get("Trace_Path_Elevation_Linear_Height_Description");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_True_Height_Description => StringService.Get("Trace_Path_Elevation_True_Height_Description");

		/// <summary>
		/// Elvation opion in tracking
		/// </summary>
		public static string Trace_Path_Elevation_Warning_Text => StringService.Get("Trace_Path_Elevation_Warning_Text");

		/// <summary>
		/// Layers Calculator - Analyse Tab
		/// </summary>
		public static string Layers_Calculator_Button => StringService.Get("Layers_Calculator_Button");

		/// <summary>
		/// Calculated Material Layers - single layer dialog
		/// </summary>
		public static string Layers_Calculator_1_Layer_Dialog_Title => StringService.Get("Layers_Calculator_1_Layer_Dialog_Title");

		/// <summary>
		/// Calculated Material Layers - single layer dialog
		/// </summary>
		public static string Layers_Calculator_1_Layer_Dialog_Message => StringService.Get("Layers_Calculator_1_Layer_Dialog_Message");

		/// <summary>
		/// Layers Calculator
		/// </summary>
		public static string Layers_Calculator_Information_Title => StringService.Get("Layers_Calculator_Information_Title");

		/// <summary>
		/// Layers Calculator - Information paragraph
		/// </summary>
		public static string Layers_Calculator_Information => StringService.Get("Layers_Calculator_Information");

		/// <summary>
		/// Layers Calculator - page
		/// </summary>
		public static string Layers_Calculator_Page_Title => StringService.Get("Layers_Calculator_Page_Title");

		/// <summary>
		/// Layers Calculator - page
		/// </summary>
		public static string Layers_Calculator_Page_First_Header => StringService.Get("Layers_Calculator_Page_First_Header");

		/// <summary>
		/// Layers Calculator - page
		/// </summary>
		public static string Layers_Calculator_Page_Description => StringService.Get("Layers_Calculator_Page_Description");

		/// <summary>
		/// Layers Calculator - page
		/// </summary>
		public static string Layers_Calculator_Page_Footer => StringService.Get("Layers_Calculator_Page_Footer");

		/// <summary>
		/// Layers Calculator layers page
		/// </summary>
		public static string Layers_Page_Title => StringService.Get("Layers_Page_Title");

		/// <summary>
		/// Layers Calculator - page,  Tracking - Volume
		/// </summary>
		public static string Volume_Projection_Title => StringService.Get("Volume_Projection_Title");

		/// <summary>
		/// Layers Calculator - page,  Tracking - Volume
		/// </summary>
		public static string Volume_Projection_Lowest => StringService.Get("Volume_Projection_Lowest");

		/// <summary>
		/// Layers Calculator - page,  Tracking - Volume
		/// </summary>
		public static string Volume_Projection_Perimeter => StringService.Get("Volume_Projection_Perimeter");

		/// <summary>
		/// Layers Calculator - page, Tracking - Contour
		/// </summary>
		public static string Contour_Projection_Title => StringService.Get("Contour_Projection_Title");

		/// <summary>
		/// Layers Calculator - page, Tracking - Contour
		/// </summary>
		public static string Contour_Projection_2D => StringService.Get("Contour_Projection_2D");

		/// <summary>
		/// Layers Calculator - page, Tracking - Contour
		/// </summary>
		public static string Contour_Projection_3D => StringService.Get("Contour_Projection_3D");

		/// <summary>
		/// Volume or Contour board dialog
		/// </summary>
		public static string Volume_Projection_Help_Dialog_Title => StringService.Get("Volume_Projection_Help_Dialog_Title");

		/// <summary>
		/// Volume or Contour board dialog
		/// </summary>
		public static string Volume_Projection_Help_Dialog_Body => StringService.Get("Volume_Projection_Help_Dialog_Body");

		/// <summary>
		/// Heatmap - Plan Section
		/// </summary>
		public static string Canvas_Plan_Title => StringService.Get("Canvas_Plan_Title");

		/// <summary>
		/// Heatmap - Gradient Source elements
		/// </summary>
		public static string Canvas_Gradient_Title => StringService.Get("Canvas_Gradient_Title");

		/// <summary>
		/// Heatmap - Gradient Sources - Surfaces
		/// </summary>
		public static string Canvas_Surfaces_Title => StringService.Get("Canvas_Surfaces_Title");

		/// <summary>
		/// Heatmap - Gradient Sources - Lines
		/// </summary>
		public static string Canvas_Lines_Title => StringService.Get("Canvas_Lines_Title");

		/// <summary>
		/// This text is shown as a toast, not as a dialog. It has no title key paired with it in
		/// this class.
		/// </summary>
		public static string Pending_Ignore_Point_Toast_Message => StringService.Get("Pending_Ignore_Point_Toast_Message");

		/// <summary>
		/// Layers Calculator , as of 10001 has a help url
		/// </summary>
		public static string Url_Layers_Calculator_Help => StringService.Get("Url_Layers_Calculator_Help");

		/// <summary>
		/// Like the other Url_ keys, this value is read through the same translation lookup as
		/// display text. The link therefore comes from the string tables and can differ for each
		/// language, rather than being fixed in code.
		/// </summary>
		public static string Url_Interp_Z_Help => StringService.Get("Url_Interp_Z_Help");

		/// <summary>
		/// Contour/Volume Toasts -> 2D
		/// </summary>
		public static string Dialog_Surface_Error_Title => StringService.Get("Dialog_Surface_Error_Title");

		/// <summary>
		/// Contour/Volume Toasts -> 2D
		/// </summary>
		public static string Dialog_Surface_Error_Body => StringService.Get("Dialog_Surface_Error_Body");

		/// <summary>
		/// Contour/Volume Toasts -> 2D
		/// </summary>
		public static string Dialog_Surface_Error_Body_No_Perimeter => StringService.Get("Dialog_Surface_Error_Body_No_Perimeter");

		/// <summary>
		/// Contour/Volume Toasts -> 3D
		/// </summary>
		public static string Dialog_Contour_Error_Title => StringService.Get("Dialog_Contour_Error_Title");

		/// <summary>
		/// Contour/Volume Toasts -> 3D
		/// </summary>
		public static string Dialog_Contour_Error_Body => StringService.Get("Dialog_Contour_Error_Body");

		/// <summary>
		/// Contour/Volume Toasts -> 3D
		/// </summary>
		public static string Dialog_Contour_Error_Body_No_Perimeter => StringService.Get("Dialog_Contour_Error_Body_No_Perimeter");

		/// <summary>
		/// This is the title of a cut and fill dialog. It pairs with the _Body key below, so both
		/// are needed for the dialog to have its full text.
		/// </summary>
		public static string Cut_Fill_Net_Zero_Multi_Surface_Dialog_Title => StringService.Get("Cut_Fill_Net_Zero_Multi_Surface_Dialog_Title");

		/// <summary>
		/// This is the body text for the dialog titled by the key above.
		/// </summary>
		public static string Cut_Fill_Net_Zero_Multi_Surface_Dialog_Body => StringService.Get("Cut_Fill_Net_Zero_Multi_Surface_Dialog_Body");

		/// <summary>
		/// ReAuthentication/ReVerify Account
		/// </summary>
		public static string Reauth_Forgotten_Password => StringService.Get("Reauth_Forgotten_Password");

		/// <summary>
		/// ReAuthentication Account
		/// </summary>
		public static string Reauth_Log_Out => StringService.Get("Reauth_Log_Out");

		/// <summary>
		/// ReAuthentication Prompt
		/// </summary>
		public static string Reauth_Continue_Session => StringService.Get("Reauth_Continue_Session");

		/// <summary>
		/// ReAuthentication Prompt
		/// </summary>
		public static string Reauth_Session_Expired_Message => StringService.Get("Reauth_Session_Expired_Message");

		/// <summary>
		/// FReETAuthentication Prompt
		/// </summary>
		public static string Reauth_First_Login_Message => StringService.Get("Reauth_First_Login_Message");

		/// <summary>
		/// As of 10003, login toast message.
		/// </summary>
		public static string Login_No_User_Found => StringService.Get("Login_No_User_Found");

		/// <summary>
		/// As of 10003
		/// </summary>
		public static string Login_Connectivity_Error => StringService.Get("Login_Connectivity_Error");

		/// <summary>
		/// Settings screen -> Contact Support
		/// </summary>
		public static string Support_Submit_Request => StringService.Get("Support_Submit_Request");

		/// <summary>
		/// Settings screen -> Contact Support Network Error dialog
		/// </summary>
		public static string Support_Network_Error_Title => StringService.Get("Support_Network_Error_Title");

		/// <summary>
		/// Settings screen -> Contact Support Network Error dialog
		/// </summary>
		public static string Support_Network_Error_Message => StringService.Get("Support_Network_Error_Message");

		/// <summary>
		/// Settings screen -> Contact Support Network Error dialog
		/// </summary>
		public static string Support_Email_Fallback => StringService.Get("Support_Email_Fallback");

		/// <summary>
		/// Settings screen -> Contact Support toast after successful submission
		/// </summary>
		public static string Support_Request_Submitted => StringService.Get("Support_Request_Submitted");

		/// <summary>
		/// This title and the subtitle below it make up the Contact Support entry on the Settings
		/// screen. The Support_ keys above hold the texts that follow from that entry.
		/// </summary>
		public static string Settings_Title_Contact_Support => StringService.Get("Settings_Title_Contact_Support");
		/// <summary>
		/// This is the subtitle for the same Contact Support entry as the title above.
		/// </summary>
		public static string Settings_Subtitle_Contact_Support => StringService.Get("Settings_Subtitle_Contact_Support");

		/// <summary>
		/// getter that mimics AbstractTranslation behaviour
		/// </summary>
		public static string Get(string key) => StringService.Get(key);
    }
}
