/*
 * Hosts the logs page. It only builds the XAML content, and its view model comes from BasePage.
 */
using QualeBex.Core;
using System.Windows;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für LogsPage.xaml
    /// </summary>
    public partial class LogsPage : BasePage<QualeBex.Core.LogsViewModel>
    {
        public LogsPage()
        {
            this.InitializeComponent();
        }
    }
}
