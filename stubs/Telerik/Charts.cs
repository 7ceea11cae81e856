// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// Charts (nothing is drawn), the trackball behaviour, label strategies and the map event args.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    [ContentProperty("Series")]
    public class RadCartesianChart : Control
    {
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }
    }

    [ContentProperty("Series")]
    public class RadPieChart : Control
    {
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class ChartSeries : Control
    {
        /// <summary>
        /// ItemsSource is a plain CLR property here, whereas Telerik's ChartSeries.ItemsSource is a
        /// dependency property, so a XAML Binding cannot be set on it in this stub.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }

    public class DoughnutSeries : ChartSeries
    {
        public DataPointBinding ValueBinding { get; set; }
    }

    public abstract class CategoricalSeries : ChartSeries
    {
        public DataPointBinding CategoryBinding { get; set; }

        public DataPointBinding ValueBinding { get; set; }
    }

    public class LineSeries : CategoricalSeries
    {
    }

    public class BarSeries : CategoricalSeries
    {
    }

    public abstract class CartesianAxis : Control
    {
    }

    public class CategoricalAxis : CartesianAxis
    {
    }

    public class DateTimeContinuousAxis : CartesianAxis
    {
    }

    public class LinearAxis : CartesianAxis
    {
    }

    public abstract class DataPointBinding
    {
    }

    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public PropertyNameDataPointBinding()
        {
        }

        public PropertyNameDataPointBinding(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }

    /// <summary>Never raises TrackInfoUpdated: there is no chart to track.</summary>
    public class ChartTrackBallBehavior : DependencyObject
    {
#pragma warning disable CS0067
        public event EventHandler<TrackBallInfoEventArgs> TrackInfoUpdated;
#pragma warning restore CS0067
    }

    public class TrackBallInfoEventArgs : EventArgs
    {
    }

    public abstract class ChartSeriesLabelStrategy
    {
        public abstract LabelStrategyOptions Options { get; }
    }

    public enum LabelStrategyOptions
    {
        Content
    }
}

namespace Telerik.Windows.Controls.Map
{
    public class ReadShapesCompletedEventArgs : EventArgs
    {
    }
}
