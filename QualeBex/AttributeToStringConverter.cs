/*
 * Formats a JTLAttribute as "Name: value" text, choosing which typed field of its Value to print
 * from the attribute's field type.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class AttributeToStringConverter : BaseValueConverter<AttributeToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the field matching Value.Type is read, so an Int attribute named Weight with
            // IntValue 5 gives "Weight: 5". Int and Decimal call ToString without the culture
            // argument, so separators follow the current thread culture.
            switch (((JTLAttribute)value).Value.Type)
            {
                case AttributeFieldType.Int:
                    {
                        return ((JTLAttribute)value).Name + ": " + ((JTLAttribute)value).Value.IntValue.ToString();
                    }
                case AttributeFieldType.Decimal:
                    {
                        return ((JTLAttribute)value).Name + ": " + ((JTLAttribute)value).Value.DecimalValue.ToString();
                    }
                case AttributeFieldType.String:
                    {
                        return ((JTLAttribute)value).Name + ": " + ((JTLAttribute)value).Value.VarcharValue;
                    }
                case AttributeFieldType.DateTime:
                    {
                        // Dates print as day.month.year with a four-digit year, and any time of
                        // day is dropped.
                        return ((JTLAttribute)value).Name + ": " + ((JTLAttribute)value).Value.DateTimeValue.ToString("dd.MM.yyyy");
                    }
                // An unrecognised field type shows an empty string, which drops the name as well.
                default: { return ""; };
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
