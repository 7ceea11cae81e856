/*
 * Page for SQLSettingsViewModel, which BasePage creates and sets as DataContext before
 * InitializeComponent.
 */
namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für SQLSettingsPage.xaml
    /// </summary>
    public partial class SQLSettingsPage : BasePage<QualeBex.Core.SQLSettingsViewModel>
    {
        public SQLSettingsPage()
        {
            this.InitializeComponent();
        }
    }
}
