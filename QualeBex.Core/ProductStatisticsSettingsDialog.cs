/*
 * Telerik RadWindow dialog that is owned by the application's main window, assigned before its
 * XAML content loads.
 */
using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    public partial class ProductStatisticsSettingsDialog : RadWindow
    {
        public ProductStatisticsSettingsDialog()
        {
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
