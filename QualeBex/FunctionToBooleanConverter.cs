/*
 * Reports whether an ECCoreFunction is active. A null function gives false instead of throwing on
 * the cast.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows;

namespace QualeBex
{
    public class FunctionToBooleanConverter : BaseValueConverter<FunctionToBooleanConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || ((ECCoreFunction)value).Active == false) { return false; } else { return true; }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
