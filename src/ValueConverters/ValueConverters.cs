/*
 * Binding converters that turn view-model values into what the views show: colours and an image
 * file name from place names, text, opacity and font size from flags, and a numeric reading split
 * into parts or written as text. Each converter is stateless and works on the bound value alone
 * (plus the culture, for reading text), ignoring parameter. Those whose ConvertBack throws
 * NotSupportedException only suit one-way bindings.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Current.ValueConverters
{
    /// <summary>
    /// Text colour of a boat launch's general location (as BoatLaunchPage's .LakeChelan and
    /// .ColumbiaRiver style classes) or of its OPEN or CLOSED status.
    /// </summary>
    public class ValueToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Spaces are stripped, so "Lake Chelan" and "LakeChelan" both match; a null or
            // non-string value gives null here and falls to the default black.
            switch ((value as string)?.Replace(" ", ""))
            {
                case "LakeChelan":
                    return Color.FromHex("#0279b0");
                case "ColumbiaRiver":
                    return Color.White;
                case "OPEN":
                    return Color.FromHex("#2E7D32");
                case "CLOSED":
                    return Color.FromHex("#C62828");
                default:
                    return Color.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Background colour of a boat launch's general location.
    /// </summary>
    public class ValueToBackgroundColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same space-stripped match; only a Columbia River location gets the coloured
            // background, and every other value, null included, gets white.
            switch ((value as string)?.Replace(" ", ""))
            {
                case "LakeChelan":
                    return Color.White;
                case "ColumbiaRiver":
                    return Color.FromHex("#0279b0");
                default:
                    return Color.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The image file of a name: "Rocky Reach Dam" gives "rockyreachdam.png".
    /// </summary>
    public class BoatLaunchToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Lower-cases, then keeps only letters and digits (non-ASCII letters included), so
            // spaces and punctuation vanish: "Dam No. 5" gives "damno5.png".
            return new string(value.ToString().ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray()) + ".png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolToAsteriskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives "*"; false, null or a non-bool value gives the empty string.
            return value is bool required && required ? "*" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only for the exact string "*"; anything else, null included, gives false.
            return "*".Equals(value);
        }
    }

    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires a bool in both directions: unboxing null throws NullReferenceException and
            // another type InvalidCastException.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    public class BooleanToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True is fully opaque (1) and false fully transparent (0); the value must be a bool,
            // as for negation.
            return (bool)value ? 1d : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any opacity above zero counts as true, so 0.3 converts back to true and only 0 or
            // less to false.
            return (double)value > 0;
        }
    }

    /// <summary>
    /// The reading's font size: smaller while a forecast range shows.
    /// </summary>
    public class BooleanToReadingFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True (a range showing) gives 30, false gives 60; the value must be a bool.
            return (bool)value ? 30d : 60d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 1,093.4 gives 0.4.
    /// </summary>
    public class FractionalPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number = System.Convert.ToDouble(value);
            // Truncate goes toward zero, so the fraction keeps the sign: -12.75 gives -0.75; the
            // subtraction can leave a tiny floating-point error in the last digits.
            return number - Math.Truncate(number);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 1,093.4 gives 1,093.
    /// </summary>
    public class WholeNumberPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Truncates toward zero: -12.75 gives -12, where Math.Floor would give -13.
            return Math.Truncate(System.Convert.ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A reading as the page writes it: 1093.37 gives "1,093.4".
    /// </summary>
    public class ReadingValueToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Groups thousands and keeps at most one decimal, rounding: 5.0 gives "5" and 0.04
            // gives "0"; separators follow the binding's culture, so a German culture writes
            // 1093.37 as "1.093,4".
            return System.Convert.ToDouble(value).ToString("#,##0.#", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses in the same culture with NumberStyles.Number, so grouping separators and a
            // sign are accepted; a null or non-numeric string throws.
            return double.Parse((string)value, NumberStyles.Number, culture);
        }
    }
}
