/*
 * Turns a connection type name into an Array holding every member of the matching version enum,
 * for example as the item source of a version list.
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class SQLConTypeStringToVersionsConverter : BaseValueConverter<SQLConTypeStringToVersionsConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. A number that
            // names no SQLCONTYPES member still parses and lands in the default case.
            if (Enum.TryParse((string)value, out SQLCONTYPES result))
            {
                switch (result)
                {
                    case SQLCONTYPES.JTL: { return Enum.GetValues(typeof(JTLVERSION)); }
                    case SQLCONTYPES.Custom: { return Enum.GetValues(typeof(CUSTOMVERSION)); }
                    case SQLCONTYPES.eConnect: { return Enum.GetValues(typeof(ECONNECTDBVERSION)); }
                    default: { return Enum.GetValues(typeof(JTLVERSION)); }
                }
            }
            else
            {
                // A null or unparsable name falls back to the JTL versions, the same as the
                // default case.
                return Enum.GetValues(typeof(JTLVERSION));
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
