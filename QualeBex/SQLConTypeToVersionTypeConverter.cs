using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class SQLConTypeToVersionTypeConverter : BaseValueConverter<SQLConTypeToVersionTypeConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same mapping as SQLConTypeStringToVersionsConverter, but from the enum itself. The
            // returned arrays contain every member. Undefined values fall back to
            // the JTLVERSION list.
            switch ((SQLCONTYPES)value)
            {
                case SQLCONTYPES.JTL: { return Enum.GetValues(typeof(JTLVERSION)); }
                case SQLCONTYPES.eConnect: { return Enum.GetValues(typeof(ECONNECTDBVERSION)); }
                case SQLCONTYPES.Custom: { return Enum.GetValues(typeof(CUSTOMVERSION)); }
                default: { return Enum.GetValues(typeof(JTLVERSION)); }
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
