/*
 * Hosts a product statistics page. The constructor gives the view model the result grid, three
 * group combo boxes, a history chart, two doughnut charts and the docking control, so the view
 * model can fill and read them itself. On load, the page starts a background refresh when a
 * connection is selected and restores the saved docking layout. On unload, the layout is saved.
 * When the grid is exported, TextBlock cells are written as their text.
 */
using QualeBex.Core;
using Google.Cloud.Firestore;
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für ProductStatisticsPage.xaml
    /// </summary>
    public partial class ProductStatisticsPage : BasePage<QualeBex.Core.ProductStatisticsViewModel>
    {
        public ProductStatisticsPage()
        {
            this.InitializeComponent();

            // Every control the view model touches is assigned here, before the Loaded handler can
            // start Update, so the refresh finds them set.
            ViewModel.MyResultGridView = ResultGridView;
            ViewModel.VarGroup1ComboBox = VarGroup1ComboBox;
            ViewModel.VarGroup2ComboBox = VarGroup2ComboBox;
            ViewModel.VarGroup3ComboBox = VarGroup3ComboBox;
            ViewModel.ProductHistoryChart = productHistoryChart;
            ViewModel.QtyClassDoughnut = QtyClassDoughnut;
            ViewModel.RevenueClassDoughnut = RevenueClassDoughnut;

            ViewModel.MyRadDocking = MyRadDocking;

            Loaded += ProductStatisticsPage_Loaded;
            Unloaded += ProductStatisticsPage_Unloaded;
        }

        private void ProductStatisticsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveDocking();
        }

        private void ProductStatisticsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedSQLConnection != null)
            {
                // Update runs on a thread-pool thread and is not awaited, so the load handler does
                // not block while data is fetched.
                Task.Run(async () => { await ViewModel.Update(); });
            }

            // Docking is restored only for a stored setting whose Key is not 0.
            if (ViewModel.DockingSetting != null && ViewModel.DockingSetting.Key != 0)
            {
                ViewModel.LoadDocking();
            }
        }

        /// <summary>
        /// An exported cell that is exactly a TextBlock is replaced by its Text, so the file gets
        /// the value instead of the control object.
        /// </summary>
        private void ResultGridView_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            if (e.Value != null && e.Value.GetType() == typeof(TextBlock))
            {
                e.Value = (e.Value as TextBlock).Text;
            }
        }
    }
}
