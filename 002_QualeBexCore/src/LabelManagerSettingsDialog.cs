using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    /// <summary>
    /// Dialog of the label settings; its DataContext is a LabelManagerSettingsDialogViewModel.
    /// The owner is set to the main window so the dialog stays tied to it.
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
