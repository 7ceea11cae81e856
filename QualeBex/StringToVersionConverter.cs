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
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] decides which version enum values[1] is parsed into. A null or unknown
            // type string falls back to JTLVERSION.v14xx.
            if(Enum.TryParse((string)values[0], out SQLCONTYPES result))
            {
                switch (result)
                {
                    case SQLCONTYPES.JTL: 
                        {
                            // A null or unknown version string gives the default version of that
                            // type's enum instead of an exception. A value that is not a
                            // string throws on the cast.
                            if (Enum.TryParse((string)values[1], out JTLVERSION version))
                            {
                                return version;
                            }
                            else
                            {
                                return JTLVERSION.v14xx;
                            }
                        }
                    case SQLCONTYPES.Custom:
                        {
                            if (Enum.TryParse((string)values[1], out CUSTOMVERSION version))
                            {
                                return version;
                            }
                            else
                            {
                                return CUSTOMVERSION.vXXX;
                            }
                        }
                    case SQLCONTYPES.eConnect:
                        {
                            if (Enum.TryParse((string)values[1], out ECONNECTDBVERSION version))
                            {
                                return version;
                            }
                            else
                            {
                                return ECONNECTDBVERSION.v100;
                            }
                        }
                    default: { return JTLVERSION.v14xx; };
                }
            }
            else
            {
                return JTLVERSION.v14xx;
            }

            
        }

        /// <summary>
        /// The runtime type of the selected enum decides the connection type. For example,
        /// "econnect" plus a version name converts to an ECONNECTDBVERSION value, which converts
        /// back to SQLCONTYPES.eConnect and the same name.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }
            Type type = value.GetType();
            Console.WriteLine(value);
            if (type == typeof(JTLVERSION))
            {
                return new object[] { SQLCONTYPES.JTL, ((JTLVERSION)value).ToString() };
            }
            if (type == typeof(CUSTOMVERSION))
            {
                return new object[] { SQLCONTYPES.Custom, ((CUSTOMVERSION)value).ToString() };
            }
            if (type == typeof(ECONNECTDBVERSION))
            {
                return new object[] { SQLCONTYPES.eConnect, ((ECONNECTDBVERSION)value).ToString() };
            }
            return null;
        }
    }
}
