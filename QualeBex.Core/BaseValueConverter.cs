/*
 * Provides WPF value converters that are also XAML markup extensions, so a binding can name a
 * converter inline instead of declaring a resource. BaseValueConverter<T> keeps one shared
 * instance for each concrete type and returns it from ProvideValue. The two subclasses supply the
 * conversions: bool to a 0/1 int, and an int count to a TimeSpan in a unit chosen by the converter
 * parameter.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace QualeBex.Core
{
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        /// <summary>
        /// Static field in a generic class, so each T has its own instance. It is created the first
        /// time ProvideValue runs and reused by every later XAML use.
        /// </summary>
        private static T _converter = null;

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }
    }

    public class IntToBooleanConverter : BaseValueConverter<IntToBooleanConverter>
    {
        /// <summary>
        /// Casts value to bool, so a null or non-bool input throws. True gives 1 and false gives 0.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if((bool)value)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only 1 maps to true; 0, 2 or any other int gives false. A non-int value throws on the
        /// cast.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if((int)value == 1)
            {
                return true;
            }
            return false;
        }
    }

    public class IntToTimeSpanConverter : BaseValueConverter<IntToTimeSpanConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter picks the unit for the int: 3 with "hours" gives 03:00:00. A null or
            // unknown parameter falls through to default and counts days.
            switch ((string)parameter)
            {
                case "days":
                    return new TimeSpan((int)value, 0, 0, 0);
                case "hours":
                    return new TimeSpan(0, (int)value, 0, 0);
                case "minutes":
                    return new TimeSpan(0, 0, (int)value, 0);
                case "seconds":
                    return new TimeSpan(0, 0, 0, (int)value);
                default:
                    return new TimeSpan((int)value, 0, 0, 0);
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the whole span in that unit: 01:30:00 with "minutes" gives 90.
            switch ((string)parameter)
            {
                case "days":
                    // Days is only the whole-day part, so 1.12:00:00 gives 1. The other units cast
                    // Total* values, which also truncate: 90.5 minutes gives 90.
                    return ((TimeSpan)value).Days;
                case "hours":
                    return (int)((TimeSpan)value).TotalHours;
                case "minutes":
                    return (int)((TimeSpan)value).TotalMinutes;
                case "seconds":
                    return (int)((TimeSpan)value).TotalSeconds;
                default:
                    return ((TimeSpan)value).Days;
            }
        }
    }
}
