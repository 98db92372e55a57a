/*
 * Turns a floor plan feature type into its localised display name, both for bindings and through a
 * direct helper. Types with no entry of their own fall back to the short "not applicable" text.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.GarneRio.Post;

namespace SolsaVel.Core.Converters
{
    public class FloorPlanFeatureTypeToTitleConverter : MvxValueConverter<FloorPlanFeatureType, string>
    {
        /// <summary>
        /// Lets code call the converter outside a binding: it uses the current culture and passes
        /// no parameter, since the mapping reads neither.
        /// </summary>
        public string Convert(FloorPlanFeatureType type) => Convert(type, typeof(string), null, CultureInfo.CurrentCulture);

        protected override string Convert(FloorPlanFeatureType value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The discard arm keeps any unlisted or newer enum value from throwing and returns the
            // short "not applicable" text instead.
            return value switch
            {
                FloorPlanFeatureType.Door_Single => Strings.Localisation.Icon_Door_Single,
                FloorPlanFeatureType.Door_Double => Strings.Localisation.Icon_Door_Double,
                FloorPlanFeatureType.Door_TwoThird => Strings.Localisation.Icon_Door_Two_Third,
                FloorPlanFeatureType.Door_French => Strings.Localisation.Icon_Door_French,
                FloorPlanFeatureType.Door_Patio => Strings.Localisation.Icon_Door_Patio,
                FloorPlanFeatureType.Door_Bifold => Strings.Localisation.Icon_Door_Bifold,
                FloorPlanFeatureType.Door_Open => Strings.Localisation.Icon_Door_Open,
                FloorPlanFeatureType.Window_DoubleOpening => Strings.Localisation.Icon_Window_Double_Opening,
                FloorPlanFeatureType.Wall_Default => Strings.Localisation.Icon_Wall_Default,
                FloorPlanFeatureType.Stairs_Default => Strings.Localisation.Icon_Stairs_Default,
                _ => Strings.Localisation.Common_Not_Applicable_Short,
            };
        }
    }
}
