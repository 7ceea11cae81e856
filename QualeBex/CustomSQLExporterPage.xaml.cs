/*
 * Hosts a SQL editor page. The constructor gives the result grid and docking control to the view
 * model, turns on SQL syntax tagging in the editor, and hooks the load and unload handlers. On
 * load, the page starts a background refresh when a connection is selected and restores any saved
 * docking layout. It then passes the settings panels to the view model and refreshes the view. On
 * unload, the view model saves the layout and checks the query file.
 */
using TORMELIN.Core;
using QualeBex.Core;
using Google.Cloud.Firestore;
using Microsoft.Web.WebView2.Wpf;
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für CustomSQLExporterPage.xaml
    /// </summary>
    public partial class CustomSQLExporterPage : BasePage<QualeBex.Core.CustomSQLExporterViewModel>
    {
        public CustomSQLExporterPage()
        {
            InitializeComponent();

            // The view model reads and drives these controls directly, so they must be assigned
            // before any view model call that uses them.
            ViewModel.MyResultGridView = ResultGridView;
            ViewModel.MyRadDocking = MyRadDocking;

            Telerik.Windows.Controls.SyntaxEditor.Taggers.SqlTagger sqlTagger =
    new Telerik.Windows.Controls.SyntaxEditor.Taggers.SqlTagger(this.syntaxEditor);
            // Registering the tagger gives the editor SQL keyword highlighting; without this step
            // the editor shows plain text.
            this.syntaxEditor.TaggersRegistry.RegisterTagger(sqlTagger);


            Loaded += CustomSQLExporterPage_Loaded;
            Unloaded += CustomSQLExporterPage_Unloaded;
        }

        /// <summary>
        /// On leaving, this page saves its docking layout and checks for an unsaved query file.
        /// </summary>
        private void CustomSQLExporterPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveDocking();
            ViewModel.CheckUnsavedFile();
        }

        private void CustomSQLExporterPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel.SelectedSQLConnection != null)
            {
                // Update runs on a thread-pool thread and is not awaited, so the handler goes on
                // at once and the layout steps below can run before the refresh ends.
                Task.Run(async () => { await ViewModel.Update(); });
            }

            // A DockingSetting whose Key is 0 is skipped just like a missing one, so LoadDocking
            // only runs for a stored entry.
            if (ViewModel.DockingSetting != null && ViewModel.DockingSetting.Key != 0)
            {
                ViewModel.LoadDocking();
            }

            // The panels are set before UpdateView so that the call finds them assigned.
            ViewModel.SettingsGrid = SettingsGrid;
            ViewModel.SettingsStack = SettingsStack;
            ViewModel.UpdateView();
        }

        /// <summary>
        /// During export, a cell value whose exact type is TextBlock (GetType is compared, so
        /// subclasses are left alone) is replaced by its Text, so the file holds the string and not
        /// the control.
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
