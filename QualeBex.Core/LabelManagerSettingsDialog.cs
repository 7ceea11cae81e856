using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    /// <summary>
    /// Settings dialog of the product label manager; its DataContext is a
    /// LabelManagerSettingsDialogViewModel.
    /// </summary>
    public partial class LabelManagerSettingsDialog : RadWindow
    {
        public LabelManagerSettingsDialog()
        {
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
