// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// Windows, dialogs, theming, docking, combo box, hyperlink button, syntax editor and the Fluent palette.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A window-like content holder. Alert shows nothing here. It derives from DependencyObject
    /// (WindowsBase), not from a PresentationFramework control, and keeps Owner in an object field,
    /// so Core methods that call Alert still load and run under Mono, which has no PresentationFramework.
    /// </summary>
    [ContentProperty("Content")]
    public class RadWindow : DependencyObject
    {
        private object owner;

        public object Content { get; set; }

        public ContentControl Owner
        {
            get { return (ContentControl)owner; }
            set { owner = value; }
        }

        public object DataContext { get; set; }

        public static void Alert(object content)
        {
        }

        public static void Alert(DialogParameters dialogParameters)
        {
        }

        public void ShowDialog()
        {
        }

        public void Close()
        {
        }
    }

    public class DialogParameters
    {
        public object Header { get; set; }

        public object Content { get; set; }
    }

    /// <summary>ShowDialog opens nothing and leaves DialogResult false. A DependencyObject, like RadWindow, so it loads under Mono.</summary>
    public class RadOpenFileDialog : DependencyObject
    {
        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool? DialogResult { get; set; }

        public void ShowDialog()
        {
            DialogResult = false;
        }
    }

    /// <summary>ShowDialog opens nothing and leaves DialogResult false. A DependencyObject, like RadWindow, so it loads under Mono.</summary>
    public class RadOpenFolderDialog : DependencyObject
    {
        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool? DialogResult { get; set; }

        public void ShowDialog()
        {
            DialogResult = false;
        }
    }

    public abstract class Theme
    {
    }

    public class FluentTheme : Theme
    {
    }

    public static class StyleManager
    {
        /// <summary>Applies no theme.</summary>
        public static void SetTheme(DependencyObject element, Theme theme)
        {
        }
    }

    public class RadHyperlinkButton : ContentControl
    {
        public Uri NavigateUri { get; set; }
    }

    public class RadComboBox : ComboBox
    {
    }

    /// <summary>Holds its split containers as items. The layout is a small empty XML document.</summary>
    [ContentProperty("Items")]
    public class RadDocking : ItemsControl
    {
        /// <summary>The name a pane is matched by when a layout is loaded; it is only kept here.</summary>
        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking));

        public static string GetSerializationTag(DependencyObject element)
        {
            return (string)element.GetValue(SerializationTagProperty);
        }

        public static void SetSerializationTag(DependencyObject element, string value)
        {
            element.SetValue(SerializationTagProperty, value);
        }

        public void SaveLayout(Stream destination)
        {
            using (XmlWriter writer = XmlWriter.Create(destination, new XmlWriterSettings { CloseOutput = false }))
            {
                writer.WriteElementString("RadDocking", string.Empty);
            }
        }

        public void LoadLayout(Stream source)
        {
            using (XmlReader reader = XmlReader.Create(source, new XmlReaderSettings { CloseInput = false }))
            {
                while (reader.Read())
                {
                }
            }
        }
    }

    [ContentProperty("Items")]
    public class RadSplitContainer : ItemsControl
    {
    }

    [ContentProperty("Items")]
    public class RadPaneGroup : ItemsControl
    {
    }

    [ContentProperty("Content")]
    public class RadPane : ContentControl
    {
    }

    public class RadSyntaxEditor : Control
    {
        public TextDocument Document { get; set; } = new TextDocument();

        public TaggersRegistry TaggersRegistry { get; } = new TaggersRegistry();
    }
}

namespace Telerik.Windows.Controls.FluentPalette
{
    /// <summary>
    /// Declared as a namespace holding Palette (the real library has a FluentPalette class) so that
    /// MainWindow.xaml.cs compiles as it is. The values are only stored.
    /// </summary>
    public static class Palette
    {
        public static Color AccentColor { get; set; }
        public static Color AccentFocusedColor { get; set; }
        public static Color AccentMouseOverColor { get; set; }
        public static Color AccentPressedColor { get; set; }
        public static Color AlternativeColor { get; set; }
        public static Color BasicColor { get; set; }
        public static Color BasicSolidColor { get; set; }
        public static Color ComplementaryColor { get; set; }
        public static Color IconColor { get; set; }
        public static Color MainColor { get; set; }
        public static Color MarkerColor { get; set; }
        public static Color MarkerInvertedColor { get; set; }
        public static Color MarkerMouseOverColor { get; set; }
        public static Color MouseOverColor { get; set; }
        public static Color PressedColor { get; set; }
        public static Color PrimaryBackgroundColor { get; set; }
        public static Color PrimaryColor { get; set; }
        public static Color PrimaryMouseOverColor { get; set; }
        public static Color ReadOnlyBackgroundColor { get; set; }
        public static Color ReadOnlyBorderColor { get; set; }
        public static Color ValidationColor { get; set; }
        public static double DisabledOpacity { get; set; }
        public static double InputOpacity { get; set; }
        public static double ReadOnlyOpacity { get; set; }
    }
}
