// The head's converters through the Android stand-in: a warning's level picks its background, a tag's selection its colours.
using System.Globalization;
using Android.Graphics;
using BravaFen;
using MvvmCross.Converters;
using SolsaVel.Droid.Converters;
using Xunit;

namespace SolsaVel.Droid.Tests
{
    public class ConverterTests
    {
        static object Convert(IMvxValueConverter converter, object value) => converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

        [Fact]
        public void WarningLevelAndTagSelectionPickTheirLook()
        {
            var background = new BravodexWarningToGradientDrawableConverter();
            Assert.Null(Convert(background, null));
            Assert.Null(Convert(background, new BravodexWarning { Level = BravodexWarning.WarningLevel.None }));
            Assert.NotNull(Convert(background, new BravodexWarning { Level = BravodexWarning.WarningLevel.Error }));
            Assert.Equal(Color.Transparent, Convert(new BravodexWarningToColorConverter(), null));

            Assert.Equal(Color.Black, Convert(new TagSelectedTextColorConverter(), false));
            Assert.Equal(Color.White, Convert(new TagSelectedTextColorConverter(), true));
            Assert.Equal(Color.Transparent, Convert(new TagSelectedBackgroundColorConverter(), false));
        }
    }
}
