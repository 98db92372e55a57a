// Resource ids made by Debian's aapt 10.0.0 from Resources/ and AndroidManifest.xml (aapt package -m -M AndroidManifest.xml
// -S Resources -I framework-res.apk), written as the C# class the Android build generates.
namespace SolsaVel.Droid;

public partial class Resource
{
    public partial class Animation
    {
        public const int fade_out = 2130968576;
        public const int fragment_close_main_enter = 2130968577;
        public const int fragment_close_main_exit = 2130968578;
        public const int fragment_open_main_enter = 2130968579;
        public const int slide_down = 2130968580;
        public const int slide_in_left = 2130968581;
        public const int slide_in_up = 2130968582;
        public const int slide_out_down = 2130968583;
        public const int slide_out_left = 2130968584;
    }
    public partial class Attribute
    {
        public const int endindex = 2130771978;
        public const int hideAllTips = 2130771979;
        public const int hideTitle = 2130771969;
        public const int imeType = 2130771973;
        public const int inputType = 2130771972;
        public const int isPassword = 2130771968;
        public const int placeholder = 2130771971;
        public const int prefix = 2130771974;
        public const int startindex = 2130771977;
        public const int strength = 2130771976;
        public const int tension = 2130771975;
        public const int title = 2130771970;
    }
    public partial class Color
    {
        public const int almost_black = 2131034112;
        public const int black = 2131034113;
        public const int bravodexTeal = 2131034127;
        public const int bravodexYellow = 2131034128;
        public const int colorLightblue = 2131034119;
        public const int colorOrange = 2131034120;
        public const int colorPrimary = 2131034117;
        public const int colorbackground = 2131034118;
        public const int containerHighlight = 2131034126;
        public const int deactivatedButton = 2131034125;
        public const int hintGrey = 2131034124;
        public const int inputError = 2131034132;
        public const int inputFocussedBorder = 2131034131;
        public const int inputUnfocussedBorder = 2131034130;
        public const int lightPurple = 2131034122;
        public const int medium_blue_color = 2131034133;
        public const int medium_green_color = 2131034134;
        public const int medium_yellow_color = 2131034135;
        public const int monitor_label_color = 2131034136;
        public const int progressBackgroundFaded = 2131034129;
        public const int purple = 2131034121;
        public const int slider_label_color = 2131034137;
        public const int text = 2131034115;
        public const int textBackground = 2131034116;
        public const int timberGrey = 2131034123;
        public const int white = 2131034114;
    }
    public partial class Dimension
    {
        public const int shadowSizeMedium = 2131099648;
        public const int sliderArrowHeightMargin = 2131099651;
        public const int sliderLayoutPadding = 2131099650;
        public const int toolbar_elevation_divider = 2131099649;
    }
    public partial class Drawable
    {
        public const int device_border = 2130837504;
        public const int ic_help = 2130837512;
        public const int ic_settings_app_info = 2130837518;
        public const int ic_settings_app_settings = 2130837526;
        public const int ic_settings_developer = 2130837527;
        public const int ic_settings_email_attachment = 2130837516;
        public const int ic_settings_export = 2130837515;
        public const int ic_settings_filter = 2130837532;
        public const int ic_settings_load = 2130837514;
        public const int ic_settings_log = 2130837517;
        public const int ic_settings_measuring_options = 2130837525;
        public const int ic_settings_measuring_units = 2130837524;
        public const int ic_settings_profile_logged_in = 2130837520;
        public const int ic_settings_profile_logged_out = 2130837521;
        public const int ic_settings_register_bravodex = 2130837523;
        public const int ic_settings_save = 2130837513;
        public const int ic_settings_select_bravodex = 2130837522;
        public const int ic_settings_sort = 2130837531;
        public const int ic_settings_tell_a_friend = 2130837519;
        public const int ic_settings_theme_dark = 2130837529;
        public const int ic_settings_theme_default = 2130837528;
        public const int ic_settings_theme_light = 2130837530;
        public const int icn_banner_warning = 2130837505;
        public const int icn_banner_warning_red = 2130837506;
        public const int input_border = 2130837507;
        public const int practice_feedback_blue_gradient = 2130837508;
        public const int practice_feedback_green_gradient = 2130837509;
        public const int practice_feedback_yellow_gradient = 2130837510;
        public const int toggle_option_background = 2130837511;
    }
    public partial class Id
    {
        public const int FabMainAction = 2131165185;
        public const int FabMainIcon = 2131165187;
        public const int FabMainText = 2131165186;
        public const int SelectedControl = 2131165247;
        public const int appstartup_container_modallightsout = 2131165189;
        public const int appstartup_fragment_container = 2131165188;
        public const int areaButton = 2131165222;
        public const int areaButtonLabel = 2131165223;
        public const int background_feedback = 2131165227;
        public const int bottomPanelElevationRoot = 2131165253;
        public const int bottomPanelElevationSeparator = 2131165252;
        public const int button_angle = 2131165219;
        public const int button_closed = 2131165213;
        public const int button_distance = 2131165218;
        public const int button_floorplan = 2131165221;
        public const int button_open = 2131165214;
        public const int button_setOut = 2131165216;
        public const int checkbox = 2131165254;
        public const int copyrightTextView = 2131165258;
        public const int delete_btn = 2131165266;
        public const int elevation_root = 2131165243;
        public const int elevation_separator = 2131165244;
        public const int fab_root_angles = 2131165198;
        public const int fab_root_closedshape = 2131165197;
        public const int fab_root_distance = 2131165199;
        public const int fab_root_open = 2131165196;
        public const int foreground = 2131165267;
        public const int forgot_password_email_input = 2131165202;
        public const int forgot_password_focus_grabber = 2131165201;
        public const int forgot_password_reset_password_button = 2131165203;
        public const int frameLayoutToggleMenuOptionOne = 2131165204;
        public const int frameLayoutToggleMenuOptionThree = 2131165210;
        public const int frameLayoutToggleMenuOptionTwo = 2131165207;
        public const int gradient_left = 2131165228;
        public const int gradient_right = 2131165229;
        public const int headerText = 2131165184;
        public const int icon = 2131165260;
        public const int iconOverlay = 2131165268;
        public const int ignorePointButton = 2131165224;
        public const int ignorePointButtonLabel = 2131165225;
        public const int imageToggleMenuOptionThreeIcon = 2131165211;
        public const int imageViewToggleMenuOptionOneIcon = 2131165205;
        public const int imageViewToggleMenuOptionTwoIcon = 2131165208;
        public const int inputBackground = 2131165270;
        public const int inputEditText = 2131165274;
        public const int layerImage = 2131165248;
        public const int measurementLayerContextMenu_deleteMenuItem = 2131165278;
        public const int measurementLayerContextMenu_exportMenuItem = 2131165279;
        public const int measurementLayerContextMenu_renameMenuItem = 2131165277;
        public const int measurementLayers_layersRecyclerView = 2131165251;
        public const int name = 2131165269;
        public const int navigation_bar = 2131165200;
        public const int panel_root = 2131165226;
        public const int patentTextView = 2131165259;
        public const int prefixImage = 2131165272;
        public const int prefixImageSpacer = 2131165273;
        public const int progressbar_green = 2131165235;
        public const int progressbar_green_text = 2131165238;
        public const int progressbar_red = 2131165237;
        public const int progressbar_red_text = 2131165240;
        public const int progressbar_yellow = 2131165236;
        public const int progressbar_yellow_text = 2131165239;
        public const int recyclerView = 2131165242;
        public const int revealButton = 2131165275;
        public const int revealButtonSpacer = 2131165276;
        public const int review_lightsout = 2131165195;
        public const int root = 2131165234;
        public const int seekbar = 2131165264;
        public const int selected_data = 2131165192;
        public const int selected_next = 2131165193;
        public const int selected_previous = 2131165190;
        public const int selected_title = 2131165191;
        public const int settings_recyclerview = 2131165245;
        public const int sliderRoot = 2131165263;
        public const int spacer_floorplan = 2131165220;
        public const int spacer_setOut = 2131165215;
        public const int subTitleTextView = 2131165256;
        public const int subtitle = 2131165262;
        public const int textToggleMenuOptionThreeText = 2131165212;
        public const int textViewToggleMenuOptionOneText = 2131165206;
        public const int textViewToggleMenuOptionTwoText = 2131165209;
        public const int text_feedback_title = 2131165230;
        public const int text_pro = 2131165217;
        public const int text_skip = 2131165233;
        public const int title = 2131165261;
        public const int titleTextView = 2131165255;
        public const int titleTextViewSpacer = 2131165271;
        public const int toggleView = 2131165265;
        public const int topPanelElevationRoot = 2131165249;
        public const int topPanelElevationSeparator = 2131165250;
        public const int txtMessage = 2131165194;
        public const int versionTextView = 2131165257;
        public const int videoView = 2131165241;
        public const int video_measurement_practice = 2131165232;
        public const int video_root = 2131165231;
        public const int welcome_already_account_link = 2131165246;
    }
    public partial class Integer
    {
        public const int modal_dialogue_animation_duration = 2131230720;
    }
    public partial class Layout
    {
        public const int appstartup_container_activity = 2130903040;
        public const int control_selected_element = 2130903041;
        public const int controls_warning_banner = 2130903042;
        public const int corrupt_firmware_screen = 2130903043;
        public const int frag_oriend_start_meas = 2130903044;
        public const int fragment_app_startup = 2130903045;
        public const int Fragment_Composed_Canvas = 2130903046;
        public const int fragment_deleting_account = 2130903047;
        public const int fragment_export_current_or_multiple = 2130903048;
        public const int fragment_forgot_password = 2130903049;
        public const int fragment_measurement_toggle_menu = 2130903050;
        public const int fragment_measurment_start_options = 2130903051;
        public const int fragment_onboarding_area = 2130903052;
        public const int fragment_onboarding_ignore_points = 2130903053;
        public const int fragment_onboarding_layers = 2130903054;
        public const int fragment_onboarding_measurement_practice_new = 2130903055;
        public const int fragment_onboarding_measurementguide = 2130903056;
        public const int fragment_onboarding_measurementguide_nocontent = 2130903057;
        public const int fragment_register_device_new_onboarding = 2130903058;
        public const int fragment_update_firmware = 2130903059;
        public const int fragment_view_settings = 2130903060;
        public const int fragment_welcome = 2130903061;
        public const int fragment_why_email_info = 2130903062;
        public const int FragmentMeasurementReplay = 2130903063;
        public const int item_measuring_unit = 2130903064;
        public const int item_separator = 2130903065;
        public const int measurement_layer_item = 2130903066;
        public const int measurement_layers_help_screen = 2130903067;
        public const int measurement_layers_screen = 2130903068;
        public const int measurementdetails_lidarlistheader = 2130903069;
        public const int measurementdetails_lidarlistitem = 2130903070;
        public const int measurementdetails_lidarlistitem_dropdownstyle = 2130903071;
        public const int settings_item_auto_toggle = 2130903072;
        public const int settings_item_command = 2130903073;
        public const int settings_item_footer = 2130903074;
        public const int settings_item_icon_command = 2130903075;
        public const int settings_item_separator = 2130903076;
        public const int settings_item_slider = 2130903077;
        public const int settings_item_toggle = 2130903078;
        public const int settings_page_account_and_device_management_pinnedduration_selection_view = 2130903079;
        public const int settings_page_dialog_selection_cell = 2130903080;
        public const int settings_page_font_selection_cell = 2130903081;
        public const int settings_page_language_selection_cell = 2130903082;
        public const int settings_page_location_services_item = 2130903083;
        public const int settings_page_location_services_selection_cell = 2130903084;
        public const int settings_page_location_services_state = 2130903085;
        public const int settings_page_measurement_duration_selection_cell = 2130903086;
        public const int settings_page_switch_selection_view = 2130903087;
        public const int settings_page_temperature_selection_cell = 2130903088;
        public const int settings_page_theme_selection_cell = 2130903089;
        public const int settings_page_theme_selection_preview = 2130903090;
        public const int settings_page_toggle_selection_cell = 2130903091;
        public const int settings_page_unit_selection_cell = 2130903092;
        public const int settings_page_zoom_selection_cell = 2130903093;
        public const int ssbtn_select_tag = 2130903094;
        public const int tsetting_unit_separator = 2130903095;
        public const int tsettings_selectable_item = 2130903096;
        public const int vbravodexdevice = 2130903097;
        public const int view_input_control = 2130903098;
    }
    public partial class Menu
    {
        public const int measurement_layer_context_menu = 2131427328;
    }
    public partial class String
    {
        public const int app_name = 2131296256;
        public const int dp_sqlite_folder = 2131296257;
        public const int layer_delete = 2131296259;
        public const int layer_export = 2131296260;
        public const int layer_rename = 2131296258;
    }
    public partial class Style
    {
        public const int AppTheme = 2131361794;
        public const int AppTheme_Splash = 2131361795;
        public const int Match = 2131361792;
        public const int Subtitle = 2131361796;
        public const int Wrap = 2131361793;
    }
    public partial class Styleable
    {
        public static int[] InputControl = new int[] { 2130771968, 2130771969, 2130771970, 2130771971, 2130771972, 2130771973, 2130771974 };
        public const int InputControl_hideTitle = 1;
        public const int InputControl_imeType = 5;
        public const int InputControl_inputType = 4;
        public const int InputControl_isPassword = 0;
        public const int InputControl_placeholder = 3;
        public const int InputControl_prefix = 6;
        public const int InputControl_title = 2;
        public static int[] SimpleBouncyRecyclerView = new int[] { 2130771975, 2130771976, 2130771977, 2130771978 };
        public const int SimpleBouncyRecyclerView_endindex = 3;
        public const int SimpleBouncyRecyclerView_startindex = 2;
        public const int SimpleBouncyRecyclerView_strength = 1;
        public const int SimpleBouncyRecyclerView_tension = 0;
        public static int[] WarningBannerControl = new int[] { 2130771979 };
        public const int WarningBannerControl_hideAllTips = 0;
    }
}
