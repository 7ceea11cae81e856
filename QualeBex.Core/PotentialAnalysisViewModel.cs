/*
 * Holds the page's analysis parameters and filter selections, runs PotentialAnalyser.AnalyseJTL on
 * the selected connection and loads details for the row chosen in the result grid. Update reads
 * the filter sources once per connection: a null ProductGroups marks them as unread, and
 * OnSQLConnectionChanged restores that state. It then turns the selections into SQLFilter entries
 * through BuildFilters, Keys and AddInFilter and puts the rows into the result grid. Selecting a
 * row sets SelectedResult, whose setter starts LoadDetails; that method reads sales and stock
 * history through JTLSQLAccess16 or JTLSQLAccess, depending on IsJTL16. Controls are touched only
 * inside Dispatch, after the awaited queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// Runs the potential analysis (PotentialAnalyser.AnalyseJTL) on the selected JTL connection
    /// with the parameters and filters chosen on the page, and loads the sales and stock details
    /// of the selected row.
    /// </summary>
    public class PotentialAnalysisViewModel : AnalysisViewModel
    {
        /// <summary>
        /// The docking layout is persisted under PotentialAnalysisDocking, and Export takes the
        /// result grid and the export settings of the PotentialAnalysis function.
        /// </summary>
        public PotentialAnalysisViewModel() : base(PERSISTENCELOCATIONS.PotentialAnalysisDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
            ExportCommand = new RelayCommand(() => Export(MyResultGridView, Setting.PotentialAnalysis.Export));
        }

        public ICommand UpdateCommand { get; }
        public ICommand ExportCommand { get; }

        // Controls in object fields, as in AnalysisViewModel, so the view model loads without WPF.
        private object _myResultGridView;
        private object _mySalesPerDayGridView;
        private object _mySalesPerMonthGridView;
        private object _myProductHistoryGridView;
        private object _salesChart;
        /// <summary>
        /// True once the saved layout has been applied; Update checks it before applying the
        /// layout.
        /// </summary>
        private bool _gridLayoutLoaded;

        /// <summary>
        /// The result grid: its selected row loads the details, and its layout is kept under
        /// PotentialanalysisResultGridView (saved when the grid unloads, loaded after the first fill).
        /// </summary>
        public RadGridView MyResultGridView
        {
            get { return (RadGridView)_myResultGridView; }
            set
            {
                _myResultGridView = value;
                // A selected item that is not a PotentialanalysisModel, or a cleared selection,
                // sets SelectedResult to null, which LoadDetails ignores. Each assignment of this
                // property attaches these handlers to the grid it is given.
                value.SelectionChanged += (s, e) => SelectedResult = ((RadGridView)s).SelectedItem as PotentialanalysisModel;
                // The layout is written whenever the grid unloads, under the same key that Update
                // reads it from.
                value.Unloaded += (s, e) => SaveGridLayout((RadGridView)s, PERSISTENCELOCATIONS.PotentialanalysisResultGridView);
            }
        }

        public RadGridView MySalesPerDayGridView { get { return (RadGridView)_mySalesPerDayGridView; } set { _mySalesPerDayGridView = value; } }

        public RadGridView MySalesPerMonthGridView { get { return (RadGridView)_mySalesPerMonthGridView; } set { _mySalesPerMonthGridView = value; } }

        public RadGridView MyProductHistoryGridView { get { return (RadGridView)_myProductHistoryGridView; } set { _myProductHistoryGridView = value; } }

        /// <summary>
        /// The monthly sales of the selected product, this year against last year.
        /// </summary>
        public RadCartesianChart SalesChart { get { return (RadCartesianChart)_salesChart; } set { _salesChart = value; } }

        #region Analysis parameters
        /// <summary>Days the expected demand covers.</summary>
        public int Demand { get; set; } = 30;
        /// <summary>
        /// These defaults are evaluated once, at construction: From and To span the 90 days up to
        /// today, and Since lies one year back.
        /// </summary>
        public DateTime From { get; set; } = DateTime.Today.AddDays(-90);
        public DateTime To { get; set; } = DateTime.Today;
        public DateTime Since { get; set; } = DateTime.Today.AddYears(-1);
        /// <summary>Share of the sales price taken as cost price when none is plausible.</summary>
        public double FallbackCost { get; set; } = 0.5;
        public double LowerThreshold { get; set; } = 0.5;
        public double UpperThreshold { get; set; } = 3;
        public bool UseUvp { get; set; }
        public double PlausibilityFactor { get; set; } = 2;
        /// <summary>Percentage of available days from which a potential counts as plausible.</summary>
        public double PotentialPlausibilityThreshold { get; set; } = 50;
        public bool ShowOnlyPlausible { get; set; }
        public bool IncludeAllProducts { get; set; }
        public bool RequiredFromArrival { get; set; }
        // The additional factors count only while their function is active.
        public double InfluenceFactor { get; set; } = 1;
        public double AvailabilityThreshold { get; set; } = 100;
        public int BufferTime { get; set; }
        #endregion

        #region Filter sources
        /// <summary>
        /// All stay null until LoadFilterSources runs for the current connection.
        /// </summary>
        private List<MultiSelectItem<ProductGroup>> _productGroups;
        private List<MultiSelectItem<ProductGroup>> _voucherProductGroups;
        private List<MultiSelectItem<Manufacturer>> _manufacturers;
        private List<MultiSelectItem<JTLVendor>> _vendors;
        private List<MultiSelectItem<JTLAttribute>> _attributes;
        private List<MultiSelectItem<JTLCharacteristic>> _characteristics;

        /// <summary>
        /// The private setters raise change notifications, so bound selection lists refresh when
        /// Update replaces them.
        /// </summary>
        public List<MultiSelectItem<ProductGroup>> ProductGroups { get { return _productGroups; } private set { _productGroups = value; OnPropertyChanged(nameof(ProductGroups)); } }

        /// <summary>Product groups whose products carry no cost price (vouchers).</summary>
        public List<MultiSelectItem<ProductGroup>> VoucherProductGroups { get { return _voucherProductGroups; } private set { _voucherProductGroups = value; OnPropertyChanged(nameof(VoucherProductGroups)); } }

        public List<MultiSelectItem<Manufacturer>> Manufacturers { get { return _manufacturers; } private set { _manufacturers = value; OnPropertyChanged(nameof(Manufacturers)); } }

        public List<MultiSelectItem<JTLVendor>> Vendors { get { return _vendors; } private set { _vendors = value; OnPropertyChanged(nameof(Vendors)); } }

        /// <summary>One entry per attribute and value.</summary>
        public List<MultiSelectItem<JTLAttribute>> Attributes { get { return _attributes; } private set { _attributes = value; OnPropertyChanged(nameof(Attributes)); } }

        /// <summary>One entry per characteristic and value.</summary>
        public List<MultiSelectItem<JTLCharacteristic>> Characteristics { get { return _characteristics; } private set { _characteristics = value; OnPropertyChanged(nameof(Characteristics)); } }
        #endregion

        #region Results
        private List<PotentialanalysisModel> _results;
        private PotentialanalysisModel _selectedResult;

        public List<PotentialanalysisModel> Results { get { return _results; } private set { _results = value; OnPropertyChanged(nameof(Results)); } }

        public PotentialanalysisModel SelectedResult
        {
            get { return _selectedResult; }
            set
            {
                // Selecting the same row again does not start another load.
                if (Equals(_selectedResult, value)) return;
                _selectedResult = value;
                OnPropertyChanged(nameof(SelectedResult));
                // LoadDetails is started without await, so the setter returns at once and the
                // detail grids fill when its queries finish.
                LoadDetails();
            }
        }

        /// <summary>
        /// Replaced on each selection with the queries' Data, which may be null.
        /// </summary>
        public List<ProductSale> SalesPerDay { get; private set; }
        public List<ProductYearSale> SalesPerMonth { get; private set; }
        public List<ProductHistory> History { get; private set; }
        #endregion

        /// <summary>
        /// The filter sources belong to the connection; they are read again on the next update.
        /// </summary>
        protected override void OnSQLConnectionChanged()
        {
            // Only ProductGroups is cleared, because Update checks just that list to decide
            // whether to read every source again.
            ProductGroups = null;
        }

        public async Task Update()
        {
            // Without a connection nothing runs and the previous Results stay.
            if (SelectedSQLConnection == null) return;
            if (ProductGroups == null)
            {
                await LoadFilterSources();
            }
            PotentialAnalysisCoreFunction functions = Setting.PotentialAnalysis;
            // With AdditionalFactors inactive, the neutral values 1, 100 and 0 are passed for
            // InfluenceFactor, AvailabilityThreshold and BufferTime, whatever the page holds.
            bool additional = functions.AdditionalFactors.Active;
            // The arguments are positional and several are double, so a reordering here would
            // silently swap values such as LowerThreshold and UpperThreshold. The selected voucher
            // groups go in as plain keys.
            Results = await PotentialAnalyser.AnalyseJTL(Setting, SelectedSQLConnection, Demand, From, To, Since,
                FallbackCost, LowerThreshold, UpperThreshold, UseUvp, PlausibilityFactor, additional ? InfluenceFactor : 1,
                additional ? AvailabilityThreshold : 100, PotentialPlausibilityThreshold, ShowOnlyPlausible, BuildFilters(),
                Keys(VoucherProductGroups, g => g.Key), IncludeAllProducts, additional ? BufferTime : 0, RequiredFromArrival);
            // Without an assigned grid, the results are kept only in Results.
            if (_myResultGridView == null) return;
            Dispatch(() =>
            {
                MyResultGridView.ItemsSource = Results;
                // The saved layout is applied once, after the first fill, so later updates do not
                // reset the user's column changes.
                if (!_gridLayoutLoaded)
                {
                    LoadGridLayout(MyResultGridView, PERSISTENCELOCATIONS.PotentialanalysisResultGridView);
                    _gridLayoutLoaded = true;
                }
            });
        }

        /// <summary>
        /// Reads the product groups, manufacturers and vendors, and (with the AttributeFilters
        /// function) the attributes and characteristics with their values from the connection.
        /// </summary>
        private async Task LoadFilterSources()
        {
            // The connection is captured once, so every query of this load goes to the same
            // database even if the selection changes in the meantime.
            SQLConnectionModel db = SelectedSQLConnection;
            // Missing Data counts as an empty list. The same groups feed both ProductGroups and
            // VoucherProductGroups, each list with its own MultiSelectItem wrappers, so selecting
            // a group in one list leaves the other untouched.
            List<ProductGroup> groups = (await JTLSQLAccess.GetAllProductGroups(db)).Data ?? new List<ProductGroup>();
            ProductGroups = groups.Select(g => new MultiSelectItem<ProductGroup>(g)).ToList();
            VoucherProductGroups = groups.Select(g => new MultiSelectItem<ProductGroup>(g)).ToList();
            Manufacturers = ((await JTLSQLAccess.GetAllManufacturers(db)).Data ?? new List<Manufacturer>()).Select(m => new MultiSelectItem<Manufacturer>(m)).ToList();
            Vendors = ((await JTLSQLAccess.GetAllVendors(db)).Data ?? new List<JTLVendor>()).Select(v => new MultiSelectItem<JTLVendor>(v)).ToList();
            // These lists are built locally and assigned at the end; without the AttributeFilters
            // function both end up empty, not null.
            List<MultiSelectItem<JTLAttribute>> attributes = new List<MultiSelectItem<JTLAttribute>>();
            List<MultiSelectItem<JTLCharacteristic>> characteristics = new List<MultiSelectItem<JTLCharacteristic>>();
            if (Setting.PotentialAnalysis.AttributeFilters.Active)
            {
                // One values query runs per attribute. Each value becomes its own entry carrying
                // the attribute's key and name, so an attribute with three values gives three
                // entries.
                foreach (JTLAttribute attribute in (await JTLSQLAccess.GetAllProductAttributes(db)).Data ?? new List<JTLAttribute>())
                {
                    foreach (AttributeValue value in (await JTLSQLAccess.GetAllProductAttributeValuesByAttributeKey(db, attribute.Key)).Data ?? new List<AttributeValue>())
                    {
                        attributes.Add(new MultiSelectItem<JTLAttribute>(new JTLAttribute { Key = attribute.Key, Name = attribute.Name, Value = value, FormatedValue = value.FormatedValue }));
                    }
                }
                // A characteristic with several names comes once per name; its values are read once.
                foreach (JTLCharacteristic characteristic in ((await JTLSQLAccess.GetAllProductCharacteristics(db)).Data ?? new List<JTLCharacteristic>()).GroupBy(c => c.Key).Select(g => g.First()))
                {
                    foreach (CharacteristicValue value in (await JTLSQLAccess.GetAllProductCharacteristicValuesByCharacteristicKey(db, characteristic.Key)).Data ?? new List<CharacteristicValue>())
                    {
                        characteristics.Add(new MultiSelectItem<JTLCharacteristic>(new JTLCharacteristic { Key = characteristic.Key, Name = characteristic.Name, Value = value }));
                    }
                }
            }
            Attributes = attributes;
            Characteristics = characteristics;
        }

        /// <summary>
        /// The selections as filters on the analysis' products: product groups, manufacturers and
        /// vendors with the DefaultFilters function, attribute and characteristic values with the
        /// AttributeFilters function. Each list with a selection adds one mandatory filter; the
        /// entries of one list are alternatives.
        /// </summary>
        public List<SQLFilter> BuildFilters()
        {
            List<SQLFilter> filters = new List<SQLFilter>();
            // The database name qualifies the tables in the subqueries below.
            string db = SelectedSQLConnection.Database;
            if (Setting.PotentialAnalysis.DefaultFilters.Active)
            {
                // Keys yields only selected entries and AddInFilter drops empty lists, so a list
                // with nothing selected restricts nothing.
                AddInFilter(filters, "tArtikel.kWarengruppe", Keys(ProductGroups, g => g.Key));
                AddInFilter(filters, "tArtikel.kHersteller", Keys(Manufacturers, m => m.Key));
                AddInFilter(filters, "tliefartikel.tLieferant_kLieferant", Keys(Vendors, v => v.Key));
            }
            if (Setting.PotentialAnalysis.AttributeFilters.Active)
            {
                // Each selected attribute value gives one bracketed condition, and the conditions
                // are joined with OR. For example, attribute key 5 with Int value 3 becomes
                // (tArtikelAttribut.kAttribut = 5 AND tArtikelAttributSprache.nWertInt = 3).
                List<string> attributes = (Attributes ?? new List<MultiSelectItem<JTLAttribute>>()).Where(a => a.Selected).Select(a => $"(tArtikelAttribut.kAttribut = {a.Item.Key} AND {AttributeValueCondition(a.Item.Value)})").ToList();
                if (attributes.Count > 0)
                {
                    // The whole subquery is the single value of an IN filter on tArtikel.kArtikel.
                    AddInFilter(filters, "tArtikel.kArtikel", new List<string> { $"SELECT tArtikelAttribut.kArtikel FROM {db}.dbo.tArtikelAttribut JOIN {db}.dbo.tArtikelAttributSprache ON tArtikelAttribut.kArtikelAttribut = tArtikelAttributSprache.kArtikelAttribut WHERE {string.Join(" OR ", attributes)}" });
                }
                // Characteristics filter by the value's key (kMerkmalWert), not the
                // characteristic's key, since each entry stands for one value.
                List<string> characteristics = (Characteristics ?? new List<MultiSelectItem<JTLCharacteristic>>()).Where(c => c.Selected).Select(c => c.Item.Value.Key.ToString()).ToList();
                if (characteristics.Count > 0)
                {
                    // This is a separate mandatory filter, so with both attributes and
                    // characteristics selected a product has to match both.
                    AddInFilter(filters, "tArtikel.kArtikel", new List<string> { $"SELECT tArtikelMerkmal.kArtikel FROM {db}.dbo.tArtikelMerkmal WHERE tArtikelMerkmal.kMerkmalWert IN ({string.Join(",", characteristics)})" });
                }
            }
            return filters;
        }

        private static List<int> Keys<T>(List<MultiSelectItem<T>> items, Func<T, int> key) where T : new()
        {
            // A null list counts as empty, and the result holds the keys of selected entries only.
            return (items ?? new List<MultiSelectItem<T>>()).Where(i => i.Selected).Select(i => key(i.Item)).ToList();
        }

        private static void AddInFilter<T>(List<SQLFilter> filters, string column, List<T> values)
        {
            // An empty list adds no filter; the values are passed on as strings.
            if (values.Count > 0)
            {
                filters.Add(new SQLFilter(column, SQLOPERATORS.IN, SQLFILTERCONDITIONS.MANDATORY, values.Select(v => v.ToString()).ToList()));
            }
        }

        /// <summary>
        /// Compares the value column of the attribute's field type (as GetAllProductAttributeValuesByAttributeKey reads it).
        /// </summary>
        private static string AttributeValueCondition(AttributeValue value)
        {
            switch (value.Type)
            {
                case AttributeFieldType.Int: return $"tArtikelAttributSprache.nWertInt = {value.IntValue}";
                // Invariant culture keeps the decimal point, so 2.5 is written 2.5 and not 2,5.
                case AttributeFieldType.Decimal: return $"tArtikelAttributSprache.fWertDecimal = {value.DecimalValue.ToString(CultureInfo.InvariantCulture)}";
                // Single quotes are doubled inside the N'...' literal, so O'Neil becomes
                // N'O''Neil'.
                case AttributeFieldType.String: return $"tArtikelAttributSprache.cWertVarchar = N'{value.VarcharValue?.Replace("'", "''")}'";
                // Every other field type is compared as a date-time in sortable form without a
                // time zone.
                default: return $"tArtikelAttributSprache.dWertDateTime = '{value.DateTimeValue:yyyy-MM-ddTHH:mm:ss}'";
            }
        }

        /// <summary>
        /// With the ProductHistory function, loads the selected product's sales per day, its
        /// monthly sales this year against last year (grid and chart) and its stock history.
        /// </summary>
        public async Task LoadDetails()
        {
            // The row is read once, so all three queries use the same product even if the
            // selection changes during the awaits.
            PotentialanalysisModel row = SelectedResult;
            // Without the ProductHistory function nothing is loaded, and the earlier details stay
            // shown.
            if (row == null || SelectedSQLConnection == null || !Setting.PotentialAnalysis.ProductHistory.Active) return;
            // The version check is read once, so all three queries go through the same data access
            // class.
            bool jtl16 = IsJTL16;
            SalesPerDay = (jtl16
                ? await JTLSQLAccess16.GetProductSaleStatistics(SelectedSQLConnection, row.Key, new List<SQLFilter>())
                : await JTLSQLAccess.GetProductSaleStatistics(SelectedSQLConnection, row.Key, new List<SQLFilter>())).Data;
            // The monthly figures are taken relative to the analysis end date To.
            SalesPerMonth = (jtl16
                ? await JTLSQLAccess16.GetProductSaleStatisticsPerYear(SelectedSQLConnection, row.Key, To)
                : await JTLSQLAccess.GetProductSaleStatisticsPerYear(SelectedSQLConnection, row.Key, To)).Data;
            History = (jtl16
                ? await JTLSQLAccess16.GetProductHistoryByProductKey(SelectedSQLConnection, row.Key, new List<SQLFilter>())
                : await JTLSQLAccess.GetProductHistoryByProductKey(SelectedSQLConnection, row.Key, new List<SQLFilter>())).Data;
            // The detail grids are filled only once the result grid has been assigned.
            if (_myResultGridView == null) return;
            Dispatch(() =>
            {
                MySalesPerDayGridView.ItemsSource = SalesPerDay;
                MySalesPerMonthGridView.ItemsSource = SalesPerMonth;
                MyProductHistoryGridView.ItemsSource = History;
                // The chart is optional; missing axes are created and existing ones are kept.
                if (SalesChart == null) return;
                SalesChart.HorizontalAxis = SalesChart.HorizontalAxis ?? new CategoricalAxis();
                SalesChart.VerticalAxis = SalesChart.VerticalAxis ?? new LinearAxis();
                // The series are rebuilt on each load, last year's line first and then this
                // year's, both over SalesPerMonth with SalesMonth as the category.
                SalesChart.Series.Clear();
                foreach (string value in new[] { nameof(ProductYearSale.SalesLastYear), nameof(ProductYearSale.SalesThisYear) })
                {
                    SalesChart.Series.Add(new LineSeries
                    {
                        ItemsSource = SalesPerMonth,
                        CategoryBinding = new PropertyNameDataPointBinding(nameof(ProductYearSale.SalesMonth)),
                        ValueBinding = new PropertyNameDataPointBinding(value)
                    });
                }
            });
        }
    }
}
