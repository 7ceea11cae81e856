/*
 * Turns an ApplicationPage enum value into a newly created page object, so a bound content host
 * shows the page that matches the current value.
 */
using QualeBex.Core;
using System;
using System.Diagnostics;
using System.Globalization;

namespace QualeBex
{
    public class ApplicationPageValueConverter : BaseValueConverter<ApplicationPageValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each conversion creates a new page instance and nothing is cached, so a page's state
            // lasts only as long as the host keeps the returned object. Enum names and page
            // classes differ in places: LabelStatisticsPage yields LabelManagerPage, and
            // ProductLabelsPage yields ProductLabelManagerPage.
            switch ((ApplicationPage)value)
            {
                case ApplicationPage.Dashboard: { return new DashboardPage(); }
                case ApplicationPage.MainSettings: { return new MainSettingsPage(); }
                case ApplicationPage.SQLSettings: { return new SQLSettingsPage(); }
                case ApplicationPage.AmeiseSettings: { return new AmeiseSettingsPage(); }
                case ApplicationPage.PotentialAnalysis: { return new PotentialAnalysisPage(); }
                case ApplicationPage.Statistics: { return new StatisticsPage(); }
                case ApplicationPage.LabelStatisticsPage: { return new LabelManagerPage(); }
                case ApplicationPage.ProductStatisticsPage: { return new ProductStatisticsPage(); }
                case ApplicationPage.RevenueStatisticsPage: { return new RevenueStatisticsPage(); }
                case ApplicationPage.CustomerStatisticsPage: { return new CustomerStatisticsPage(); }
                case ApplicationPage.ProductLabelsPage: { return new ProductLabelManagerPage(); }
                case ApplicationPage.CustomSQLExporter: { return new CustomSQLExporterPage(); }
                case ApplicationPage.Functions: { return new FunctionSettingsPage(); }
                case ApplicationPage.Logs: { return new LogsPage(); }

                // A value with no case calls Debugger.Break and returns null, which leaves the
                // host empty. Each new ApplicationPage member needs its own case here.
                default: { Debugger.Break(); return null; }
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
