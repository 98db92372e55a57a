/*
 * Gives the rest of the program read-only access to user-interface text: each static property
 * hands a fixed key to StringService.Get and returns whatever that call produces. No text is
 * stored here. Every read of a property runs a new lookup, so callers see the value
 * StringService.Get gives at the moment of access, not a copy taken when Localisation was first
 * used. Each key literal is spelled the same as its property name. That match is kept by hand,
 * because the code passes a plain string rather than nameof. The properties share no state and do
 * not depend on each other, so they can be read in any order.
 */
namespace SolsaVel.Core.Strings
{
    using SolsaVel.Core.Services;

    public static partial class Localisation
    {

        /// <summary>
        /// Expression-bodied and get-only, so the property has no backing field and no static
        /// initialiser. Nothing runs when the Localisation type is first touched; StringService is
        /// only reached when a property is actually read. The string literal, not the property
        /// name, is what selects the text. Renaming the property leaves the lookup unchanged, while
        /// editing the literal changes which entry is fetched even though the property name stays
        /// the same.
        /// </summary>
        public static string Icon_Start_Point => StringService.Get("Icon_Start_Point");
        public static string Icon_File => StringService.Get("Icon_File");
        public static string Icon_Empty_Trash => StringService.Get("Icon_Empty_Trash");
        public static string Icon_View => StringService.Get("Icon_View");
        /// <summary>
        /// The three Snap properties differ only in their last two letters. Swapping XY, XZ or YZ
        /// in a literal would make one property fetch a neighbour's text without any compile error,
        /// because every literal is still a valid string.
        /// </summary>
        public static string Icon_SnapXY => StringService.Get("Icon_SnapXY");
        public static string Icon_SnapXZ => StringService.Get("Icon_SnapXZ");
        public static string Icon_SnapYZ => StringService.Get("Icon_SnapYZ");
        /// <summary>
        /// The angle-warning title and its two messages are separate lookups. Code that shows them
        /// together has to read both the title and the matching message property.
        /// </summary>
        public static string Measurement_Angle_Invalid_Title => StringService.Get("Measurement_Angle_Invalid_Title");
        public static string Measurement_Angle_Lines_Different_Surfaces => StringService.Get("Measurement_Angle_Lines_Different_Surfaces");
        public static string Measurement_Angle_Surfaces_Same_Surface => StringService.Get("Measurement_Angle_Surfaces_Same_Surface");
        public static string Measurement_Selected_Edge_Title => StringService.Get("Measurement_Selected_Edge_Title");
        /// <summary>
        /// Properties whose key ends in Format return the looked-up text unchanged. Nothing in this
        /// class substitutes values into it, so any placeholders it holds are filled by whoever
        /// reads the property. The edge length, horizontal and vertical variants are three
        /// independent lookups.
        /// </summary>
        public static string Measurement_Selected_Edge_Length_Format => StringService.Get("Measurement_Selected_Edge_Length_Format");
        public static string Measurement_Selected_Edge_Hori_Format => StringService.Get("Measurement_Selected_Edge_Hori_Format");
        public static string Measurement_Selected_Edge_Vert_Format => StringService.Get("Measurement_Selected_Edge_Vert_Format");
        /// <summary>
        /// The circumference, arc radius and arc angle entries follow the same pattern as the
        /// length entries above. Each one returns its raw text for the caller to fill in.
        /// </summary>
        public static string Measurement_Selected_Edge_Circumference_Format => StringService.Get("Measurement_Selected_Edge_Circumference_Format");
        public static string Measurement_Selected_Edge_Arc_Radius_Format => StringService.Get("Measurement_Selected_Edge_Arc_Radius_Format");
        public static string Measurement_Selected_Edge_Arc_Angle_Format => StringService.Get("Measurement_Selected_Edge_Arc_Angle_Format");
        public static string Measurement_Selected_Point_Title => StringService.Get("Measurement_Selected_Point_Title");
        /// <summary>
        /// The X, Y and Z coordinate entries are three separate keys rather than one key with an
        /// axis argument. Code showing a point reads all three properties, plus the angle entry
        /// below if it is needed.
        /// </summary>
        public static string Measurement_Selected_Point_X_Format => StringService.Get("Measurement_Selected_Point_X_Format");
        public static string Measurement_Selected_Point_Y_Format => StringService.Get("Measurement_Selected_Point_Y_Format");
        public static string Measurement_Selected_Point_Z_Format => StringService.Get("Measurement_Selected_Point_Z_Format");
        public static string Measurement_Selected_Point_Angle_Format => StringService.Get("Measurement_Selected_Point_Angle_Format");
        public static string Measurement_Selected_Path_Title => StringService.Get("Measurement_Selected_Path_Title");
        /// <summary>
        /// The path type, length, circumference and radius entries are also Format keys whose text
        /// is returned unmodified. The _Title entry before them is looked up separately.
        /// </summary>
        public static string Measurement_Selected_Path_Type_Format => StringService.Get("Measurement_Selected_Path_Type_Format");
        public static string Measurement_Selected_Path_Length_Format => StringService.Get("Measurement_Selected_Path_Length_Format");
        public static string Measurement_Selected_Path_Circumference_Format => StringService.Get("Measurement_Selected_Path_Circumference_Format");
        public static string Measurement_Selected_Path_Radius_Format => StringService.Get("Measurement_Selected_Path_Radius_Format");
        /// <summary>
        /// The failure title and subtitle for the background-image import come from two distinct
        /// keys. A dialog built from them performs two lookups.
        /// </summary>
        public static string Background_Image_Import_Fail_Title => StringService.Get("Background_Image_Import_Fail_Title");
        public static string Background_Image_Import_Fail_Subtitle => StringService.Get("Background_Image_Import_Fail_Subtitle");
        public static string Ribbon_Learn_More => StringService.Get("Ribbon_Learn_More");
        /// <summary>
        /// The ScreenGuide properties are independent lookups with no grouping object. Adding a
        /// guide entry means adding a property here and an entry with the same key wherever
        /// StringService reads its text from.
        /// </summary>
        public static string ScreenGuide_Change_Projection => StringService.Get("ScreenGuide_Change_Projection");
        public static string ScreenGuide_Toggle_Area => StringService.Get("ScreenGuide_Toggle_Area");
        public static string ScreenGuide_Toggle_Angles => StringService.Get("ScreenGuide_Toggle_Angles");
        public static string ScreenGuide_Toggle_Arc => StringService.Get("ScreenGuide_Toggle_Arc");
        public static string ScreenGuide_Tools => StringService.Get("ScreenGuide_Tools");
        public static string ScreenGuide_StartButton => StringService.Get("ScreenGuide_StartButton");
        public static string ScreenGuide_CritiqueBanner => StringService.Get("ScreenGuide_CritiqueBanner");
        public static string ScreenGuide_Ignore_Point => StringService.Get("ScreenGuide_Ignore_Point");
        public static string ScreenGuide_Selected_Point => StringService.Get("ScreenGuide_Selected_Point");
        public static string ScreenGuide_Selected_Edge => StringService.Get("ScreenGuide_Selected_Edge");
        /// <summary>
        /// The Prev and Next variants are separate keys for the point and edge guides. A change to
        /// one does not affect the other, so paired edits have to touch both.
        /// </summary>
        public static string ScreenGuide_Selected_Point_Prev => StringService.Get("ScreenGuide_Selected_Point_Prev");
        public static string ScreenGuide_Selected_Point_Next => StringService.Get("ScreenGuide_Selected_Point_Next");
        public static string ScreenGuide_Selected_Edge_Prev => StringService.Get("ScreenGuide_Selected_Edge_Prev");
        public static string ScreenGuide_Selected_Edge_Next => StringService.Get("ScreenGuide_Selected_Edge_Next");
        public static string ScreenGuide_Result_Error_Percentage => StringService.Get("ScreenGuide_Result_Error_Percentage");
        public static string ScreenGuide_Layers_Button => StringService.Get("ScreenGuide_Layers_Button");
        public static string ScreenGuide_Paths_Button => StringService.Get("ScreenGuide_Paths_Button");
        public static string ScreenGuide_Layers_Overlays => StringService.Get("ScreenGuide_Layers_Overlays");
        /// <summary>
        /// The banner Prev and Next entries follow the same paired pattern as the point and edge
        /// guides. Each one is fetched on its own when read.
        /// </summary>
        public static string ScreenGuide_CritiqueBanner_Prev => StringService.Get("ScreenGuide_CritiqueBanner_Prev");
        public static string ScreenGuide_CritiqueBanner_Next => StringService.Get("ScreenGuide_CritiqueBanner_Next");
        /// <summary>
        /// The menu titles for projection, angles, area and arc/circle are four separate keys. The
        /// option descriptions below are not linked to these titles in code, so any pairing between
        /// a title and its options is made by the caller.
        /// </summary>
        public static string Measurement_Button_Menu_Title_Projection => StringService.Get("Measurement_Button_Menu_Title_Projection");
        public static string Measurement_Button_Menu_Title_Angles => StringService.Get("Measurement_Button_Menu_Title_Angles");
        public static string Measurement_Button_Menu_Title_Area => StringService.Get("Measurement_Button_Menu_Title_Area");
        public static string Measurement_Button_Menu_Title_ArcCircle => StringService.Get("Measurement_Button_Menu_Title_ArcCircle");
        /// <summary>
        /// The option descriptions are one key per option, with no shared prefix lookup. The
        /// property suffix and the key suffix must stay identical for each option to return its own
        /// text.
        /// </summary>
        public static string Measurement_Button_Menu_Option_Description_BestFit => StringService.Get("Measurement_Button_Menu_Option_Description_BestFit");
        public static string Measurement_Button_Menu_Option_Description_PlanView => StringService.Get("Measurement_Button_Menu_Option_Description_PlanView");
        public static string Measurement_Button_Menu_Option_Description_Free3D => StringService.Get("Measurement_Button_Menu_Option_Description_Free3D");
        public static string Measurement_Button_Menu_Option_Description_SideView => StringService.Get("Measurement_Button_Menu_Option_Description_SideView");
        public static string Measurement_Button_Menu_Option_Description_Gradient => StringService.Get("Measurement_Button_Menu_Option_Description_Gradient");
        /// <summary>
        /// AreaOn and AreaOff are two distinct entries rather than one text with a toggle. Code
        /// reflecting the current state picks which property to read.
        /// </summary>
        public static string Measurement_Button_Menu_Option_Description_AreaOn => StringService.Get("Measurement_Button_Menu_Option_Description_AreaOn");
        public static string Measurement_Button_Menu_Option_Description_AreaOff => StringService.Get("Measurement_Button_Menu_Option_Description_AreaOff");
        public static string Measurement_Button_Menu_Option_Description_AnglesLines => StringService.Get("Measurement_Button_Menu_Option_Description_AnglesLines");
        public static string Measurement_Button_Menu_Option_Description_AnglesSurfaces => StringService.Get("Measurement_Button_Menu_Option_Description_AnglesSurfaces");
        public static string Measurement_Button_Menu_Option_Description_Circle => StringService.Get("Measurement_Button_Menu_Option_Description_Circle");
        public static string Measurement_Button_Menu_Option_Description_Arc => StringService.Get("Measurement_Button_Menu_Option_Description_Arc");
        /// <summary>
        /// The Auto title stands apart from the option descriptions and is read through its own
        /// key.
        /// </summary>
        public static string Measurement_Button_Menu_Auto_Title => StringService.Get("Measurement_Button_Menu_Auto_Title");
        /// <summary>
        /// Body is declared before Title here, but declaration order has no effect. No property is
        /// evaluated until it is read, so their order in the file never matters.
        /// </summary>
        public static string Load_Measurement_Dialog_Restore_Body => StringService.Get("Load_Measurement_Dialog_Restore_Body");
        public static string Load_Measurement_Dialog_Restore_Title => StringService.Get("Load_Measurement_Dialog_Restore_Title");
        public static string App_Device_Restore_Warning_Title => StringService.Get("App_Device_Restore_Warning_Title");
        public static string App_Device_Restore_Warning_Message => StringService.Get("App_Device_Restore_Warning_Message");
        /// <summary>
        /// The All, Files and Cancel choices of the restore warning are three separate lookups. The
        /// dialog that offers them reads each one.
        /// </summary>
        public static string App_Device_Restore_All => StringService.Get("App_Device_Restore_All");
        public static string App_Device_Restore_Files => StringService.Get("App_Device_Restore_Files");
        public static string App_Device_Restore_Cancel => StringService.Get("App_Device_Restore_Cancel");
        public static string App_Device_Restore_Overwrite_Title => StringService.Get("App_Device_Restore_Overwrite_Title");
        public static string App_Device_Restore_Overwrite_Body => StringService.Get("App_Device_Restore_Overwrite_Body");
        /// <summary>
        /// Rename, Replace and Skip are three independent keys for the overwrite prompt. Their text
        /// comes back as stored, with no formatting applied here.
        /// </summary>
        public static string App_Device_Restore_Overwrite_Rename => StringService.Get("App_Device_Restore_Overwrite_Rename");
        public static string App_Device_Restore_Overwrite_Replace => StringService.Get("App_Device_Restore_Overwrite_Replace");
        public static string App_Device_Restore_Overwrite_Skip => StringService.Get("App_Device_Restore_Overwrite_Skip");
        /// <summary>
        /// The None and Some variants of the restore toast are separate entries. Choosing between
        /// them, for example by how many items were restored, happens outside this class.
        /// </summary>
        public static string Load_Measurement_Toast_Restore_None => StringService.Get("Load_Measurement_Toast_Restore_None");
        public static string Load_Measurement_Toast_Restore_Some => StringService.Get("Load_Measurement_Toast_Restore_Some");
        public static string App_Device_Settings_Delete_Archive_Subtitle => StringService.Get("App_Device_Settings_Delete_Archive_Subtitle");
        public static string App_Device_Settings_Delete_Archive_Title => StringService.Get("App_Device_Settings_Delete_Archive_Title");
        /// <summary>
        /// The None and Some archive entries follow the same split as the restore toast. Callers
        /// choose one property and read only that key.
        /// </summary>
        public static string App_Device_Settings_Delete_Archive_None => StringService.Get("App_Device_Settings_Delete_Archive_None");
        public static string App_Device_Settings_Delete_Archive_Some => StringService.Get("App_Device_Settings_Delete_Archive_Some");
        public static string App_Device_Settings_Delete_Archive_Dialog_Title => StringService.Get("App_Device_Settings_Delete_Archive_Dialog_Title");
        public static string App_Device_Settings_Delete_Archive_Body => StringService.Get("App_Device_Settings_Delete_Archive_Body");
        public static string App_Device_Settings_Delete_Archive_Confirm => StringService.Get("App_Device_Settings_Delete_Archive_Confirm");
        public static string App_Device_Settings_Delete_Archive_Confirm_Dialog_Title => StringService.Get("App_Device_Settings_Delete_Archive_Confirm_Dialog_Title");
        public static string App_Device_Settings_Delete_Archive_Confirm_Body => StringService.Get("App_Device_Settings_Delete_Archive_Confirm_Body");
        /// <summary>
        /// The key literal repeats the word Confirm because the property name does. Because the
        /// code passes a plain string, the literal has to be copied exactly; dropping one Confirm
        /// would look up a different key.
        /// </summary>
        public static string App_Device_Settings_Delete_Archive_Confirm_Confirm => StringService.Get("App_Device_Settings_Delete_Archive_Confirm_Confirm");
        /// <summary>
        /// The tutorial titles and bodies are linked only by the shared middle part of their names.
        /// No code here connects a title to its bodies.
        /// </summary>
        public static string Tutorial_Tooltip_Title_ShowArea => StringService.Get("Tutorial_Tooltip_Title_ShowArea");
        public static string Tutorial_Tooltip_Title_IgnorePoint => StringService.Get("Tutorial_Tooltip_Title_IgnorePoint");
        public static string Tutorial_Tooltip_Title_StartButton => StringService.Get("Tutorial_Tooltip_Title_StartButton");
        public static string Tutorial_Tooltip_Title_ArcCircleMode => StringService.Get("Tutorial_Tooltip_Title_ArcCircleMode");
        public static string Tutorial_Tooltip_Title_ProjectionMode => StringService.Get("Tutorial_Tooltip_Title_ProjectionMode");
        public static string Tutorial_Tooltip_Title_AnglesMode => StringService.Get("Tutorial_Tooltip_Title_AnglesMode");
        public static string Tutorial_Tooltip_Title_CritiqueBanner => StringService.Get("Tutorial_Tooltip_Title_CritiqueBanner");
        public static string Tutorial_Tooltip_Title_SelectedElement => StringService.Get("Tutorial_Tooltip_Title_SelectedElement");
        public static string Tutorial_Tooltip_Title_Paths => StringService.Get("Tutorial_Tooltip_Title_Paths");
        public static string Tutorial_Tooltip_Title_LayersButton => StringService.Get("Tutorial_Tooltip_Title_LayersButton");
        public static string Tutorial_Tooltip_Title_CurrentLayer => StringService.Get("Tutorial_Tooltip_Title_CurrentLayer");
        public static string Tutorial_Tooltip_Title_ChangePath => StringService.Get("Tutorial_Tooltip_Title_ChangePath");
        public static string Tutorial_Tooltip_Title_TipSquareUpId => StringService.Get("Tutorial_Tooltip_Title_TipSquareUpId");
        public static string Tutorial_Tooltip_Title_TipSmallErrorId => StringService.Get("Tutorial_Tooltip_Title_TipSmallErrorId");
        public static string Tutorial_Tooltip_Title_TipSupportId => StringService.Get("Tutorial_Tooltip_Title_TipSupportId");
        /// <summary>
        /// Body text is split into lettered parts, _A, _B and sometimes _C, each with its own key.
        /// Joining the parts into one tooltip is left to the caller. Each part costs a separate Get
        /// call.
        /// </summary>
        public static string Tutorial_Tooltip_Body_ShowArea_A => StringService.Get("Tutorial_Tooltip_Body_ShowArea_A");
        public static string Tutorial_Tooltip_Body_ShowArea_B => StringService.Get("Tutorial_Tooltip_Body_ShowArea_B");
        public static string Tutorial_Tooltip_Body_IgnorePoint_A => StringService.Get("Tutorial_Tooltip_Body_IgnorePoint_A");
        public static string Tutorial_Tooltip_Body_StartButton_A => StringService.Get("Tutorial_Tooltip_Body_StartButton_A");
        public static string Tutorial_Tooltip_Body_ArcCircleMode_A => StringService.Get("Tutorial_Tooltip_Body_ArcCircleMode_A");
        /// <summary>
        /// The ProjectionMode body has three parts, A through C. A caller that shows the full
        /// tooltip reads all three properties.
        /// </summary>
        public static string Tutorial_Tooltip_Body_ProjectionMode_A => StringService.Get("Tutorial_Tooltip_Body_ProjectionMode_A");
        public static string Tutorial_Tooltip_Body_ProjectionMode_B => StringService.Get("Tutorial_Tooltip_Body_ProjectionMode_B");
        public static string Tutorial_Tooltip_Body_ProjectionMode_C => StringService.Get("Tutorial_Tooltip_Body_ProjectionMode_C");
        public static string Tutorial_Tooltip_Body_AnglesMode_A => StringService.Get("Tutorial_Tooltip_Body_AnglesMode_A");
        public static string Tutorial_Tooltip_Body_AnglesMode_B => StringService.Get("Tutorial_Tooltip_Body_AnglesMode_B");
        public static string Tutorial_Tooltip_Body_CritiqueBanner_A => StringService.Get("Tutorial_Tooltip_Body_CritiqueBanner_A");
        public static string Tutorial_Tooltip_Body_CritiqueBanner_B => StringService.Get("Tutorial_Tooltip_Body_CritiqueBanner_B");
        public static string Tutorial_Tooltip_Body_SelectedElement_A => StringService.Get("Tutorial_Tooltip_Body_SelectedElement_A");
        public static string Tutorial_Tooltip_Body_SelectedElement_B => StringService.Get("Tutorial_Tooltip_Body_SelectedElement_B");
        public static string Tutorial_Tooltip_Body_Paths_A => StringService.Get("Tutorial_Tooltip_Body_Paths_A");
        public static string Tutorial_Tooltip_Body_Paths_B => StringService.Get("Tutorial_Tooltip_Body_Paths_B");
        /// <summary>
        /// LayersButton also has three lettered parts. Leaving out _C when reading would show only
        /// part of the text.
        /// </summary>
        public static string Tutorial_Tooltip_Body_LayersButton_A => StringService.Get("Tutorial_Tooltip_Body_LayersButton_A");
        public static string Tutorial_Tooltip_Body_LayersButton_B => StringService.Get("Tutorial_Tooltip_Body_LayersButton_B");
        public static string Tutorial_Tooltip_Body_LayersButton_C => StringService.Get("Tutorial_Tooltip_Body_LayersButton_C");
        public static string Tutorial_Tooltip_Body_CurrentLayer_A => StringService.Get("Tutorial_Tooltip_Body_CurrentLayer_A");
        public static string Tutorial_Tooltip_Body_CurrentLayer_B => StringService.Get("Tutorial_Tooltip_Body_CurrentLayer_B");
        public static string Tutorial_Tooltip_Body_ChangePath_A => StringService.Get("Tutorial_Tooltip_Body_ChangePath_A");
        /// <summary>
        /// The Tip entries keep Id in both the property name and the key literal. They are plain
        /// string keys like every other, with no numeric identifier behind them.
        /// </summary>
        public static string Tutorial_Tooltip_Body_TipSquareUpId_A => StringService.Get("Tutorial_Tooltip_Body_TipSquareUpId_A");
        public static string Tutorial_Tooltip_Body_TipSmallErrorId_A => StringService.Get("Tutorial_Tooltip_Body_TipSmallErrorId_A");
        public static string Tutorial_Tooltip_Body_TipSupportId_A => StringService.Get("Tutorial_Tooltip_Body_TipSupportId_A");
        /// <summary>
        /// The hint is fetched on each read, like every other property. Repeated reads in a loop
        /// repeat the lookup.
        /// </summary>
        public static string Take_Measurement_Path_Fab_Hint => StringService.Get("Take_Measurement_Path_Fab_Hint");
        /// <summary>
        /// Null is only part of the key literal. The property passes "Path_Type_Null" to
        /// StringService.Get like any other key, so the word has no effect on what the property
        /// returns.
        /// </summary>
        public static string Path_Type_Null => StringService.Get("Path_Type_Null");
        /// <summary>
        /// Each path-type label is its own key. Mapping a path kind to one of these properties
        /// happens outside this class, so adding a kind means adding both a property here and that
        /// mapping.
        /// </summary>
        public static string Path_Type_Dot2Dot => StringService.Get("Path_Type_Dot2Dot");
        public static string Path_Type_Straight => StringService.Get("Path_Type_Straight");
        public static string Path_Type_Trace => StringService.Get("Path_Type_Trace");
        public static string Path_Type_Arc => StringService.Get("Path_Type_Arc");
        public static string Path_Type_Circle => StringService.Get("Path_Type_Circle");
        public static string Path_Type_Wall => StringService.Get("Path_Type_Wall");
        public static string Path_Type_LastLeg => StringService.Get("Path_Type_LastLeg");
        /// <summary>
        /// The LastLeg and LastUsed entries sit alongside the other path-type labels and are looked
        /// up in exactly the same way, through their literal keys.
        /// </summary>
        public static string Path_Type_LastUsed => StringService.Get("Path_Type_LastUsed");
        public static string Measurement_Start_Path_Title => StringService.Get("Measurement_Start_Path_Title");
        public static string Measurement_Start_Path_Body => StringService.Get("Measurement_Start_Path_Body");
        public static string Measurement_Edit_Mode_Paths_Title => StringService.Get("Measurement_Edit_Mode_Paths_Title");
        public static string Measurement_Edit_Mode_Paths_Confirm => StringService.Get("Measurement_Edit_Mode_Paths_Confirm");
        public static string Measurement_Edit_Mode_Paths_Reset => StringService.Get("Measurement_Edit_Mode_Paths_Reset");
        /// <summary>
        /// The Set_Start title, confirm text and confirm toast are three separate lookups. A flow
        /// that shows all three reads each property at the point it needs it.
        /// </summary>
        public static string Measurement_Set_Start_Title => StringService.Get("Measurement_Set_Start_Title");
        public static string Measurement_Set_Start_Confirm => StringService.Get("Measurement_Set_Start_Confirm");
        public static string Measurement_Set_Start_Confirm_Toast => StringService.Get("Measurement_Set_Start_Confirm_Toast");
        public static string Measurement_POI_Title => StringService.Get("Measurement_POI_Title");
        public static string Measurement_POI_Subtitle => StringService.Get("Measurement_POI_Subtitle");
        public static string Measurement_Layers_Add_Button_Title => StringService.Get("Measurement_Layers_Add_Button_Title");
        public static string Measurement_Layers_Add_Hint => StringService.Get("Measurement_Layers_Add_Hint");
        public static string Measurement_Layers_Delete_Toast => StringService.Get("Measurement_Layers_Delete_Toast");
        /// <summary>
        /// The delete dialogs for the base layer and for other layers use different keys. The
        /// caller decides which title and body pair to read.
        /// </summary>
        public static string Measurement_Layers_Delete_Base_Dialog_Title => StringService.Get("Measurement_Layers_Delete_Base_Dialog_Title");
        public static string Measurement_Layers_Delete_Base_Dialog_Body => StringService.Get("Measurement_Layers_Delete_Base_Dialog_Body");
        public static string Measurement_Layers_Delete_Layer_Dialog_Title => StringService.Get("Measurement_Layers_Delete_Layer_Dialog_Title");
        public static string Measurement_Layers_Delete_Layer_Dialog_Body => StringService.Get("Measurement_Layers_Delete_Layer_Dialog_Body");
        /// <summary>
        /// The rename-dialog body, hint and title are three independent entries. Their order here
        /// has no bearing on the order in which they are shown.
        /// </summary>
        public static string Measurement_Layers_Dialog_Rename_Layer_Body => StringService.Get("Measurement_Layers_Dialog_Rename_Layer_Body");
        public static string Measurement_Layers_Dialog_Rename_Layer_Hint => StringService.Get("Measurement_Layers_Dialog_Rename_Layer_Hint");
        public static string Measurement_Layers_Dialog_Rename_Layer_Title => StringService.Get("Measurement_Layers_Dialog_Rename_Layer_Title");
        public static string Measurement_Layers_Context_Menu_Delete => StringService.Get("Measurement_Layers_Context_Menu_Delete");
        public static string Measurement_Layers_Context_Menu_Rename => StringService.Get("Measurement_Layers_Context_Menu_Rename");
        /// <summary>
        /// The default names for the base layer, sub-layers and background are returned fresh on
        /// each read. A name stored after reading one of these keeps the text from that moment.
        /// </summary>
        public static string Measurement_Layer_Base_Layer_Name_Default => StringService.Get("Measurement_Layer_Base_Layer_Name_Default");
        public static string Measurement_Layer_Sub_Layer_Name_Default => StringService.Get("Measurement_Layer_Sub_Layer_Name_Default");
        public static string Measurement_Layer_Background_Name_Default => StringService.Get("Measurement_Layer_Background_Name_Default");
        /// <summary>
        /// The Default and Custom variants of the cancel and confirm bodies are separate keys.
        /// Picking one over the other is the caller's choice, and the Custom text is returned
        /// without any substitution made here.
        /// </summary>
        public static string App_Api_Default_Return => StringService.Get("App_Api_Default_Return");
        public static string App_Api_Cancel_Dialog_Title => StringService.Get("App_Api_Cancel_Dialog_Title");
        public static string App_Api_Cancel_Dialog_Body_Default => StringService.Get("App_Api_Cancel_Dialog_Body_Default");
        public static string App_Api_Cancel_Dialog_Body_Custom => StringService.Get("App_Api_Cancel_Dialog_Body_Custom");
        public static string App_Api_Confirm_Dialog_Title => StringService.Get("App_Api_Confirm_Dialog_Title");
        public static string App_Api_Confirm_Dialog_Body_Default => StringService.Get("App_Api_Confirm_Dialog_Body_Default");
        public static string App_Api_Confirm_Dialog_Body_Custom => StringService.Get("App_Api_Confirm_Dialog_Body_Custom");
        /// <summary>
        /// The permission dialog's title and body are read through two keys, the same way as every
        /// other title and body pair in the class.
        /// </summary>
        public static string On_Boarding_No_Bluetooth_Permission_Dialog_Title => StringService.Get("On_Boarding_No_Bluetooth_Permission_Dialog_Title");
        public static string On_Boarding_No_Bluetooth_Permission_Dialog_Body => StringService.Get("On_Boarding_No_Bluetooth_Permission_Dialog_Body");
        public static string On_Boarding_Bravodex_Stick_Title => StringService.Get("On_Boarding_Bravodex_Stick_Title");
        /// <summary>
        /// The Yes and No subtitles are separate entries. A screen showing one of them reads only
        /// the matching property.
        /// </summary>
        public static string On_Boarding_Bravodex_Stick_Subtitle_Yes => StringService.Get("On_Boarding_Bravodex_Stick_Subtitle_Yes");
        public static string On_Boarding_Bravodex_Stick_Subtitle_No => StringService.Get("On_Boarding_Bravodex_Stick_Subtitle_No");
        public static string On_Boarding_Reference_Point_Title => StringService.Get("On_Boarding_Reference_Point_Title");
        public static string On_Boarding_Reference_Point_Subtitle => StringService.Get("On_Boarding_Reference_Point_Subtitle");
        public static string On_Boarding_How_To_Measure_Title => StringService.Get("On_Boarding_How_To_Measure_Title");
        /// <summary>
        /// The onboarding step keys spell their numbers as words, One through Seven. A new step
        /// needs its key written the same way, because the literal must match the stored key
        /// exactly.
        /// </summary>
        public static string On_Boarding_How_To_Measure_One_Title => StringService.Get("On_Boarding_How_To_Measure_One_Title");
        public static string On_Boarding_How_To_Measure_One_Turn_On_Title => StringService.Get("On_Boarding_How_To_Measure_One_Turn_On_Title");
        public static string On_Boarding_How_To_Measure_One_Turn_On_Body => StringService.Get("On_Boarding_How_To_Measure_One_Turn_On_Body");
        public static string On_Boarding_How_To_Measure_One_Turn_Off_Title => StringService.Get("On_Boarding_How_To_Measure_One_Turn_Off_Title");
        public static string On_Boarding_How_To_Measure_One_Turn_Off_Body => StringService.Get("On_Boarding_How_To_Measure_One_Turn_Off_Body");
        /// <summary>
        /// The step One, Two and Three entries nested under this section each have their own Title
        /// and Body keys. Each property is fetched independently.
        /// </summary>
        public static string On_Boarding_How_To_Measure_Two_Place_Bravodex_ONE_Title => StringService.Get("On_Boarding_How_To_Measure_Two_Place_Bravodex_ONE_Title");
        public static string On_Boarding_How_To_Measure_Two_Step_One_Title => StringService.Get("On_Boarding_How_To_Measure_Two_Step_One_Title");
        public static string On_Boarding_How_To_Measure_Two_Step_One_Body => StringService.Get("On_Boarding_How_To_Measure_Two_Step_One_Body");
        public static string On_Boarding_How_To_Measure_Two_Step_Two_Title => StringService.Get("On_Boarding_How_To_Measure_Two_Step_Two_Title");
        public static string On_Boarding_How_To_Measure_Two_Step_Two_Body => StringService.Get("On_Boarding_How_To_Measure_Two_Step_Two_Body");
        public static string On_Boarding_How_To_Measure_Two_Step_Three_Title => StringService.Get("On_Boarding_How_To_Measure_Two_Step_Three_Title");
        public static string On_Boarding_How_To_Measure_Two_Step_Three_Body => StringService.Get("On_Boarding_How_To_Measure_Two_Step_Three_Body");
        /// <summary>
        /// The subtitle and body for this step are separate lookups from its title, read like the
        /// pairs before them.
        /// </summary>
        public static string On_Boarding_How_To_Measure_Three_Move_Quickly_Title => StringService.Get("On_Boarding_How_To_Measure_Three_Move_Quickly_Title");
        public static string On_Boarding_How_To_Measure_Three_Subtitle => StringService.Get("On_Boarding_How_To_Measure_Three_Subtitle");
        public static string On_Boarding_How_To_Measure_Three_Body => StringService.Get("On_Boarding_How_To_Measure_Three_Body");
        public static string On_Boarding_How_To_Measure_Four_Title => StringService.Get("On_Boarding_How_To_Measure_Four_Title");
        public static string On_Boarding_How_To_Measure_Four_Body => StringService.Get("On_Boarding_How_To_Measure_Four_Body");
        public static string On_Boarding_How_To_Measure_Five_Title => StringService.Get("On_Boarding_How_To_Measure_Five_Title");
        public static string On_Boarding_How_To_Measure_Five_Body => StringService.Get("On_Boarding_How_To_Measure_Five_Body");
        public static string On_Boarding_How_To_Measure_Six_Title => StringService.Get("On_Boarding_How_To_Measure_Six_Title");
        public static string On_Boarding_How_To_Measure_Six_Body => StringService.Get("On_Boarding_How_To_Measure_Six_Body");
        /// <summary>
        /// Like every property in the class, this one has no cache. Reading it calls
        /// StringService.Get with its literal key each time.
        /// </summary>
        public static string On_Boarding_How_To_Measure_Seven_Title => StringService.Get("On_Boarding_How_To_Measure_Seven_Title");
    }
}
