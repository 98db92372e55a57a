namespace SolsaVel.Core.Strings
{
    public static partial class Localisation
    {
				///<summary>
				/// Title of popup displayed when path can not be completed.
				///</summary>
				public static string Edit_Paths_Split_Fail_Dialog_Title => StringService.Get("Edit_Paths_Split_Fail_Dialog_Title");

				///<summary>
				/// Body of popup displayed when path can not be completed.
				///</summary>
				public static string Edit_Paths_Split_Fail_Dialog_Body => StringService.Get("Edit_Paths_Split_Fail_Dialog_Body");

				///<summary>
				/// Title of popup displayed when selected pair of paths can not be joined.
				///</summary>
				public static string Edit_Paths_Join_Fail_Dialog_Title => StringService.Get("Edit_Paths_Join_Fail_Dialog_Title");

				///<summary>
				/// Body of popup displayed when selected pair of paths can not be joined.
				///</summary>
				public static string Edit_Paths_Join_Fail_Dialog_Body => StringService.Get("Edit_Paths_Join_Fail_Dialog_Body");

				///<summary>
				/// Title of popup displayed when selected pair of paths have different types, and the user has requested they be joined.
				///</summary>
				public static string Edit_Paths_Join_Different_Confirmation_Dialog_Title => StringService.Get("Edit_Paths_Join_Different_Confirmation_Dialog_Title");

				///<summary>
				/// Body of popup displayed when selected pair of paths have different types, and the user has requested they be joined.
				///</summary>
				public static string Edit_Paths_Join_Different_Confirmation_Dialog_Body => StringService.Get("Edit_Paths_Join_Different_Confirmation_Dialog_Body");

				///<summary>
				/// Title of popup displayed when paths have been modified, then the Reset button is pressed.
				///</summary>
				public static string Edit_Paths_Reset_Confirmation_Dialog_Title => StringService.Get("Edit_Paths_Reset_Confirmation_Dialog_Title");

				///<summary>
				/// Body of popup displayed when paths have been modified, then the Reset button is pressed.
				///</summary>
				public static string Edit_Paths_Reset_Confirmation_Dialog_Body => StringService.Get("Edit_Paths_Reset_Confirmation_Dialog_Body");

				///<summary>
				/// Title of popup displayed when paths can not be restored to their original scan-derived form.
				///</summary>
				public static string Edit_Paths_Reset_Fail_Dialog_Title => StringService.Get("Edit_Paths_Reset_Fail_Dialog_Title");

				///<summary>
				/// Body of popup displayed when paths can not be restored to their original scan-derived form.
				///</summary>
				public static string Edit_Paths_Reset_Fail_Dialog_Body => StringService.Get("Edit_Paths_Reset_Fail_Dialog_Body");

				///<summary>
				/// The title which is displayed for an entry in the Load Measurement List which was auto saved if that applies.
				///</summary>
				public static string Load_Measurement_Entry_Autosaved_Label => StringService.Get("Load_Measurement_Entry_Autosaved_Label");

				///<summary>
				/// The title which is displayed for an entry in the Load Measurement List which shows the date/time a measurement was created.
				///</summary>
				public static string Load_Measurement_Entry_Created_Label => StringService.Get("Load_Measurement_Entry_Created_Label");

				///<summary>
				/// The title which is displayed for an entry in the Load Measurement List which shows the date/time a measurement was modified if applicable.
				///</summary>
				public static string Load_Measurement_Entry_Modified_Label => StringService.Get("Load_Measurement_Entry_Modified_Label");

				///<summary>
				/// Section heading for setting the scan cross-section visibility.
				///</summary>
				public static string Cross_Section_Title => StringService.Get("Cross_Section_Title");

				///<summary>
				/// Indication that the chosen cross-section measurement is extrapolated.
				///</summary>
				public static string Cross_Section_Extrapolated_Hint => StringService.Get("Cross_Section_Extrapolated_Hint");

				///<summary>
				/// Indication that the chosen cross-section measurement consists of multiple scans; a multilayer scan.
				///</summary>
				public static string Cross_Section_Multilayer_Hint => StringService.Get("Cross_Section_Multilayer_Hint");

				///<summary>
				/// Button action to open the Cross Section page.
				///</summary>
				public static string Cross_Section_Button_Title => StringService.Get("Cross_Section_Button_Title");

				///<summary>
				/// Title of options page shown after pressing &#34;Complete Tool&#34; in the Edit view.
				///</summary>
				public static string Complete_Tool_Option_Dialog_Title => StringService.Get("Complete_Tool_Option_Dialog_Title");

				///<summary>
				/// Body of options page shown after pressing &#34;Complete Tool&#34; in the Edit view.
				///</summary>
				public static string Complete_Tool_Option_Dialog_Body => StringService.Get("Complete_Tool_Option_Dialog_Body");

				///<summary>
				/// Option to join 2 paths in Complete Tool
				///</summary>
				public static string Complete_Tool_Option_Dialog_Join => StringService.Get("Complete_Tool_Option_Dialog_Join");

				///<summary>
				/// Option to extrapolate to an edge in Complete Tool
				///</summary>
				public static string Complete_Tool_Option_Dialog_Edge => StringService.Get("Complete_Tool_Option_Dialog_Edge");

				///<summary>
				/// Display options screen title
				///</summary>
				public static string Display_Options_Title => StringService.Get("Display_Options_Title");

				///<summary>
				/// Display options screen sidebar title
				///</summary>
				public static string Display_Options_Options_Title => StringService.Get("Display_Options_Options_Title");

				///<summary>
				/// Display options screen on screen measurements preference title
				///</summary>
				public static string Display_Options_OnScreenPrefs_Title => StringService.Get("Display_Options_OnScreenPrefs_Title");

				///<summary>
				/// Display options screen export measurements preference title
				///</summary>
				public static string Display_Options_ExportPrefs_Title => StringService.Get("Display_Options_ExportPrefs_Title");

				///<summary>
				/// Display options screen bravodex coach title
				///</summary>
				public static string Display_Options_BravodexCoach_Title => StringService.Get("Display_Options_BravodexCoach_Title");

				///<summary>
				/// Display options screen tips title
				///</summary>
				public static string Display_Options_Tips_Title => StringService.Get("Display_Options_Tips_Title");

				///<summary>
				/// Display options screen language title
				///</summary>
				public static string Display_Options_Language_Title => StringService.Get("Display_Options_Language_Title");

				///<summary>
				/// Account and Device Management Title
				///</summary>
				public static string Account_And_Device_Management_Title => StringService.Get("Account_And_Device_Management_Title");

				///<summary>
				/// Account and Device Management Device
				///</summary>
				public static string Account_And_Device_Management_Device_Title => StringService.Get("Account_And_Device_Management_Device_Title");

				///<summary>
				/// Account and Device Management Device
				///</summary>
				public static string Account_And_Device_Management_Device_Menu_Title => StringService.Get("Account_And_Device_Management_Device_Menu_Title");

				///<summary>
				/// Account and Device Management Device
				///</summary>
				public static string Account_And_Device_Management_Device_Prefs_Title => StringService.Get("Account_And_Device_Management_Device_Prefs_Title");

				///<summary>
				/// Account and Device Management Account
				///</summary>
				public static string Account_And_Device_Management_Account_Title => StringService.Get("Account_And_Device_Management_Account_Title");

				///<summary>
				/// Theme Selection Page section header title
				///</summary>
				public static string Theme_Selection_Title => StringService.Get("Theme_Selection_Title");

				///<summary>
				/// Option for closed measurement path defined as list of points surrounding summary measurement shape    used when guide taking measurements through MW connect
				///</summary>
				public static string Start_Measurement_Options_Closed_Shape => StringService.Get("Start_Measurement_Options_Closed_Shape");

				///<summary>
				/// Option for open measurement path defined as list of points along summary measurement shape    used when guide taking measurements through MW connect
				///</summary>
				public static string Start_Measurement_Options_Open_Shape => StringService.Get("Start_Measurement_Options_Open_Shape");

				///<summary>
				/// Option for measurement path showing angles defined as list of points capturing angles along  shape    used when guide taking measurements through MW connect
				///</summary>
				public static string Start_Measurement_Options_Angles => StringService.Get("Start_Measurement_Options_Angles");

				///<summary>
				/// Option for measurement path showing distance defined as list of line touching points defining measurement  angle/distance    used when guide taking measurements through MW connect
				///</summary>
				public static string Start_Measurement_Options_Distance => StringService.Get("Start_Measurement_Options_Distance");

				///<summary>
				/// The title of a dialog displayed when a scan has finished, which describes the errors and warnings flagged by Bravodex Coach.
				///</summary>
				public static string Bravodex_Coach_Banner_Title_Errors => StringService.Get("Bravodex_Coach_Banner_Title_Errors");

				///<summary>
				/// The title of a dialog displayed when a scan has finished, which describes the warnings flagged by Bravodex Coach.
				///</summary>
				public static string Bravodex_Coach_Banner_Title_Warnings => StringService.Get("Bravodex_Coach_Banner_Title_Warnings");

				///<summary>
				/// The content of a dialog displayed when a scan has finished, which describes the errors flagged by Bravodex Coach.
				///</summary>
				public static string Bravodex_Coach_Banner_Body_Errors => StringService.Get("Bravodex_Coach_Banner_Body_Errors");

				///<summary>
				/// The content of a dialog displayed when a scan has finished, which describes the warnings flagged by Bravodex Coach.
				///</summary>
				public static string Bravodex_Coach_Banner_Body_Warnings => StringService.Get("Bravodex_Coach_Banner_Body_Warnings");

				///<summary>
				/// The title at the top of the learn-more slideshow.
				///</summary>
				public static string Warnings_Overlay_Title => StringService.Get("Warnings_Overlay_Title");

				///<summary>
				/// The button label for advancing to the next slide.
				///</summary>
				public static string Warnings_Overlay_Next_Button_Title => StringService.Get("Warnings_Overlay_Next_Button_Title");

				///<summary>
				/// The button label to close the learn-more slideshow.
				///</summary>
				public static string Warnings_Overlay_Close_Button_Title => StringService.Get("Warnings_Overlay_Close_Button_Title");

				///<summary>
				/// The button label to navigate to the learn-more slideshow.  Also the title of the section.
				///</summary>
				public static string Warnings_Overlay_Learn_More_Button_Title => StringService.Get("Warnings_Overlay_Learn_More_Button_Title");

				///<summary>
				/// Option name for displaying units as metric e.g. cm/m
				///</summary>
				public static string Units_Dynamic_Metric_Title => StringService.Get("Units_Dynamic_Metric_Title");

				///<summary>
				/// Option name for displaying units as imperial e.g. inches
				///</summary>
				public static string Units_Dynamic_Imperial_Title => StringService.Get("Units_Dynamic_Imperial_Title");

				///<summary>
				/// Start Path Settings Screen Title
				///</summary>
				public static string App_Device_Settings_Start_Path_Title => StringService.Get("App_Device_Settings_Start_Path_Title");

				///<summary>
				/// Start Path Settings Screen Subtitle
				///</summary>
				public static string App_Device_Settings_Start_Path_Subtitle => StringService.Get("App_Device_Settings_Start_Path_Subtitle");

				///<summary>
				/// Screen Control Description Help
				///</summary>
				public static string ScreenGuide_Help => StringService.Get("ScreenGuide_Help");

				///<summary>
				/// Screen Control Description Settings
				///</summary>
				public static string ScreenGuide_Settings => StringService.Get("ScreenGuide_Settings");

				///<summary>
				/// Screen Control Description Battery
				///</summary>
				public static string ScreenGuide_Battery => StringService.Get("ScreenGuide_Battery");

				///<summary>
				/// Screen Control Description View
				///</summary>
				public static string ScreenGuide_View => StringService.Get("ScreenGuide_View");

				///<summary>
				/// Screen Control Description File
				///</summary>
				public static string ScreenGuide_File => StringService.Get("ScreenGuide_File");

				///<summary>
				/// Screen Control Description Edit
				///</summary>
				public static string ScreenGuide_Edit => StringService.Get("ScreenGuide_Edit");

				///<summary>
				/// Screen Control Description Layers
				///</summary>
				public static string ScreenGuide_Layers => StringService.Get("ScreenGuide_Layers");

				///<summary>
				/// Tooltip Description Help Title
				///</summary>
				public static string Tutorial_Tooltip_Title_Help => StringService.Get("Tutorial_Tooltip_Title_Help");

				///<summary>
				/// Tooltip Description Settings Title
				///</summary>
				public static string Tutorial_Tooltip_Title_Settings => StringService.Get("Tutorial_Tooltip_Title_Settings");

				///<summary>
				/// Tooltip Description Help Body
				///</summary>
				public static string Tutorial_Tooltip_Body_Help_A => StringService.Get("Tutorial_Tooltip_Body_Help_A");

				///<summary>
				/// Tooltip Description Settings Body
				///</summary>
				public static string Tutorial_Tooltip_Body_Settings_A => StringService.Get("Tutorial_Tooltip_Body_Settings_A");

				///<summary>
				/// Tooltip Description Settings Body
				///</summary>
				public static string Tutorial_Tooltip_Body_Settings_B => StringService.Get("Tutorial_Tooltip_Body_Settings_B");

				///<summary>
				/// Screen Control Description CrossSection_Disabled
				///</summary>
				public static string ScreenGuide_CrossSection_Disabled => StringService.Get("ScreenGuide_CrossSection_Disabled");

				///<summary>
				/// Screen Control Description CrossSection_Enabled
				///</summary>
				public static string ScreenGuide_CrossSection_Enabled => StringService.Get("ScreenGuide_CrossSection_Enabled");

				///<summary>
				/// Screen Control Description File Open
				///</summary>
				public static string ScreenGuide_File_Open => StringService.Get("ScreenGuide_File_Open");

				///<summary>
				/// Screen Control Description File Save
				///</summary>
				public static string ScreenGuide_File_Save => StringService.Get("ScreenGuide_File_Save");

				///<summary>
				/// Screen Control Description File Export
				///</summary>
				public static string ScreenGuide_File_Export => StringService.Get("ScreenGuide_File_Export");

				///<summary>
				/// Screen Control Description File Multi Export
				///</summary>
				public static string ScreenGuide_File_Multi_Export => StringService.Get("ScreenGuide_File_Multi_Export");

				///<summary>
				/// Screen Control Description Edit Complete Tool
				///</summary>
				public static string ScreenGuide_Edit_CompleteTool => StringService.Get("ScreenGuide_Edit_CompleteTool");

				///<summary>
				/// Screen Control Description Edit SquareUp
				///</summary>
				public static string ScreenGuide_Edit_SquareUp => StringService.Get("ScreenGuide_Edit_SquareUp");

				///<summary>
				/// Screen Control Description Edit Extrapolate Corner
				///</summary>
				public static string ScreenGuide_Edit_ExtrapolateCorner => StringService.Get("ScreenGuide_Edit_ExtrapolateCorner");

				///<summary>
				/// Screen Control Description Edit Edit Label
				///</summary>
				public static string ScreenGuide_Edit_EditLabel => StringService.Get("ScreenGuide_Edit_EditLabel");

				///<summary>
				/// Screen Control Description Edit Edit Auto Ignore
				///</summary>
				public static string ScreenGuide_Edit_AutoIgnore => StringService.Get("ScreenGuide_Edit_AutoIgnore");

				///<summary>
				/// Screen Control Description Edit Start Point
				///</summary>
				public static string ScreenGuide_Edit_StartPoint => StringService.Get("ScreenGuide_Edit_StartPoint");

				///<summary>
				/// Screen Control Description Edit Paths
				///</summary>
				public static string ScreenGuide_Edit_Paths => StringService.Get("ScreenGuide_Edit_Paths");

				///<summary>
				/// Screen Control Description Edit Reset
				///</summary>
				public static string ScreenGuide_Edit_Reset => StringService.Get("ScreenGuide_Edit_Reset");

				///<summary>
				/// Warning message about wrong credentials
				///</summary>
				public static string Login_Warning_Wrong_Credentials => StringService.Get("Login_Warning_Wrong_Credentials");

				///<summary>
				/// Title of popup displayed if there are problems with exporting to a folder.
				///</summary>
				public static string Export_Folder_Error_Title => StringService.Get("Export_Folder_Error_Title");

				///<summary>
				/// Body of popup displayed if problem is with exporting all files to a folder.
				///</summary>
				public static string Export_Folder_Error_Body_All => StringService.Get("Export_Folder_Error_Body_All");

				///<summary>
				/// Body of popup displayed if problem is with exporting only the measurement number folder
				///</summary>
				public static string Export_Folder_Error_Body_Number => StringService.Get("Export_Folder_Error_Body_Number");

				///<summary>
				/// Footer for settings list
				///</summary>
				public static string Settings_List_Select_Title => StringService.Get("Settings_List_Select_Title");

				///<summary>
				/// Title of section about configuring PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Title => StringService.Get("Export_Measurement_Configure_PDF_Title");

				///<summary>
				/// Title of subsection about configuration of PDF labels
				///</summary>
				public static string Export_Measurement_Configure_PDF_Labels_Title => StringService.Get("Export_Measurement_Configure_PDF_Labels_Title");

				///<summary>
				/// Title of subsection about configuration of PDF font size
				///</summary>
				public static string Export_Measurement_Configure_PDF_Font_Size_Title => StringService.Get("Export_Measurement_Configure_PDF_Font_Size_Title");

				///<summary>
				/// Title of subsection about configuration of PDF paper size
				///</summary>
				public static string Export_Measurement_Configure_PDF_Paper_Size_Title => StringService.Get("Export_Measurement_Configure_PDF_Paper_Size_Title");

				///<summary>
				/// Title of subsection about configuration of PDF auto-scale
				///</summary>
				public static string Export_Measurement_Configure_PDF_Scale_To_Fit_Title => StringService.Get("Export_Measurement_Configure_PDF_Scale_To_Fit_Title");

				///<summary>
				/// Title of subsection about configuration of PDF scale
				///</summary>
				public static string Export_Measurement_Configure_PDF_Scale_Title => StringService.Get("Export_Measurement_Configure_PDF_Scale_Title");

				///<summary>
				/// Title of subsection about configuration of PDF grid
				///</summary>
				public static string Export_Measurement_Configure_PDF_Grid_Title => StringService.Get("Export_Measurement_Configure_PDF_Grid_Title");

				///<summary>
				/// Title of subsection about configuration of PDF layers
				///</summary>
				public static string Export_Measurement_Configure_PDF_Layers_Title => StringService.Get("Export_Measurement_Configure_PDF_Layers_Title");

				///<summary>
				/// Title of subsection about configuration of PDF black and white setting
				///</summary>
				public static string Export_Measurement_Configure_PDF_Black_White_Title => StringService.Get("Export_Measurement_Configure_PDF_Black_White_Title");

				///<summary>
				/// Extra small font size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Extra_Small => StringService.Get("Export_Measurement_Configure_PDF_Extra_Small");

				///<summary>
				/// Small font size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Small => StringService.Get("Export_Measurement_Configure_PDF_Small");

				///<summary>
				/// Medium font size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Medium => StringService.Get("Export_Measurement_Configure_PDF_Medium");

				///<summary>
				/// Large font size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Large => StringService.Get("Export_Measurement_Configure_PDF_Large");

				///<summary>
				/// Letter paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Letter => StringService.Get("Export_Measurement_Configure_PDF_Letter");

				///<summary>
				/// Legal paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Legal => StringService.Get("Export_Measurement_Configure_PDF_Legal");

				///<summary>
				/// Tabloid paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_Tabloid => StringService.Get("Export_Measurement_Configure_PDF_Tabloid");

				///<summary>
				/// LargePoster paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_LargePoster => StringService.Get("Export_Measurement_Configure_PDF_LargePoster");

				///<summary>
				/// A0 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A0 => StringService.Get("Export_Measurement_Configure_PDF_A0");

				///<summary>
				/// A1 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A1 => StringService.Get("Export_Measurement_Configure_PDF_A1");

				///<summary>
				/// A2 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A2 => StringService.Get("Export_Measurement_Configure_PDF_A2");

				///<summary>
				/// A3 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A3 => StringService.Get("Export_Measurement_Configure_PDF_A3");

				///<summary>
				/// A4 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A4 => StringService.Get("Export_Measurement_Configure_PDF_A4");

				///<summary>
				/// A5 paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_A5 => StringService.Get("Export_Measurement_Configure_PDF_A5");

				///<summary>
				/// ANSIC paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_ANSIC => StringService.Get("Export_Measurement_Configure_PDF_ANSIC");

				///<summary>
				/// ANSID paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_ANSID => StringService.Get("Export_Measurement_Configure_PDF_ANSID");

				///<summary>
				/// ANSIE paper size for PDF export
				///</summary>
				public static string Export_Measurement_Configure_PDF_ANSIE => StringService.Get("Export_Measurement_Configure_PDF_ANSIE");

				///<summary>
				/// Description of PDF export type
				///</summary>
				public static string Export_Types_PDF_Description => StringService.Get("Export_Types_PDF_Description");

				///<summary>
				/// Description of DXF export type
				///</summary>
				public static string Export_Types_DXF_Description => StringService.Get("Export_Types_DXF_Description");

				///<summary>
				/// Description of CSV export type
				///</summary>
				public static string Export_Types_CSV_Description => StringService.Get("Export_Types_CSV_Description");

				///<summary>
				/// Description of IMG export type
				///</summary>
				public static string Export_Types_IMG_Description => StringService.Get("Export_Types_IMG_Description");

				///<summary>
				/// Description of MSR export type
				///</summary>
				public static string Export_Types_MSR_Description => StringService.Get("Export_Types_MSR_Description");

				///<summary>
				/// Title for DXF export type
				///</summary>
				public static string Export_Types_DXF_Title => StringService.Get("Export_Types_DXF_Title");

				///<summary>
				/// Title for IMG export type
				///</summary>
				public static string Export_Types_IMG_Title => StringService.Get("Export_Types_IMG_Title");

				///<summary>
				/// Title for MSR export type
				///</summary>
				public static string Export_Types_MSR_Title => StringService.Get("Export_Types_MSR_Title");

				///<summary>
				/// Subtitle for IMG_SVG export type
				///</summary>
				public static string Export_Measurement_IMG_SVG_Subtitle => StringService.Get("Export_Measurement_IMG_SVG_Subtitle");

				///<summary>
				/// Subtitle for MSR_MFILE export type
				///</summary>
				public static string Export_Measurement_MSR_MFILE_Subtitle => StringService.Get("Export_Measurement_MSR_MFILE_Subtitle");

				///<summary>
				/// Subtitle for MSR_MZIP export type
				///</summary>
				public static string Export_Measurement_MSR_MZIP_Subtitle => StringService.Get("Export_Measurement_MSR_MZIP_Subtitle");

				///<summary>
				/// Title of dialog shown to user when export measurement choice is not enabled
				///</summary>
				public static string Export_Measurement_Disabled_Dialog_Title => StringService.Get("Export_Measurement_Disabled_Dialog_Title");

				///<summary>
				/// Subtitle of dialog shown to user when export measurement choice is not enabled
				///</summary>
				public static string Export_Measurement_Disabled_Dialog_Subtitle => StringService.Get("Export_Measurement_Disabled_Dialog_Subtitle");

				///<summary>
				/// Title of App Contact Us Menu item
				///</summary>
				public static string Common_Contact_Us => StringService.Get("Common_Contact_Us");

				///<summary>
				/// Title of section about configuring CSV export
				///</summary>
				public static string Export_Measurement_Configure_CSV_Title => StringService.Get("Export_Measurement_Configure_CSV_Title");

				///<summary>
				/// Title of subsection about configuring CSV XYZ column options title
				///</summary>
				public static string Export_Measurement_Configure_CSV_XYZ_Title => StringService.Get("Export_Measurement_Configure_CSV_XYZ_Title");

				///<summary>
				/// Title of subsection about configuring CSV path count option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Path_Num_Title => StringService.Get("Export_Measurement_Configure_CSV_Path_Num_Title");

				///<summary>
				/// Title of subsection about configuring CSV path type option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Path_Type_Title => StringService.Get("Export_Measurement_Configure_CSV_Path_Type_Title");

				///<summary>
				/// Title of subsection about configuring CSV point label option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Point_Label_Title => StringService.Get("Export_Measurement_Configure_CSV_Point_Label_Title");

				///<summary>
				/// Title of subsection about configuring CSV point type option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Point_Type_Title => StringService.Get("Export_Measurement_Configure_CSV_Point_Type_Title");

				///<summary>
				/// Title of subsection about configuring CSV layer name option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Layer_Name_Title => StringService.Get("Export_Measurement_Configure_CSV_Layer_Name_Title");

				///<summary>
				/// Title of subsection about configuring CSV layer count option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Layer_Num_Title => StringService.Get("Export_Measurement_Configure_CSV_Layer_Num_Title");

				///<summary>
				/// Title of subsection about configuring CSV column header row option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Column_Heading_Title => StringService.Get("Export_Measurement_Configure_CSV_Column_Heading_Title");

				///<summary>
				/// Title of subsection about configuring CSV area option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Area_Title => StringService.Get("Export_Measurement_Configure_CSV_Area_Title");

				///<summary>
				/// Title of subsection about configuring CSV ignored points option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Ignore_Points_Title => StringService.Get("Export_Measurement_Configure_CSV_Ignore_Points_Title");

				///<summary>
				/// Title of subsection about configuring CSV localized format option title
				///</summary>
				public static string Export_Measurement_Configure_CSV_Local_Format_Title => StringService.Get("Export_Measurement_Configure_CSV_Local_Format_Title");

				///<summary>
				/// Title of subsection about configuring CSV description under the export button
				///</summary>
				public static string Export_Measurement_Configure_CSV_Button_Title => StringService.Get("Export_Measurement_Configure_CSV_Button_Title");

				///<summary>
				/// Url for Export measurement modal
				///</summary>
				public static string Url_Integrations => StringService.Get("Url_Integrations");

				///<summary>
				/// Subtitle line one link to integrations menu
				///</summary>
				public static string Export_Measurement_Subtitle_Line_1 => StringService.Get("Export_Measurement_Subtitle_Line_1");

				///<summary>
				/// Subtitle line two link to integrations menu
				///</summary>
				public static string Export_Measurement_Subtitle_Line_2 => StringService.Get("Export_Measurement_Subtitle_Line_2");

				///<summary>
				/// Subtitle integrations link to integrations menu
				///</summary>
				public static string Export_Measurement_Subtitle_Integrations => StringService.Get("Export_Measurement_Subtitle_Integrations");

				///<summary>
				/// The title which appears at the top of a scan completion dialog if Bravodex Coach found errors and/or warnings.
				///</summary>
				public static string Bravodex_Coach_Banner_Title => StringService.Get("Bravodex_Coach_Banner_Title");

				///<summary>
				/// The prompt which appears if warnings were encountered, to tell the user they will be given a chance to improve the measurement.
				///</summary>
				public static string Bravodex_Coach_Banner_Subtitle => StringService.Get("Bravodex_Coach_Banner_Subtitle");

				///<summary>
				/// The button label to look at warnings.
				///</summary>
				public static string Bravodex_Coach_View_Improve => StringService.Get("Bravodex_Coach_View_Improve");

				///<summary>
				/// Please stop moving the app if there is movement
				///</summary>
				public static string WarnMsgCrashImpact => StringService.Get("WarnMsgCrashImpact");

				///<summary>
				/// Please stop moving the app as there is continual movement
				///</summary>
				public static string WarnMsgCrashImpact_STICK => StringService.Get("WarnMsgCrashImpact_STICK");

				///<summary>
				/// Please scan in under 10 seconds for best results
				///</summary>
				public static string WarnMsgTime => StringService.Get("WarnMsgTime");

				///<summary>
				/// Keep your device level and use the phones tutorial for the optimum orientation
				///</summary>
				public static string WarnMsgRotate => StringService.Get("WarnMsgRotate");

				///<summary>
				/// Please scan in a straight line with no up and down arm movements
				///</summary>
				public static string WarnMsgDitherH => StringService.Get("WarnMsgDitherH");

				///<summary>
				/// Please move at a slower pace, as you have moved too quick
				///</summary>
				public static string WarnMsgSpeed => StringService.Get("WarnMsgSpeed");

				///<summary>
				/// Ensure you keep within -30 to 30 degrees of pitch and roll
				///</summary>
				public static string WarnMsgPitchRoll => StringService.Get("WarnMsgPitchRoll");

				///<summary>
				/// Ensure you keep within the solid lines at all times for the best readings
				///</summary>
				public static string WarnMsgBodyYaw => StringService.Get("WarnMsgBodyYaw");

				///<summary>
				/// Slow down, your path has crossed over
				///</summary>
				public static string WarnMsgShapeCrossover => StringService.Get("WarnMsgShapeCrossover");

				///<summary>
				/// You are very close. Please zoom in and correct as desired.
				///</summary>
				public static string WarnMsgSmallError => StringService.Get("WarnMsgSmallError");

				///<summary>
				/// The two end points are not exactly next to each other Tap on Edit to bring them together, or accept the warning
				///</summary>
				public static string WarnMsgSquareUp => StringService.Get("WarnMsgSquareUp");

				///<summary>
				/// Edit tool required to be used to complete the  scan with a volumne error present
				///</summary>
				public static string WarnMsgReqSupport => StringService.Get("WarnMsgReqSupport");

				///<summary>
				/// Please import a valid STL file for more accurate volumetrics
				///</summary>
				public static string WarnMsgVLE => StringService.Get("WarnMsgVLE");

				///<summary>
				/// use edit change path type to adjust the measurement type according to your phone annotation
				///</summary>
				public static string WarnMsgChangePathType => StringService.Get("WarnMsgChangePathType");

				///<summary>
				/// Please keep the device horizontal for the best measurements
				///</summary>
				public static string WarnMsgGimbal => StringService.Get("WarnMsgGimbal");

				///<summary>
				/// The back end points are close enough to auto-merge
				///</summary>
				public static string WarnMsgStartFinishSamePointAutoJoin => StringService.Get("WarnMsgStartFinishSamePointAutoJoin");

				///<summary>
				/// Crash Impact flagged? Stop
				///</summary>
				public static string WarnCrashImpact => StringService.Get("WarnCrashImpact");

				///<summary>
				/// Scanning Duration
				///</summary>
				public static string WarnTime => StringService.Get("WarnTime");

				///<summary>
				/// Orientation
				///</summary>
				public static string WarnRotate => StringService.Get("WarnRotate");

				///<summary>
				/// Dither Horizontal
				///</summary>
				public static string WarnDitherH => StringService.Get("WarnDitherH");

				///<summary>
				/// Scanning Speed
				///</summary>
				public static string WarnSpeed => StringService.Get("WarnSpeed");

				///<summary>
				/// Pitch/Roll
				///</summary>
				public static string WarnPitchRoll => StringService.Get("WarnPitchRoll");

				///<summary>
				/// Out of Bounds
				///</summary>
				public static string WarnBodyYaw => StringService.Get("WarnBodyYaw");

				///<summary>
				/// Cross Over Error
				///</summary>
				public static string WarnShapeCrossover => StringService.Get("WarnShapeCrossover");

				///<summary>
				/// Close Paths
				///</summary>
				public static string WarnSmallError => StringService.Get("WarnSmallError");

				///<summary>
				/// Square up Needed
				///</summary>
				public static string WarnSquareUp => StringService.Get("WarnSquareUp");

				///<summary>
				/// Open Edit mode for correct measurements
				///</summary>
				public static string WarnReqSupport => StringService.Get("WarnReqSupport");

				///<summary>
				/// Volumetrics
				///</summary>
				public static string WarnVLE => StringService.Get("WarnVLE");

				///<summary>
				/// Measurement Type
				///</summary>
				public static string WarnChangePathType => StringService.Get("WarnChangePathType");

				///<summary>
				/// Measurement Type
				///</summary>
				public static string WarnInProgressChangePathType => StringService.Get("WarnInProgressChangePathType");

				///<summary>
				/// Device Gimbal Stabilizing
				///</summary>
				public static string WarnGimbal => StringService.Get("WarnGimbal");

				///<summary>
				/// Measurement Completed
				///</summary>
				public static string WarnStartFinishSamePointAutoJoin => StringService.Get("WarnStartFinishSamePointAutoJoin");

				///<summary>
				/// Crash Impact has been flagged, please try again. Stop moving the app as movement has been detected.
				///</summary>
				public static string WarnDescCrashImpact1 => StringService.Get("WarnDescCrashImpact1");

				///<summary>
				/// Move the app slowly around, then try again.
				///</summary>
				public static string WarnDescCrashImpact2 => StringService.Get("WarnDescCrashImpact2");

				///<summary>
				/// Scanning duration has exceeded the advised 10 seconds, please scan in less than 10 seconds for the best results
				///</summary>
				public static string WarnDescTime => StringService.Get("WarnDescTime");

				///<summary>
				/// Keep your device level  Your device needs to stay level for the best results. Tilting the device by too much can cause the measurements to be distorted.
				///</summary>
				public static string WarnDescRotate1 => StringService.Get("WarnDescRotate1");

				///<summary>
				/// Use phone tutorial for optimum orientation: Scan like you are taking a picture. Any other orientation can cause the measurements to be distorted.
				///</summary>
				public static string WarnDescRotate2 => StringService.Get("WarnDescRotate2");

				///<summary>
				/// Please scan in a straight line with no up and down arm movements
				///</summary>
				public static string WarnDescDitherH => StringService.Get("WarnDescDitherH");

				///<summary>
				/// Scanning Speed too fast.
				///</summary>
				public static string WarnDescSpeed => StringService.Get("WarnDescSpeed");

				///<summary>
				/// Please keep the device at a pitch of -30° to 30° and a roll of -30° to 30°. Moving outside of this scanning bounds can cause the measurements to be distorted.
				///</summary>
				public static string WarnDescPitchRoll => StringService.Get("WarnDescPitchRoll");

				///<summary>
				/// Keep within bounds you are out of bounds of the solid lines; please keep within the solid lines at all times for the best readings
				///</summary>
				public static string WarnDescBodyYaw => StringService.Get("WarnDescBodyYaw");

				///<summary>
				/// Scan in a single direction: In Edit tool please delete the crossover points and re cover, or trigger the Dither by scanning in the wrong direction to repair the shape over the actual measurement. Please slow down your scanning speed.
				///</summary>
				public static string WarnDescShapeCrossover => StringService.Get("WarnDescShapeCrossover");

				///<summary>
				/// The warning level has been set to high and the measurement is between 0.03m and 0.05m. There is no need to worry, but the Bravodex team are advising you to take this Scan again. This is a very close reading and designed only for situations like a window frame that has a 0.03/0.04 and 0.05 measurement.
				///</summary>
				public static string WarnDescSmallError => StringService.Get("WarnDescSmallError");

				///<summary>
				/// You have created a shape with a gap that is great than the coach allows, please enter the edit tool and Square up, or press Next if you dont want to Square Off
				///</summary>
				public static string WarnDescSquareUp => StringService.Get("WarnDescSquareUp");

				///<summary>
				/// You are using HotSwap, which corrects the actuals, but the scan has still resulted in a corrupted result. Please press Edit to enter the Edit tool and complete these corrections.
				///</summary>
				public static string WarnDescReqSupport => StringService.Get("WarnDescReqSupport");

				///<summary>
				/// Measuring a 3D shape? Import your STL on the drag and drop section to allow volumetric calculations for 3D shapes.
				///</summary>
				public static string WarnDescVLE => StringService.Get("WarnDescVLE");

				///<summary>
				/// Please use Edit -Change Path Type, to align your Measurement Type to your measurement on your phone. A window is a shape and a wall is a start point and a length
				///</summary>
				public static string WarnDescChangePathType => StringService.Get("WarnDescChangePathType");

				///<summary>
				/// Please ensure that the phone&#39;s gimbal is in use to stabilize your device. It only takes a few degrees for your device to become unreliable, so please hold your phone as level as possible, or use the gimbal for the most accurate results
				///</summary>
				public static string WarnDescGimbal => StringService.Get("WarnDescGimbal");

				///<summary>
				/// The front and backend points are so close together, your app will automatically move these points to the correct position. Please review it on the review page.
				///</summary>
				public static string WarnDescStartFinishSamePointAutoJoin => StringService.Get("WarnDescStartFinishSamePointAutoJoin");

				///<summary>
				/// Bluetooth data can end up corrupted for various reasons. Please try restarting the Bluetooth device, and if the issue persists, file a support ticket.
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Body");

				///<summary>
				/// Title for the dialog that appears when the communication with the bluetooth device is corrupt
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Title");

				///<summary>
				/// No data has been received from your bluetooth device in the last few seconds. This can be caused by an internal hardware or software issue of the device, or possible occlusions blocking the bluetooth signal. Please try restarting your device, and file a support ticket if the problem persists.
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_No_Data_received_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_No_Data_received_Body");

				///<summary>
				/// Title for the dialog that appears when no data has been received from the bluetooth device for a few seconds
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_No_Data_received_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_No_Data_received_Title");

				///<summary>
				/// The Accelerometers have saturated. This can be due to one of the following reasons:  - Large linear accelerations caused by rapid movement or collision with an object.  - Sudden, rapid changes in direction. Please repeat the scan with more controlled and slow movements. File a support ticket if the problem persists.
				///</summary>
				public static string Take_Measurement_Dialog_Saturation_Accel_Error_Body => StringService.Get("Take_Measurement_Dialog_Saturation_Accel_Error_Body");

				///<summary>
				/// Title for the dialog that appears when the Accelerometers in the bluetooth device have become saturated
				///</summary>
				public static string Take_Measurement_Dialog_Saturation_Accel_Error_Title => StringService.Get("Take_Measurement_Dialog_Saturation_Accel_Error_Title");

				///<summary>
				/// The Gyroscopes in your bluetooth device have saturated. This can be due to one of the following reasons:  - Rapid rotational movements of the device. Please repeat the scan with more controlled and slow movements. File a support ticket if the problem persists.
				///</summary>
				public static string Take_Measurement_Dialog_Saturation_Gyro_Error_Body => StringService.Get("Take_Measurement_Dialog_Saturation_Gyro_Error_Body");

				///<summary>
				/// Title for the dialog that appears when the Gyroscopes in the bluetooth device have become saturated
				///</summary>
				public static string Take_Measurement_Dialog_Saturation_Gyro_Error_Title => StringService.Get("Take_Measurement_Dialog_Saturation_Gyro_Error_Title");

				///<summary>
				/// Bluetooth device data lines are longer than the length supported by your mobile operating system. Please try restarting your bluetooth device. File a support ticket if the problem persists.
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Body");

				///<summary>
				/// Title for the dialog that appears when the bluetooth device data lines are longer than the length supported by your mobile operating system.
				///</summary>
				public static string Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Title");

				///<summary>
				/// Url for help user guide
				///</summary>
				public static string Url_User_Guide => StringService.Get("Url_User_Guide");

				///<summary>
				/// Help user guide title
				///</summary>
				public static string Help_User_Guide_Title => StringService.Get("Help_User_Guide_Title");

				///<summary>
				/// Help user guide subtitle
				///</summary>
				public static string Help_User_Guide_Subtitle => StringService.Get("Help_User_Guide_Subtitle");

				///<summary>
				/// Title for PDF export preview card
				///</summary>
				public static string Preview_Pdf_Title => StringService.Get("Preview_Pdf_Title");

				///<summary>
				/// Title of button on preview card
				///</summary>
				public static string Preview_Pdf_Export_Button_Title => StringService.Get("Preview_Pdf_Export_Button_Title");

				///<summary>
				/// Message shown when the PDF would require more than one page
				///</summary>
				public static string Preview_Pdf_Overflow_Message => StringService.Get("Preview_Pdf_Overflow_Message");

				///<summary>
				/// Message shown when the PDF preview cannot be generated for some reason
				///</summary>
				public static string Preview_Pdf_Error_Message => StringService.Get("Preview_Pdf_Error_Message");

				///<summary>
				/// Text to show in the footer of the PDF export. Includes the page number.
				///</summary>
				public static string Export_Measurement_Pdf_Page_Number => StringService.Get("Export_Measurement_Pdf_Page_Number");

				///<summary>
				/// Text to show in the footer of the PDF export. Uses localized page number.
				///</summary>
				public static string Export_Measurement_Pdf_Page_Number_Full => StringService.Get("Export_Measurement_Pdf_Page_Number_Full");

				///<summary>
				/// Text to show in the footer of the PDF export. Shows date the PDF was created.
				///</summary>
				public static string Export_Measurement_Pdf_Created_On => StringService.Get("Export_Measurement_Pdf_Created_On");

				///<summary>
				/// Text to show at the top of the PDF export, summary of which views are available
				///</summary>
				public static string Export_Measurement_Pdf_Sides => StringService.Get("Export_Measurement_Pdf_Sides");

				///<summary>
				/// Text to show at the top of the PDF export, summary of what labels are available
				///</summary>
				public static string Export_Measurement_Pdf_Labelled_Points => StringService.Get("Export_Measurement_Pdf_Labelled_Points");

				///<summary>
				/// Text to show in the PDF export, displaying the scale.
				///</summary>
				public static string Export_Measurement_Pdf_Scale => StringService.Get("Export_Measurement_Pdf_Scale");

				///<summary>
				/// Text describing the axes reprenting x, y, z.
				///</summary>
				public static string Export_Measurement_Pdf_Definitions => StringService.Get("Export_Measurement_Pdf_Definitions");

				///<summary>
				/// Text describing the change in Z between two points.
				///</summary>
				public static string Export_Measurement_Pdf_Delta_Z => StringService.Get("Export_Measurement_Pdf_Delta_Z");

				///<summary>
				/// Text describing the length of a line.
				///</summary>
				public static string Export_Measurement_Pdf_Length => StringService.Get("Export_Measurement_Pdf_Length");

				///<summary>
				/// Text showing a label for the breakdown of all points by their z value.
				///</summary>
				public static string Export_Measurement_Pdf_Z => StringService.Get("Export_Measurement_Pdf_Z");

				///<summary>
				/// Text showing a description for the x axis.
				///</summary>
				public static string Export_Measurement_Pdf_X_Definition => StringService.Get("Export_Measurement_Pdf_X_Definition");

				///<summary>
				/// Text showing a description for the y axis.
				///</summary>
				public static string Export_Measurement_Pdf_Y_Definition => StringService.Get("Export_Measurement_Pdf_Y_Definition");

				///<summary>
				/// Text showing a description for the z axis.
				///</summary>
				public static string Export_Measurement_Pdf_Z_Definition => StringService.Get("Export_Measurement_Pdf_Z_Definition");
    }
}
