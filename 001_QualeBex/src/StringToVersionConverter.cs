using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace QualeBex
{
    /// <summary>
    /// Combines the connection type string and the version string into one version enum value.
    /// ConvertBack splits a version value back into the type and the version name.
    /// </summary>
    public class StringToVersionConverter : BaseMultiValueConverter<StringToVersionConverter>
    {
        public override object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] decides which version enum values[1] is parsed into. A null or unknown
            // type string falls back to JTLVERSION.None.
            if(Enum.TryParse((string)value[0], out SQLCONTYPES result))
            {
                var sqlType = Enum.Parse(typeof(SQLCONTYPES), (string)value[0]);
                if (sqlType is SQLCONTYPES)
                {
                    switch ((SQLCONTYPES)sqlType)
                    {
                        case SQLCONTYPES.jtl: 
                            {
                                // A null or unknown version string gives the None member of that
                                // type's enum instead of an exception. A value that is not a
                                // string throws on the cast.
                                if (Enum.TryParse((string)value[1], out JTLVERSION result2))
                                {
                                    return Enum.Parse(typeof(JTLVERSION), (string)value[1]);
                                }
                                else
                                {
                                    return JTLVERSION.None;
                                }
                            }
                        case SQLCONTYPES.custom:
                            {
                                if (Enum.TryParse((string)value[1], out CUSTOMVERSION result2))
                                {
                                    return Enum.Parse(typeof(CUSTOMVERSION), (string)value[1]);
                                }
                                else
                                {
                                    return CUSTOMVERSION.None;
                                }
                            }
                        case SQLCONTYPES.econnect:
                            {
                                if (Enum.TryParse((string)value[1], out ECONNECTDBVERSION result2))
                                {
                                    return Enum.Parse(typeof(ECONNECTDBVERSION), (string)value[1]);
                                }
                                else
                                {
                                    return ECONNECTDBVERSION.None;
                                }
                            }
                        default: { return JTLVERSION.None; };
                    }
                }
                else
                {
                    return JTLVERSION.None;
                }
            }
            else
            {
                return JTLVERSION.None;
            }

            
        }

        /// <summary>
        /// The runtime type of the selected enum decides the connection type. For example,
        /// "econnect" plus a version name converts to an ECONNECTDBVERSION value, which converts
        /// back to SQLCONTYPES.econnect and the same name.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }
            Type type = value.GetType();
            Console.WriteLine(value);
            if (type == typeof(JTLVERSION))
            {
                return new object[] { SQLCONTYPES.jtl, ((JTLVERSION)value).ToString() };
            }
            if (type == typeof(CUSTOMVERSION))
            {
                return new object[] { SQLCONTYPES.custom, ((CUSTOMVERSION)value).ToString() };
            }
            if (type == typeof(ECONNECTDBVERSION))
            {
                return new object[] { SQLCONTYPES.econnect, ((ECONNECTDBVERSION)value).ToString() };
            }
            return null;
        }
    }
}
