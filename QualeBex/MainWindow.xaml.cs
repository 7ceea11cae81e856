/*
 * Builds the main window: it sets the Fluent palette colors and opacities, loads the XAML, and
 * then binds a window view model that is given this window. The palette is set through static
 * members on Palette, so these values apply to every Fluent-themed control in the application, not
 * only to this window.
 */
using QualeBex.Core;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.FluentPalette;

namespace QualeBex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {     
        public MainWindow()
        {
            // Colors are in #AARRGGBB form. The focused, mouse-over and pressed accents all share
            // one color, which differs from the base accent.
            Palette.AccentColor = (Color)ColorConverter.ConvertFromString("#FF9DC94C");
            Palette.AccentFocusedColor = (Color)ColorConverter.ConvertFromString("#FF136F63");
            Palette.AccentMouseOverColor = (Color)ColorConverter.ConvertFromString("#FF136F63");
            Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#FF136F63");
            Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FFF2F2F2");
            Palette.BasicColor = (Color)ColorConverter.ConvertFromString("#33000000");
            Palette.BasicSolidColor = (Color)ColorConverter.ConvertFromString("#FFCDCDCD");
            Palette.ComplementaryColor = (Color)ColorConverter.ConvertFromString("#FFCCCCCC");
            Palette.IconColor = (Color)ColorConverter.ConvertFromString("#CC000000");
            Palette.MainColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Palette.MarkerColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            Palette.MarkerInvertedColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Palette.MarkerMouseOverColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            // Mouse-over reuses the AccentColor RGB (9DC94C) with alpha 0x40, which is 64/255,
            // about 25% opacity, so hovered items show a light tint of the accent.
            Palette.MouseOverColor = (Color)ColorConverter.ConvertFromString("#409DC94C");
            Palette.PressedColor = (Color)ColorConverter.ConvertFromString("#40FFD600");
            Palette.PrimaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Palette.PrimaryColor = (Color)ColorConverter.ConvertFromString("#66FFFFFF");
            Palette.PrimaryMouseOverColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
            Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FFCDCDCD");
            Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFE81123");

            // Opacities are fractions from 0 to 1. For example, disabled controls are drawn at 30%
            // opacity.
            Palette.DisabledOpacity = 0.3;
            Palette.InputOpacity = 0.6;
            Palette.ReadOnlyOpacity = 0.5;

            // The palette assignments come before this call, so they are in place before the XAML
            // is loaded.
            this.InitializeComponent();

            // The view model gets this window instance, so it can act on the window directly and
            // not only through bindings.
            this.DataContext = new WindowViewModel(this);
            // The title shows the version string that VersionHelper reports at startup.
            this.Title = "TORMELIN eConnect+ V" + VersionHelper.GetCurrentVersion();


        }
    }
}
