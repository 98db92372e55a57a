/*
 * Holds the analytics event names as static string fields, grouped by prefix into
 * background-editing, media-picker and onboarding events, with each string being the value that
 * gets reported. The class is partial, so more names can live in other files of the same class.
 * The fields are static readonly rather than const, so they are not compile-time constants and
 * cannot be used in attribute arguments or switch case labels.
 */
namespace SolsaVel.Core
{
    public static partial class AnalyticsConstants
    {
        /// <summary>
        /// The add and change flows have separate request events but share the successful,
        /// cancelled and failed outcome events below, which is why those values say "Add/Change".
        /// </summary>
        public static readonly string Background_Edit_Add_Image_Requested = "Add Image Requested";

        public static readonly string Background_Edit_Add_Image_Successful = "Add/Change Image Successful";

        public static readonly string Background_Edit_Add_Image_Cancelled = "Add/Change Image Cancelled";

        public static readonly string Background_Edit_Add_Image_Failed = "Add/Change Image Failed";

        public static readonly string Background_Edit_Change_Image_Requested = "Change Image Requested";

        public static readonly string Background_Edit_Delete_Image_Requested = "Delete Image Requested";

        public static readonly string Background_Edit_Delete_Image_Successful = "Delete Image Successful";

        public static readonly string Background_Edit_Delete_Image_Cancelled = "Delete Image Cancelled";

        /// <summary>
        /// Crop and opacity edits are recorded as a started and ended pair, while the rotate, zoom
        /// and pan events below are single events with no end marker.
        /// </summary>
        public static readonly string Background_Edit_Crop_Started = "Crop Started";

        public static readonly string Background_Edit_Crop_Ended = "Crop Ended";

        public static readonly string Background_Edit_Opacity_Change_Started = "Opacity Change Started";

        public static readonly string Background_Edit_Opacity_Change_Ended = "Opacity Change Ended";

        public static readonly string Background_Edit_Reset_Image_Requested = "Reset Image Requested";

        public static readonly string Background_Edit_Reset_Image_Successful = "Reset Image Successful";

        public static readonly string Background_Edit_Reset_Image_Cancelled = "Reset Image Cancelled";

        public static readonly string Background_Edit_Reset_Measurement_Requested = "Reset Measurement Requested";

        public static readonly string Background_Edit_Reset_Measurement_Successful = "Reset Measurement Successful";

        public static readonly string Background_Edit_Reset_Measurement_Cancelled = "Reset Measurement Cancelled";

        /// <summary>
        /// The layer selection events separate whether a gesture acts on the measurement layer or
        /// the background layer.
        /// </summary>
        public static readonly string Background_Edit_Selected_Measurement_Layer = "Selected Measurement Layer";

        public static readonly string Background_Edit_Selected_Background_Layer = "Selected Background Layer";

        public static readonly string Background_Edit_Background_Rotated = "Background Rotated";

        public static readonly string Background_Edit_Background_Zoomed = "Background Zoomed";

        public static readonly string Background_Edit_Background_Panned = "Background Panned";

        public static readonly string Background_Edit_Measurement_Rotated = "Measurement Rotated";

        public static readonly string Background_Edit_Measurement_Zoomed = "Measurement Zoomed";

        public static readonly string Background_Edit_Measurement_Panned = "Measurement Panned";

        public static readonly string Background_Edit_Difference = "Difference";


        /// <summary>
        /// Applied and cancelled are the two ways out of a background edit.
        /// </summary>
        public static readonly string Background_Edit_Applied_Changes = "Applied Changes";

        public static readonly string Background_Edit_Changes_Cancelled = "Changes Cancelled";

        /// <summary>
        /// The field name follows the media picker service name, but the stored value is a plain
        /// phrase.
        /// </summary>
        public static readonly string IMediaPickerService_Pick_Photo_Failed = "Photo picker failed";

        public static readonly string On_Boarding = "On Boarding";

        /// <summary>
        /// The onboarding values are short words such as "Closed" and "Finished", so readers of
        /// reports tell them apart by context, not by the value alone.
        /// </summary>
        public static readonly string On_Boarding_Flow_Choice = "Flow Choice";

        public static readonly string On_Boarding_Units_Choice = "Units Choice";

        public static readonly string On_Boarding_Skipped_Practice = "Skipped Practice";

        public static readonly string On_Boarding_Closed = "Closed";

        public static readonly string On_Boarding_Finished = "Finished";

    }
}
