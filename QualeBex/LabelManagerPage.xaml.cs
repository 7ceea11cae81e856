/*
 * Hosts the label manager page. It only builds the XAML content; the view model comes from
 * BasePage and no controls or lifecycle handlers are wired here.
 */
using QualeBex.Core;
using Microsoft.Web.WebView2.Wpf;
using MySqlConnector;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für LabelManagerPage.xaml
    /// </summary>
    public partial class LabelManagerPage : BasePage<QualeBex.Core.LabelManagerViewModel>
    {
        public LabelManagerPage()
        {
            this.InitializeComponent();
        }
    }
}
