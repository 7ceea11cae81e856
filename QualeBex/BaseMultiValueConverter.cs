using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace QualeBex
{
    // Klasse von der alle Converter erben (erbt das benutzung von {Binding.... = Konverter} in xaml auch ohne initialisierung)
    public abstract class BaseMultiValueConverter<T> : MarkupExtension, IMultiValueConverter where T : class, new()
    {
        /// <summary>
        /// There is one shared instance per concrete T, because a static field exists once per
        /// closed generic type.
        /// </summary>
        private static T _converter = null;

        /// <summary>
        /// Every XAML use of the extension gets this same converter instance, so derived converters
        /// must keep no per-binding state.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return  _converter = _converter ?? new T();
        }


        /// <summary>
        /// Mit Convert wird der Wert vom Converter verarbeitet und das Ergebnis auf den Knopf gelegt.
        /// </summary>
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Mit ConvertBack wird der Wert vom Knopf verarbeitet und das Ergebnis zurück auf die anfängliche Variable gelegt.
        /// </summary>
        public abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }
}
