// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// Grid view, its columns, descriptors and filters, and the CSV export. The grid draws no rows; Export writes
// the public properties of ItemsSource's items as CSV.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadGridView : ItemsControl
    {
        /// <summary>
        /// Setting SelectedItem raises SelectionChanged here with empty args, whereas Telerik's
        /// SelectionChangeEventArgs carries the added and removed items.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(RadGridView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadGridView)d).SelectionChanged?.Invoke(d, new SelectionChangeEventArgs())));

        public event EventHandler<GridViewElementExportingEventArgs> ElementExporting;

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public ObservableItemCollection<ColumnSortDescriptor> SortDescriptors { get; } = new ObservableItemCollection<ColumnSortDescriptor>();

        public ObservableItemCollection<ColumnGroupDescriptor> GroupDescriptors { get; } = new ObservableItemCollection<ColumnGroupDescriptor>();

        public ObservableItemCollection<IColumnFilterDescriptor> FilterDescriptors { get; } = new ObservableItemCollection<IColumnFilterDescriptor>();

        /// <summary>
        /// Writes one line per item of ItemsSource (or Items), one field per public property (for a
        /// DataView, per column). ElementExporting may replace each cell value. With ShowColumnFooters
        /// an empty footer line ends the file, as there are no aggregates here.
        /// </summary>
        public void Export(Stream stream, GridViewCsvExportOptions options)
        {
            IEnumerable source = ItemsSource ?? Items;
            List<object> rows = source.Cast<object>().ToList();
            PropertyDescriptorCollection properties = source is ITypedList typed
                ? typed.GetItemProperties(null)
                : rows.Count > 0 ? TypeDescriptor.GetProperties(rows[0]) : PropertyDescriptorCollection.Empty;
            List<PropertyDescriptor> columns = properties.Cast<PropertyDescriptor>().ToList();
            string delimiter = options.ColumnDelimiter ?? ",";

            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                Action<IEnumerable<object>> writeLine = values => writer.WriteLine(string.Join(delimiter, values.Select(v => Quote(v, delimiter))));

                if (options.ShowColumnHeaders)
                {
                    writeLine(columns.Select(c => (object)c.DisplayName));
                }
                foreach (object row in rows)
                {
                    writeLine(columns.Select(c =>
                    {
                        // ElementExporting fires here only for data cells, and its args carry
                        // nothing but Value, whereas Telerik's event also fires for header and
                        // footer cells and tells which element is being exported.
                        GridViewElementExportingEventArgs args = new GridViewElementExportingEventArgs(c.GetValue(row));
                        ElementExporting?.Invoke(this, args);
                        return args.Value;
                    }).ToList());
                }
                if (options.ShowColumnFooters)
                {
                    writeLine(columns.Select(c => (object)null));
                }
            }
        }

        private static string Quote(object value, string delimiter)
        {
            string text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            bool needsQuotes = text.Contains(delimiter) || text.Contains("\"") || text.Contains("\n") || text.Contains("\r");
            return needsQuotes ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this UniqueName, or null.</summary>
        public GridViewColumn this[string uniqueName]
        {
            get { return this.FirstOrDefault(c => c.UniqueName == uniqueName); }
        }
    }

    /// <summary>
    /// GridViewColumn is a plain class here, whereas Telerik's column is a WPF content element, so
    /// no property of this stub column can take a binding or a style.
    /// </summary>
    public class GridViewColumn
    {
        public GridViewColumn()
        {
            ColumnFilterDescriptor = new GridView.ColumnFilterDescriptor(this);
        }

        public string UniqueName { get; set; }

        public object Header { get; set; }

        public int DisplayIndex { get; set; }

        public GridViewLength Width { get; set; }

        public bool IsVisible { get; set; } = true;

        public IColumnFilterDescriptor ColumnFilterDescriptor { get; }

        public void ClearFilters()
        {
            ((GridView.ColumnFilterDescriptor)ColumnFilterDescriptor).Clear();
        }
    }

    /// <summary>
    /// GridViewLength is empty here, unlike Telerik's, which holds a value and a unit type, so any
    /// Width stored on a column carries no size.
    /// </summary>
    public struct GridViewLength
    {
    }

    public enum ExportFormat
    {
        Csv
    }

    public class GridViewCsvExportOptions
    {
        public ExportFormat Format { get; set; }

        public bool ShowColumnHeaders { get; set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }

        public string ColumnDelimiter { get; set; }
    }

    public class GridViewElementExportingEventArgs : EventArgs
    {
        public GridViewElementExportingEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class ColumnSortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    public class ColumnGroupDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection? SortDirection { get; set; }
    }

    public interface IColumnFilterDescriptor
    {
        GridViewColumn Column { get; }

        bool IsActive { get; }

        DistinctValuesFilterDescriptor DistinctFilter { get; }

        FieldFilterDescriptor FieldFilter { get; }
    }

    internal sealed class ColumnFilterDescriptor : IColumnFilterDescriptor
    {
        public ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }

        public bool IsActive
        {
            get { return DistinctFilter.DistinctValues.Any() || FieldFilter.Filter1.IsActive || FieldFilter.Filter2.IsActive; }
        }

        public DistinctValuesFilterDescriptor DistinctFilter { get; } = new DistinctValuesFilterDescriptor();

        public FieldFilterDescriptor FieldFilter { get; } = new FieldFilterDescriptor();

        public void Clear()
        {
            DistinctFilter.Clear();
            FieldFilter.Filter1.Value = null;
            FieldFilter.Filter2.Value = null;
        }
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>Change notifications are held back between SuspendNotifications and ResumeNotifications.</summary>
    public class ObservableItemCollection<T> : ObservableCollection<T>
    {
        private int suspended;

        public void SuspendNotifications()
        {
            suspended++;
        }

        public void ResumeNotifications()
        {
            if (suspended > 0 && --suspended == 0)
            {
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suspended == 0)
            {
                base.OnCollectionChanged(e);
            }
        }
    }

    /// <summary>Only the type is used (default value 0).</summary>
    public enum FilterOperator
    {
    }

    /// <summary>Only the type is used (default value 0).</summary>
    public enum FilterCompositionLogicalOperator
    {
    }

    public class DistinctValuesFilterDescriptor
    {
        private readonly List<object> distinctValues = new List<object>();

        public IEnumerable<object> DistinctValues
        {
            get { return distinctValues; }
        }

        public void AddDistinctValue(object value)
        {
            distinctValues.Add(value);
        }

        internal void Clear()
        {
            distinctValues.Clear();
        }
    }

    public class FieldFilterDescriptor
    {
        public OperatorValueFilterDescriptor Filter1 { get; } = new OperatorValueFilterDescriptor();

        public OperatorValueFilterDescriptor Filter2 { get; } = new OperatorValueFilterDescriptor();

        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
    }

    /// <summary>Active once a value is set.</summary>
    public class OperatorValueFilterDescriptor
    {
        public bool IsActive
        {
            get { return Value != null; }
        }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        public bool IsCaseSensitive { get; set; }
    }
}
