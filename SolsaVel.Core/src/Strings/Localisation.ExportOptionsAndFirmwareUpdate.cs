#pragma warning disable 1591

namespace SolsaVel.Core.Strings
{
	public static partial class Localisation
	{
		/// <summary>
		/// The key literal is spelled exactly like the property name, and the same holds for every
		/// getter in the class. The lookup uses the literal, not the name, so renaming a property
		/// leaves its key unchanged, while editing a literal changes which entry is fetched.
		/// Example: reading this property once makes one call,
		/// StringService.Get("Export_Measurement_Configure_PDF_Paper_Orientation"), and returns
		/// that result unchanged; reading it twice makes two calls.
		/// </summary>
		public static string Export_Measurement_Configure_PDF_Paper_Orientation {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Paper_Orientation");
			}
		}
		/// <summary>
		/// Landscape and portrait are separate keys, not values built from the orientation heading
		/// above. Each is fetched on its own, so editing one key literal has no effect on the other
		/// two lookups.
		/// </summary>
		public static string Export_Measurement_Configure_PDF_Paper_Orientation_Landscape {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Paper_Orientation_Landscape");
			}
		}
		public static string Export_Measurement_Configure_PDF_Paper_Orientation_Portrait {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Paper_Orientation_Portrait");
			}
		}
		/// <summary>
		/// _Blank and _Blank_2 are two distinct keys. The getters share nothing but the
		/// StringService.Get call, so reading one never triggers a lookup for the other.
		/// </summary>
		public static string Export_Measurement_PDF_Blank {
			get {
				return StringService.Get("Export_Measurement_PDF_Blank");
			}
		}
		public static string Export_Measurement_PDF_Blank_2 {
			get {
				return StringService.Get("Export_Measurement_PDF_Blank_2");
			}
		}
		/// <summary>
		/// These getters return label text only. No option value, flag or setting is read or stored
		/// in this class, so the class has no say in whether anything is centred or shown.
		/// </summary>
		public static string Export_Measurement_Configure_PDF_Center_On_Page {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Center_On_Page");
			}
		}
		public static string Export_Measurement_Configure_PDF_Show_3D_Drawing {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_3D_Drawing");
			}
		}
		public static string Export_Measurement_Configure_PDF_Show_Surface_Mesh {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_Surface_Mesh");
			}
		}
		public static string Export_Measurement_Configure_PDF_Show_Contours {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_Contours");
			}
		}
		public static string Export_Measurement_Configure_PDF_Show_Cut_Fill_Report {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_Cut_Fill_Report");
			}
		}
		/// <summary>
		/// The Added_Depth and POI_Labels_Summary labels follow the same one-key, one-call pattern
		/// as the Show_* labels above; their position in the file has no effect on the lookup.
		/// </summary>
		public static string Export_Measurement_Configure_PDF_Show_Added_Depth {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_Added_Depth");
			}
		}
		public static string Export_Measurement_Configure_PDF_Show_POI_Labels_Summary {
			get {
				return StringService.Get("Export_Measurement_Configure_PDF_Show_POI_Labels_Summary");
			}
		}
		/// <summary>
		/// A Common_ key placed among export and firmware entries is fetched exactly like its
		/// neighbours, because only the literal passed to StringService.Get decides the result.
		/// </summary>
		public static string Common_Was_This_Helpful {
			get {
				return StringService.Get("Common_Was_This_Helpful");
			}
		}
		/// <summary>
		/// Title and body for each firmware dialog are two independent lookups, so showing both
		/// costs two calls to StringService.Get. Nothing here checks that both entries of a pair
		/// exist or belong together.
		/// </summary>
		public static string Update_Firmware_Close_InProgress_Dialog_Title {
			get {
				return StringService.Get("Update_Firmware_Close_InProgress_Dialog_Title");
			}
		}
		public static string Update_Firmware_Close_InProgress_Dialog_Body {
			get {
				return StringService.Get("Update_Firmware_Close_InProgress_Dialog_Body");
			}
		}
		public static string Update_Firmware_Close_Failed_Dialog_Title {
			get {
				return StringService.Get("Update_Firmware_Close_Failed_Dialog_Title");
			}
		}
		public static string Update_Firmware_Close_Failed_Dialog_Body {
			get {
				return StringService.Get("Update_Firmware_Close_Failed_Dialog_Body");
			}
		}
		/// <summary>
		/// Low signal, low phone battery and not plugged in each have one title key and one body
		/// key, six lookups in all. This class never decides which condition applies; it only maps
		/// each property to its key.
		/// </summary>
		public static string Update_Firmware_Low_Signal_Dialog_Title {
			get {
				return StringService.Get("Update_Firmware_Low_Signal_Dialog_Title");
			}
		}
		public static string Update_Firmware_Low_Signal_Dialog_Body {
			get {
				return StringService.Get("Update_Firmware_Low_Signal_Dialog_Body");
			}
		}
		public static string Update_Firmware_Low_Phone_Battery_Dialog_Title {
			get {
				return StringService.Get("Update_Firmware_Low_Phone_Battery_Dialog_Title");
			}
		}
		public static string Update_Firmware_Low_Phone_Battery_Dialog_Body {
			get {
				return StringService.Get("Update_Firmware_Low_Phone_Battery_Dialog_Body");
			}
		}
		public static string Update_Firmware_Not_Plugged_In_Dialog_Title {
			get {
				return StringService.Get("Update_Firmware_Not_Plugged_In_Dialog_Title");
			}
		}
		public static string Update_Firmware_Not_Plugged_In_Dialog_Body {
			get {
				return StringService.Get("Update_Firmware_Not_Plugged_In_Dialog_Body");
			}
		}
		/// <summary>
		/// This key ends in ButtonText with no separating underscore, unlike most keys here. The
		/// literal must match the entry exactly, including case, because the lookup uses it
		/// verbatim.
		/// </summary>
		public static string Update_Firmware_ReconnectButtonText {
			get {
				return StringService.Get("Update_Firmware_ReconnectButtonText");
			}
		}
		/// <summary>
		/// The duration and body warnings and the NoData body are fixed lookups that take no
		/// arguments, so no duration or device value can be inserted by these getters.
		/// </summary>
		public static string Update_Firmware_Duration_Warning {
			get {
				return StringService.Get("Update_Firmware_Duration_Warning");
			}
		}
		public static string Update_Firmware_Body_Warning {
			get {
				return StringService.Get("Update_Firmware_Body_Warning");
			}
		}
		public static string Update_Firmware_Body_NoData {
			get {
				return StringService.Get("Update_Firmware_Body_NoData");
			}
		}
		/// <summary>
		/// The Status_Title_* getters return one string per named stage. This class has no notion
		/// of which stage is current or in what order the stages run; that order is not encoded
		/// here.
		/// </summary>
		public static string Update_Firmware_Status_Title_NoData {
			get {
				return StringService.Get("Update_Firmware_Status_Title_NoData");
			}
		}
		public static string Update_Firmware_Status_Title_FetchingCalibration {
			get {
				return StringService.Get("Update_Firmware_Status_Title_FetchingCalibration");
			}
		}
		public static string Update_Firmware_Status_Title_UpdatingFirmware {
			get {
				return StringService.Get("Update_Firmware_Status_Title_UpdatingFirmware");
			}
		}
		public static string Update_Firmware_Status_Title_Rebooting {
			get {
				return StringService.Get("Update_Firmware_Status_Title_Rebooting");
			}
		}
		public static string Update_Firmware_Status_Title_Reconnecting {
			get {
				return StringService.Get("Update_Firmware_Status_Title_Reconnecting");
			}
		}
		public static string Update_Firmware_Status_Title_ValidatingUpdate {
			get {
				return StringService.Get("Update_Firmware_Status_Title_ValidatingUpdate");
			}
		}
		public static string Update_Firmware_Status_Title_UpdatingCalibration {
			get {
				return StringService.Get("Update_Firmware_Status_Title_UpdatingCalibration");
			}
		}
		public static string Update_Firmware_Status_Title_Preparing {
			get {
				return StringService.Get("Update_Firmware_Status_Title_Preparing");
			}
		}
		/// <summary>
		/// This key shares the Bravodex_Device_Details_ prefix with entries further down but sits
		/// apart from them. Grouping in the file is irrelevant, because only the literal decides
		/// what is fetched.
		/// </summary>
		public static string Bravodex_Device_Details_Firmware_Repair_Button {
			get {
				return StringService.Get("Bravodex_Device_Details_Firmware_Repair_Button");
			}
		}
		/// <summary>
		/// Both version texts are fixed lookups, with no version number passed to
		/// StringService.Get. Any version value that should appear alongside them has to be joined
		/// by whoever reads the property.
		/// </summary>
		public static string Firmware_Version_Unknown {
			get {
				return StringService.Get("Firmware_Version_Unknown");
			}
		}
		public static string Firmware_Version_Corrupt {
			get {
				return StringService.Get("Firmware_Version_Corrupt");
			}
		}
		/// <summary>
		/// The CSV point-number title is a single key and carries no numbering logic; it returns
		/// only the title text.
		/// </summary>
		public static string Export_Measurement_Configure_CSV_Point_Num_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_CSV_Point_Num_Title");
			}
		}
		/// <summary>
		/// Unsupported and permission failures each have a title and a body key. Each property is a
		/// separate lookup, so a dialog needs two reads per failure kind.
		/// </summary>
		public static string Edit_Background_Picker_Fail_Unsupported_Title {
			get {
				return StringService.Get("Edit_Background_Picker_Fail_Unsupported_Title");
			}
		}
		public static string Edit_Background_Picker_Fail_Unsupported_Body {
			get {
				return StringService.Get("Edit_Background_Picker_Fail_Unsupported_Body");
			}
		}
		public static string Edit_Background_Picker_Fail_Permission_Title {
			get {
				return StringService.Get("Edit_Background_Picker_Fail_Permission_Title");
			}
		}
		public static string Edit_Background_Picker_Fail_Permission_Body {
			get {
				return StringService.Get("Edit_Background_Picker_Fail_Permission_Body");
			}
		}
		/// <summary>
		/// The placeholder text is split across two keys, one per line, so it arrives as two
		/// separate strings. This class does not join them or add a line break.
		/// </summary>
		public static string Logo_Icon_Placeholder_Line_1 {
			get {
				return StringService.Get("Logo_Icon_Placeholder_Line_1");
			}
		}
		public static string Logo_Icon_Placeholder_Line_2 {
			get {
				return StringService.Get("Logo_Icon_Placeholder_Line_2");
			}
		}
		/// <summary>
		/// The onboarding title, subtitle, body, link text and button texts are each separate keys.
		/// The link text and the link target are also separate lookups.
		/// </summary>
		public static string On_Boarding_No_Module_Title {
			get {
				return StringService.Get("On_Boarding_No_Module_Title");
			}
		}
		public static string On_Boarding_No_Module_Subtitle {
			get {
				return StringService.Get("On_Boarding_No_Module_Subtitle");
			}
		}
		public static string On_Boarding_Bravodex_One_Title {
			get {
				return StringService.Get("On_Boarding_Bravodex_One_Title");
			}
		}
		public static string On_Boarding_Bravodex_One_Body {
			get {
				return StringService.Get("On_Boarding_Bravodex_One_Body");
			}
		}
		public static string On_Boarding_Bravodex_One_Link {
			get {
				return StringService.Get("On_Boarding_Bravodex_One_Link");
			}
		}
		/// <summary>
		/// A URL value is obtained through the same StringService.Get call as any label and is
		/// returned as a plain string, not as a Uri. Nothing here validates its form.
		/// </summary>
		public static string Url_Bravodex_One {
			get {
				return StringService.Get("Url_Bravodex_One");
			}
		}
		public static string On_Boarding_Bravodex_One_Connect_Button_Text {
			get {
				return StringService.Get("On_Boarding_Bravodex_One_Connect_Button_Text");
			}
		}
		public static string On_Boarding_Skip_Button_Text {
			get {
				return StringService.Get("On_Boarding_Skip_Button_Text");
			}
		}
		/// <summary>
		/// The rating title and message are independent keys, read one call each.
		/// </summary>
		public static string Rate_Measurement_Title {
			get {
				return StringService.Get("Rate_Measurement_Title");
			}
		}
		public static string Rate_Measurement_Message {
			get {
				return StringService.Get("Rate_Measurement_Message");
			}
		}
		/// <summary>
		/// The text is returned as is. This getter takes no arguments and fills in nothing, so any
		/// placeholders the text contains are left for the reader to supply, for example through
		/// string.Format.
		/// </summary>
		public static string Measurement_Result_Error_Format {
			get {
				return StringService.Get("Measurement_Result_Error_Format");
			}
		}
		public static string Url_Help_Rate_Measurement {
			get {
				return StringService.Get("Url_Help_Rate_Measurement");
			}
		}
		/// <summary>
		/// The lowercase "key" suffix is part of the literal. It must match the entry exactly, so
		/// changing its case changes which entry is requested.
		/// </summary>
		public static string Save_As_key {
			get {
				return StringService.Get("Save_As_key");
			}
		}
		public static string Mode_Target {
			get {
				return StringService.Get("Mode_Target");
			}
		}
		/// <summary>
		/// The toggle title and its subtitle are two keys. Neither getter reads or reflects the
		/// toggle's current state.
		/// </summary>
		public static string App_Device_Settings_Toggle_Show_Bravodex_Coach {
			get {
				return StringService.Get("App_Device_Settings_Toggle_Show_Bravodex_Coach");
			}
		}
		public static string App_Device_Settings_Toggle_Show_Bravodex_Coach_Subtitle {
			get {
				return StringService.Get("App_Device_Settings_Toggle_Show_Bravodex_Coach_Subtitle");
			}
		}
		public static string Layer_Perimeter {
			get {
				return StringService.Get("Layer_Perimeter");
			}
		}
		public static string Layer_Area {
			get {
				return StringService.Get("Layer_Area");
			}
		}
		public static string Surface_View_Button_Title {
			get {
				return StringService.Get("Surface_View_Button_Title");
			}
		}
		/// <summary>
		/// Run, rise, gradient and adjacent are plain labels. No gradient or any other value is
		/// computed from them in this class.
		/// </summary>
		public static string Cross_Section_Run {
			get {
				return StringService.Get("Cross_Section_Run");
			}
		}
		public static string Cross_Section_Rise {
			get {
				return StringService.Get("Cross_Section_Rise");
			}
		}
		public static string Cross_Section_Gradient {
			get {
				return StringService.Get("Cross_Section_Gradient");
			}
		}
		public static string Cross_Section_Adjacent {
			get {
				return StringService.Get("Cross_Section_Adjacent");
			}
		}
		/// <summary>
		/// The edit title, edit subtitle and input title for the Z value are three independent
		/// lookups. No Z value passes through these getters.
		/// </summary>
		public static string Measurement_Z_Value_Edit_Title {
			get {
				return StringService.Get("Measurement_Z_Value_Edit_Title");
			}
		}
		public static string Measurement_Z_Value_Edit_Subtitle {
			get {
				return StringService.Get("Measurement_Z_Value_Edit_Subtitle");
			}
		}
		public static string Measurement_Z_Value_Input_Title {
			get {
				return StringService.Get("Measurement_Z_Value_Input_Title");
			}
		}
		public static string Common_Update {
			get {
				return StringService.Get("Common_Update");
			}
		}
		/// <summary>
		/// The save prompt uses four keys: title, message and one per button. Each read is its own
		/// call, so building the whole prompt makes four lookups.
		/// </summary>
		public static string Save_Prompt_Title {
			get {
				return StringService.Get("Save_Prompt_Title");
			}
		}
		public static string Save_Prompt_Message {
			get {
				return StringService.Get("Save_Prompt_Message");
			}
		}
		public static string Save_Prompt_Dont_Save_Button {
			get {
				return StringService.Get("Save_Prompt_Dont_Save_Button");
			}
		}
		public static string Save_Prompt_Save_Button {
			get {
				return StringService.Get("Save_Prompt_Save_Button");
			}
		}
		/// <summary>
		/// The cut-and-fill title, cut, fill, net and level labels are fixed strings; no volumes or
		/// levels are involved in producing them.
		/// </summary>
		public static string Measurement_CutAndFill_Title {
			get {
				return StringService.Get("Measurement_CutAndFill_Title");
			}
		}
		public static string Measurement_CutAndFill_Cut {
			get {
				return StringService.Get("Measurement_CutAndFill_Cut");
			}
		}
		public static string Measurement_CutAndFill_Fill {
			get {
				return StringService.Get("Measurement_CutAndFill_Fill");
			}
		}
		public static string Measurement_CutAndFill_Net {
			get {
				return StringService.Get("Measurement_CutAndFill_Net");
			}
		}
		public static string Measurement_CutAndFill_Level {
			get {
				return StringService.Get("Measurement_CutAndFill_Level");
			}
		}
		public static string Contours_View_Button_Title {
			get {
				return StringService.Get("Contours_View_Button_Title");
			}
		}
		/// <summary>
		/// The canvas labels keep lowercase "2d" and "3d" in their literals. Because the lookup is
		/// verbatim, "2D" would name a different key.
		/// </summary>
		public static string Canvas_Button_Label_2d_Plan {
			get {
				return StringService.Get("Canvas_Button_Label_2d_Plan");
			}
		}
		public static string Canvas_Button_Label_2d_Fit {
			get {
				return StringService.Get("Canvas_Button_Label_2d_Fit");
			}
		}
		public static string Canvas_Button_Label_3d {
			get {
				return StringService.Get("Canvas_Button_Label_3d");
			}
		}
		public static string Canvas_Button_Label_Surface {
			get {
				return StringService.Get("Canvas_Button_Label_Surface");
			}
		}
		public static string Canvas_Button_Label_Contour {
			get {
				return StringService.Get("Canvas_Button_Label_Contour");
			}
		}
		/// <summary>
		/// The points path label is a standalone lookup that happens to sit between canvas and
		/// level entries.
		/// </summary>
		public static string Path_Type_Points {
			get {
				return StringService.Get("Path_Type_Points");
			}
		}
		/// <summary>
		/// The level-set text and the placeholder are separate keys. The placeholder is returned as
		/// text and is not a default value for any level.
		/// </summary>
		public static string Measurement_CutAndFill_Level_Set {
			get {
				return StringService.Get("Measurement_CutAndFill_Level_Set");
			}
		}
		public static string Measurement_CutAndFill_Level_Placeholder {
			get {
				return StringService.Get("Measurement_CutAndFill_Level_Placeholder");
			}
		}
		/// <summary>
		/// Net, cut and fill zero-volume cases each have a title and a message, six keys in total.
		/// Which case applies is not determined here.
		/// </summary>
		public static string Net_Zero_Volume_Dialog_Title {
			get {
				return StringService.Get("Net_Zero_Volume_Dialog_Title");
			}
		}
		public static string Net_Zero_Volume_Dialog_Message {
			get {
				return StringService.Get("Net_Zero_Volume_Dialog_Message");
			}
		}
		/// <summary>
		/// The volume and surface-area layer labels are independent of the perimeter and area
		/// labels earlier in the file; each one is fetched by its own literal.
		/// </summary>
		public static string Layer_Volume {
			get {
				return StringService.Get("Layer_Volume");
			}
		}
		public static string Layer_Surface_Area {
			get {
				return StringService.Get("Layer_Surface_Area");
			}
		}
		public static string Cut_Zero_Volume_Dialog_Title {
			get {
				return StringService.Get("Cut_Zero_Volume_Dialog_Title");
			}
		}
		public static string Cut_Zero_Volume_Dialog_Message {
			get {
				return StringService.Get("Cut_Zero_Volume_Dialog_Message");
			}
		}
		public static string Fill_Zero_Volume_Dialog_Title {
			get {
				return StringService.Get("Fill_Zero_Volume_Dialog_Title");
			}
		}
		public static string Fill_Zero_Volume_Dialog_Message {
			get {
				return StringService.Get("Fill_Zero_Volume_Dialog_Message");
			}
		}
		/// <summary>
		/// The greyscale toggle title and its Off subtitle are two keys. The getters return text
		/// only, never the toggle's state.
		/// </summary>
		public static string App_Device_Settings_Toggle_Show_Surface_Greyscale_Title {
			get {
				return StringService.Get("App_Device_Settings_Toggle_Show_Surface_Greyscale_Title");
			}
		}
		public static string App_Device_Settings_Toggle_Show_Surface_Greyscale_Subtitle_Off {
			get {
				return StringService.Get("App_Device_Settings_Toggle_Show_Surface_Greyscale_Subtitle_Off");
			}
		}
		/// <summary>
		/// The depth title, level-set and level labels mirror the cut-and-fill naming but use their
		/// own keys, so changing one family leaves the other untouched.
		/// </summary>
		public static string Measurement_Depth_Title {
			get {
				return StringService.Get("Measurement_Depth_Title");
			}
		}
		public static string Measurement_Depth_Level_Set {
			get {
				return StringService.Get("Measurement_Depth_Level_Set");
			}
		}
		public static string Measurement_Depth_Level {
			get {
				return StringService.Get("Measurement_Depth_Level");
			}
		}
		/// <summary>
		/// The logo editing headings and actions (rotate, replace, edit, apply, cancel) are seven
		/// distinct lookups, with no image data involved.
		/// </summary>
		public static string Image_Edit_Edit_Logo_Heading {
			get {
				return StringService.Get("Image_Edit_Edit_Logo_Heading");
			}
		}
		public static string Image_Edit_View_Logo_Heading {
			get {
				return StringService.Get("Image_Edit_View_Logo_Heading");
			}
		}
		public static string Image_Edit_Rotate_Logo {
			get {
				return StringService.Get("Image_Edit_Rotate_Logo");
			}
		}
		public static string Image_Edit_Replace_Logo {
			get {
				return StringService.Get("Image_Edit_Replace_Logo");
			}
		}
		public static string Image_Edit_Edit_Logo {
			get {
				return StringService.Get("Image_Edit_Edit_Logo");
			}
		}
		public static string Image_Edit_Apply_Logo {
			get {
				return StringService.Get("Image_Edit_Apply_Logo");
			}
		}
		public static string Image_Edit_Cancel_Logo {
			get {
				return StringService.Get("Image_Edit_Cancel_Logo");
			}
		}
		/// <summary>
		/// Option1 and Option2 are numbered keys. The number is part of the literal, so swapping
		/// which option text appears first means changing which key is read, not anything in this
		/// class.
		/// </summary>
		public static string Save_Measurement_Dialog_Title {
			get {
				return StringService.Get("Save_Measurement_Dialog_Title");
			}
		}
		public static string Save_Measurement_Dialog_Message {
			get {
				return StringService.Get("Save_Measurement_Dialog_Message");
			}
		}
		public static string Save_Measurement_Dialog_Option1 {
			get {
				return StringService.Get("Save_Measurement_Dialog_Option1");
			}
		}
		public static string Save_Measurement_Dialog_Option2 {
			get {
				return StringService.Get("Save_Measurement_Dialog_Option2");
			}
		}
		/// <summary>
		/// The saved-measurement label is a single fixed lookup.
		/// </summary>
		public static string Load_Measurement_Saved {
			get {
				return StringService.Get("Load_Measurement_Saved");
			}
		}
		/// <summary>
		/// The sort title and four sort labels are text only. No sorting is performed here, and the
		/// labels carry no comparison rule.
		/// </summary>
		public static string Sort_By_Title {
			get {
				return StringService.Get("Sort_By_Title");
			}
		}
		public static string Sort_By_Date_Created_Newest_First {
			get {
				return StringService.Get("Sort_By_Date_Created_Newest_First");
			}
		}
		public static string Sort_By_Date_Created_Oldest_First {
			get {
				return StringService.Get("Sort_By_Date_Created_Oldest_First");
			}
		}
		public static string Sort_By_Name_A_Z {
			get {
				return StringService.Get("Sort_By_Name_A_Z");
			}
		}
		public static string Sort_By_Name_Z_A {
			get {
				return StringService.Get("Sort_By_Name_Z_A");
			}
		}
		/// <summary>
		/// Each file action has its own key. Reading a label performs no rename, move, export or
		/// delete.
		/// </summary>
		public static string File_Actions_Title {
			get {
				return StringService.Get("File_Actions_Title");
			}
		}
		public static string File_Actions_Rename {
			get {
				return StringService.Get("File_Actions_Rename");
			}
		}
		public static string File_Actions_Move_To {
			get {
				return StringService.Get("File_Actions_Move_To");
			}
		}
		public static string File_Actions_Export {
			get {
				return StringService.Get("File_Actions_Export");
			}
		}
		public static string File_Actions_Delete {
			get {
				return StringService.Get("File_Actions_Delete");
			}
		}
		/// <summary>
		/// The contour and surface error texts are generic fixed strings; no error detail is passed
		/// in or appended.
		/// </summary>
		public static string Contour_Generic_Error_Text {
			get {
				return StringService.Get("Contour_Generic_Error_Text");
			}
		}
		public static string Surface_Generic_Error_Text {
			get {
				return StringService.Get("Surface_Generic_Error_Text");
			}
		}
		/// <summary>
		/// Like the measurement error format above, this is returned unformatted. Only the key is
		/// passed to StringService.Get, so no name or counter is filled in here.
		/// </summary>
		public static string File_Duplicate_Name_Copy_Format {
			get {
				return StringService.Get("File_Duplicate_Name_Copy_Format");
			}
		}
		/// <summary>
		/// The unit names are display text only, with no conversion factor or unit value attached.
		/// The literals keep their spellings as they stand, Millimetres with -res beside Meters and
		/// Centimeters with -ers, and the lookup matches those spellings exactly.
		/// </summary>
		public static string Meters {
			get {
				return StringService.Get("Meters");
			}
		}
		public static string Centimeters {
			get {
				return StringService.Get("Centimeters");
			}
		}
		public static string Millimetres {
			get {
				return StringService.Get("Millimetres");
			}
		}
		public static string Feet {
			get {
				return StringService.Get("Feet");
			}
		}
		public static string Inches {
			get {
				return StringService.Get("Inches");
			}
		}
		/// <summary>
		/// The help link values are fetched like labels and returned as strings. Each URL key is
		/// separate, so each link can be changed without touching the others.
		/// </summary>
		public static string Url_UserGuide_Master_Edit_Tools {
			get {
				return StringService.Get("Url_UserGuide_Master_Edit_Tools");
			}
		}
		public static string Url_Cut_And_Fill_Help {
			get {
				return StringService.Get("Url_Cut_And_Fill_Help");
			}
		}
		public static string Url_Add_Depth_Help {
			get {
				return StringService.Get("Url_Add_Depth_Help");
			}
		}
		/// <summary>
		/// The 2D, contour and surface DXF labels are three keys. They name export choices as text
		/// and select no format themselves.
		/// </summary>
		public static string Export_Measurement_DXF_2D {
			get {
				return StringService.Get("Export_Measurement_DXF_2D");
			}
		}
		public static string Export_Measurement_DXF_Contour {
			get {
				return StringService.Get("Export_Measurement_DXF_Contour");
			}
		}
		public static string Export_Measurement_DXF_Surface {
			get {
				return StringService.Get("Export_Measurement_DXF_Surface");
			}
		}
		/// <summary>
		/// The preview button title and the labels, background and logo section titles are separate
		/// lookups, one per section.
		/// </summary>
		public static string Export_Measurement_Configure_Screens_Preview_Button_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Screens_Preview_Button_Title");
			}
		}
		public static string Export_Measurement_Configure_Screens_Labels_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Screens_Labels_Title");
			}
		}
		public static string Export_Measurement_Configure_Screens_Background_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Screens_Background_Title");
			}
		}
		public static string Export_Measurement_Configure_Screens_Logo_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Screens_Logo_Title");
			}
		}
		/// <summary>
		/// The image export titles (view, format, size, keep scale) are each fetched by their own
		/// literal. No size or scale value is read here.
		/// </summary>
		public static string Export_Measurement_Configure_Image_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Image_Title");
			}
		}
		public static string Export_Measurement_Configure_Image_View_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Image_View_Title");
			}
		}
		public static string Export_Measurement_Configure_Image_Format_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Image_Format_Title");
			}
		}
		public static string Export_Measurement_Configure_Image_Size_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Image_Size_Title");
			}
		}
		public static string Export_Measurement_Configure_Image_Keep_Scale_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Image_Keep_Scale_Title");
			}
		}
		/// <summary>
		/// The plan, best fit, 3D, contour and surface titles are five separate keys, even though
		/// they name related views.
		/// </summary>
		public static string Export_Measurement_Configure_Plan_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Plan_Title");
			}
		}
		public static string Export_Measurement_Configure_Best_Fit_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Best_Fit_Title");
			}
		}
		public static string Export_Measurement_Configure_3D_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_3D_Title");
			}
		}
		public static string Export_Measurement_Configure_Contour_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Contour_Title");
			}
		}
		public static string Export_Measurement_Configure_Surface_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_Surface_Title");
			}
		}
		/// <summary>
		/// The SVG and surface disabled subtitles are separate keys. Whether an export is disabled
		/// is not checked in this class.
		/// </summary>
		public static string Export_Measurement_SVG_Disabled_Dialog_Subtitle {
			get {
				return StringService.Get("Export_Measurement_SVG_Disabled_Dialog_Subtitle");
			}
		}
		public static string Export_Measurement_Surface_Disabled_Dialog_Subtitle {
			get {
				return StringService.Get("Export_Measurement_Surface_Disabled_Dialog_Subtitle");
			}
		}
		/// <summary>
		/// The PDF suffixes are returned as standalone strings. These getters do no joining with a
		/// file name and add no separator.
		/// </summary>
		public static string Export_Measurement_Pdf_Surface_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_Surface_Suffix");
			}
		}
		public static string Export_Measurement_Pdf_3D_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_3D_Suffix");
			}
		}
		public static string Export_Measurement_Pdf_Plan_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_Plan_Suffix");
			}
		}
		public static string Export_Measurement_Pdf_Contour_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_Contour_Suffix");
			}
		}
		/// <summary>
		/// These short keys use a different naming style from the rest, but they are matched
		/// literally like every other key, so their exact case and spelling matter.
		/// </summary>
		public static string WarnTry3d {
			get {
				return StringService.Get("WarnTry3d");
			}
		}
		public static string WarnDescTry3d {
			get {
				return StringService.Get("WarnDescTry3d");
			}
		}
		public static string WarnMsgTry3d {
			get {
				return StringService.Get("WarnMsgTry3d");
			}
		}
		/// <summary>
		/// The cut-fill and depth suffixes and hint texts follow the same pattern as the other PDF
		/// suffixes, with one key and one call each.
		/// </summary>
		public static string Export_Measurement_Pdf_CutFill_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_CutFill_Suffix");
			}
		}
		public static string Export_Measurement_Pdf_Depth_Suffix {
			get {
				return StringService.Get("Export_Measurement_Pdf_Depth_Suffix");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Hint_Text {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Hint_Text");
			}
		}
		public static string Export_Measurement_Pdf_Depth_Hint_Text {
			get {
				return StringService.Get("Export_Measurement_Pdf_Depth_Hint_Text");
			}
		}
		/// <summary>
		/// Each report column title is its own key: surface area, cut, fill and net volumes, cut,
		/// fill and net areas, depth and volume. That makes nine lookups to build a full header.
		/// </summary>
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Surface_Area_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Surface_Area_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Volume_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Volume_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Volume_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Volume_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Net_Volume_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Net_Volume_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Area_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Area_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Area_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Area_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Net_Area_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Net_Area_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Depth_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Depth_Column_Title");
			}
		}
		public static string Export_Measurement_Pdf_Cut_Fill_Depth_Volume_Column_Title {
			get {
				return StringService.Get("Export_Measurement_Pdf_Cut_Fill_Depth_Volume_Column_Title");
			}
		}
		/// <summary>
		/// The CAD button, file-type, view-type and section titles plus the description are five
		/// independent lookups.
		/// </summary>
		public static string Export_Measurement_Configure_CAD_Button_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_CAD_Button_Title");
			}
		}
		public static string Export_Measurement_Configure_CAD_File_Type_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_CAD_File_Type_Title");
			}
		}
		public static string Export_Measurement_Configure_CAD_View_Type_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_CAD_View_Type_Title");
			}
		}
		public static string Export_Measurement_Configure_CAD_Title {
			get {
				return StringService.Get("Export_Measurement_Configure_CAD_Title");
			}
		}
		public static string Export_Types_CAD_Description {
			get {
				return StringService.Get("Export_Types_CAD_Description");
			}
		}
		/// <summary>
		/// The device name and details title are labels only. No device name is read from a device
		/// here.
		/// </summary>
		public static string Bravodex_Device_Details_Device_Name {
			get {
				return StringService.Get("Bravodex_Device_Details_Device_Name");
			}
		}
		public static string Bravodex_Device_Details_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Title");
			}
		}
		/// <summary>
		/// The no-update dialog title and description are two keys, fetched separately like the
		/// other dialog pairs.
		/// </summary>
		public static string Bravodex_Device_Details_Firmware_No_Update_Dialog_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Firmware_No_Update_Dialog_Title");
			}
		}
		public static string Bravodex_Device_Details_Firmware_No_Update_Dialog_Description {
			get {
				return StringService.Get("Bravodex_Device_Details_Firmware_No_Update_Dialog_Description");
			}
		}
		/// <summary>
		/// The no-device text and its firmware description are separate keys, so each can be shown
		/// on its own.
		/// </summary>
		public static string Bravodex_Device_Details_No_Device {
			get {
				return StringService.Get("Bravodex_Device_Details_No_Device");
			}
		}
		public static string Bravodex_Device_Details_No_Device_Firmware_Description {
			get {
				return StringService.Get("Bravodex_Device_Details_No_Device_Firmware_Description");
			}
		}
		/// <summary>
		/// The turn-on method texts are fixed lookups. The connected text takes no device argument.
		/// </summary>
		public static string Turn_On_Method_Title {
			get {
				return StringService.Get("Turn_On_Method_Title");
			}
		}
		public static string Turn_On_Method_Device_Connected {
			get {
				return StringService.Get("Turn_On_Method_Device_Connected");
			}
		}
		public static string Turn_On_Method_Link_Text {
			get {
				return StringService.Get("Turn_On_Method_Link_Text");
			}
		}
		/// <summary>
		/// This literal ends in uppercase URL, whereas other link keys begin with Url_. The lookup
		/// is verbatim, so the two spellings name different entries.
		/// </summary>
		public static string Turn_On_Method_Link_URL {
			get {
				return StringService.Get("Turn_On_Method_Link_URL");
			}
		}
		public static string Turn_On_Method_On_Boarding_Text {
			get {
				return StringService.Get("Turn_On_Method_On_Boarding_Text");
			}
		}
		/// <summary>
		/// The rotate and double-tap options each have a title and a subtitle key, four lookups in
		/// all. No method is selected or stored here.
		/// </summary>
		public static string Turn_On_Method_Rotate_Title {
			get {
				return StringService.Get("Turn_On_Method_Rotate_Title");
			}
		}
		public static string Turn_On_Method_Rotate_Subtitle {
			get {
				return StringService.Get("Turn_On_Method_Rotate_Subtitle");
			}
		}
		public static string Turn_On_Method_Double_Tap_Title {
			get {
				return StringService.Get("Turn_On_Method_Double_Tap_Title");
			}
		}
		public static string Turn_On_Method_Double_Tap_Subtitle {
			get {
				return StringService.Get("Turn_On_Method_Double_Tap_Subtitle");
			}
		}
		/// <summary>
		/// The confirmation and go-back texts are Common_ keys fetched exactly like the others.
		/// </summary>
		public static string Common_Are_You_Sure {
			get {
				return StringService.Get("Common_Are_You_Sure");
			}
		}
		public static string Common_Go_Back {
			get {
				return StringService.Get("Common_Go_Back");
			}
		}
		public static string Turn_On_Method_Double_Tap_Dialog_Description {
			get {
				return StringService.Get("Turn_On_Method_Double_Tap_Dialog_Description");
			}
		}
		/// <summary>
		/// The turn-on mode, double-tap level and firmware section titles are labels only. No level
		/// value or firmware version comes through them.
		/// </summary>
		public static string Bravodex_Device_Details_Turn_On_Mode_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Turn_On_Mode_Title");
			}
		}
		public static string Bravodex_Device_Details_Double_Tap_Level_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Double_Tap_Level_Title");
			}
		}
		public static string Bravodex_Device_Details_Firmware_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Firmware_Title");
			}
		}
		/// <summary>
		/// The remove-device text is a plain lookup. Reading it removes nothing.
		/// </summary>
		public static string Module_RemoveThisDevice {
			get {
				return StringService.Get("Module_RemoveThisDevice");
			}
		}
		/// <summary>
		/// The failed-dialog title and body are two separate calls to StringService.Get.
		/// </summary>
		public static string Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Title {
			get {
				return StringService.Get("Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Title");
			}
		}
		public static string Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Body {
			get {
				return StringService.Get("Bravodex_Device_Details_Turn_On_Method_Failed_Dialog_Body");
			}
		}
		/// <summary>
		/// The learn-more title, body and button texts are split by method, with a rotate key and a
		/// tap key for each part, and every one is fetched independently.
		/// </summary>
		public static string Turn_On_Method_Learn_More_Rotate_Title {
			get {
				return StringService.Get("Turn_On_Method_Learn_More_Rotate_Title");
			}
		}
		public static string Turn_On_Method_Learn_More_Tap_Title {
			get {
				return StringService.Get("Turn_On_Method_Learn_More_Tap_Title");
			}
		}
		public static string Turn_On_Method_Learn_More_Rotate_Body {
			get {
				return StringService.Get("Turn_On_Method_Learn_More_Rotate_Body");
			}
		}
		public static string Turn_On_Method_Learn_More_Tap_Body {
			get {
				return StringService.Get("Turn_On_Method_Learn_More_Tap_Body");
			}
		}
		/// <summary>
		/// A new entry follows the same shape: a static getter that returns StringService.Get with
		/// a literal matching the property name, so the whole class keeps its one-key, one-call
		/// pattern.
		/// </summary>
		public static string Turn_On_Method_Learn_More_Rotate_Button {
			get {
				return StringService.Get("Turn_On_Method_Learn_More_Rotate_Button");
			}
		}
	}
}
#pragma warning restore 1591
