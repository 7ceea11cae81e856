/*
 * Renders an AttributeValue as plain text by reading the one typed field that matches its Type.
 * The output is the same as AttributeToStringConverter's, without the name prefix.
 */
using QualeBex.Core;
using System;
using System.Globalization;

namespace QualeBex
{
    public class FieldTypeSelectValueConverter : BaseValueConverter<FieldTypeSelectValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A Decimal with DecimalValue 2.5 gives "2.5" or "2,5" depending on the current thread
            // culture, because ToString is called without the culture argument.
            switch (((AttributeValue)value).Type)
            {
                case AttributeFieldType.Int:
                    {
                        return ((AttributeValue)value).IntValue.ToString();
                    }
                case AttributeFieldType.Decimal:
                    {
                        return ((AttributeValue)value).DecimalValue.ToString();
                    }
                case AttributeFieldType.String:
                    {
                        return ((AttributeValue)value).VarcharValue;
                    }
                case AttributeFieldType.DateTime:
                    {
                        // Dates use the dd.MM.yyyy pattern, so the third of March shows as
                        // "03.03." followed by the four-digit year. The time part is dropped.
                        return ((AttributeValue)value).DateTimeValue.ToString("dd.MM.yyyy");
                    }
                // Unknown field types yield an empty string.
                default: { return ""; };
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
