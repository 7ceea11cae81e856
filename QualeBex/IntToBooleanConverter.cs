/*
 * Converts in both directions between an int flag and a bool. Only exactly 1 reads as true, so 2
 * or -1 read as false, and writing back gives 1 or 0.
 */
using QualeBex.Core;
using System;
using System.Globalization;

namespace QualeBex
{
    public class IntToBooleanConverter : BaseValueConverter<IntToBooleanConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((int)value == 1) { return true;  } else { return false; };
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((bool)value == true ) { return 1;  } else { return 0; };
        }
    }
}
