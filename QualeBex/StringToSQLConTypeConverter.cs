using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Markup;

namespace QualeBex
{
    public class StringToSQLConTypeConverter : BaseValueConverter<StringToSQLConTypeConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or unknown string displays as JTL. ConvertBack writes back the enum member's
            // name, so any value written back is a valid name.
            if (Enum.TryParse((string)value,out SQLCONTYPES result))
            {

                return result;
            }
            else
            {
                return SQLCONTYPES.JTL;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((SQLCONTYPES)value).ToString();
        }
    }
}
