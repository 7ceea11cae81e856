// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// XAML mapping of the Telerik namespace URI onto the namespaces whose types the XAML files use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
