/*
 * Resolves an object from IoC by the name given as the binding parameter; only
 * "ApplicationViewModel" is handled.
 */
using QualeBex.Core;
using System;
using System.Diagnostics;
using System.Globalization;

namespace QualeBex
{
    public class IoCConverter : BaseValueConverter<IoCConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)parameter == "ApplicationViewModel")
            {
                return IoC.Get<ApplicationViewModel>();
            }

            // Any other parameter, including null, calls Debugger.Break and binds null.
            Debugger.Break();
            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
