/*
 * Calls each Current value converter's Convert directly and checks the outputs: colours for
 * locations and statuses, image file names from names, booleans as text, opacity or font size, and
 * readings split into parts or formatted as text.
 */
using System.Globalization;
using Current.ValueConverters;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Passes a null parameter and target type object with the invariant culture, so only the
        /// value mapping is tested and the number formats do not depend on the machine.
        /// </summary>
        private static object Convert(IValueConverter converter, object value)
        {
            return converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void LocationsAndStatusesGetTheirColours()
        {
            // The text and background converters mirror each other: Lake Chelan gets blue text on
            // white, and Columbia River gets white text on blue. Null text falls back to black.
            Assert.Equal(Color.FromHex("#0279b0"), Convert(new ValueToTextColorConverter(), "Lake Chelan"));
            Assert.Equal(Color.White, Convert(new ValueToTextColorConverter(), "Columbia River"));
            Assert.NotEqual(Convert(new ValueToTextColorConverter(), "OPEN"), Convert(new ValueToTextColorConverter(), "CLOSED"));
            Assert.Equal(Color.Black, Convert(new ValueToTextColorConverter(), null));
            Assert.Equal(Color.White, Convert(new ValueToBackgroundColor(), "Lake Chelan"));
            Assert.Equal(Color.FromHex("#0279b0"), Convert(new ValueToBackgroundColor(), "Columbia River"));
        }

        [Fact]
        public void NamesBecomeImageFileNames()
        {
            // A name becomes lower case with its spaces removed, plus ".png", and null stays null.
            Assert.Equal("rockyreachdam.png", Convert(new BoatLaunchToImageConverter(), "Rocky Reach Dam"));
            Assert.Null(Convert(new BoatLaunchToImageConverter(), null));
        }

        [Fact]
        public void BooleansBecomeAsterisksOpacitiesAndFontSizes()
        {
            Assert.Equal("*", Convert(new BoolToAsteriskConverter(), true));
            Assert.Equal("", Convert(new BoolToAsteriskConverter(), false));
            Assert.Equal(false, Convert(new BooleanNegationConverter(), true));
            Assert.Equal(1d, Convert(new BooleanToOpacityConverter(), true));
            Assert.Equal(0d, Convert(new BooleanToOpacityConverter(), false));
            Assert.True((double)Convert(new BooleanToReadingFontSizeConverter(), true) < (double)Convert(new BooleanToReadingFontSizeConverter(), false));
        }

        [Fact]
        public void ReadingsSplitAndBecomeText()
        {
            // 1,093.4 splits into 1,093 and about 0.4. The fraction is compared to 6 places
            // because binary doubles do not give 0.4 exactly.
            Assert.Equal(0.4, (double)Convert(new FractionalPartConverter(), 1093.4), 6);
            Assert.Equal(1093d, Convert(new WholeNumberPartConverter(), 1093.4));
            // 1,093.37 is shown to one decimal place with a thousands separator.
            Assert.Equal("1,093.4", Convert(new ReadingValueToTextConverter(), 1093.37));
        }
    }
}
