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
            // The parameter names the unit. An unknown or null parameter falls back to days.
            if ((string)parameter == "days") { return new TimeSpan((int)value, 0, 0, 0); }
            if ((string)parameter == "hours") { return new TimeSpan(0, (int)value, 0, 0); }
            if ((string)parameter == "minutes") { return new TimeSpan(0, 0, (int)value, 0); }
            if ((string)parameter == "seconds") { return new TimeSpan(0, 0, 0, (int)value); }
            return new TimeSpan((int)value, 0, 0, 0);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only that component is returned, not the total. For example, 30 with "hours"
            // converts to 1 day 6 hours, which converts back to 6.
            if ((string)parameter == "days") { return ((TimeSpan)value).Days; }
            if ((string)parameter == "hours") { return ((TimeSpan)value).Hours; }
            if ((string)parameter == "minutes") { return ((TimeSpan)value).Minutes; }
            if ((string)parameter == "seconds") {return ((TimeSpan)value).Seconds; }
            return ((TimeSpan)value).Days;
        }
    }
}
