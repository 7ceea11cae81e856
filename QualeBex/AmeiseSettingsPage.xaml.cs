/*
 * Page for AmeiseSettingsViewModel, which BasePage creates and sets as DataContext before
 * InitializeComponent.
 */
namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für AmeiseSettingsPage.xaml
    /// </summary>
    public partial class AmeiseSettingsPage : BasePage<QualeBex.Core.AmeiseSettingsViewModel>
    {
        public AmeiseSettingsPage()
        {
            this.InitializeComponent();
        }
    }
}
