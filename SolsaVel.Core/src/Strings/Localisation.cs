namespace SolsaVel.Core.Strings;
[System.CodeDom.Compiler.GeneratedCodeAttribute("Localisation.tt", "1")]
public static partial class Localisation {
  private static SolsaVel.Core.Services.ILocalisedStringService _stringService;

  public static SolsaVel.Core.Services.ILocalisedStringService StringService {
    get { return _stringService; }
    set { _stringService = value; }
  }

  public static string About_Copyright1 {
    get {return StringService.Get("About_Copyright1");}
  }
  public static string About_Copyright2 {
    get {return StringService.Get("About_Copyright2");}
  }
  public static string About_HelpTips {
    get {return StringService.Get("About_HelpTips");}
  }
  public static string About_PrivacyPolicy {
    get {return StringService.Get("About_PrivacyPolicy");}
  }
  public static string About_SoftwareLicenses {
    get {return StringService.Get("About_SoftwareLicenses");}
  }
  public static string About_TellFriend {
    get {return StringService.Get("About_TellFriend");}
  }
  public static string Add_Bravodex_Device_Already_Registered_Dialog_Body {
    get {return StringService.Get("Add_Bravodex_Device_Already_Registered_Dialog_Body");}
  }
  public static string Add_Bravodex_Device_Already_Registered_Dialog_Title {
    get {return StringService.Get("Add_Bravodex_Device_Already_Registered_Dialog_Title");}
  }
  public static string Add_Bravodex_Device_Cell_New {
    get {return StringService.Get("Add_Bravodex_Device_Cell_New");}
  }
  public static string Add_Bravodex_Device_Cell_Registered {
    get {return StringService.Get("Add_Bravodex_Device_Cell_Registered");}
  }
  public static string Add_Bravodex_Device_No_Bluetooth_Dialog_Body {
    get {return StringService.Get("Add_Bravodex_Device_No_Bluetooth_Dialog_Body");}
  }
  public static string Add_Bravodex_Device_No_Bluetooth_Dialog_Title {
    get {return StringService.Get("Add_Bravodex_Device_No_Bluetooth_Dialog_Title");}
  }
  public static string Add_Bravodex_Device_No_Location_Permission_Dialog_Body {
    get {return StringService.Get("Add_Bravodex_Device_No_Location_Permission_Dialog_Body");}
  }
  public static string Add_Bravodex_Device_No_Location_Permission_Dialog_Title {
    get {return StringService.Get("Add_Bravodex_Device_No_Location_Permission_Dialog_Title");}
  }
  public static string Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Body {
    get {return StringService.Get("Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Body");}
  }
  public static string Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Title {
    get {return StringService.Get("Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Title");}
  }
  public static string Add_Bravodex_Device_Title {
    get {return StringService.Get("Add_Bravodex_Device_Title");}
  }
  public static string Add_Bravodex_Device_Scanning_Hint {
    get {return StringService.Get("Add_Bravodex_Device_Scanning_Hint");}
  }
  public static string Add_Landetec_Device_Scanning_No_Bluetooth {
    get {return StringService.Get("Add_Landetec_Device_Scanning_No_Bluetooth");}
  }
  public static string Add_Bravodex_Device_Scanning_No_Location_Permission {
    get {return StringService.Get("Add_Bravodex_Device_Scanning_No_Location_Permission");}
  }
  public static string Add_Bravodex_Device_Scanning_No_Bluetooth_Permission {
    get {return StringService.Get("Add_Bravodex_Device_Scanning_No_Bluetooth_Permission");}
  }
  public static string App_Device_Settings_Measuring_Path_Title {
    get {return StringService.Get("App_Device_Settings_Measuring_Path_Title");}
  }
  public static string App_Device_Settings_Trace_Path_Title {
    get {return StringService.Get("App_Device_Settings_Trace_Path_Title");}
  }
  public static string App_Device_Settings_Flight_Points_Ele_Actual {
    get {return StringService.Get("App_Device_Settings_Flight_Points_Ele_Actual");}
  }
  public static string App_Device_Settings_Flight_Points_Ele_Inter {
    get {return StringService.Get("App_Device_Settings_Flight_Points_Ele_Inter");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_None {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_None");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_Thirty_Seconds {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_Thirty_Seconds");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_One_Minute {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_One_Minute");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_Two_Minutes {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_Two_Minutes");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_Five_Minutes {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_Five_Minutes");}
  }
  public static string App_Device_Settings_Keep_Alive_Option_Ten_Minutes {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Option_Ten_Minutes");}
  }
  public static string App_Device_Settings_Keep_Alive_Subtitle {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Subtitle");}
  }
  public static string App_Device_Settings_Keep_Alive_Title {
    get {return StringService.Get("App_Device_Settings_Keep_Alive_Title");}
  }
  public static string App_Device_Settings_BravodexStick_Subtitle {
    get {return StringService.Get("App_Device_Settings_BravodexStick_Subtitle");}
  }
  public static string App_Device_Settings_BravodexStick_Title {
    get {return StringService.Get("App_Device_Settings_BravodexStick_Title");}
  }
  public static string App_Device_Settings_Mute_Subtitle_Off {
    get {return StringService.Get("App_Device_Settings_Mute_Subtitle_Off");}
  }
  public static string App_Device_Settings_Mute_Subtitle_On {
    get {return StringService.Get("App_Device_Settings_Mute_Subtitle_On");}
  }
  public static string App_Device_Settings_Mute_Title {
    get {return StringService.Get("App_Device_Settings_Mute_Title");}
  }
  public static string App_Device_Settings_Reset_Dialog_Body {
    get {return StringService.Get("App_Device_Settings_Reset_Dialog_Body");}
  }
  public static string App_Device_Settings_Reset_Dialog_Confirm {
    get {return StringService.Get("App_Device_Settings_Reset_Dialog_Confirm");}
  }
  public static string App_Device_Settings_Reset_Dialog_Title {
    get {return StringService.Get("App_Device_Settings_Reset_Dialog_Title");}
  }
  public static string App_Device_Settings_Reset_Title {
    get {return StringService.Get("App_Device_Settings_Reset_Title");}
  }
  public static string App_Device_Settings_Reset_Subtitle {
    get {return StringService.Get("App_Device_Settings_Reset_Subtitle");}
  }
  public static string App_Device_Settings_Delete_Account_Title {
    get {return StringService.Get("App_Device_Settings_Delete_Account_Title");}
  }
  public static string App_Device_Settings_Delete_Account_Subtitle {
    get {return StringService.Get("App_Device_Settings_Delete_Account_Subtitle");}
  }
  public static string App_Device_Settings_Delete_Account_Dialog_Title {
    get {return StringService.Get("App_Device_Settings_Delete_Account_Dialog_Title");}
  }
  public static string App_Device_Settings_Delete_Account_Dialog_Subtitle {
    get {return StringService.Get("App_Device_Settings_Delete_Account_Dialog_Subtitle");}
  }
  public static string App_Device_Settings_Reset_Toast_Complete {
    get {return StringService.Get("App_Device_Settings_Reset_Toast_Complete");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Dialog_Body {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Dialog_Body");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Dialog_Confirm {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Dialog_Confirm");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Dialog_Title {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Dialog_Title");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Subtitle {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Subtitle");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Title {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Title");}
  }
  public static string App_Device_Settings_Reset_Tutorials_Toast_Complete {
    get {return StringService.Get("App_Device_Settings_Reset_Tutorials_Toast_Complete");}
  }
  public static string App_Device_Settings_Title {
    get {return StringService.Get("App_Device_Settings_Title");}
  }
  public static string App_Device_Settings_Backup_Subtitle {
    get {return StringService.Get("App_Device_Settings_Backup_Subtitle");}
  }
  public static string App_Device_Settings_Backup_Title {
    get {return StringService.Get("App_Device_Settings_Backup_Title");}
  }
  public static string App_Device_Settings_Backup_Dialog_Title {
    get {return StringService.Get("App_Device_Settings_Backup_Dialog_Title");}
  }
  public static string App_Device_Settings_Backup_Dialog_Body {
    get {return StringService.Get("App_Device_Settings_Backup_Dialog_Body");}
  }
  public static string App_Device_Settings_Backup_Dialog_Backup_Button {
    get {return StringService.Get("App_Device_Settings_Backup_Dialog_Backup_Button");}
  }
  public static string App_Device_Settings_Toggle_Analytics_Subtitle {
    get {return StringService.Get("App_Device_Settings_Toggle_Analytics_Subtitle");}
  }
  public static string App_Device_Settings_Toggle_Analytics_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Analytics_Title");}
  }
  public static string App_Device_Settings_Toggle_Show_Modules_Subtitle_Off {
    get {return StringService.Get("App_Device_Settings_Toggle_Show_Modules_Subtitle_Off");}
  }
  public static string App_Device_Settings_Toggle_Show_Modules_Subtitle_On {
    get {return StringService.Get("App_Device_Settings_Toggle_Show_Modules_Subtitle_On");}
  }
  public static string App_Device_Settings_Toggle_Show_Modules_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Show_Modules_Title");}
  }
  public static string App_Device_Settings_Toggle_Show_Coach_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Show_Coach_Title");}
  }
  public static string App_Device_Settings_Toggle_Coach_Preferences_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Coach_Preferences_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_IncAccuracy_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_IncAccuracy_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_ChangePathType_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_ChangePathType_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_Rotate_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_Rotate_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_SmallError_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_SmallError_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_SquareUp_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_SquareUp_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_Support_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_Support_Title");}
  }
  public static string App_Device_Settings_Toggle_Tip_VeryLargeError_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tip_VeryLargeError_Title");}
  }
  public static string App_Device_Settings_Toggle_Tips_Subtitle {
    get {return StringService.Get("App_Device_Settings_Toggle_Tips_Subtitle");}
  }
  public static string App_Device_Settings_Toggle_Tips_Title {
    get {return StringService.Get("App_Device_Settings_Toggle_Tips_Title");}
  }
  public static string App_Device_Settings_Android_Experimental_GPU_Title {
    get {return StringService.Get("App_Device_Settings_Android_Experimental_GPU_Title");}
  }
  public static string App_Device_Settings_Android_Experimental_GPU_Subtitle_On {
    get {return StringService.Get("App_Device_Settings_Android_Experimental_GPU_Subtitle_On");}
  }
  public static string App_Device_Settings_Android_Experimental_GPU_Subtitle_Off {
    get {return StringService.Get("App_Device_Settings_Android_Experimental_GPU_Subtitle_Off");}
  }
  public static string App_Device_Settings_Auto_Title {
    get {return StringService.Get("App_Device_Settings_Auto_Title");}
  }
  public static string App_Device_Settings_Auto_Complete_Title {
    get {return StringService.Get("App_Device_Settings_Auto_Complete_Title");}
  }
  public static string App_Device_Settings_Auto_Complete_Subtitle {
    get {return StringService.Get("App_Device_Settings_Auto_Complete_Subtitle");}
  }
  public static string App_Device_Settings_Auto_Ignore_Title {
    get {return StringService.Get("App_Device_Settings_Auto_Ignore_Title");}
  }
  public static string App_Device_Settings_Auto_Ignore_Subtitle {
    get {return StringService.Get("App_Device_Settings_Auto_Ignore_Subtitle");}
  }
  public static string App_Device_Settings_Auto_Square_Title {
    get {return StringService.Get("App_Device_Settings_Auto_Square_Title");}
  }
  public static string App_Device_Settings_Auto_Square_Subtitle {
    get {return StringService.Get("App_Device_Settings_Auto_Square_Subtitle");}
  }
  public static string App_Device_Settings_Other_Title {
    get {return StringService.Get("App_Device_Settings_Other_Title");}
  }
  public static string Cal_FAQ {
    get {return StringService.Get("Cal_FAQ");}
  }
  public static string Cancel_key {
    get {return StringService.Get("Cancel_key");}
  }
  public static string Common_Cancel {
    get {return StringService.Get("Common_Cancel");}
  }
  public static string Common_Close {
    get {return StringService.Get("Common_Close");}
  }
  public static string Common_Charging {
    get {return StringService.Get("Common_Charging");}
  }
  public static string Common_Continue {
    get {return StringService.Get("Common_Continue");}
  }
  public static string Common_Delete {
    get {return StringService.Get("Common_Delete");}
  }
  public static string Common_Disabled {
    get {return StringService.Get("Common_Disabled");}
  }
  public static string Common_Enabled {
    get {return StringService.Get("Common_Enabled");}
  }
  public static string Common_Error {
    get {return StringService.Get("Common_Error");}
  }
  public static string Common_Module_Displayname_Borrowed {
    get {return StringService.Get("Common_Module_Displayname_Borrowed");}
  }
  public static string Common_New {
    get {return StringService.Get("Common_New");}
  }
  public static string Common_Not_Applicable_Short {
    get {return StringService.Get("Common_Not_Applicable_Short");}
  }
  public static string Common_Save {
    get {return StringService.Get("Common_Save");}
  }
  public static string Common_Yes {
    get {return StringService.Get("Common_Yes");}
  }
  public static string Common_No {
    get {return StringService.Get("Common_No");}
  }
  public static string Common_Perfect {
    get {return StringService.Get("Common_Perfect");}
  }
  public static string Common_Ok {
    get {return StringService.Get("Common_Ok");}
  }
  public static string Common_Bad {
    get {return StringService.Get("Common_Bad");}
  }
  public static string Common_Apply {
    get {return StringService.Get("Common_Apply");}
  }
  public static string Common_TypeTextHere {
    get {return StringService.Get("Common_TypeTextHere");}
  }
  public static string Common_Dialog_Remember_Choice {
    get {return StringService.Get("Common_Dialog_Remember_Choice");}
  }
  public static string Common_Next {
    get {return StringService.Get("Common_Next");}
  }
  public static string Common_Finish {
    get {return StringService.Get("Common_Finish");}
  }
  public static string Common_Restart_App {
    get {return StringService.Get("Common_Restart_App");}
  }
  public static string Common_Tick {
    get {return StringService.Get("Common_Tick");}
  }
  public static string Common_Cross {
    get {return StringService.Get("Common_Cross");}
  }
  public static string Common_Try_Again {
    get {return StringService.Get("Common_Try_Again");}
  }
  public static string Device_Low_Battery_Dialog_Body {
    get {return StringService.Get("Device_Low_Battery_Dialog_Body");}
  }
  public static string Device_Low_Battery_Dialog_Title {
    get {return StringService.Get("Device_Low_Battery_Dialog_Title");}
  }
  public static string Double_Tap_High {
    get {return StringService.Get("Double_Tap_High");}
  }
  public static string Double_Tap_Low {
    get {return StringService.Get("Double_Tap_Low");}
  }
  public static string Double_Tap_Medium {
    get {return StringService.Get("Double_Tap_Medium");}
  }
  public static string Draw_Arc_Segment_Angle_Format {
    get {return StringService.Get("Draw_Arc_Segment_Angle_Format");}
  }
  public static string Draw_Arc_Segment_Area_Format {
    get {return StringService.Get("Draw_Arc_Segment_Area_Format");}
  }
  public static string Draw_Arc_Total_Area_Format {
    get {return StringService.Get("Draw_Arc_Total_Area_Format");}
  }
  public static string Draw_Edge_Label_With_Side {
    get {return StringService.Get("Draw_Edge_Label_With_Side");}
  }
  public static string Draw_Edge_Label_With_Side_And_Zs {
    get {return StringService.Get("Draw_Edge_Label_With_Side_And_Zs");}
  }
  public static string Export_Measurement_Dialog_Select_Body {
    get {return StringService.Get("Export_Measurement_Dialog_Select_Body");}
  }
  public static string Export_Measurement_Dialog_Select_Title {
    get {return StringService.Get("Export_Measurement_Dialog_Select_Title");}
  }
  public static string Export_Measurement_Dialog_Incompatible_Module_Body {
    get {return StringService.Get("Export_Measurement_Dialog_Incompatible_Module_Body");}
  }
  public static string Export_Measurement_Dialog_Current_Multiple_Selection {
    get {return StringService.Get("Export_Measurement_Dialog_Current_Multiple_Selection");}
  }
  public static string Export_Measurement_Dialog_No_Module_Body {
    get {return StringService.Get("Export_Measurement_Dialog_No_Module_Body");}
  }
  public static string Export_Measurement_Dialog_DXF_Header {
    get {return StringService.Get("Export_Measurement_Dialog_DXF_Header");}
  }
  public static string Export_Measurement_Dialog_CSV_Header {
    get {return StringService.Get("Export_Measurement_Dialog_CSV_Header");}
  }
  public static string Export_Measurement_Dialog_IMG_Header {
    get {return StringService.Get("Export_Measurement_Dialog_IMG_Header");}
  }
  public static string Export_Measurement_Dialog_FILE_Header {
    get {return StringService.Get("Export_Measurement_Dialog_FILE_Header");}
  }
  public static string Export_Other_Pois {
    get {return StringService.Get("Export_Other_Pois");}
  }
  public static string FreeTrial {
    get {return StringService.Get("FreeTrial");}
  }
  public static string FreeTrialFailed {
    get {return StringService.Get("FreeTrialFailed");}
  }
  public static string FreeTrialGranted {
    get {return StringService.Get("FreeTrialGranted");}
  }
  public static string GotIt {
    get {return StringService.Get("GotIt");}
  }
  public static string Grouping_None_Selected {
    get {return StringService.Get("Grouping_None_Selected");}
  }
  public static string Help_UIGuide {
    get {return StringService.Get("Help_UIGuide");}
  }
  public static string Help_Paths {
    get {return StringService.Get("Help_Paths");}
  }
  public static string Help_Paths_Subtitle {
    get {return StringService.Get("Help_Paths_Subtitle");}
  }
  public static string Help_Layers {
    get {return StringService.Get("Help_Layers");}
  }
  public static string Help_Learn_The_Basics {
    get {return StringService.Get("Help_Learn_The_Basics");}
  }
  public static string Help_Learn_The_Basics_Subtitle {
    get {return StringService.Get("Help_Learn_The_Basics_Subtitle");}
  }
  public static string Help_Center {
    get {return StringService.Get("Help_Center");}
  }
  public static string Help_Center_Subtitle {
    get {return StringService.Get("Help_Center_Subtitle");}
  }
  public static string Help_Email {
    get {return StringService.Get("Help_Email");}
  }
  public static string Home_Angles_Title {
    get {return StringService.Get("Home_Angles_Title");}
  }
  public static string Home_Gradients_Title {
    get {return StringService.Get("Home_Gradients_Title");}
  }
  public static string Home_MeasureDraw_Options {
    get {return StringService.Get("Home_MeasureDraw_Options");}
  }
  public static string Home_MeasureDraw_Title {
    get {return StringService.Get("Home_MeasureDraw_Title");}
  }
  public static string Home_MeasureOnly_Options {
    get {return StringService.Get("Home_MeasureOnly_Options");}
  }
  public static string Home_MeasureOnly_Title {
    get {return StringService.Get("Home_MeasureOnly_Title");}
  }
  public static string Home_Title {
    get {return StringService.Get("Home_Title");}
  }
  public static string LearnMore {
    get {return StringService.Get("LearnMore");}
  }
  public static string Check_Measurement_Projects_Dialog_Title {
    get {return StringService.Get("Check_Measurement_Projects_Dialog_Title");}
  }
  public static string Check_Measurement_Projects_Dialog_Body {
    get {return StringService.Get("Check_Measurement_Projects_Dialog_Body");}
  }
  public static string Load_Measurement_Context_Menu_Delete {
    get {return StringService.Get("Load_Measurement_Context_Menu_Delete");}
  }
  public static string Load_Measurement_Context_Menu_Export {
    get {return StringService.Get("Load_Measurement_Context_Menu_Export");}
  }
  public static string Load_Measurement_Context_Menu_Move {
    get {return StringService.Get("Load_Measurement_Context_Menu_Move");}
  }
  public static string Load_Measurement_Context_Menu_Rename {
    get {return StringService.Get("Load_Measurement_Context_Menu_Rename");}
  }
  public static string Load_Measurement_Dialog_Delete_Body {
    get {return StringService.Get("Load_Measurement_Dialog_Delete_Body");}
  }
  public static string Load_Measurement_Dialog_Delete_Title {
    get {return StringService.Get("Load_Measurement_Dialog_Delete_Title");}
  }
  public static string Load_Measurement_Dialog_File_Load_Error_Title {
    get {return StringService.Get("Load_Measurement_Dialog_File_Load_Error_Title");}
  }
  public static string Load_Measurement_Dialog_File_Missing_Body {
    get {return StringService.Get("Load_Measurement_Dialog_File_Missing_Body");}
  }
  public static string Load_Measurement_Dialog_File_Invalid {
    get {return StringService.Get("Load_Measurement_Dialog_File_Invalid");}
  }
  public static string Load_Measurement_Dialog_Rename_Grouping_Body {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Grouping_Body");}
  }
  public static string Load_Measurement_Dialog_Rename_Grouping_Hint {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Grouping_Hint");}
  }
  public static string Load_Measurement_Dialog_Rename_Grouping_Title {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Grouping_Title");}
  }
  public static string Load_Measurement_Dialog_Rename_Measurement_Body {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Measurement_Body");}
  }
  public static string Load_Measurement_Dialog_Rename_Measurement_Hint {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Measurement_Hint");}
  }
  public static string Load_Measurement_Dialog_Rename_Measurement_Title {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Measurement_Title");}
  }
  public static string Load_Measurement_Dialog_Rename_Project_Error {
    get {return StringService.Get("Load_Measurement_Dialog_Rename_Project_Error");}
  }
  public static string Load_Measurement_Empty_Body {
    get {return StringService.Get("Load_Measurement_Empty_Body");}
  }
  public static string Load_Measurement_Empty_Title {
    get {return StringService.Get("Load_Measurement_Empty_Title");}
  }
  public static string Load_Measurement_Empty_Title_Results {
    get {return StringService.Get("Load_Measurement_Empty_Title_Results");}
  }
  public static string Load_Measurement_Grouping_Go_Back {
    get {return StringService.Get("Load_Measurement_Grouping_Go_Back");}
  }
  public static string Load_Measurement_Grouping_AutoSave_Name {
    get {return StringService.Get("Load_Measurement_Grouping_AutoSave_Name");}
  }
  public static string Edit_Background_Title {
    get {return StringService.Get("Edit_Background_Title");}
  }
  public static string Edit_Background_Apply {
    get {return StringService.Get("Edit_Background_Apply");}
  }
  public static string Edit_Background_Opacity_Title {
    get {return StringService.Get("Edit_Background_Opacity_Title");}
  }
  public static string Edit_Background_Opacity_Subtitle {
    get {return StringService.Get("Edit_Background_Opacity_Subtitle");}
  }
  public static string Edit_Background_Add_Image {
    get {return StringService.Get("Edit_Background_Add_Image");}
  }
  public static string Edit_Background_Change_Image {
    get {return StringService.Get("Edit_Background_Change_Image");}
  }
  public static string Edit_Background_Delete_Image {
    get {return StringService.Get("Edit_Background_Delete_Image");}
  }
  public static string Edit_Background_Delete_Image_Dialog_Title {
    get {return StringService.Get("Edit_Background_Delete_Image_Dialog_Title");}
  }
  public static string Edit_Background_Delete_Image_Dialog_Message {
    get {return StringService.Get("Edit_Background_Delete_Image_Dialog_Message");}
  }
  public static string Edit_Background_Reset_Image_Dialog_Title {
    get {return StringService.Get("Edit_Background_Reset_Image_Dialog_Title");}
  }
  public static string Edit_Background_Reset_Measurement_Dialog_Title {
    get {return StringService.Get("Edit_Background_Reset_Measurement_Dialog_Title");}
  }
  public static string Edit_Background_Reset_Image_Dialog_Message {
    get {return StringService.Get("Edit_Background_Reset_Image_Dialog_Message");}
  }
  public static string Edit_Background_Reset_Measurement_Dialog_Message {
    get {return StringService.Get("Edit_Background_Reset_Measurement_Dialog_Message");}
  }
  public static string Edit_Background_Reset_Image_Dialog_Confirm {
    get {return StringService.Get("Edit_Background_Reset_Image_Dialog_Confirm");}
  }
  public static string Select_Measurements_Title {
    get {return StringService.Get("Select_Measurements_Title");}
  }
  public static string Load_Measurement_Title {
    get {return StringService.Get("Load_Measurement_Title");}
  }
  public static string Log_View_Title {
    get {return StringService.Get("Log_View_Title");}
  }
  public static string Login_Change_Mode_Prefix {
    get {return StringService.Get("Login_Change_Mode_Prefix");}
  }
  public static string Login_Change_Mode_Suffix {
    get {return StringService.Get("Login_Change_Mode_Suffix");}
  }
  public static string Login_Invalid_Confirm_Password_Match {
    get {return StringService.Get("Login_Invalid_Confirm_Password_Match");}
  }
  public static string Login_Invalid_Email {
    get {return StringService.Get("Login_Invalid_Email");}
  }
  public static string Login_Invalid_Name {
    get {return StringService.Get("Login_Invalid_Name");}
  }
  public static string Login_Invalid_Password_Short {
    get {return StringService.Get("Login_Invalid_Password_Short");}
  }
  public static string Login_Validation_Required {
    get {return StringService.Get("Login_Validation_Required");}
  }
  public static string Login_Validation_Resend_Dialog_Body {
    get {return StringService.Get("Login_Validation_Resend_Dialog_Body");}
  }
  public static string Login_Validation_Resend_Dialog_No {
    get {return StringService.Get("Login_Validation_Resend_Dialog_No");}
  }
  public static string Login_Validation_Resend_Dialog_Title {
    get {return StringService.Get("Login_Validation_Resend_Dialog_Title");}
  }
  public static string Login_Validation_Resend_Dialog_Yes {
    get {return StringService.Get("Login_Validation_Resend_Dialog_Yes");}
  }
  public static string Login_Validation_Resent_Toast {
    get {return StringService.Get("Login_Validation_Resent_Toast");}
  }
  public static string Login_Validation_Resent_Toast_Failed {
    get {return StringService.Get("Login_Validation_Resent_Toast_Failed");}
  }
  public static string Login_failed {
    get {return StringService.Get("Login_failed");}
  }
  public static string Login_key {
    get {return StringService.Get("Login_key");}
  }
  public static string MMO_ArcChordLength {
    get {return StringService.Get("MMO_ArcChordLength");}
  }
  public static string MMO_ArcDisplay {
    get {return StringService.Get("MMO_ArcDisplay");}
  }
  public static string MMO_ArcSegmentArea {
    get {return StringService.Get("MMO_ArcSegmentArea");}
  }
  public static string MMO_CSV {
    get {return StringService.Get("MMO_CSV");}
  }
  public static string MMO_CSV_Enhanced {
    get {return StringService.Get("MMO_CSV_Enhanced");}
  }
  public static string MMO_CircleDisplay {
    get {return StringService.Get("MMO_CircleDisplay");}
  }
}
