/*
 * Shows content only for an active ECCoreFunction. A null or inactive function gives Collapsed,
 * which removes the element from layout rather than only hiding it.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows;

namespace QualeBex
{
    public class FunctionToVisibilityConverter : BaseValueConverter<FunctionToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || ((ECCoreFunction)value).Active == false) { return Visibility.Collapsed; } else { return Visibility.Visible; }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
