/*
 * Maps each public static property name to the text that StringService.Get returns for a key
 * spelled exactly like that property. Every getter in the class has this one shape, so the
 * property name and the resource key can be treated as the same identifier when searching the code
 * or the resource data. Nothing is stored here. Each read makes a fresh call to StringService.Get,
 * and the class holds no state and needs no set-up call or ordering of its own. Whatever
 * StringService.Get does with a key, including one it cannot resolve, reaches the caller
 * unchanged, because no getter here checks, trims or substitutes the result.
 */
namespace SolsaVel.Core.Strings;

public static partial class Localisation
{
	/// <summary>
	/// Expression-bodied getter, so the lookup runs on every access and nothing is cached in this
	/// class. A caller that keeps the returned string in a field keeps the value it read at that
	/// moment and will not see a later lookup result unless it reads the property again. The key is
	/// a string literal rather than nameof, so a rename refactoring changes the property but leaves
	/// the key as it was.
	/// </summary>
	public static string On_Boarding_How_To_Measure_Seven_Body => StringService.Get("On_Boarding_How_To_Measure_Seven_Body");
    
	/// <summary>
	/// Title and subtitle are separate keys, so each can be fetched and shown on its own. Changing
	/// the text of one does not touch the other.
	/// </summary>
	public static string On_Boarding_Almost_Finished_Title => StringService.Get("On_Boarding_Almost_Finished_Title");
    
	public static string On_Boarding_Almost_Finished_Subtitle => StringService.Get("On_Boarding_Almost_Finished_Subtitle");
    
	/// <summary>
	/// The four step texts are four independent properties and there is no indexed accessor.
	/// Showing a fifth step needs a new resource entry and a new property written in the same
	/// name-equals-key pattern.
	/// </summary>
	public static string On_Boarding_Almost_Finished_Step_One => StringService.Get("On_Boarding_Almost_Finished_Step_One");
    
	public static string On_Boarding_Almost_Finished_Step_Two => StringService.Get("On_Boarding_Almost_Finished_Step_Two");
    
	public static string On_Boarding_Almost_Finished_Step_Three => StringService.Get("On_Boarding_Almost_Finished_Step_Three");
    
	public static string On_Boarding_Almost_Finished_Step_Four => StringService.Get("On_Boarding_Almost_Finished_Step_Four");
    
	/// <summary>
	/// The unit selection group starts here. Metric and Imperial each have a label key and a
	/// separate _Hint key, and Overall_Hint is a third key of its own, not something built from the
	/// other two.
	/// </summary>
	public static string On_Boarding_Unit_Selection_Title => StringService.Get("On_Boarding_Unit_Selection_Title");
    
	public static string On_Boarding_Unit_Selection_Metric => StringService.Get("On_Boarding_Unit_Selection_Metric");
    
	public static string On_Boarding_Unit_Selection_Metric_Hint => StringService.Get("On_Boarding_Unit_Selection_Metric_Hint");
    
	public static string On_Boarding_Unit_Selection_Imperial => StringService.Get("On_Boarding_Unit_Selection_Imperial");
    
	public static string On_Boarding_Unit_Selection_Imperial_Hint => StringService.Get("On_Boarding_Unit_Selection_Imperial_Hint");
    
	public static string On_Boarding_Unit_Selection_Overall_Hint => StringService.Get("On_Boarding_Unit_Selection_Overall_Hint");
    
	/// <summary>
	/// The icon entries come through the same string lookup as the labels. Whatever value names or
	/// draws the icon is therefore itself a localised string and can differ between languages.
	/// </summary>
	public static string On_Boarding_Unit_Selection_Metric_Icon => StringService.Get("On_Boarding_Unit_Selection_Metric_Icon");
    
	public static string On_Boarding_Unit_Selection_Imperial_Icon => StringService.Get("On_Boarding_Unit_Selection_Imperial_Icon");
    
	/// <summary>
	/// The start selection group offers Full, Lite and None, each as a label key plus a _Hint key,
	/// with one Overall_Hint for the group. Keeping label and hint apart lets either be shown
	/// without the other.
	/// </summary>
	public static string On_Boarding_Start_Selection_Title => StringService.Get("On_Boarding_Start_Selection_Title");
    
	public static string On_Boarding_Start_Selection_Full => StringService.Get("On_Boarding_Start_Selection_Full");
    
	public static string On_Boarding_Start_Selection_Full_Hint => StringService.Get("On_Boarding_Start_Selection_Full_Hint");
    
	public static string On_Boarding_Start_Selection_Lite => StringService.Get("On_Boarding_Start_Selection_Lite");
    
	public static string On_Boarding_Start_Selection_Lite_Hint => StringService.Get("On_Boarding_Start_Selection_Lite_Hint");
    
	public static string On_Boarding_Start_Selection_None => StringService.Get("On_Boarding_Start_Selection_None");
    
	public static string On_Boarding_Start_Selection_None_Hint => StringService.Get("On_Boarding_Start_Selection_None_Hint");
    
	public static string On_Boarding_Start_Selection_Overall_Hint => StringService.Get("On_Boarding_Start_Selection_Overall_Hint");
    
	/// <summary>
	/// The finish title, body and hint are three separate lookups. Reading all three means three
	/// calls to StringService.Get.
	/// </summary>
	public static string On_Boarding_Finish_Title => StringService.Get("On_Boarding_Finish_Title");
    
	public static string On_Boarding_Finish_Body => StringService.Get("On_Boarding_Finish_Body");
    
	public static string On_Boarding_Finish_Hint => StringService.Get("On_Boarding_Finish_Hint");
    
	/// <summary>
	/// The welcome texts come in a Full pair and a Lite pair, each a title plus a body. Nothing
	/// here chooses between the two pairs.
	/// </summary>
	public static string On_Boarding_Welcome_Full_Title => StringService.Get("On_Boarding_Welcome_Full_Title");
    
	public static string On_Boarding_Welcome_Full_Body => StringService.Get("On_Boarding_Welcome_Full_Body");
    
	public static string On_Boarding_Welcome_Lite_Title => StringService.Get("On_Boarding_Welcome_Lite_Title");
    
	public static string On_Boarding_Welcome_Lite_Body => StringService.Get("On_Boarding_Welcome_Lite_Body");
    
	/// <summary>
	/// The tip titles are numbered 1 to 10 as ten separate properties, and the class has no
	/// integer-based accessor. Code that loops over tips must map each index to its property by
	/// hand, for example index 3 to On_Boarding_Tips_Title_3.
	/// </summary>
	public static string On_Boarding_Tips_Title_1 => StringService.Get("On_Boarding_Tips_Title_1");
    
	public static string On_Boarding_Tips_Title_2 => StringService.Get("On_Boarding_Tips_Title_2");
    
	public static string On_Boarding_Tips_Title_3 => StringService.Get("On_Boarding_Tips_Title_3");
    
	public static string On_Boarding_Tips_Title_4 => StringService.Get("On_Boarding_Tips_Title_4");
    
	public static string On_Boarding_Tips_Title_5 => StringService.Get("On_Boarding_Tips_Title_5");
    
	public static string On_Boarding_Tips_Title_6 => StringService.Get("On_Boarding_Tips_Title_6");
    
	public static string On_Boarding_Tips_Title_7 => StringService.Get("On_Boarding_Tips_Title_7");
    
	public static string On_Boarding_Tips_Title_8 => StringService.Get("On_Boarding_Tips_Title_8");
    
	public static string On_Boarding_Tips_Title_9 => StringService.Get("On_Boarding_Tips_Title_9");
    
	public static string On_Boarding_Tips_Title_10 => StringService.Get("On_Boarding_Tips_Title_10");
    
	/// <summary>
	/// The body numbering matches the titles one for one. On_Boarding_Tips_Body_n pairs with
	/// On_Boarding_Tips_Title_n only by the shared suffix n, from 1 to 10, and no code here links
	/// them.
	/// </summary>
	public static string On_Boarding_Tips_Body_1 => StringService.Get("On_Boarding_Tips_Body_1");
    
	public static string On_Boarding_Tips_Body_2 => StringService.Get("On_Boarding_Tips_Body_2");
    
	public static string On_Boarding_Tips_Body_3 => StringService.Get("On_Boarding_Tips_Body_3");
    
	public static string On_Boarding_Tips_Body_4 => StringService.Get("On_Boarding_Tips_Body_4");
    
	public static string On_Boarding_Tips_Body_5 => StringService.Get("On_Boarding_Tips_Body_5");
    
	public static string On_Boarding_Tips_Body_6 => StringService.Get("On_Boarding_Tips_Body_6");
    
	public static string On_Boarding_Tips_Body_7 => StringService.Get("On_Boarding_Tips_Body_7");
    
	public static string On_Boarding_Tips_Body_8 => StringService.Get("On_Boarding_Tips_Body_8");
    
	public static string On_Boarding_Tips_Body_9 => StringService.Get("On_Boarding_Tips_Body_9");
    
	public static string On_Boarding_Tips_Body_10 => StringService.Get("On_Boarding_Tips_Body_10");
    
	/// <summary>
	/// The key is the property name verbatim, like every other entry. Nothing in this class ties it
	/// to a particular group.
	/// </summary>
	public static string On_Boarding_Common_Before => StringService.Get("On_Boarding_Common_Before");
    
	/// <summary>
	/// On_Boarding_Bluetooth_Location and On_Boarding_Bluetooth are two distinct keys. Reading one
	/// never falls back to the other.
	/// </summary>
	public static string On_Boarding_Bluetooth_Location => StringService.Get("On_Boarding_Bluetooth_Location");
    
	public static string On_Boarding_Bluetooth => StringService.Get("On_Boarding_Bluetooth");
    
	/// <summary>
	/// The Bluetooth state texts come as Off and On title/subtitle pairs. Off_Subtitle_No_Dialog is
	/// a separate key beside Off_Subtitle, and deciding which one to read is left entirely to the
	/// caller.
	/// </summary>
	public static string On_Boarding_Bluetooth_Off_Title => StringService.Get("On_Boarding_Bluetooth_Off_Title");
    
	public static string On_Boarding_Bluetooth_Off_Subtitle => StringService.Get("On_Boarding_Bluetooth_Off_Subtitle");
    
	public static string On_Boarding_Bluetooth_Off_Subtitle_No_Dialog => StringService.Get("On_Boarding_Bluetooth_Off_Subtitle_No_Dialog");
    
	public static string On_Boarding_Bluetooth_On_Title => StringService.Get("On_Boarding_Bluetooth_On_Title");
    
	public static string On_Boarding_Bluetooth_On_Subtitle => StringService.Get("On_Boarding_Bluetooth_On_Subtitle");
    
	/// <summary>
	/// The dialog title and subtitle are their own keys, apart from the Off and On pairs above.
	/// Editing one set does not change the other.
	/// </summary>
	public static string On_Boarding_Bluetooth_Dialog_Title => StringService.Get("On_Boarding_Bluetooth_Dialog_Title");
    
	public static string On_Boarding_Bluetooth_Dialog_Subtitle => StringService.Get("On_Boarding_Bluetooth_Dialog_Subtitle");
    
	/// <summary>
	/// The location texts mirror the Bluetooth Off/On structure with title and subtitle keys. There
	/// is no No_Dialog variant in this group.
	/// </summary>
	public static string On_Boarding_Location_Off_Title => StringService.Get("On_Boarding_Location_Off_Title");
    
	public static string On_Boarding_Location_Off_Subtitle => StringService.Get("On_Boarding_Location_Off_Subtitle");
    
	public static string On_Boarding_Location_On_Title => StringService.Get("On_Boarding_Location_On_Title");
    
	public static string On_Boarding_Location_On_Subtitle => StringService.Get("On_Boarding_Location_On_Subtitle");
    
	/// <summary>
	/// The connect device texts are independent lookups. The Connecting and Connecting_Wait keys
	/// are two separate strings, so a caller can show one, the other, or both.
	/// </summary>
	public static string On_Boarding_Connect_Device_Subtitle => StringService.Get("On_Boarding_Connect_Device_Subtitle");
    
	public static string On_Boarding_Connect_Device_List_Title => StringService.Get("On_Boarding_Connect_Device_List_Title");
    
	public static string On_Boarding_Connect_Device_Searching => StringService.Get("On_Boarding_Connect_Device_Searching");
    
	public static string On_Boarding_Connect_Device_Register => StringService.Get("On_Boarding_Connect_Device_Register");
    
	public static string On_Boarding_Connect_Device_Connecting => StringService.Get("On_Boarding_Connect_Device_Connecting");
    
	public static string On_Boarding_Connect_Device_Connecting_Wait => StringService.Get("On_Boarding_Connect_Device_Connecting_Wait");
    
	/// <summary>
	/// Each of the three New_To_* groups is a Title plus Subtitle pair. The middle segment of the
	/// name is part of the key literal as written.
	/// </summary>
	public static string On_Boarding_New_To_Bravodex_Title => StringService.Get("On_Boarding_New_To_Bravodex_Title");
    
	public static string On_Boarding_New_To_Bravodex_Subtitle => StringService.Get("On_Boarding_New_To_Bravodex_Subtitle");
    
	public static string On_Boarding_New_To_PRO_Title => StringService.Get("On_Boarding_New_To_PRO_Title");
    
	public static string On_Boarding_New_To_PRO_Subtitle => StringService.Get("On_Boarding_New_To_PRO_Subtitle");
    
	public static string On_Boarding_New_To_Nothing_Title => StringService.Get("On_Boarding_New_To_Nothing_Title");
    
	public static string On_Boarding_New_To_Nothing_Subtitle => StringService.Get("On_Boarding_New_To_Nothing_Subtitle");
    
	/// <summary>
	/// A single standalone key with no title or subtitle partner in this class.
	/// </summary>
	public static string On_Boarding_Tap_To_Continue => StringService.Get("On_Boarding_Tap_To_Continue");
    
	/// <summary>
	/// The tooltip texts start here. Only Welcome and Congrats have Title/Subtitle pairs, and every
	/// other tooltip entry is a single key.
	/// </summary>
	public static string On_Boarding_Tooltips_Welcome_Title => StringService.Get("On_Boarding_Tooltips_Welcome_Title");
    
	public static string On_Boarding_Tooltips_Welcome_Subtitle => StringService.Get("On_Boarding_Tooltips_Welcome_Subtitle");
    
	public static string On_Boarding_Tooltips_Start_Measurement => StringService.Get("On_Boarding_Tooltips_Start_Measurement");
    
	public static string On_Boarding_Tooltips_File_Button => StringService.Get("On_Boarding_Tooltips_File_Button");
    
	public static string On_Boarding_Tooltips_Edit_Button => StringService.Get("On_Boarding_Tooltips_Edit_Button");
    
	public static string On_Boarding_Tooltips_Timer => StringService.Get("On_Boarding_Tooltips_Timer");
    
	public static string On_Boarding_Tooltips_Learn_More => StringService.Get("On_Boarding_Tooltips_Learn_More");
    
	public static string On_Boarding_Tooltips_Help => StringService.Get("On_Boarding_Tooltips_Help");
    
	public static string On_Boarding_Tooltips_Congrats_Title => StringService.Get("On_Boarding_Tooltips_Congrats_Title");
    
	public static string On_Boarding_Tooltips_Congrats_Subtitle => StringService.Get("On_Boarding_Tooltips_Congrats_Subtitle");
    
	/// <summary>
	/// From here to the App_Restore entries, the names do not start with On_Boarding even though
	/// they sit in this class. The lookup key is still exactly the property name.
	/// </summary>
	public static string Measurement_Bar_Ticks_Title => StringService.Get("Measurement_Bar_Ticks_Title");
    
	/// <summary>
	/// The title and body for the unexpected measurement error are two lookups. Both need matching
	/// entries wherever StringService.Get reads from.
	/// </summary>
	public static string Measurement_Unexpected_Error_Dialog_Title => StringService.Get("Measurement_Unexpected_Error_Dialog_Title");
    
	public static string Measurement_Unexpected_Error_Dialog_Body => StringService.Get("Measurement_Unexpected_Error_Dialog_Body");
    
	/// <summary>
	/// The App_Restore keys split into an Error dialog pair, a Restore dialog pair and one
	/// Toast_Failed string. All five are fetched independently.
	/// </summary>
	public static string App_Restore_From_Unexpected_Error_Dialog_Title => StringService.Get("App_Restore_From_Unexpected_Error_Dialog_Title");
    
	public static string App_Restore_From_Unexpected_Error_Dialog_Body => StringService.Get("App_Restore_From_Unexpected_Error_Dialog_Body");
    
	public static string App_Restore_From_Unexpected_Restore_Dialog_Title => StringService.Get("App_Restore_From_Unexpected_Restore_Dialog_Title");
    
	public static string App_Restore_From_Unexpected_Restore_Dialog_Body => StringService.Get("App_Restore_From_Unexpected_Restore_Dialog_Body");
    
	public static string App_Restore_From_Unexpected_Error_Toast_Failed => StringService.Get("App_Restore_From_Unexpected_Error_Toast_Failed");
    
	/// <summary>
	/// The consolidated modes title has three body parts, A, B and C. Each part is its own key, so
	/// there is no single combined body string to fetch.
	/// </summary>
	public static string On_Boarding_Consolidated_Modes_Title => StringService.Get("On_Boarding_Consolidated_Modes_Title");
    
	public static string On_Boarding_Consolidated_Modes_Body_A => StringService.Get("On_Boarding_Consolidated_Modes_Body_A");
    
	public static string On_Boarding_Consolidated_Modes_Body_B => StringService.Get("On_Boarding_Consolidated_Modes_Body_B");
    
	public static string On_Boarding_Consolidated_Modes_Body_C => StringService.Get("On_Boarding_Consolidated_Modes_Body_C");
    
	/// <summary>
	/// The paths texts have one unlettered title plus lettered body keys A, B, C, D, F and G. The
	/// letters declared here are the full set this class can fetch for the group.
	/// </summary>
	public static string On_Boarding_Paths_Title => StringService.Get("On_Boarding_Paths_Title");
    
	public static string On_Boarding_Paths_Body_A => StringService.Get("On_Boarding_Paths_Body_A");
    
	public static string On_Boarding_Paths_Body_B => StringService.Get("On_Boarding_Paths_Body_B");
    
	public static string On_Boarding_Paths_Body_C => StringService.Get("On_Boarding_Paths_Body_C");
    
	public static string On_Boarding_Paths_Body_D => StringService.Get("On_Boarding_Paths_Body_D");
    
	/// <summary>
	/// Body F and Title F below share the letter only through their names. No code here pairs them.
	/// </summary>
	public static string On_Boarding_Paths_Body_F => StringService.Get("On_Boarding_Paths_Body_F");
    
	public static string On_Boarding_Paths_Body_G => StringService.Get("On_Boarding_Paths_Body_G");
    
	/// <summary>
	/// The lettered title keys for this group are B, C, D, F and G. A body letter with no matching
	/// lettered title has only the unlettered On_Boarding_Paths_Title available from this class.
	/// </summary>
	public static string On_Boarding_Paths_Title_B => StringService.Get("On_Boarding_Paths_Title_B");
    
	public static string On_Boarding_Paths_Title_C => StringService.Get("On_Boarding_Paths_Title_C");
    
	public static string On_Boarding_Paths_Title_D => StringService.Get("On_Boarding_Paths_Title_D");
    
	public static string On_Boarding_Paths_Title_F => StringService.Get("On_Boarding_Paths_Title_F");
    
	public static string On_Boarding_Paths_Title_G => StringService.Get("On_Boarding_Paths_Title_G");
    
	/// <summary>
	/// The layers texts follow the same lettering scheme, with bodies A to E and lettered titles
	/// only for B, C and E.
	/// </summary>
	public static string On_Boarding_Layers_Title => StringService.Get("On_Boarding_Layers_Title");
    
	public static string On_Boarding_Layers_Body_A => StringService.Get("On_Boarding_Layers_Body_A");
    
	public static string On_Boarding_Layers_Body_B => StringService.Get("On_Boarding_Layers_Body_B");
    
	public static string On_Boarding_Layers_Body_C => StringService.Get("On_Boarding_Layers_Body_C");
    
	public static string On_Boarding_Layers_Body_D => StringService.Get("On_Boarding_Layers_Body_D");
    
	public static string On_Boarding_Layers_Body_E => StringService.Get("On_Boarding_Layers_Body_E");
    
	/// <summary>
	/// The lettered layer titles are independent keys. On_Boarding_Layers_Title_B shares nothing
	/// with On_Boarding_Layers_Body_B beyond the letter in its name.
	/// </summary>
	public static string On_Boarding_Layers_Title_B => StringService.Get("On_Boarding_Layers_Title_B");
    
	public static string On_Boarding_Layers_Title_C => StringService.Get("On_Boarding_Layers_Title_C");
    
	public static string On_Boarding_Layers_Title_E => StringService.Get("On_Boarding_Layers_Title_E");
    
	/// <summary>
	/// The ignore points texts are one title and two body parts, A and B, each fetched separately.
	/// </summary>
	public static string On_Boarding_Ignore_Points_Title => StringService.Get("On_Boarding_Ignore_Points_Title");
    
	public static string On_Boarding_Ignore_Points_Body_A => StringService.Get("On_Boarding_Ignore_Points_Body_A");
    
	public static string On_Boarding_Ignore_Points_Body_B => StringService.Get("On_Boarding_Ignore_Points_Body_B");
    
	/// <summary>
	/// The area texts have one title and body parts A to E, with no lettered titles.
	/// </summary>
	public static string On_Boarding_Area_Title => StringService.Get("On_Boarding_Area_Title");
    
	public static string On_Boarding_Area_Body_A => StringService.Get("On_Boarding_Area_Body_A");
    
	public static string On_Boarding_Area_Body_B => StringService.Get("On_Boarding_Area_Body_B");
    
	public static string On_Boarding_Area_Body_C => StringService.Get("On_Boarding_Area_Body_C");
    
	public static string On_Boarding_Area_Body_D => StringService.Get("On_Boarding_Area_Body_D");
    
	public static string On_Boarding_Area_Body_E => StringService.Get("On_Boarding_Area_Body_E");
    
	/// <summary>
	/// On_Boaridng is spelled the same way in the property name and in the key literal, here and on
	/// the next property. Changing it in only one of the two places would make the property fetch a
	/// different key.
	/// </summary>
	public static string On_Boaridng_Area_Perimeter_Format => StringService.Get("On_Boaridng_Area_Perimeter_Format");
    
	/// <summary>
	/// Returned as a plain string like every other entry. Filling in any values is up to the
	/// caller, since this getter takes no arguments and does no formatting.
	/// </summary>
	public static string On_Boaridng_Area_Area_Format => StringService.Get("On_Boaridng_Area_Area_Format");
    
	/// <summary>
	/// The measurement guide titles are Intro, Speed, Placement, LetGo and Impacts. The body keys
	/// below reuse those section names, except Speed, which is split into four parts.
	/// </summary>
	public static string On_Boarding_Measurement_Guide_Title_Intro => StringService.Get("On_Boarding_Measurement_Guide_Title_Intro");
    
	public static string On_Boarding_Measurement_Guide_Title_Speed => StringService.Get("On_Boarding_Measurement_Guide_Title_Speed");
    
	public static string On_Boarding_Measurement_Guide_Title_Placement => StringService.Get("On_Boarding_Measurement_Guide_Title_Placement");
    
	public static string On_Boarding_Measurement_Guide_Title_LetGo => StringService.Get("On_Boarding_Measurement_Guide_Title_LetGo");
    
	public static string On_Boarding_Measurement_Guide_Title_Impacts => StringService.Get("On_Boarding_Measurement_Guide_Title_Impacts");
    
	public static string On_Boarding_Measurement_Guide_Body_Intro => StringService.Get("On_Boarding_Measurement_Guide_Body_Intro");
    
	/// <summary>
	/// Speed_A to Speed_D are four separate body keys under a single Speed title. Showing all of
	/// Speed means four lookups.
	/// </summary>
	public static string On_Boarding_Measurement_Guide_Body_Speed_A => StringService.Get("On_Boarding_Measurement_Guide_Body_Speed_A");
    
	public static string On_Boarding_Measurement_Guide_Body_Speed_B => StringService.Get("On_Boarding_Measurement_Guide_Body_Speed_B");
    
	public static string On_Boarding_Measurement_Guide_Body_Speed_C => StringService.Get("On_Boarding_Measurement_Guide_Body_Speed_C");
    
	public static string On_Boarding_Measurement_Guide_Body_Speed_D => StringService.Get("On_Boarding_Measurement_Guide_Body_Speed_D");
    
	/// <summary>
	/// Placement, LetGo and Impacts each have exactly one body key, unlike Speed.
	/// </summary>
	public static string On_Boarding_Measurement_Guide_Body_Placement => StringService.Get("On_Boarding_Measurement_Guide_Body_Placement");
    
	public static string On_Boarding_Measurement_Guide_Body_LetGo => StringService.Get("On_Boarding_Measurement_Guide_Body_LetGo");
    
	public static string On_Boarding_Measurement_Guide_Body_Impacts => StringService.Get("On_Boarding_Measurement_Guide_Body_Impacts");
    
	/// <summary>
	/// The practice titles include plain Title plus the Error, Completed, Connecting, Connected,
	/// Practice and Move variants. Picking the variant for the current state happens outside this
	/// class.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Title => StringService.Get("On_Boarding_Measurement_Practice_Title");
    
	public static string On_Boarding_Measurement_Practice_Title_Error => StringService.Get("On_Boarding_Measurement_Practice_Title_Error");
    
	public static string On_Boarding_Measurement_Practice_Title_Completed => StringService.Get("On_Boarding_Measurement_Practice_Title_Completed");
    
	public static string On_Boarding_Measurement_Practice_Title_Connecting => StringService.Get("On_Boarding_Measurement_Practice_Title_Connecting");
    
	public static string On_Boarding_Measurement_Practice_Title_Connected => StringService.Get("On_Boarding_Measurement_Practice_Title_Connected");
    
	public static string On_Boarding_Measurement_Practice_Title_Practice => StringService.Get("On_Boarding_Measurement_Practice_Title_Practice");
    
	public static string On_Boarding_Measurement_Practice_Title_Move => StringService.Get("On_Boarding_Measurement_Practice_Title_Move");
    
	/// <summary>
	/// Intro and Intro_No_Device_Connected are two alternative body keys. Neither getter checks
	/// device state, so choosing between them is up to the caller.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Body_Intro => StringService.Get("On_Boarding_Measurement_Practice_Body_Intro");
    
	public static string On_Boarding_Measurement_Practice_Body_Intro_No_Device_Connected => StringService.Get("On_Boarding_Measurement_Practice_Body_Intro_No_Device_Connected");
    
	public static string On_Boarding_Measurement_Practice_Body_Connecting => StringService.Get("On_Boarding_Measurement_Practice_Body_Connecting");
    
	public static string On_Boarding_Measurement_Practice_Body_Connected => StringService.Get("On_Boarding_Measurement_Practice_Body_Connected");
    
	/// <summary>
	/// Wait, Move_First and Move are separate keys. Move_First and Move are distinct strings, not
	/// one text with an option.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Body_Wait => StringService.Get("On_Boarding_Measurement_Practice_Body_Wait");
    
	public static string On_Boarding_Measurement_Practice_Body_Move_First => StringService.Get("On_Boarding_Measurement_Practice_Body_Move_First");
    
	public static string On_Boarding_Measurement_Practice_Body_Move => StringService.Get("On_Boarding_Measurement_Practice_Body_Move");
    
	public static string On_Boarding_Measurement_Practice_Body_Finished => StringService.Get("On_Boarding_Measurement_Practice_Body_Finished");
    
	/// <summary>
	/// The practice error bodies are one key per case. The permission case has separate Android and
	/// iOS keys, and these getters do not look at the platform, so the caller must read the right
	/// one.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Body_Error_No_BLE => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_No_BLE");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_Permission_Android => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Permission_Android");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_Permission_iOS => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Permission_iOS");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_Connection_Failed => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Connection_Failed");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_Disconnection => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Disconnection");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_No_Module => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_No_Module");
    
	/// <summary>
	/// Error_Measurement_Start and Error_Measurement are two different keys, although the first
	/// name contains the second.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Body_Error_Measurement_Start => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Measurement_Start");
    
	public static string On_Boarding_Measurement_Practice_Body_Error_Measurement => StringService.Get("On_Boarding_Measurement_Practice_Body_Error_Measurement");
    
	/// <summary>
	/// The Yellow and Red movement texts are two independent lookups named by colour. No colour
	/// value or threshold is defined here.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Movement_Yellow => StringService.Get("On_Boarding_Measurement_Practice_Movement_Yellow");
    
	public static string On_Boarding_Measurement_Practice_Movement_Red => StringService.Get("On_Boarding_Measurement_Practice_Movement_Red");
    
	/// <summary>
	/// The skip button text is separate from the skip dialog texts. The dialog has a title, a
	/// confirmation key and two body variants, No_Practice and Some_Practice, and the caller
	/// decides which body applies.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Skip_Button => StringService.Get("On_Boarding_Measurement_Practice_Skip_Button");
    
	public static string On_Boarding_Measurement_Practice_Skip_Dialog_Title => StringService.Get("On_Boarding_Measurement_Practice_Skip_Dialog_Title");
    
	public static string On_Boarding_Measurement_Practice_Skip_Dialog_Confirmation => StringService.Get("On_Boarding_Measurement_Practice_Skip_Dialog_Confirmation");
    
	public static string On_Boarding_Measurement_Practice_Skip_Dialog_Body_No_Practice => StringService.Get("On_Boarding_Measurement_Practice_Skip_Dialog_Body_No_Practice");
    
	public static string On_Boarding_Measurement_Practice_Skip_Dialog_Body_Some_Practice => StringService.Get("On_Boarding_Measurement_Practice_Skip_Dialog_Body_Some_Practice");
    
	/// <summary>
	/// The feedback titles come in three grades: Good, Ok and Bad.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Feedback_Title_Good => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Title_Good");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Title_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Title_Ok");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Title_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Title_Bad");
    
	/// <summary>
	/// Only one general Body_Good exists. Time, Speed, Impact, Dither and Rotation each have just a
	/// Bad and an Ok body key, so this class has no per-aspect Good text to fetch.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Good => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Good");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Time_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Time_Bad");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Time_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Time_Ok");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Speed_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Speed_Bad");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Speed_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Speed_Ok");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Impact_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Impact_Bad");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Impact_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Impact_Ok");
    
	/// <summary>
	/// The dither and rotation bodies follow the same Bad/Ok pairing as Time, Speed and Impact
	/// above.
	/// </summary>
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Dither_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Dither_Bad");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Dither_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Dither_Ok");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Bad => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Bad");
    
	public static string On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Ok => StringService.Get("On_Boarding_Measurement_Practice_Feedback_Body_Rotation_Ok");
    
	/// <summary>
	/// The Skia_ keys are plain string lookups like the rest. Nothing in this class draws anything
	/// or depends on the drawing code.
	/// </summary>
	public static string Skia_Double_Tap_Hint => StringService.Get("Skia_Double_Tap_Hint");
    
	public static string Skia_All_Layers_Hidden_Hint => StringService.Get("Skia_All_Layers_Hidden_Hint");
    
	/// <summary>
	/// The path edit button labels are Split, Merge and Change, one key each.
	/// </summary>
	public static string Edit_Paths_Edit_Button_Split => StringService.Get("Edit_Paths_Edit_Button_Split");
    
	public static string Edit_Paths_Edit_Button_Merge => StringService.Get("Edit_Paths_Edit_Button_Merge");
    
	public static string Edit_Paths_Edit_Button_Change => StringService.Get("Edit_Paths_Edit_Button_Change");
    
	/// <summary>
	/// The change-failure texts come as a general title/body pair and a Walls title/body pair. The
	/// caller decides which pair describes the failure.
	/// </summary>
	public static string Edit_Paths_Change_Fail_Dialog_Title => StringService.Get("Edit_Paths_Change_Fail_Dialog_Title");
    
	public static string Edit_Paths_Change_Fail_Dialog_Body => StringService.Get("Edit_Paths_Change_Fail_Dialog_Body");
    
	public static string Edit_Paths_Change_Fail_Walls_Dialog_Title => StringService.Get("Edit_Paths_Change_Fail_Walls_Dialog_Title");
    
	/// <summary>
	/// The last entry follows the same name-equals-key pattern. A new text belongs here as another
	/// expression-bodied property whose literal matches its name.
	/// </summary>
	public static string Edit_Paths_Change_Fail_Walls_Dialog_Body => StringService.Get("Edit_Paths_Change_Fail_Walls_Dialog_Body");
}
