namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für FunctionSettingsPage.xaml
    /// </summary>
    public partial class FunctionSettingsPage : BasePage<QualeBex.Core.FunctionSettingsViewModel>
    {
        public FunctionSettingsPage()
        {
            this.InitializeComponent();
            // The page shows the server's credits and demo dates as soon as it opens.
            this.Loaded += (sender, e) => ViewModel.RefreshCommand.Execute(null);
        }
    }
}
