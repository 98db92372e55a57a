/*
 * Exposes more than two hundred UI texts as static read-only string properties on Localisation,
 * grouped by screen or feature: settings, measurement, tools, units, device verification,
 * warnings, welcome, help and links, and icons. Each property is expression-bodied, so every read
 * calls StringService.Get again with a string key, and this class keeps no fields or cached
 * copies. Each key literal is spelled exactly like the property that passes it, so callers write a
 * compiler-checked member name instead of repeating a raw key. Nothing here formats, joins or
 * chooses between strings; callers do that after reading the raw text.
 */
namespace SolsaVel.Core.Strings;
using System;
using System.CodeDom.Compiler;

public static partial class Localisation
{
    #region String properties
    /// <summary>
    /// Settings rows come in Subtitle and Title pairs that share a suffix, for example
    /// Settings_Subtitle_Load here and Settings_Title_Load further down. Each half is looked up by
    /// its own key, so a new row needs two properties and two keys. Because every getter calls
    /// StringService.Get on each read, code that reads one of these inside a loop or a binding
    /// refresh makes a fresh lookup each time.
    /// </summary>
    public static string Settings_Subtitle_Load => StringService.Get("Settings_Subtitle_Load");
    public static string Settings_Subtitle_Login => StringService.Get("Settings_Subtitle_Login");
    public static string Settings_Subtitle_Logout => StringService.Get("Settings_Subtitle_Logout");
    public static string Settings_Subtitle_Measuring_Options => StringService.Get("Settings_Subtitle_Measuring_Options");
    public static string Settings_Subtitle_Measuring_Units => StringService.Get("Settings_Subtitle_Measuring_Units");
    /// <summary>
    /// The word Bravodex appears in both the property name and the key, and in later Verify_
    /// entries. Renaming a property here does not change the key it fetches; only editing the
    /// quoted literal does.
    /// </summary>
    public static string Settings_Subtitle_Register_Bravodex => StringService.Get("Settings_Subtitle_Register_Bravodex");
    public static string Settings_Subtitle_Select_Bravodex => StringService.Get("Settings_Subtitle_Select_Bravodex");
    public static string Settings_Subtitle_Tell_A_Friend => StringService.Get("Settings_Subtitle_Tell_A_Friend");
    public static string Settings_Subtitle_View_Log => StringService.Get("Settings_Subtitle_View_Log");
    public static string Settings_Subtitle_Display_Options => StringService.Get("Settings_Subtitle_Display_Options");
    public static string Settings_Subtitle_Account_Device_Management => StringService.Get("Settings_Subtitle_Account_Device_Management");
    public static string Settings_Subtitle_Developer_Options => StringService.Get("Settings_Subtitle_Developer_Options");
    /// <summary>
    /// Settings_Support has neither the Title nor the Subtitle infix, so a search by those prefixes
    /// does not find it.
    /// </summary>
    public static string Settings_Support => StringService.Get("Settings_Support");
    /// <summary>
    /// Titles are listed after all the subtitles, not beside their matching subtitle. When adding
    /// or removing a settings row, check both blocks so the pair stays complete.
    /// </summary>
    public static string Settings_Title_App_Info => StringService.Get("Settings_Title_App_Info");
    public static string Settings_Title_App_Settings => StringService.Get("Settings_Title_App_Settings");
    public static string Settings_Title_Email_Support => StringService.Get("Settings_Title_Email_Support");
    public static string Settings_Title_Export => StringService.Get("Settings_Title_Export");
    public static string Settings_Title_Load => StringService.Get("Settings_Title_Load");
    public static string Settings_Title_Login => StringService.Get("Settings_Title_Login");
    public static string Settings_Title_Logout => StringService.Get("Settings_Title_Logout");
    public static string Settings_Title_Measuring_Options => StringService.Get("Settings_Title_Measuring_Options");
    public static string Settings_Title_Measuring_Units => StringService.Get("Settings_Title_Measuring_Units");
    public static string Settings_Title_Register_Bravodex => StringService.Get("Settings_Title_Register_Bravodex");
    public static string Settings_Title_Select_Bravodex => StringService.Get("Settings_Title_Select_Bravodex");
    public static string Settings_Title_Tell_A_Friend => StringService.Get("Settings_Title_Tell_A_Friend");
    public static string Settings_Title_View_Log => StringService.Get("Settings_Title_View_Log");
    public static string Settings_Title_Display_Options => StringService.Get("Settings_Title_Display_Options");
    public static string Settings_Title_Account_Device_Management => StringService.Get("Settings_Title_Account_Device_Management");
    public static string Settings_Title_Developer_Options => StringService.Get("Settings_Title_Developer_Options");
    /// <summary>
    /// Settings_Tutorial and Settings_Tutorial_Subtitle put the word Subtitle at the end instead of
    /// after Settings_. A search for the Settings_Subtitle_ prefix misses this pair.
    /// </summary>
    public static string Settings_Tutorial => StringService.Get("Settings_Tutorial");
    public static string Settings_Tutorial_Subtitle => StringService.Get("Settings_Tutorial_Subtitle");
    /// <summary>
    /// This returns only the stored pattern text. Putting a version value into it happens at the
    /// call site, so any placeholder the text contains has to match the arguments the caller
    /// supplies.
    /// </summary>
    public static string Settings_Version_Format => StringService.Get("Settings_Version_Format");
    /// <summary>
    /// The _key suffix is part of both the property name and the literal, as it is for
    /// Subscribe_key and Yes_key. Dropping it from one side but not the other makes the property
    /// fetch a different key.
    /// </summary>
    public static string Submit_key => StringService.Get("Submit_key");
    /// <summary>
    /// SubscribeEmail and SubscribeEmailFail use run-together words with no underscores, unlike the
    /// surrounding entries. The literals copy that spelling exactly.
    /// </summary>
    public static string SubscribeEmail => StringService.Get("SubscribeEmail");
    public static string SubscribeEmailFail => StringService.Get("SubscribeEmailFail");
    public static string Subscribe_key => StringService.Get("Subscribe_key");
    /// <summary>
    /// The Take_Measurement_ block begins here. It holds a button label, dialog Title and Body
    /// pairs, drawing hints, subtitles and titles, in that order.
    /// </summary>
    public static string Take_Measurement_Button_Finish => StringService.Get("Take_Measurement_Button_Finish");
    /// <summary>
    /// The failed-connection dialog has both a Body and a Body_Suffix, fetched by two separate
    /// calls. Joining them, if a caller does, happens outside this class, so either text can change
    /// without touching the other.
    /// </summary>
    public static string Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body");
    public static string Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body_Suffix => StringService.Get("Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body_Suffix");
    public static string Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title");
    public static string Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body");
    public static string Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title");
    /// <summary>
    /// The Bluetooth_Denied and Location_Denied dialogs are separate Title and Body pairs. A caller
    /// that reports a missing permission reads whichever pair matches the case it detected.
    /// </summary>
    public static string Take_Measurement_Dialog_Bluetooth_Denied_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_Denied_Body");
    public static string Take_Measurement_Dialog_Bluetooth_Denied_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_Denied_Title");
    public static string Take_Measurement_Dialog_Location_Denied_Body => StringService.Get("Take_Measurement_Dialog_Location_Denied_Body");
    public static string Take_Measurement_Dialog_Location_Denied_Title => StringService.Get("Take_Measurement_Dialog_Location_Denied_Title");
    public static string Take_Measurement_Dialog_Bluetooth_No_Devices_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_No_Devices_Body");
    public static string Take_Measurement_Dialog_Bluetooth_No_Devices_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_No_Devices_Title");
    public static string Take_Measurement_Dialog_Bluetooth_Off_Body => StringService.Get("Take_Measurement_Dialog_Bluetooth_Off_Body");
    public static string Take_Measurement_Dialog_Bluetooth_Off_Title => StringService.Get("Take_Measurement_Dialog_Bluetooth_Off_Title");
    /// <summary>
    /// Take_Measurement_Draw_Empty_Hint stands alone. The three Layer_Empty hints after it carry
    /// the words Origin, Datum and Go, each as a separate key.
    /// </summary>
    public static string Take_Measurement_Draw_Empty_Hint => StringService.Get("Take_Measurement_Draw_Empty_Hint");
    public static string Take_Measurement_Draw_Layer_Empty_Origin_Hint => StringService.Get("Take_Measurement_Draw_Layer_Empty_Origin_Hint");
    public static string Take_Measurement_Draw_Layer_Empty_Datum_Hint => StringService.Get("Take_Measurement_Draw_Layer_Empty_Datum_Hint");
    public static string Take_Measurement_Draw_Layer_Empty_Go_Hint => StringService.Get("Take_Measurement_Draw_Layer_Empty_Go_Hint");
    /// <summary>
    /// Subtitle keys use underscore-separated suffixes such as Wait_Middle. The title keys further
    /// down use run-together suffixes such as WaitingToConnect, so a subtitle and its title cannot
    /// be paired by name alone.
    /// </summary>
    public static string Take_Measurement_Subtitle_Connecting => StringService.Get("Take_Measurement_Subtitle_Connecting");
    public static string Take_Measurement_Subtitle_Continue => StringService.Get("Take_Measurement_Subtitle_Continue");
    public static string Take_Measurement_Subtitle_Failed => StringService.Get("Take_Measurement_Subtitle_Failed");
    public static string Take_Measurement_Subtitle_Start => StringService.Get("Take_Measurement_Subtitle_Start");
    /// <summary>
    /// Timer_Red and Timer_Yellow are two distinct keys. Picking one for a given timer state is the
    /// caller's decision, as it is for PauseNowYellow and PauseNowRed below.
    /// </summary>
    public static string Take_Measurement_Subtitle_Timer_Red => StringService.Get("Take_Measurement_Subtitle_Timer_Red");
    public static string Take_Measurement_Subtitle_Timer_Yellow => StringService.Get("Take_Measurement_Subtitle_Timer_Yellow");
    public static string Take_Measurement_Subtitle_Wait_Middle => StringService.Get("Take_Measurement_Subtitle_Wait_Middle");
    public static string Take_Measurement_Subtitle_Wait_Start => StringService.Get("Take_Measurement_Subtitle_Wait_Start");
    /// <summary>
    /// Each Light entry has a Dark counterpart, for both Origin and Datum_Line, giving four keys.
    /// Nothing here chooses the variant, so a caller reads the one matching its own theme or layer
    /// state.
    /// </summary>
    public static string Take_Measurement_Subtitle_Layer_Origin_Light => StringService.Get("Take_Measurement_Subtitle_Layer_Origin_Light");
    public static string Take_Measurement_Subtitle_Layer_Datum_Line_Light => StringService.Get("Take_Measurement_Subtitle_Layer_Datum_Line_Light");
    public static string Take_Measurement_Subtitle_Layer_Origin_Dark => StringService.Get("Take_Measurement_Subtitle_Layer_Origin_Dark");
    public static string Take_Measurement_Subtitle_Layer_Datum_Line_Dark => StringService.Get("Take_Measurement_Subtitle_Layer_Datum_Line_Dark");
    /// <summary>
    /// Titles are not ordered to match the subtitles above, and some have no subtitle with a
    /// matching suffix, such as CheckDevice, Moving and PointCaptured.
    /// </summary>
    public static string Take_Measurement_Title_WaitingToConnect => StringService.Get("Take_Measurement_Title_WaitingToConnect");
    public static string Take_Measurement_Title_CheckDevice => StringService.Get("Take_Measurement_Title_CheckDevice");
    public static string Take_Measurement_Title_Connecting => StringService.Get("Take_Measurement_Title_Connecting");
    public static string Take_Measurement_Title_PlaceStart => StringService.Get("Take_Measurement_Title_PlaceStart");
    public static string Take_Measurement_Title_Start => StringService.Get("Take_Measurement_Title_Start");
    public static string Take_Measurement_Title_Moving => StringService.Get("Take_Measurement_Title_Moving");
    public static string Take_Measurement_Title_PauseNowYellow => StringService.Get("Take_Measurement_Title_PauseNowYellow");
    public static string Take_Measurement_Title_PauseNowRed => StringService.Get("Take_Measurement_Title_PauseNowRed");
    public static string Take_Measurement_Title_PointCaptured => StringService.Get("Take_Measurement_Title_PointCaptured");
    public static string Take_Measurement_Title_Continue => StringService.Get("Take_Measurement_Title_Continue");
    public static string Take_Measurement_Title_Failed => StringService.Get("Take_Measurement_Title_Failed");
    public static string Take_Measurement_Title_Wait => StringService.Get("Take_Measurement_Title_Wait");
    /// <summary>
    /// The TellFriend entries keep the short forms Tw and FB in both the property name and the key.
    /// Share and ShareText are separate keys.
    /// </summary>
    public static string TellFriend_Email => StringService.Get("TellFriend_Email");
    public static string TellFriend_FollowTw => StringService.Get("TellFriend_FollowTw");
    public static string TellFriend_LikeFB => StringService.Get("TellFriend_LikeFB");
    public static string TellFriend_RateReview => StringService.Get("TellFriend_RateReview");
    public static string TellFriend_Share => StringService.Get("TellFriend_Share");
    public static string TellFriend_ShareText => StringService.Get("TellFriend_ShareText");
    /// <summary>
    /// The four Square_Up levels, Off, Low, Medium and High, are four separate keys. Turning a
    /// strength setting into one of these labels is done by the caller; for example, a caller
    /// holding a Medium setting reads Tools_Square_Up_Medium.
    /// </summary>
    public static string Tools_Square_Up_High => StringService.Get("Tools_Square_Up_High");
    public static string Tools_Square_Up_Low => StringService.Get("Tools_Square_Up_Low");
    public static string Tools_Square_Up_Medium => StringService.Get("Tools_Square_Up_Medium");
    public static string Tools_Square_Up_Off => StringService.Get("Tools_Square_Up_Off");
    /// <summary>
    /// Tools subtitles come before the tools titles. Several have Undo variants,
    /// Extrapolate_Corner_Undo and Complete_Undo, each a separate key the caller picks after
    /// reading its own toggle state.
    /// </summary>
    public static string Tools_Subtitle_Auto_Ignore => StringService.Get("Tools_Subtitle_Auto_Ignore");
    public static string Tools_Subtitle_Extrapolate_Corner => StringService.Get("Tools_Subtitle_Extrapolate_Corner");
    public static string Tools_Subtitle_Extrapolate_Corner_Undo => StringService.Get("Tools_Subtitle_Extrapolate_Corner_Undo");
    /// <summary>
    /// Show and Hide variants exist for both Modules and Warnings, in subtitle and title form,
    /// giving eight keys in total. A caller shows one of each pair depending on the current
    /// visibility.
    /// </summary>
    public static string Tools_Subtitle_HideModules => StringService.Get("Tools_Subtitle_HideModules");
    public static string Tools_Subtitle_HideWarnings => StringService.Get("Tools_Subtitle_HideWarnings");
    public static string Tools_Subtitle_Complete => StringService.Get("Tools_Subtitle_Complete");
    public static string Tools_Subtitle_Complete_Undo => StringService.Get("Tools_Subtitle_Complete_Undo");
    public static string Tools_Subtitle_Reset_All => StringService.Get("Tools_Subtitle_Reset_All");
    public static string Tools_Subtitle_ShowModules => StringService.Get("Tools_Subtitle_ShowModules");
    public static string Tools_Subtitle_ShowWarnings => StringService.Get("Tools_Subtitle_ShowWarnings");
    public static string Tools_Subtitle_Square_Up => StringService.Get("Tools_Subtitle_Square_Up");
    public static string Tools_Subtitle_Square_Up_Strength => StringService.Get("Tools_Subtitle_Square_Up_Strength");
    /// <summary>
    /// Set_Start_Point has both a subtitle and a title, like Square_Up_Strength. The plain
    /// Tools_Subtitle_Square_Up has no Tools_Title_ counterpart in this list.
    /// </summary>
    public static string Tools_Subtitle_Set_Start_Point => StringService.Get("Tools_Subtitle_Set_Start_Point");
    public static string Tools_Title_HideModules => StringService.Get("Tools_Title_HideModules");
    public static string Tools_Title_ShowModules => StringService.Get("Tools_Title_ShowModules");
    public static string Tools_Title_HideWarnings => StringService.Get("Tools_Title_HideWarnings");
    public static string Tools_Title_ShowWarnings => StringService.Get("Tools_Title_ShowWarnings");
    public static string Tools_Title_Square_Up_Strength => StringService.Get("Tools_Title_Square_Up_Strength");
    public static string Tools_Title_Set_Start_Point => StringService.Get("Tools_Title_Set_Start_Point");
    public static string Tools_Title_Complete => StringService.Get("Tools_Title_Complete");
    public static string Tools_Title_Complete_Undo => StringService.Get("Tools_Title_Complete_Undo");
    /// <summary>
    /// Each unit category (angle, area, export, gradient, linear and volume) is one key, and these
    /// return names of categories, not unit symbols or conversions.
    /// </summary>
    public static string Units_Angle => StringService.Get("Units_Angle");
    public static string Units_Area => StringService.Get("Units_Area");
    public static string Units_Export => StringService.Get("Units_Export");
    public static string Units_Gradient => StringService.Get("Units_Gradient");
    public static string Units_Linear => StringService.Get("Units_Linear");
    public static string Units_Volume => StringService.Get("Units_Volume");
    /// <summary>
    /// Verification dialogs come as Title and Subtitle pairs for each outcome. The Locked outcome
    /// also has a Hint and a Wrong_Password text, which gives it four keys.
    /// </summary>
    public static string Verify_Bravodex_Device_Dialog_Already_Registered_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Already_Registered_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Already_Registered_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Already_Registered_Title");
    public static string Verify_Bravodex_Device_Dialog_Blocked_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Blocked_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Blocked_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Blocked_Title");
    public static string Verify_Bravodex_Device_Dialog_Failed_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Failed_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Failed_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Failed_Title");
    public static string Verify_Bravodex_Device_Dialog_Locked_Hint => StringService.Get("Verify_Bravodex_Device_Dialog_Locked_Hint");
    public static string Verify_Bravodex_Device_Dialog_Locked_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Locked_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Locked_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Locked_Title");
    public static string Verify_Bravodex_Device_Dialog_Locked_Wrong_Password => StringService.Get("Verify_Bravodex_Device_Dialog_Locked_Wrong_Password");
    public static string Verify_Bravodex_Device_Dialog_No_Data_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_No_Data_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_No_Data_Title => StringService.Get("Verify_Bravodex_Device_Dialog_No_Data_Title");
    public static string Verify_Bravodex_Device_Dialog_Registration_Fail_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Registration_Fail_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Registration_Fail_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Registration_Fail_Title");
    public static string Verify_Bravodex_Device_Dialog_Registration_Success_Subtitle => StringService.Get("Verify_Bravodex_Device_Dialog_Registration_Success_Subtitle");
    public static string Verify_Bravodex_Device_Dialog_Registration_Success_Title => StringService.Get("Verify_Bravodex_Device_Dialog_Registration_Success_Title");
    /// <summary>
    /// The Status entries are short state labels, separate from the dialog texts above. Mapping a
    /// connection or permission state to one of them happens outside this class.
    /// </summary>
    public static string Verify_Bravodex_Device_Status_Connected => StringService.Get("Verify_Bravodex_Device_Status_Connected");
    public static string Verify_Bravodex_Device_Status_Connecting => StringService.Get("Verify_Bravodex_Device_Status_Connecting");
    public static string Verify_Bravodex_Device_Status_Disconnected => StringService.Get("Verify_Bravodex_Device_Status_Disconnected");
    public static string Verify_Bravodex_Device_Status_No_Bluetooth => StringService.Get("Verify_Bravodex_Device_Status_No_Bluetooth");
    public static string Verify_Bravodex_Device_Status_No_Location_Permission => StringService.Get("Verify_Bravodex_Device_Status_No_Location_Permission");
    public static string Verify_Bravodex_Device_Status_No_Bluetooth_Permission => StringService.Get("Verify_Bravodex_Device_Status_No_Bluetooth_Permission");
    public static string Verify_Bravodex_Device_Status_Registering => StringService.Get("Verify_Bravodex_Device_Status_Registering");
    public static string Verify_Bravodex_Device_Status_Verifying => StringService.Get("Verify_Bravodex_Device_Status_Verifying");
    /// <summary>
    /// Separate empty-state texts exist for a selected edge and a selected point. The caller picks
    /// the one matching the kind of its current selection.
    /// </summary>
    public static string WarningSummary_Selected_Edge_No_Warnings => StringService.Get("WarningSummary_Selected_Edge_No_Warnings");
    public static string WarningSummary_Selected_Point_No_Warnings => StringService.Get("WarningSummary_Selected_Point_No_Warnings");
    public static string Warning_Detail_Button_Learn_More => StringService.Get("Warning_Detail_Button_Learn_More");
    public static string Warning_Detail_Dont_Show_Again => StringService.Get("Warning_Detail_Dont_Show_Again");
    /// <summary>
    /// Level_Format and Pagination_Format are returned unformatted. Any numbers such as a warning
    /// level or a page position are filled in by the caller, which must match the pattern in the
    /// stored text.
    /// </summary>
    public static string Warning_Detail_Level_Format => StringService.Get("Warning_Detail_Level_Format");
    public static string Warning_Detail_Pagination_Format => StringService.Get("Warning_Detail_Pagination_Format");
    /// <summary>
    /// On and Off title variants exist for both Join and SquareUp. The word Skia is kept as it
    /// appears in the key.
    /// </summary>
    public static string Warning_Detail_Skia_Join_Title_Off => StringService.Get("Warning_Detail_Skia_Join_Title_Off");
    public static string Warning_Detail_Skia_Join_Title_On => StringService.Get("Warning_Detail_Skia_Join_Title_On");
    public static string Warning_Detail_Skia_SquareUp_Title_Off => StringService.Get("Warning_Detail_Skia_SquareUp_Title_Off");
    public static string Warning_Detail_Skia_SquareUp_Title_On => StringService.Get("Warning_Detail_Skia_SquareUp_Title_On");
    public static string Warning_Level_None => StringService.Get("Warning_Level_None");
    /// <summary>
    /// Warning_Level_N_Count_Format and WarningLevelN below are two differently spelled families
    /// for levels 1 to 3, and each is fetched by its own key. Changing one family's text does not
    /// affect the other.
    /// </summary>
    public static string Warning_Level_1_Count_Format => StringService.Get("Warning_Level_1_Count_Format");
    public static string Warning_Level_2_Count_Format => StringService.Get("Warning_Level_2_Count_Format");
    public static string Warning_Level_3_Count_Format => StringService.Get("Warning_Level_3_Count_Format");
    public static string Warnings_Title_Summary => StringService.Get("Warnings_Title_Summary");
    public static string WarningLevel1 => StringService.Get("WarningLevel1");
    public static string WarningLevel2 => StringService.Get("WarningLevel2");
    public static string WarningLevel3 => StringService.Get("WarningLevel3");
    public static string Welcome_Button_Login => StringService.Get("Welcome_Button_Login");
    public static string Welcome_Button_Register => StringService.Get("Welcome_Button_Register");
    public static string Welcome_Terms_Body => StringService.Get("Welcome_Terms_Body");
    public static string Welcome_Terms_Prefix => StringService.Get("Welcome_Terms_Prefix");
    public static string Welcome_Terms_Suffix => StringService.Get("Welcome_Terms_Suffix");
    public static string Yes_key => StringService.Get("Yes_key");
    /// <summary>
    /// Lowercase names such as app_name and dialog_logout_title keep that casing in the key literal
    /// as well.
    /// </summary>
    public static string app_name => StringService.Get("app_name");
    public static string dialog_logout_body => StringService.Get("dialog_logout_body");
    public static string dialog_logout_title => StringService.Get("dialog_logout_title");
    /// <summary>
    /// The mmo_ prefix is kept as it stands. The export label entries come in title and subtitle
    /// pairs for pdf_summary and drawings.
    /// </summary>
    public static string mmo_poi_export_labels_pdf_summary_title => StringService.Get("mmo_poi_export_labels_pdf_summary_title");
    public static string mmo_poi_export_labels_pdf_summary_subtitle => StringService.Get("mmo_poi_export_labels_pdf_summary_subtitle");
    public static string mmo_poi_export_labels_drawings_title => StringService.Get("mmo_poi_export_labels_drawings_title");
    public static string mmo_poi_export_labels_drawings_subtitle => StringService.Get("mmo_poi_export_labels_drawings_subtitle");
    public static string mmo_dimension_label_size => StringService.Get("mmo_dimension_label_size");
    /// <summary>
    /// The help entries are one key per topic, such as arc, circle and showconf. The two
    /// flightpoints sub-entries, resolution and elevation, are separate keys from
    /// mmo_help_flightpoints itself.
    /// </summary>
    public static string mmo_help_arc => StringService.Get("mmo_help_arc");
    public static string mmo_help_circle => StringService.Get("mmo_help_circle");
    public static string mmo_help_flightpoints => StringService.Get("mmo_help_flightpoints");
    public static string mmo_help_linelabels => StringService.Get("mmo_help_linelabels");
    public static string mmo_help_flightpoints_resolution => StringService.Get("mmo_help_flightpoints_resolution");
    public static string mmo_help_flightpoints_elevation => StringService.Get("mmo_help_flightpoints_elevation");
    public static string mmo_help_showconf => StringService.Get("mmo_help_showconf");
    public static string mmo_help_showerror => StringService.Get("mmo_help_showerror");
    public static string mmo_help_smooth_trace_curve => StringService.Get("mmo_help_smooth_trace_curve");
    public static string no_internet_body => StringService.Get("no_internet_body");
    public static string no_internet_title => StringService.Get("no_internet_title");
    public static string no_module_in_account_title => StringService.Get("no_module_in_account_title");
    public static string promoEmail => StringService.Get("promoEmail");
    public static string support_anonID => StringService.Get("support_anonID");
    public static string support_sendmail => StringService.Get("support_sendmail");
    /// <summary>
    /// tools_ lowercase entries differ from the Tools_ entries above by more than case
    /// (tools_squareup versus Tools_Subtitle_Square_Up, for example), so they are distinct keys.
    /// Because C# names are case-sensitive, both families can coexist.
    /// </summary>
    public static string tools_autoignore => StringService.Get("tools_autoignore");
    public static string tools_editBackground => StringService.Get("tools_editBackground");
    public static string tools_editLabel => StringService.Get("tools_editLabel");
    public static string tools_label => StringService.Get("tools_label");
    /// <summary>
    /// tools_extrap1 and tools_extrap2 are two separate keys, and the trailing digit is part of
    /// each.
    /// </summary>
    public static string tools_extrap1 => StringService.Get("tools_extrap1");
    public static string tools_extrap2 => StringService.Get("tools_extrap2");
    public static string tools_reset => StringService.Get("tools_reset");
    public static string tools_squareup => StringService.Get("tools_squareup");
    public static string tools_tools => StringService.Get("tools_tools");
    /// <summary>
    /// The Url_ entries go through the same StringService.Get call as display text, so link targets
    /// come from that string source rather than from constants in code. A caller that opens one of
    /// these uses whatever value the lookup returns.
    /// </summary>
    public static string Url_Help_View => StringService.Get("Url_Help_View");
    public static string Url_Help_File => StringService.Get("Url_Help_File");
    public static string Url_Help_Edit => StringService.Get("Url_Help_Edit");
    public static string Url_Help_Paths => StringService.Get("Url_Help_Paths");
    public static string Url_Help_Layers => StringService.Get("Url_Help_Layers");
    public static string Url_Help_Tutorial => StringService.Get("Url_Help_Tutorial");
    public static string Url_Help_Center => StringService.Get("Url_Help_Center");
    public static string Url_Whats_New => StringService.Get("Url_Whats_New");
    public static string Url_Help_General => StringService.Get("Url_Help_General");
    /// <summary>
    /// Export help has two keys, one for without a subscription and one for with. The caller
    /// decides which to read from its own subscription check.
    /// </summary>
    public static string Url_Help_Export_No_Subscription => StringService.Get("Url_Help_Export_No_Subscription");
    public static string Url_Help_Export_With_Subscription => StringService.Get("Url_Help_Export_With_Subscription");
    public static string Url_Privacy_Policy => StringService.Get("Url_Privacy_Policy");
    /// <summary>
    /// Url_Support_Email is fetched like the links around it, so whether it holds an address or a
    /// link depends on the stored text.
    /// </summary>
    public static string Url_Support_Email => StringService.Get("Url_Support_Email");
    public static string Url_Facebook => StringService.Get("Url_Facebook");
    /// <summary>
    /// Facebook and Twitter each have a plain entry and an App_Link entry, and Twitter has a Follow
    /// entry too. Each is a separate key, and the caller chooses between web and app forms.
    /// </summary>
    public static string Url_Facebook_App_Link => StringService.Get("Url_Facebook_App_Link");
    public static string Url_Twitter => StringService.Get("Url_Twitter");
    public static string Url_Twitter_Follow => StringService.Get("Url_Twitter_Follow");
    public static string Url_Twitter_App_Link => StringService.Get("Url_Twitter_App_Link");
    public static string whatsnew1 => StringService.Get("whatsnew1");
    /// <summary>
    /// The load-failure dialog follows the Title and Body pairing used by the measurement dialogs.
    /// These two keys sit after the URL block instead of among the other dialog texts.
    /// </summary>
    public static string Load_File_Failed_Dialog_Title => StringService.Get("Load_File_Failed_Dialog_Title");
    public static string Load_File_Failed_Dialog_Body => StringService.Get("Load_File_Failed_Dialog_Body");
    /// <summary>
    /// Icon_Projection_ entries give one label for each of five projection modes. Later Icon_
    /// entries come in pairs such as ShowArea On and Off, Angles Lines and Surfaces, CircleArc
    /// Circle and Arc, and Ignore and Unignore, which callers pick from by current state.
    /// </summary>
    public static string Icon_Projection_PlanView => StringService.Get("Icon_Projection_PlanView");
    public static string Icon_Projection_BestFit => StringService.Get("Icon_Projection_BestFit");
    public static string Icon_Projection_Free3D => StringService.Get("Icon_Projection_Free3D");
    public static string Icon_Projection_SideView => StringService.Get("Icon_Projection_SideView");
    public static string Icon_Projection_Gradient => StringService.Get("Icon_Projection_Gradient");
    public static string Icon_Tools => StringService.Get("Icon_Tools");
    public static string Icon_ShowArea_On => StringService.Get("Icon_ShowArea_On");
    public static string Icon_ShowArea_Off => StringService.Get("Icon_ShowArea_Off");
    public static string Icon_Angles_Lines => StringService.Get("Icon_Angles_Lines");
    public static string Icon_Angles_Surfaces => StringService.Get("Icon_Angles_Surfaces");
    public static string Icon_CircleArc_Circle => StringService.Get("Icon_CircleArc_Circle");
    public static string Icon_CircleArc_Arc => StringService.Get("Icon_CircleArc_Arc");
    public static string Icon_Ignore_Point => StringService.Get("Icon_Ignore_Point");
    public static string Icon_Unignore_Point => StringService.Get("Icon_Unignore_Point");
    public static string Icon_Paths => StringService.Get("Icon_Paths");
    public static string Icon_Paths_Toolbar => StringService.Get("Icon_Paths_Toolbar");
    /// <summary>
    /// A new string follows the same one-line shape: a static property whose getter calls
    /// StringService.Get with a literal identical to the property name, as every entry in this file
    /// does.
    /// </summary>
    public static string Icon_Edit => StringService.Get("Icon_Edit");
    #endregion
}
