/*
 * Converts an int to a TimeSpan and back, in the unit named by the binding parameter. A null or
 * unrecognised parameter is treated as days.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class IntToTimeSpanConverter : BaseValueConverter<IntToTimeSpanConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameters are compared case-sensitively, so "Days" falls through to the default,
            // which is also days.
            if ((string)parameter == "days") { return new TimeSpan((int)value, 0, 0, 0); }
            // The TimeSpan constructor normalises overflow, so 30 hours becomes one day and six
            // hours.
            if ((string)parameter == "hours") { return new TimeSpan(0, (int)value, 0, 0); }
            if ((string)parameter == "minutes") { return new TimeSpan(0, 0, (int)value, 0); }
            if ((string)parameter == "seconds") { return new TimeSpan(0, 0, 0, (int)value); }
            return new TimeSpan((int)value, 0, 0, 0);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The whole span is returned in that unit: 30 with "hours" converts back to 30.
            if ((string)parameter == "days") { return ((TimeSpan)value).Days; }
            if ((string)parameter == "hours") { return (int)((TimeSpan)value).TotalHours; }
            if ((string)parameter == "minutes") { return (int)((TimeSpan)value).TotalMinutes; }
            if ((string)parameter == "seconds") {return (int)((TimeSpan)value).TotalSeconds; }
            // Days drops any partial day, so in the default days mode 36 hours converts back as 1.
            return ((TimeSpan)value).Days;
        }
    }
}
