/*
 * Exposes a fixed set of text keys as static read-only properties. Each property passes a string
 * literal equal to its own name to StringService.Get and returns whatever that call yields.
 * Nothing is stored here, so every read performs a fresh lookup, and a caller sees whatever
 * StringService.Get produces at the moment of access. The properties share no state and need no
 * call order: reading one never affects another. Keys are grouped by prefix, such as MMO_,
 * Measurement_Mode_, Mod_, Mode_, Process_Transfer_, Register_, Select_Grouping_,
 * Send_Support_Email_, Setting_Locale_ and Update_Firmware_.
 */
namespace SolsaVel.Core.Strings
{
	public static partial class Localisation
	{
		/// <summary>
		/// Every property here follows one pattern: an expression-bodied getter with no setter and
		/// no backing field, so the lookup runs on each read. For example, reading MMO_Current
		/// twice calls StringService.Get("MMO_Current") twice. A caller that copies the result into
		/// a local keeps the text as it was at that read, even if later reads return something
		/// else.
		/// </summary>
		public static string MMO_Current => StringService.Get("MMO_Current");
		public static string MMO_MultipleFiles => StringService.Get("MMO_MultipleFiles");
		/// <summary>
		/// The key literal is typed separately from the property name. Renaming a property does not
		/// change the key it requests; the two match only because each line spells them
		/// identically. MMO_DXF and MMO_DXF_2D are distinct keys, and the longer one is not built
		/// from the shorter.
		/// </summary>
		public static string MMO_DXF => StringService.Get("MMO_DXF");
		public static string MMO_DXF_2D => StringService.Get("MMO_DXF_2D");
		public static string MMO_Flight_Points_Resolution => StringService.Get("MMO_Flight_Points_Resolution");
		public static string MMO_Flight_Points_Elevation => StringService.Get("MMO_Flight_Points_Elevation");
		/// <summary>
		/// MMO_LineLabels has one base key and three suffixed variants, _Dimensions, _None and
		/// _SideNumber. Each is an independent lookup, and nothing in this class links the variants
		/// to the base key or to each other.
		/// </summary>
		public static string MMO_LineLabels => StringService.Get("MMO_LineLabels");
		public static string MMO_LineLabels_Dimensions => StringService.Get("MMO_LineLabels_Dimensions");
		public static string MMO_LineLabels_None => StringService.Get("MMO_LineLabels_None");
		public static string MMO_LineLabels_SideNumber => StringService.Get("MMO_LineLabels_SideNumber");
		public static string MMO_MMF => StringService.Get("MMO_MMF");
		public static string MMO_MZIP => StringService.Get("MMO_MZIP");
		public static string MMO_PDF => StringService.Get("MMO_PDF");
		public static string MMO_PNG => StringService.Get("MMO_PNG");
		public static string MMO_SVG => StringService.Get("MMO_SVG");
		/// <summary>
		/// No checking happens in these getters. Whatever StringService.Get returns, including an
		/// empty string or null, is handed to the caller unchanged. How an unknown or empty key
		/// behaves therefore depends entirely on StringService.
		/// </summary>
		public static string MMO_ShowConfidence => StringService.Get("MMO_ShowConfidence");
		public static string MMO_Dimension_Label_Size => StringService.Get("MMO_Dimension_Label_Size");
		public static string MMO_ShowError => StringService.Get("MMO_ShowError");
		public static string MMO_SmoothTrace => StringService.Get("MMO_SmoothTrace");
		public static string MMO_Title_Draw => StringService.Get("MMO_Title_Draw");
		public static string MMO_Title_Circle_Arc => StringService.Get("MMO_Title_Circle_Arc");
		/// <summary>
		/// Measurement_Date_Format only returns looked-up text; nothing here formats a date. Any
		/// use of that text as a pattern happens at the caller, which receives the raw string. The
		/// same holds for Measurement_Date_Today and Measurement_Date_Yesterday, which are plain
		/// lookups with no date logic.
		/// </summary>
		public static string Measurement_Date_Format => StringService.Get("Measurement_Date_Format");
		public static string Measurement_Date_Today => StringService.Get("Measurement_Date_Today");
		public static string Measurement_Date_Yesterday => StringService.Get("Measurement_Date_Yesterday");
		public static string Measurement_Mode_Draw_Section_Measurement_Hint => StringService.Get("Measurement_Mode_Draw_Section_Measurement_Hint");
		public static string Measurement_Mode_Help_Menu_Title => StringService.Get("Measurement_Mode_Help_Menu_Title");
		/// <summary>
		/// The tool-bar keys are six separate lookups: Export, Multi_Export, Help, Open, Options
		/// and Save. Matching is by exact string, so an extra or missing underscore, as in
		/// Multi_Export versus MultiExport, requests a different key.
		/// </summary>
		public static string Measurement_Mode_Tool_Bar_Export => StringService.Get("Measurement_Mode_Tool_Bar_Export");
		public static string Measurement_Mode_Tool_Bar_Multi_Export => StringService.Get("Measurement_Mode_Tool_Bar_Multi_Export");
		public static string Measurement_Mode_Tool_Bar_Help => StringService.Get("Measurement_Mode_Tool_Bar_Help");
		public static string Measurement_Mode_Tool_Bar_Open => StringService.Get("Measurement_Mode_Tool_Bar_Open");
		public static string Measurement_Mode_Tool_Bar_Options => StringService.Get("Measurement_Mode_Tool_Bar_Options");
		public static string Measurement_Mode_Tool_Bar_Save => StringService.Get("Measurement_Mode_Tool_Bar_Save");
		public static string Measuring_Units_Current_Title => StringService.Get("Measuring_Units_Current_Title");
		public static string Measuring_Units_List_Title => StringService.Get("Measuring_Units_List_Title");
		/// <summary>
		/// From here the device-details keys share one long prefix, and only the part after
		/// Device_Details_ tells them apart. A key that is mistyped in the literal still compiles,
		/// because the compiler sees only a string. The mismatch can only show up in what
		/// StringService.Get returns.
		/// </summary>
		public static string Bravodex_Account => StringService.Get("Bravodex_Account");
		public static string Bravodex_Device_Details_Serial_Number_Title => StringService.Get("Bravodex_Device_Details_Serial_Number_Title");
		public static string Bravodex_Device_Details_Mac_Address_Title => StringService.Get("Bravodex_Device_Details_Mac_Address_Title");
		public static string Bravodex_Device_Details_Already_Selected_Button_Title => StringService.Get("Bravodex_Device_Details_Already_Selected_Button_Title");
		public static string Bravodex_Device_Details_Battery_Title => StringService.Get("Bravodex_Device_Details_Battery_Title");
		/// <summary>
		/// Dialog keys come in _Body and _Title pairs, and each half is fetched on its own. A
		/// caller that shows both makes two calls. If one key resolves and its partner does not,
		/// nothing in this class keeps the pair consistent.
		/// </summary>
		public static string Bravodex_Device_Details_Dialog_Bluetooth_Denied_Body => StringService.Get("Bravodex_Device_Details_Dialog_Bluetooth_Denied_Body");
		public static string Bravodex_Device_Details_Dialog_Bluetooth_Denied_Title => StringService.Get("Bravodex_Device_Details_Dialog_Bluetooth_Denied_Title");
		public static string Bravodex_Device_Details_Dialog_Location_Denied_Body => StringService.Get("Bravodex_Device_Details_Dialog_Location_Denied_Body");
		public static string Bravodex_Device_Details_Dialog_Location_Denied_Title => StringService.Get("Bravodex_Device_Details_Dialog_Location_Denied_Title");
		public static string Bravodex_Device_Details_Dialog_Bluetooth_Off_Body => StringService.Get("Bravodex_Device_Details_Dialog_Bluetooth_Off_Body");
		public static string Bravodex_Device_Details_Dialog_Bluetooth_Off_Title => StringService.Get("Bravodex_Device_Details_Dialog_Bluetooth_Off_Title");
		public static string Bravodex_Device_Details_Dialog_Share_No_Password_Body => StringService.Get("Bravodex_Device_Details_Dialog_Share_No_Password_Body");
		public static string Bravodex_Device_Details_Dialog_Share_No_Password_Title => StringService.Get("Bravodex_Device_Details_Dialog_Share_No_Password_Title");
		public static string Bravodex_Device_Details_Dialog_Submit_Password_Failed_Body => StringService.Get("Bravodex_Device_Details_Dialog_Submit_Password_Failed_Body");
		public static string Bravodex_Device_Details_Dialog_Submit_Password_Failed_Title => StringService.Get("Bravodex_Device_Details_Dialog_Submit_Password_Failed_Title");
		public static string Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Body => StringService.Get("Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Body");
		public static string Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Title => StringService.Get("Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Title");
		/// <summary>
		/// Turn_On_Mode_Options_Title is followed by two option keys, _Rotate and _Double_Tap. They
		/// are independent properties, and this class does not enumerate them or tie them to any
		/// option list.
		/// </summary>
		public static string Bravodex_Device_Details_Turn_On_Mode_Options_Title => StringService.Get("Bravodex_Device_Details_Turn_On_Mode_Options_Title");
		public static string Bravodex_Device_Details_Turn_On_Mode_Rotate => StringService.Get("Bravodex_Device_Details_Turn_On_Mode_Rotate");
		public static string Bravodex_Device_Details_Turn_On_Mode_Double_Tap => StringService.Get("Bravodex_Device_Details_Turn_On_Mode_Double_Tap");
		public static string Bravodex_Device_Details_Double_Tap_Failed_Dialog_Body => StringService.Get("Bravodex_Device_Details_Double_Tap_Failed_Dialog_Body");
		public static string Bravodex_Device_Details_Double_Tap_Failed_Dialog_Title => StringService.Get("Bravodex_Device_Details_Double_Tap_Failed_Dialog_Title");
		public static string Bravodex_Device_Details_Double_Tap_Options_Title => StringService.Get("Bravodex_Device_Details_Double_Tap_Options_Title");
		/// <summary>
		/// Double_Tap_Success_Toast and Double_Tap_Activation_Success_Toast are different keys
		/// despite the shared words. Swapping one property for the other at a call site changes
		/// which text is requested.
		/// </summary>
		public static string Bravodex_Device_Details_Double_Tap_Success_Toast => StringService.Get("Bravodex_Device_Details_Double_Tap_Success_Toast");
		public static string Bravodex_Device_Details_Double_Tap_Activation_Success_Toast => StringService.Get("Bravodex_Device_Details_Double_Tap_Activation_Success_Toast");
		public static string Bravodex_Device_Details_Rotate_Success_Toast => StringService.Get("Bravodex_Device_Details_Rotate_Success_Toast");
		public static string Bravodex_Device_Details_Double_Tap_Title => StringService.Get("Bravodex_Device_Details_Double_Tap_Title");
		public static string Bravodex_Device_Details_Export_Available_Title => StringService.Get("Bravodex_Device_Details_Export_Available_Title");
		public static string Bravodex_Device_Details_Firmware_Update_Button => StringService.Get("Bravodex_Device_Details_Firmware_Update_Button");
		public static string Bravodex_Device_Details_Generate_Password_Button_Title => StringService.Get("Bravodex_Device_Details_Generate_Password_Button_Title");
		public static string Bravodex_Device_Details_Password_Hint => StringService.Get("Bravodex_Device_Details_Password_Hint");
		public static string Bravodex_Device_Details_Password_Title => StringService.Get("Bravodex_Device_Details_Password_Title");
		public static string Bravodex_Device_Details_Share_Body => StringService.Get("Bravodex_Device_Details_Share_Body");
		public static string Bravodex_Device_Details_Share_Borrowed_Device => StringService.Get("Bravodex_Device_Details_Share_Borrowed_Device");
		public static string Bravodex_Device_Details_Share_Title => StringService.Get("Bravodex_Device_Details_Share_Title");
		public static string Bravodex_Device_Details_Status_Text_Title => StringService.Get("Bravodex_Device_Details_Status_Text_Title");
		public static string Bravodex_Device_Details_Submit_Password_Button_Title => StringService.Get("Bravodex_Device_Details_Submit_Password_Button_Title");
		public static string Bravodex_Device_Details_Submit_Password_Success_Toast => StringService.Get("Bravodex_Device_Details_Submit_Password_Success_Toast");
		/// <summary>
		/// The Mod_ prefix used here and the Mode_ prefix below differ by one letter. Because keys
		/// match exactly, Mod_Login_Title and a hypothetical Mode_Login_Title would be unrelated
		/// lookups.
		/// </summary>
		public static string Mod_Checking_Explain => StringService.Get("Mod_Checking_Explain");
		public static string Mod_Checking_Title => StringService.Get("Mod_Checking_Title");
		public static string Mod_Login_Here => StringService.Get("Mod_Login_Here");
		public static string Mod_Login_Title => StringService.Get("Mod_Login_Title");
		public static string Mod_Password_Reset => StringService.Get("Mod_Password_Reset");
		public static string Mod_Register_Here => StringService.Get("Mod_Register_Here");
		public static string Mod_Register_Name => StringService.Get("Mod_Register_Name");
		public static string Mod_Register_Password => StringService.Get("Mod_Register_Password");
		public static string Mod_Register_Title => StringService.Get("Mod_Register_Title");
		/// <summary>
		/// The Mode_ keys run from Mode_Angle through Mode_MultiPath, 24 entries in all, and follow
		/// no single spelling rule. Mode_Grad_Dist and Mode_Rise_Run use inner underscores, while
		/// Mode_DigitalLevel and Mode_PipeRun do not. A key built by joining "Mode_" with another
		/// name only matches if it reproduces each spelling exactly.
		/// </summary>
		public static string Mode_Angle => StringService.Get("Mode_Angle");
		public static string Mode_Arc => StringService.Get("Mode_Arc");
		public static string Mode_Area2D => StringService.Get("Mode_Area2D");
		public static string Mode_Box3D => StringService.Get("Mode_Box3D");
		public static string Mode_Circle => StringService.Get("Mode_Circle");
		public static string Mode_DigitalLevel => StringService.Get("Mode_DigitalLevel");
		public static string Mode_DistanceLevel => StringService.Get("Mode_DistanceLevel");
		public static string Mode_DistancePlumb => StringService.Get("Mode_DistancePlumb");
		public static string Mode_Grad_Dist => StringService.Get("Mode_Grad_Dist");
		public static string Mode_Gradient => StringService.Get("Mode_Gradient");
		public static string Mode_Height => StringService.Get("Mode_Height");
		public static string Mode_InclineAngle => StringService.Get("Mode_InclineAngle");
		public static string Mode_Layout => StringService.Get("Mode_Layout");
		public static string Mode_Level => StringService.Get("Mode_Level");
		public static string Mode_Object => StringService.Get("Mode_Object");
		public static string Mode_PipeRun => StringService.Get("Mode_PipeRun");
		public static string Mode_Plumb => StringService.Get("Mode_Plumb");
		public static string Mode_Points3D => StringService.Get("Mode_Points3D");
		public static string Mode_Polygon => StringService.Get("Mode_Polygon");
		public static string Mode_Rise_Run => StringService.Get("Mode_Rise_Run");
		public static string Mode_Space => StringService.Get("Mode_Space");
		public static string Mode_Thickness => StringService.Get("Mode_Thickness");
		public static string Mode_Traj3D => StringService.Get("Mode_Traj3D");
		public static string Mode_MultiPath => StringService.Get("Mode_MultiPath");
		public static string Module_DeviceShared => StringService.Get("Module_DeviceShared");
		public static string Module_MeasureUsingThisDevice => StringService.Get("Module_MeasureUsingThisDevice");
		public static string Module_ShareThisDevice => StringService.Get("Module_ShareThisDevice");
		/// <summary>
		/// No_key and Ok are ordinary entries. No_key requests the literal "No_key" like any other
		/// property and is not a marker for an absent key.
		/// </summary>
		public static string No_key => StringService.Get("No_key");
		public static string Ok => StringService.Get("Ok");
		public static string Pair_Instruction => StringService.Get("Pair_Instruction");
		public static string Pair_Title => StringService.Get("Pair_Title");
		/// <summary>
		/// Pair_Instruction_OnBoarding and Pair_Title_OnBoarding are separate keys from
		/// Pair_Instruction and Pair_Title. Reading the plain form never falls back to the suffixed
		/// form here, or the other way round.
		/// </summary>
		public static string Pair_Instruction_OnBoarding => StringService.Get("Pair_Instruction_OnBoarding");
		public static string Pair_Title_OnBoarding => StringService.Get("Pair_Title_OnBoarding");
		public static string Pair_Select => StringService.Get("Pair_Select");
		public static string Skip_Register => StringService.Get("Skip_Register");
		/// <summary>
		/// The Process_Transfer_ keys cover two button labels, four cancel-dialog keys, three
		/// messages, a progress key and a title. All are independent lookups with no shared state.
		/// </summary>
		public static string Process_Transfer_Button_Done => StringService.Get("Process_Transfer_Button_Done");
		public static string Process_Transfer_Button_Wait => StringService.Get("Process_Transfer_Button_Wait");
		public static string Process_Transfer_Dialog_Cancel_Abort => StringService.Get("Process_Transfer_Dialog_Cancel_Abort");
		public static string Process_Transfer_Dialog_Cancel_Body => StringService.Get("Process_Transfer_Dialog_Cancel_Body");
		public static string Process_Transfer_Dialog_Cancel_Continue => StringService.Get("Process_Transfer_Dialog_Cancel_Continue");
		public static string Process_Transfer_Dialog_Cancel_Title => StringService.Get("Process_Transfer_Dialog_Cancel_Title");
		public static string Process_Transfer_Message_Done => StringService.Get("Process_Transfer_Message_Done");
		public static string Process_Transfer_Message_Error => StringService.Get("Process_Transfer_Message_Error");
		public static string Process_Transfer_Message_Processing => StringService.Get("Process_Transfer_Message_Processing");
		/// <summary>
		/// Process_Transfer_Progress returns the looked-up text as is. If that text contains
		/// placeholders, filling them in is left to the caller, because this getter does no
		/// formatting.
		/// </summary>
		public static string Process_Transfer_Progress => StringService.Get("Process_Transfer_Progress");
		public static string Process_Transfer_Title => StringService.Get("Process_Transfer_Title");
		public static string Register => StringService.Get("Register");
		public static string Register_Account_Body_Text => StringService.Get("Register_Account_Body_Text");
		public static string Register_Account_Confirm_Password => StringService.Get("Register_Account_Confirm_Password");
		public static string Register_Account_Why => StringService.Get("Register_Account_Why");
		public static string Register_Account_Why_Body => StringService.Get("Register_Account_Why_Body");
		/// <summary>
		/// Register_Change_Mode_Prefix and Register_Change_Mode_Suffix are fetched separately. Any
		/// joining of the two, and whatever goes between them, is done by the caller and not by
		/// this class.
		/// </summary>
		public static string Register_Change_Mode_Prefix => StringService.Get("Register_Change_Mode_Prefix");
		public static string Register_Change_Mode_Suffix => StringService.Get("Register_Change_Mode_Suffix");
		public static string Register_Success_Dialog_Body => StringService.Get("Register_Success_Dialog_Body");
		public static string Register_Success_Dialog_Title => StringService.Get("Register_Success_Dialog_Title");
		/// <summary>
		/// Register_email_used and Register_failed have a lowercase word after the underscore. The
		/// literal requests exactly that casing: changing the case in the literal asks for a
		/// different key, while changing only the property name breaks callers that reference it.
		/// </summary>
		public static string Register_email_used => StringService.Get("Register_email_used");
		public static string Register_failed => StringService.Get("Register_failed");
		public static string Delete_Account_Title => StringService.Get("Delete_Account_Title");
		public static string Delete_Account_Subtitle => StringService.Get("Delete_Account_Subtitle");
		public static string Delete_Account_Delete_Hint => StringService.Get("Delete_Account_Delete_Hint");
		public static string Delete_Account_Error => StringService.Get("Delete_Account_Error");
		public static string Delete_Account_Help => StringService.Get("Delete_Account_Help");
		/// <summary>
		/// The Reset_Password_ keys split into failed-dialog, success-dialog and view groups. As
		/// elsewhere, each Title, Body and Button_Title is its own read.
		/// </summary>
		public static string Reset_Password_Failed_Dialog_Body => StringService.Get("Reset_Password_Failed_Dialog_Body");
		public static string Reset_Password_Failed_Dialog_Title => StringService.Get("Reset_Password_Failed_Dialog_Title");
		public static string Reset_Password_Success_Dialog_Body => StringService.Get("Reset_Password_Success_Dialog_Body");
		public static string Reset_Password_Success_Dialog_Title => StringService.Get("Reset_Password_Success_Dialog_Title");
		public static string Reset_Password_View_Body => StringService.Get("Reset_Password_View_Body");
		public static string Reset_Password_View_Button_Title => StringService.Get("Reset_Password_View_Button_Title");
		public static string Reset_Password_View_Title => StringService.Get("Reset_Password_View_Title");
		public static string Save_MadeWithBravodex => StringService.Get("Save_MadeWithBravodex");
		public static string Save_Measurement_Grouping_Select_Button => StringService.Get("Save_Measurement_Grouping_Select_Button");
		public static string Save_Measurement_Input_Hint => StringService.Get("Save_Measurement_Input_Hint");
		public static string Save_Measurement_Input_Title => StringService.Get("Save_Measurement_Input_Title");
		public static string Save_Measurement_Section_Groupings_Title => StringService.Get("Save_Measurement_Section_Groupings_Title");
		public static string Save_Measurement_Error => StringService.Get("Save_Measurement_Error");
		/// <summary>
		/// Delete_Tag_Title and Delete_Tag_Title_Question are distinct keys, as are
		/// Delete_Tag_Message and Delete_Tag_Message_Question. Choosing between the plain and
		/// _Question forms is up to the caller.
		/// </summary>
		public static string Add_Tag_Title => StringService.Get("Add_Tag_Title");
		public static string Add_Tag_Message => StringService.Get("Add_Tag_Message");
		public static string Add_Tag_Hint => StringService.Get("Add_Tag_Hint");
		public static string Delete_Tag_Title => StringService.Get("Delete_Tag_Title");
		public static string Delete_Tag_Message => StringService.Get("Delete_Tag_Message");
		public static string Delete_Tag_Title_Question => StringService.Get("Delete_Tag_Title_Question");
		public static string Delete_Tag_Message_Question => StringService.Get("Delete_Tag_Message_Question");
		/// <summary>
		/// Duplicate_Tag_Title and Select_Grouping_Dialog_Duplicate_Title are separate keys. This
		/// class shares no text between the tag and grouping dialogs.
		/// </summary>
		public static string Duplicate_Tag_Title => StringService.Get("Duplicate_Tag_Title");
		public static string Duplicate_Tag_Message => StringService.Get("Duplicate_Tag_Message");
		/// <summary>
		/// Save_key, like No_key, is requested as the exact literal "Save_key" and has no special
		/// handling here.
		/// </summary>
		public static string Save_key => StringService.Get("Save_key");
		public static string Select_Grouping_Button_Add => StringService.Get("Select_Grouping_Button_Add");
		public static string Select_Grouping_Button_Clear => StringService.Get("Select_Grouping_Button_Clear");
		public static string Select_Grouping_Dialog_Add_Body => StringService.Get("Select_Grouping_Dialog_Add_Body");
		public static string Select_Grouping_Dialog_Add_Input_Hint => StringService.Get("Select_Grouping_Dialog_Add_Input_Hint");
		public static string Select_Grouping_Dialog_Add_Title => StringService.Get("Select_Grouping_Dialog_Add_Title");
		public static string Select_Grouping_Dialog_Delete_Body => StringService.Get("Select_Grouping_Dialog_Delete_Body");
		public static string Select_Grouping_Dialog_Delete_Title => StringService.Get("Select_Grouping_Dialog_Delete_Title");
		public static string Select_Grouping_Dialog_Duplicate_Body => StringService.Get("Select_Grouping_Dialog_Duplicate_Body");
		public static string Select_Grouping_Dialog_Duplicate_Title => StringService.Get("Select_Grouping_Dialog_Duplicate_Title");
		public static string Select_Grouping_Section_Groupings_Empty => StringService.Get("Select_Grouping_Section_Groupings_Empty");
		/// <summary>
		/// The Select_ device keys cover an add button, an empty-list text, the remove dialog and
		/// its error body, a success toast and a title. Each is looked up on every read.
		/// </summary>
		public static string Select_Bravodex_Device_Add_Button => StringService.Get("Select_Bravodex_Device_Add_Button");
		public static string Select_Bravodex_Device_Empty => StringService.Get("Select_Bravodex_Device_Empty");
		public static string Select_Bravodex_Device_Remove_Dialog_Body => StringService.Get("Select_Bravodex_Device_Remove_Dialog_Body");
		public static string Select_Bravodex_Device_Remove_Dialog_Title => StringService.Get("Select_Bravodex_Device_Remove_Dialog_Title");
		public static string Select_Bravodex_Device_Remove_Error_Dialog_Body => StringService.Get("Select_Bravodex_Device_Remove_Error_Dialog_Body");
		public static string Select_Bravodex_Device_Remove_Toast_Success => StringService.Get("Select_Bravodex_Device_Remove_Toast_Success");
		public static string Select_Bravodex_Device_Title => StringService.Get("Select_Bravodex_Device_Title");
		/// <summary>
		/// Send_Support_Email_ has three dialog bodies, Error, Failed and Unsupported, but only two
		/// titles, Failed and Unsupported. This class does not pair an Error title with Error_Body.
		/// </summary>
		public static string Send_Support_Email_Dialog_Error_Body => StringService.Get("Send_Support_Email_Dialog_Error_Body");
		public static string Send_Support_Email_Dialog_Failed_Body => StringService.Get("Send_Support_Email_Dialog_Failed_Body");
		public static string Send_Support_Email_Dialog_Failed_Title => StringService.Get("Send_Support_Email_Dialog_Failed_Title");
		public static string Send_Support_Email_Dialog_Unsupported_Body => StringService.Get("Send_Support_Email_Dialog_Unsupported_Body");
		public static string Send_Support_Email_Dialog_Unsupported_Title => StringService.Get("Send_Support_Email_Dialog_Unsupported_Title");
		public static string Send_Support_Email_Message_Hint => StringService.Get("Send_Support_Email_Message_Hint");
		public static string Send_Support_Email_Message_Title => StringService.Get("Send_Support_Email_Message_Title");
		public static string Send_Support_Email_Subject => StringService.Get("Send_Support_Email_Subject");
		/// <summary>
		/// The tell-a-friend dialog keys mirror the Failed and Unsupported pairs of the
		/// support-email group. They are still distinct strings, so the two groups can resolve to
		/// different text.
		/// </summary>
		public static string Send_TellAFriend_Email_Dialog_Failed_Body => StringService.Get("Send_TellAFriend_Email_Dialog_Failed_Body");
		public static string Send_TellAFriend_Email_Dialog_Failed_Title => StringService.Get("Send_TellAFriend_Email_Dialog_Failed_Title");
		public static string Send_TellAFriend_Email_Dialog_Unsupported_Body => StringService.Get("Send_TellAFriend_Email_Dialog_Unsupported_Body");
		public static string Send_TellAFriend_Email_Dialog_Unsupported_Title => StringService.Get("Send_TellAFriend_Email_Dialog_Unsupported_Title");
		/// <summary>
		/// The three Setting_Theme_ values, Auto, Dark and Light, are display-text lookups only.
		/// Nothing here reads or applies a theme.
		/// </summary>
		public static string Setting_Theme_Auto => StringService.Get("Setting_Theme_Auto");
		public static string Setting_Theme_Dark => StringService.Get("Setting_Theme_Dark");
		public static string Setting_Theme_Light => StringService.Get("Setting_Theme_Light");
		public static string Settings_Title => StringService.Get("Settings_Title");
		/// <summary>
		/// The SettingsCRM_ keys cover arc angle, arc length, circumference, diameter and radius.
		/// Each returns text only, and no geometry is computed in this class.
		/// </summary>
		public static string SettingsCRM_ArcAngle => StringService.Get("SettingsCRM_ArcAngle");
		public static string SettingsCRM_ArcLength => StringService.Get("SettingsCRM_ArcLength");
		public static string SettingsCRM_Circumference => StringService.Get("SettingsCRM_Circumference");
		public static string SettingsCRM_Diameter => StringService.Get("SettingsCRM_Diameter");
		public static string SettingsCRM_Radius => StringService.Get("SettingsCRM_Radius");
		/// <summary>
		/// The DimensionLabel_ keys cover four sizes from XSmall to Large. The order of these lines
		/// has no runtime meaning, and this class exposes no size ranking.
		/// </summary>
		public static string DimensionLabel_XSmall => StringService.Get("DimensionLabel_XSmall");
		public static string DimensionLabel_Small => StringService.Get("DimensionLabel_Small");
		public static string DimensionLabel_Medium => StringService.Get("DimensionLabel_Medium");
		public static string DimensionLabel_Large => StringService.Get("DimensionLabel_Large");
		public static string Settings_About => StringService.Get("Settings_About");
		public static string Setting_Theme_Subtitle => StringService.Get("Setting_Theme_Subtitle");
		public static string Setting_Theme_Description => StringService.Get("Setting_Theme_Description");
		/// <summary>
		/// Each language name in the Setting_Locale_ group is itself fetched through
		/// StringService.Get. The name shown for a language is therefore whatever the service
		/// returns for that key at read time, not a fixed literal.
		/// </summary>
		public static string Setting_Locale_Subtitle => StringService.Get("Setting_Locale_Subtitle");
		public static string Setting_Locale_Dialog_Title => StringService.Get("Setting_Locale_Dialog_Title");
		public static string Setting_Locale_Description => StringService.Get("Setting_Locale_Description");
		public static string Setting_Locale_Dialog_Message => StringService.Get("Setting_Locale_Dialog_Message");
		public static string Setting_Locale_Default => StringService.Get("Setting_Locale_Default");
		public static string Setting_Locale_English => StringService.Get("Setting_Locale_English");
		public static string Setting_Locale_German => StringService.Get("Setting_Locale_German");
		public static string Setting_Locale_Spanish => StringService.Get("Setting_Locale_Spanish");
		public static string Setting_Locale_French => StringService.Get("Setting_Locale_French");
		public static string Setting_Locale_Italian => StringService.Get("Setting_Locale_Italian");
		public static string Setting_Locale_Japanese => StringService.Get("Setting_Locale_Japanese");
		public static string Setting_Locale_SouthKorean => StringService.Get("Setting_Locale_SouthKorean");
		public static string Setting_Locale_Dutch => StringService.Get("Setting_Locale_Dutch");
		public static string Setting_Locale_Polish => StringService.Get("Setting_Locale_Polish");
		public static string Setting_Locale_Portuguese => StringService.Get("Setting_Locale_Portuguese");
		public static string Setting_Locale_Russian => StringService.Get("Setting_Locale_Russian");
		public static string Setting_Locale_Swedish => StringService.Get("Setting_Locale_Swedish");
		/// <summary>
		/// The Chinese locale entries are five separate keys with the suffixes _ZH, _rCN, _rHK,
		/// _rSG and _rTW. None falls back to another within this class.
		/// </summary>
		public static string Setting_Locale_Chinese_ZH => StringService.Get("Setting_Locale_Chinese_ZH");
		public static string Setting_Locale_Chinese_rCN => StringService.Get("Setting_Locale_Chinese_rCN");
		public static string Setting_Locale_Chinese_rHK => StringService.Get("Setting_Locale_Chinese_rHK");
		public static string Setting_Locale_Chinese_rSG => StringService.Get("Setting_Locale_Chinese_rSG");
		public static string Setting_Locale_Chinese_rTW => StringService.Get("Setting_Locale_Chinese_rTW");
		/// <summary>
		/// Setting_Locale_Unknown is an ordinary key like the named languages. Deciding when to
		/// show it is left to callers.
		/// </summary>
		public static string Setting_Locale_Unknown => StringService.Get("Setting_Locale_Unknown");
		public static string Settings_Subtitle_App_Info => StringService.Get("Settings_Subtitle_App_Info");
		public static string Settings_Subtitle_App_Settings => StringService.Get("Settings_Subtitle_App_Settings");
		public static string Settings_Subtitle_Email_Support => StringService.Get("Settings_Subtitle_Email_Support");
		public static string Update_Firmware_ButtonText => StringService.Get("Update_Firmware_ButtonText");
		public static string Update_Firmware_RecoverButtonText => StringService.Get("Update_Firmware_RecoverButtonText");
		public static string Update_Firmware_UpdateAvailable_DialogNowText => StringService.Get("Update_Firmware_UpdateAvailable_DialogNowText");
		/// <summary>
		/// New entries follow the same one-line pattern: a static getter whose literal matches the
		/// name. Where a property sits in this list does not affect lookup.
		/// </summary>
		public static string Update_Firmware_UpdateAvailable_DialogNextTimeText => StringService.Get("Update_Firmware_UpdateAvailable_DialogNextTimeText");
	}
}
