/*
 * Returns the parameter text while the bound Variants value is below the named variant, and an
 * empty string once that variant is reached; it returns text exactly where
 * VariantToBooleanConverter returns false.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace QualeBex
{
    public class VariantToStringConverter : BaseValueConverter<VariantToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var checkvalue = (Variants)value;
            var testInt = (int)Enum.Parse(typeof(Variants), (string)parameter);
            if((int)checkvalue < testInt)
            {
                // The parameter is returned exactly as given, so a numeric parameter such as "2"
                // is shown as "2", not as a member name.
                return parameter;
            }
            else
            {
                return "";
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
