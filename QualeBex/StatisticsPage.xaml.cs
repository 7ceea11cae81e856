/*
 * Hosts the statistics page. It only builds the XAML content, and the view model comes from
 * BasePage with no further wiring here.
 */
using QualeBex.Core;
using System.Windows;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für StatisticsPage.xaml
    /// </summary>
    public partial class StatisticsPage : BasePage<QualeBex.Core.StatisticsViewModel>
    {
        public StatisticsPage()
        {
            this.InitializeComponent();
        }
    }
}
