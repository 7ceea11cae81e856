/*
 * Page whose DashboardViewModel comes from BasePage as DataContext before InitializeComponent
 * runs.
 */
namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für DashboardPage.xaml
    /// </summary>
    public partial class DashboardPage : BasePage<QualeBex.Core.DashboardViewModel>
    {
        public DashboardPage()
        {
            this.InitializeComponent();
        }
    }
}
