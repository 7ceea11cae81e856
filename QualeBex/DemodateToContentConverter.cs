/*
 * Builds the demo button text for an ECCoreFunction from its DemoStartDate and Cost.
 */
using QualeBex.Core;
using System;
using System.Globalization;

namespace QualeBex
{
    public class DemodateToContentConverter : BaseValueConverter<DemodateToContentConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan test = DateTimeOffset.Now - ((ECCoreFunction)value).DemoStartDate;
            if (((ECCoreFunction)value).DemoStartDate != default)
            {
                // Only whole days count: after 14 days and 23 hours, Days is 14, so the demo still
                // shows as active. From 15 days on, only the cost in credits is shown.
                if(test.Days > 14)
                {
                    return ((ECCoreFunction)value).Cost.ToString() + " Credits";
                } else
                {
                    return $"Demo aktiv / {((ECCoreFunction)value).Cost} Credits";
                }
                
            }
            else
            {
                // A default DemoStartDate means no demo has been started yet.
                return "14 Tage Demo starten";
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
