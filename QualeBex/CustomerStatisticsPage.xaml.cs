/*
 * Hosts a statistics page. It gives its result grid and docking control to the view model and ties
 * layout storage to the page lifecycle. Loading starts a background refresh when a connection is
 * selected and restores the saved docking layout. Unloading saves both the docking layout and the
 * result grid layout, the latter under its own persistence key. When the grid is exported,
 * TextBlock cell values are written as plain text.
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
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Data;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für CustomerStatisticsPage.xaml
    /// </summary>
    public partial class CustomerStatisticsPage : BasePage<QualeBex.Core.CustomerStatisticsViewModel>
    {
        public CustomerStatisticsPage()
        {
            this.InitializeComponent();

            // The view model works on these controls directly, so they are handed over right after
            // InitializeComponent has created them.
            ViewModel.MyResultGridView = ResultGridView;
            ViewModel.MyRadDocking = MyRadDocking;

            Loaded += CustomerStatisticsPage_Loaded;
            Unloaded += CustomerStatisticsPage_Unloaded;
        }

        /// <summary>
        /// Saves the pane and result grid layouts every time the page is unloaded, so they can be
        /// restored on the next load.
        /// </summary>
        private void CustomerStatisticsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveDocking();
            // The grid layout is stored under the CustomerStatisticsResultGridView key; the load
            // handler below restores only the docking layout, not this one.
            ViewModel.SaveGridLayout(ResultGridView, PERSISTENCELOCATIONS.CustomerStatisticsResultGridView);
        }

        private void CustomerStatisticsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedSQLConnection != null)
            {
                // The refresh runs on a thread-pool thread and is not awaited, so docking is
                // restored without waiting for it to finish.
                Task.Run(async () => { await ViewModel.Update(); });
            }

            // A DockingSetting with Key 0 counts as having no stored layout, so LoadDocking is
            // skipped.
            if (ViewModel.DockingSetting != null && ViewModel.DockingSetting.Key != 0)
            {
                ViewModel.LoadDocking();
            }
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {


            var uri = new Uri("C:\\Users\\DevUser\\Desktop\\git\\tormelin-e-connect-2.0\\QualeBex\\Views\\Pages\\Tools\\StatisticPage\\europe.shp", UriKind.Absolute);
            var uri2 = new Uri("C:\\Users\\DevUser\\Desktop\\git\\tormelin-e-connect-2.0\\QualeBex\\Views\\Pages\\Tools\\StatisticPage\\europe.dbf", UriKind.Absolute);
        }

        private void XShapeReader_ReadCompleted(object sender, ReadShapesCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Only values whose exact type is TextBlock are swapped for their Text; all other values
        /// are exported unchanged.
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
