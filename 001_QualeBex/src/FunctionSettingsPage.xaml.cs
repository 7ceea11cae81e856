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
        }
    }
}
