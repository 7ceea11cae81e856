/*
 * Hosts a revenue statistics page. The constructor hands the docking control, a revenue grid, a
 * sales grid, two charts and five doughnut charts to the view model, which fills them itself. On
 * load, the page starts a background refresh when a connection is selected and restores the saved
 * docking layout. On unload, only the docking layout is saved. Each grid has its own export
 * handler, and both turn TextBlock cell values into plain text.
 */
using QualeBex.Core;
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für RevenueStatisticsPage.xaml
    /// </summary>
    public partial class RevenueStatisticsPage : BasePage<QualeBex.Core.RevenueStatisticsViewModel>
    {
        /// <summary>
        /// Both grids, the charts, the doughnuts and the docking control are given to the view
        /// model. Both grids are exported through their own handlers below.
        /// </summary>
        public RevenueStatisticsPage()
        {
            this.InitializeComponent();

            // The view model holds direct references to these controls, so this assignment must
            // follow InitializeComponent and come before Update runs on load.
            ViewModel.MyRadDocking = MyRadDocking;
            ViewModel.MyRevGridView = RevGridView;
            ViewModel.MySalesGridView = SalesGridView;
            ViewModel.SalesChart = SalesChart;
            ViewModel.RevenueChart = RevenueChart;
            ViewModel.ProductGroupDoughnut = ProductGroupDoughnut;
            ViewModel.ManufacturerDoughnut = ManufacturerDoughnut;
            ViewModel.ShopDoughnut = ShopDoughnut;
            ViewModel.PlatformDoughnut = PlatformDoughnut;
            ViewModel.CompanyDoughnut = CompanyDoughnut;

            Loaded += RevenueStatisticsPage_Loaded;
            Unloaded += RevenueStatisticsPage_Unloaded;
        }

        private void RevenueStatisticsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveDocking();
        }

        private void RevenueStatisticsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedSQLConnection != null)
            {
                // The refresh is started on a thread-pool thread and is not awaited, so docking is
                // restored while data may still be loading.
                Task.Run(async () => { await ViewModel.Update(); });
            }

            // A DockingSetting with Key 0 is treated like no setting, and the XAML layout stays as
            // it is.
            if (ViewModel.DockingSetting != null && ViewModel.DockingSetting.Key != 0)
            {
                ViewModel.LoadDocking();
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// For the revenue grid, a value whose exact type is TextBlock is replaced by its Text
        /// during export; all other values pass through unchanged.
        /// </summary>
        private void RevGridView_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            if (e.Value != null && e.Value.GetType() == typeof(TextBlock))
            {
                e.Value = (e.Value as TextBlock).Text;
            }
        }

        /// <summary>
        /// The sales grid uses the same rule: only an exact TextBlock value is swapped for its Text
        /// during export.
        /// </summary>
        private void SalesGridView_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            if (e.Value != null && e.Value.GetType() == typeof(TextBlock))
            {
                e.Value = (e.Value as TextBlock).Text;
            }
        }
    }
}
