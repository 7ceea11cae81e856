/*
 * Hosts a product label page. The constructor gives two grids, one for top sellers and one for
 * long runners, and the docking control to the view model. On load, the page starts a background
 * refresh when a connection is selected and restores the saved docking layout. On unload, only the
 * docking layout is saved.
 */
using QualeBex.Core;
using Microsoft.Web.WebView2.Wpf;
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für ProductLabelManagerPage.xaml
    /// </summary>
    public partial class ProductLabelManagerPage : BasePage<QualeBex.Core.ProductLabelManagerViewModel>
    {
        public ProductLabelManagerPage()
        {
            this.InitializeComponent();

            // These grids are assigned right after InitializeComponent creates them, so the view
            // model can fill them when Update runs.
            ViewModel.TopsellerGridView = TopsellerGridView;
            ViewModel.LongrunnerGridView = LongrunnerGridView;
            ViewModel.MyRadDocking = MyRadDocking;

            Loaded += ProductLabelManagerPage_Loaded;
            Unloaded += ProductLabelManagerPage_Unloaded;
        }

        private void ProductLabelManagerPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveDocking();
        }

        private void ProductLabelManagerPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedSQLConnection != null)
            {
                // The refresh is started on a thread-pool thread without awaiting, so the handler
                // returns before the grids are filled.
                Task.Run(async () => { await ViewModel.Update(); });
            }

            // A missing DockingSetting, or one with Key 0, leaves the default layout from the XAML
            // in place.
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
    }
}
