/*
 * Formats a JTLCharacteristic as its name, a colon and a space, then the Value property of its
 * Value; the conversion is one-way, since ConvertBack throws.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class CharacteristicToStringConverter : BaseValueConverter<CharacteristicToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((JTLCharacteristic)value).Name + ": " + ((JTLCharacteristic)value).Value.Value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
