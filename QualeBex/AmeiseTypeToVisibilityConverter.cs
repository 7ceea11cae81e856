/*
 * Maps an AmeiseTemplateType to a WPF Visibility. Import content is visible by default, and export
 * content is visible when the binding parameter is "invert".
 */
using QualeBex.Core;
using System;
using System.Globalization;
using System.Windows;

namespace QualeBex
{
    public class AmeiseTypeToVisibilityConverter : BaseValueConverter<AmeiseTypeToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is cast to string, so a parameter that is not a string throws. A null
            // parameter takes the non-inverted branch.
            if ((string)parameter == "invert")
            {
                switch ((AmeiseTemplateType)value)
                {
                    case AmeiseTemplateType.Export: { return Visibility.Visible; };
                    case AmeiseTemplateType.Import: { return Visibility.Collapsed; };
                    // In both branches, any value other than Export or Import is treated like
                    // Import: collapsed when inverted, visible otherwise.
                    default: { return Visibility.Collapsed; };
                }
            }
            switch ((AmeiseTemplateType)value)
            {
                case AmeiseTemplateType.Export: { return Visibility.Collapsed; };
                case AmeiseTemplateType.Import: { return Visibility.Visible; };
                default: { return Visibility.Visible; };
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
