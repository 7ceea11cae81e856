/*
 * Saves and restores a Telerik RadGridView's layout through the persistence framework's custom
 * property hooks. GetCustomProperties names four properties: columns, sorts, groups and filters.
 * When saving, ProvideValue copies the grid's state for each name into a list of plain proxy
 * objects. When loading, RestoreValue writes such a list back onto the grid, matching columns by
 * UniqueName. InitializeObject resets sorts, groups and active column filters, and RestoreValue
 * clears filters again itself, so it does not depend on the reset having run.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Persistence.Services;

namespace QualeBex.Core
{
    public class GridViewCustomPropertyProvider : ICustomPropertyProvider, IPersistenceProvider
    {
        /// <summary>
        /// These names are the keys that ProvideValue and RestoreValue switch on, so renaming one
        /// means changing all three places.
        /// </summary>
        public CustomPropertyInfo[] GetCustomProperties()
        {
            return new CustomPropertyInfo[]
            {
                new CustomPropertyInfo("Columns", typeof(List<ColumnProxy>)),
                new CustomPropertyInfo("SortDescriptors", typeof(List<SortDescriptorProxy>)),
                new CustomPropertyInfo("GroupDescriptors", typeof(List<GroupDescriptorProxy>)),
                new CustomPropertyInfo("FilterDescriptors", typeof(List<FilterSetting>)),
            };
        }

        //Reset
        public void InitializeObject(object context)
        {
            // A context that is not a RadGridView is left alone.
            if (context is RadGridView gridView)
            {
                gridView.SortDescriptors.Clear();
                gridView.GroupDescriptors.Clear();
                // ToList fixes which columns have active filters before any is cleared, so
                // clearing does not change the set being walked.
                gridView.Columns.OfType<GridViewColumn>().Where(c => c.ColumnFilterDescriptor.IsActive).ToList().ForEach(c =>  c.ClearFilters());
            }
        }

        public object InitializeValue(CustomPropertyInfo customPropertyInfo, object context)
        {
            // Supplies no starting value for any of the four properties; all of the applying
            // happens in RestoreValue.
            return null;
        }

        public object ProvideValue(CustomPropertyInfo customPropertyInfo, object context)
        {
            // The as cast yields null for a context that is not a grid, and every named case then
            // throws when it reads gridView. An unknown name returns null without touching the
            // grid.
            var gridView = context as RadGridView;

            switch (customPropertyInfo.Name)
            {
                case "Columns": //Order and Display
                    var bufferLayouts = new List<ColumnProxy>();
                    foreach (GridViewColumn column in gridView.Columns)
                    {
                        // Header is saved through ToString, so a non-string header comes back as
                        // its text. DisplayIndex is saved so that restore can sort by it.
                        bufferLayouts.Add(new ColumnProxy
                        {
                            UniqueName = column.UniqueName,
                            Header = column.Header.ToString(),
                            DisplayOrder = column.DisplayIndex,
                            Width = column.Width,
                            IsVisible = column.IsVisible
                        });
                    }
                    return bufferLayouts;

                case "SortDescriptors":
                    var bufferSortDescriptors = new List<SortDescriptorProxy>();
                    // The typed foreach casts each item, so any sort descriptor that is not a
                    // ColumnSortDescriptor throws InvalidCastException.
                    foreach (ColumnSortDescriptor sortDescriptor in gridView.SortDescriptors)
                    {
                        bufferSortDescriptors.Add(new SortDescriptorProxy
                        {
                            ColumnUniqueName = sortDescriptor.Column.UniqueName,
                            SortDirection = sortDescriptor.SortDirection
                        });
                    }
                    return bufferSortDescriptors;

                case "GroupDescriptors":
                    var bufferGroupDescriptors = new List<GroupDescriptorProxy>();
                    // Same cast rule as for sorts. A group's SortDirection is nullable and is
                    // copied as it is.
                    foreach (ColumnGroupDescriptor groupDescriptor in gridView.GroupDescriptors)
                    {
                        bufferGroupDescriptors.Add(new GroupDescriptorProxy
                        {
                            ColumnUniqueName = groupDescriptor.Column.UniqueName,
                            SortDirection = groupDescriptor.SortDirection
                        });
                    }
                    return bufferGroupDescriptors;

                case "FilterDescriptors":
                   //Save filterdescriptors:
                    List<FilterSetting> bufferFilterDescriptors = new List<FilterSetting>();
                    foreach(var filter in gridView.FilterDescriptors)
                    {
                        // Each descriptor must be a column filter. Its distinct values and both
                        // field filters are captured; a field filter that is not active stays null
                        // in the setting.
                        var cfd = (IColumnFilterDescriptor)filter;
                        var settings = new FilterSetting();
                        settings.ColumnUniqueName = cfd.Column.UniqueName;
                        // Copies the values into the setting's own list, which FilterSetting
                        // creates and which callers cannot replace because its setter is private.
                        settings.SelectedDistinctValues.AddRange(cfd.DistinctFilter.DistinctValues);

                        if (cfd.FieldFilter.Filter1.IsActive)
                        {
                            settings.Filter1 = new FilterDescriptorProxy();
                            settings.Filter1.Operator = cfd.FieldFilter.Filter1.Operator;
                            settings.Filter1.Value = cfd.FieldFilter.Filter1.Value;
                            settings.Filter1.IsCaseSensitive = cfd.FieldFilter.Filter1.IsCaseSensitive;
                        }

                        // Saved even when neither field filter is active, and restored
                        // unconditionally in the same way.
                        settings.FieldFilterLogicalOperator = cfd.FieldFilter.LogicalOperator;

                        if (cfd.FieldFilter.Filter2.IsActive)
                        {
                            settings.Filter2 = new FilterDescriptorProxy();
                            settings.Filter2.Operator = cfd.FieldFilter.Filter2.Operator;
                            settings.Filter2.Value = cfd.FieldFilter.Filter2.Value;
                            settings.Filter2.IsCaseSensitive = cfd.FieldFilter.Filter2.IsCaseSensitive;
                        }

                        bufferFilterDescriptors.Add(settings);
                    }
                    return bufferFilterDescriptors;
            }

            // Reached only for a name that GetCustomProperties does not list.
            return null;
        }

        public void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value)
        {
            var gridView = context as RadGridView;

            switch (customPropertyInfo.Name)
            {
                case "Columns":
                    // Applies columns in ascending DisplayOrder, so lower indexes are set first:
                    // saved orders 2, 0, 1 are applied as 0, 1, 2.
                    var orderedLayouts = (value as List<ColumnProxy>).OrderBy(x => x.DisplayOrder);
                    foreach (var layout in orderedLayouts)
                    {
                        // Columns are matched by UniqueName, so the saved names must still match
                        // the grid's current columns.
                        var column = gridView.Columns[layout.UniqueName];

                        column.DisplayIndex = layout.DisplayOrder;
                        column.Header = layout.Header;
                        column.Width = layout.Width;
                        column.IsVisible = layout.IsVisible;
                    }

                    break;

                case "SortDescriptors":
                    // Suspending notifications around the clear and all the adds, and resuming
                    // them afterwards, lets the grid react once instead of once per descriptor.
                    gridView.SortDescriptors.SuspendNotifications();
                    gridView.SortDescriptors.Clear();

                    // Adds descriptors in their saved order, so the first proxy becomes the
                    // primary sort again.
                    foreach (var sortDescriptor in value as List<SortDescriptorProxy>)
                    {
                        var column = gridView.Columns[sortDescriptor.ColumnUniqueName];

                        var description = new ColumnSortDescriptor
                        {
                            Column = column,
                            SortDirection = sortDescriptor.SortDirection
                        };
                        gridView.SortDescriptors.Add(description);
                    }
                    gridView.SortDescriptors.ResumeNotifications();

                    break;

                case "GroupDescriptors":
                    // Batched in the same way as the sorts. The nullable SortDirection is passed
                    // back as saved, including null.
                    gridView.GroupDescriptors.SuspendNotifications();
                    gridView.GroupDescriptors.Clear();

                    foreach (var groupDescriptor in value as List<GroupDescriptorProxy>)
                    {
                        var column = gridView.Columns[groupDescriptor.ColumnUniqueName];

                        var description = new ColumnGroupDescriptor
                        {
                            Column = column,
                            SortDirection = groupDescriptor.SortDirection
                        };
                        gridView.GroupDescriptors.Add(description);
                    }
                    gridView.GroupDescriptors.ResumeNotifications();

                    break;

                case "FilterDescriptors":
                    gridView.FilterDescriptors.SuspendNotifications();
                    //Just be sure, the reset may not have been applied before
                    foreach (var column in gridView.Columns)
                    {
                        // Clears only columns whose filter is active, the same test
                        // InitializeObject uses.
                        if (column.ColumnFilterDescriptor.IsActive)
                        {
                            column.ClearFilters();
                        }
                    }

                    //Apply filterdescriptors:
                    foreach (var savedFilter in value as List<FilterSetting>)
                    {
                        // Writes into each column's existing filter descriptor and adds distinct
                        // values one at a time, instead of swapping in a new descriptor.
                        var columnFilterDescriptor = gridView.Columns[savedFilter.ColumnUniqueName].ColumnFilterDescriptor;

                        foreach (var distinctValue in savedFilter.SelectedDistinctValues)
                        {
                            columnFilterDescriptor.DistinctFilter.AddDistinctValue(distinctValue);
                        }

                        // A null Filter1 or Filter2 means that field filter was inactive when
                        // saved, so it is left as ClearFilters left it.
                        if (savedFilter.Filter1 != null)
                        {
                            columnFilterDescriptor.FieldFilter.Filter1.Operator = savedFilter.Filter1.Operator;
                            columnFilterDescriptor.FieldFilter.Filter1.Value = savedFilter.Filter1.Value;
                            columnFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive = savedFilter.Filter1.IsCaseSensitive;
                        }

                        columnFilterDescriptor.FieldFilter.LogicalOperator = savedFilter.FieldFilterLogicalOperator;

                        if (savedFilter.Filter2 != null)
                        {
                            columnFilterDescriptor.FieldFilter.Filter2.Operator = savedFilter.Filter2.Operator;
                            columnFilterDescriptor.FieldFilter.Filter2.Value = savedFilter.Filter2.Value;
                            columnFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive = savedFilter.Filter2.IsCaseSensitive;
                        }

                    }
                    // Resumed only after every saved column is filled in, so filtering runs once
                    // against the complete restored state.
                    gridView.FilterDescriptors.ResumeNotifications();

                    break;
            }
        }
    }

    /// <summary>
    /// Column state captured by ProvideValue. DisplayOrder feeds DisplayIndex, and it also sets the
    /// order in which columns are restored.
    /// </summary>
    public class ColumnProxy
    {
        public string UniqueName { get; set; }

        public int DisplayOrder { get; set; }
        public string Header { get; set; }
        public GridViewLength Width { get; set; }
        public bool IsVisible { get; set; }
    }

    public class SortDescriptorProxy
    {
        public string ColumnUniqueName { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// SortDirection is nullable here, unlike in SortDescriptorProxy, because the value is copied
    /// straight from and back to a group descriptor.
    /// </summary>
    public class GroupDescriptorProxy
    {
        public string ColumnUniqueName { get; set; }
        public System.ComponentModel.ListSortDirection? SortDirection { get; set; }
    }

    /// <summary>
    /// Value is typed object so that any operand type can be stored and handed back unchanged.
    /// </summary>
    public class FilterDescriptorProxy
    {
        public Telerik.Windows.Data.FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public bool IsCaseSensitive { get; set; }
    }

    /// <summary>
    /// Filter1 and Filter2 are null when that field filter was inactive. SelectedDistinctValues is
    /// set by the constructor and can be empty, but no code here sets it to null.
    /// </summary>
    public class FilterSetting
    {
        public string ColumnUniqueName { get; set; }
        public List<object> SelectedDistinctValues { get; private set; }
        public FilterDescriptorProxy Filter1 { get; set; }
        public FilterDescriptorProxy Filter2 { get; set; }
        public Telerik.Windows.Data.FilterCompositionLogicalOperator FieldFilterLogicalOperator { get; set; }

        public FilterSetting()
        {
            SelectedDistinctValues = new List<object>();
        }
    }
}
