/*
 * Returns true when the bound Variants value is at or above the variant named in the parameter,
 * comparing their underlying integers.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace QualeBex
{
    public class VariantToBooleanConverter : BaseValueConverter<VariantToBooleanConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var checkvalue = (Variants)value;
            // The parameter must be a Variants member name or a number; Enum.Parse throws on null
            // or on unknown text, and the comparison is case-sensitive.
            var testInt = (int)Enum.Parse(typeof(Variants), (string)parameter);
            if ((int)checkvalue >= testInt)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
