/*
 * Code-behind for the potential analysis page. It hands its grids, chart and docking control to
 * the page's view model, which fills and manages them. On load it starts a data update when a SQL
 * connection is selected and restores a saved docking layout. On unload it saves the layout. When
 * cells are exported, TextBlock cell values are replaced with their text.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using QualeBex.Core;

namespace QualeBex
{
    /// <summary>
    /// Interaction logic for PotentialAnalysisPage.xaml
    /// </summary>
    public partial class PotentialAnalysisPage : BasePage<PotentialAnalysisViewModel>
    {

        public PotentialAnalysisPage()
        {
            InitializeComponent();

            // The view model keeps direct references to these controls, so they must be assigned
            // after InitializeComponent has created them.
            ViewModel.MyResultGridView = this.ResultGridView;

            ViewModel.MySalesPerDayGridView = this.SalesPerDayGridView;
            ViewModel.MySalesPerMonthGridView = this.SalesPerMonthGridView;
            ViewModel.MyProductHistoryGridView = this.ProductHistoryGridView;
            ViewModel.SalesChart = this.SalesChart;
            ViewModel.MyRadDocking = this.MyRadDocking;

            this.Loaded += PotentialAnalysisPage_Loaded;
            this.Unloaded += PotentialAnalysisPage_Unloaded;
        }

        private void PotentialAnalysisPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saving on unload keeps the current docking layout so that LoadDocking can restore it
            // the next time the page loads.
            ViewModel.SaveDocking();
        }

        private void PotentialAnalysisPage_Loaded(object sender, RoutedEventArgs e)
        {

            if (ViewModel.SelectedSQLConnection != null)
            {
                // Update runs on a thread-pool task that is not awaited. Loaded returns at once
                // and does not wait for the data or observe any exception from it.
                Task.Run(async () =>
                {
                    await ViewModel.Update();
                });
            }

            // A DockingSetting whose Key is 0 counts as having no saved layout, so nothing is
            // loaded for it.
            if (ViewModel.DockingSetting != null && ViewModel.DockingSetting.Key != 0)
            {
                ViewModel.LoadDocking();
            }
        }

        private void ResultGridView_ElementExporting(object sender, Telerik.Windows.Controls.GridViewElementExportingEventArgs e)
        {
            // Cells rendered as TextBlock elements are exported as their Text, so the export holds
            // the string rather than the element object.
            if (e.Value != null && e.Value.GetType() == typeof(TextBlock))
            {
                e.Value = (e.Value as TextBlock).Text;
            }
        }        

        private void ResultGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
        }

        private void ResultGridView_SelectionChanged_1(object sender, SelectionChangeEventArgs e)
        {
        }
    }
}
