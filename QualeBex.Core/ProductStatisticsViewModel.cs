/*
 * Computes product statistics for a date range on the selected SQL connection and shows them in a
 * result grid and two class doughnuts. It also loads a line chart of stock movements for the row
 * the user selects. A connection change loads or creates that connection's settings and clears the
 * cached variation names. Update needs those settings: it reads the variation names once per
 * connection when the variation group function is active, runs ProductStatisticsAnalyser with the
 * variation group filters built from the settings, and groups the results by quantity and revenue
 * class. Controls come from the view and are checked before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// Product statistics with ABC classes (ProductStatisticsAnalyser) on the selected JTL
    /// connection, with the settings kept per connection, the variation groups chosen in the three
    /// combo boxes and the stock history of the selected product.
    /// </summary>
    public class ProductStatisticsViewModel : AnalysisViewModel
    {
        /// <summary>
        /// The base gets the docking persistence location of this analysis. Export reads the grid
        /// through MyResultGridView, so the view must set that grid before the command is used.
        /// </summary>
        public ProductStatisticsViewModel() : base(PERSISTENCELOCATIONS.ProductStatisticsDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
            ExportCommand = new RelayCommand(() => Export(MyResultGridView, Setting.ProductStatistics.Export));
            SettingsCommand = new RelayCommand(OpenSettings);
        }

        public ICommand UpdateCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand SettingsCommand { get; }

        // Controls in object fields, as in AnalysisViewModel, so the view model loads without WPF.
        private object _myResultGridView;
        private object _varGroup1ComboBox;
        private object _varGroup2ComboBox;
        private object _varGroup3ComboBox;
        private object _productHistoryChart;
        private object _qtyClassDoughnut;
        private object _revenueClassDoughnut;
        /// <summary>
        /// Set once the saved layout has been applied on the first fill, so later updates keep the
        /// columns as the user has them instead of loading the stored layout again.
        /// </summary>
        private bool _gridLayoutLoaded;

        /// <summary>
        /// The result grid: its selected row loads the stock history, and its layout is kept under
        /// ProductStatisticsResultGridView (saved when the grid unloads, loaded after the first fill).
        /// </summary>
        public RadGridView MyResultGridView
        {
            get { return (RadGridView)_myResultGridView; }
            set
            {
                _myResultGridView = value;
                // No selection, or a selected item that is not a ProductStatistic, becomes null,
                // and LoadStockHistory then returns at once.
                value.SelectionChanged += (s, e) => SelectedStatistic = ((RadGridView)s).SelectedItem as ProductStatistic;
                // Saved under the same location that Update loads from, so the layout carries over
                // to the next first fill.
                value.Unloaded += (s, e) => SaveGridLayout((RadGridView)s, PERSISTENCELOCATIONS.ProductStatisticsResultGridView);
            }
        }

        public RadComboBox VarGroup1ComboBox { get { return (RadComboBox)_varGroup1ComboBox; } set { _varGroup1ComboBox = value; } }
        public RadComboBox VarGroup2ComboBox { get { return (RadComboBox)_varGroup2ComboBox; } set { _varGroup2ComboBox = value; } }
        public RadComboBox VarGroup3ComboBox { get { return (RadComboBox)_varGroup3ComboBox; } set { _varGroup3ComboBox = value; } }

        public RadCartesianChart ProductHistoryChart { get { return (RadCartesianChart)_productHistoryChart; } set { _productHistoryChart = value; } }
        public DoughnutSeries QtyClassDoughnut { get { return (DoughnutSeries)_qtyClassDoughnut; } set { _qtyClassDoughnut = value; } }
        public DoughnutSeries RevenueClassDoughnut { get { return (DoughnutSeries)_revenueClassDoughnut; } set { _revenueClassDoughnut = value; } }

        /// <summary>
        /// Defaults to the twelve months ending today; Update passes From and To to the analyser
        /// unchanged.
        /// </summary>
        public DateTime From { get; set; } = DateTime.Today.AddYears(-1);
        public DateTime To { get; set; } = DateTime.Today;

        private ProductStatisticsSettings _settings;

        /// <summary>
        /// The settings of the selected connection; the combo boxes' selections are its VarGroup1..3.
        /// </summary>
        public ProductStatisticsSettings Settings
        {
            get { return _settings; }
            // Only OnSQLConnectionChanged sets it; while it is null, Update and OpenSettings
            // return without doing anything.
            private set
            {
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        private List<string> _variationNames;

        /// <summary>
        /// Null means the names of the current connection have not been read yet; Update reads them
        /// on demand and keeps them until the connection changes.
        /// </summary>
        public List<string> VariationNames { get { return _variationNames; } private set { _variationNames = value; OnPropertyChanged(nameof(VariationNames)); } }

        private List<ProductStatistic> _statistics;

        public List<ProductStatistic> Statistics { get { return _statistics; } private set { _statistics = value; OnPropertyChanged(nameof(Statistics)); } }

        /// <summary>
        /// Rebuilt from Statistics on each Update and not announced through OnPropertyChanged, so
        /// the view gets them only through the doughnuts' ItemsSource.
        /// </summary>
        public List<QtyClass> QtyClasses { get; private set; }
        public List<RevenueClass> RevenueClasses { get; private set; }
        public List<ProductHistory> StockHistory { get; private set; }

        private ProductStatistic _selectedStatistic;

        public ProductStatistic SelectedStatistic
        {
            get { return _selectedStatistic; }
            set
            {
                // Selecting the row that is already selected does nothing, so its stock history is
                // not loaded twice.
                if (Equals(_selectedStatistic, value)) return;
                _selectedStatistic = value;
                OnPropertyChanged(nameof(SelectedStatistic));
                // Starts loading the new row's history; the setter does not wait for it to finish.
                LoadStockHistory();
            }
        }

        /// <summary>
        /// Loads the connection's settings, adding them with the defaults when it has none yet;
        /// the variation groups are read again on the next update.
        /// </summary>
        protected override void OnSQLConnectionChanged()
        {
            // Cleared so the next Update reads the variation names of the new connection rather
            // than the old one.
            VariationNames = null;
            if (SelectedSQLConnection == null)
            {
                Settings = null;
                return;
            }
            int connection = SelectedSQLConnection.kSQLConnection;
            // The first function reads the stored settings; the second adds a new row that sets
            // only the connection fields and leaves the rest at their defaults.
            Settings = ReadOrAddSettings(() => SQLiteAccess.GetProductStatisticsSettings(CONNECTIONTYPES.SQL, connection).Data,
                () => SQLiteAccess.AddProductStatisticsSettings(new ProductStatisticsSettings { kConnectionType = 1, kConnection = connection }));
        }

        public void SaveSettings()
        {
            // Raising the change again lets bindings on Settings pick up the values that the
            // dialog edited in place.
            SQLiteAccess.UpdateProductStatisticsSettings(Settings);
            OnPropertyChanged(nameof(Settings));
        }

        /// <summary>
        /// Edits the settings in the settings dialog; OK saves them and closes it.
        /// </summary>
        private void OpenSettings()
        {
            if (Settings == null) return;
            ProductStatisticsSettingsDialog dialog = new ProductStatisticsSettingsDialog();
            // The OK command is built here so that it can close this same dialog after saving.
            dialog.DataContext = new ProductStatisticsSettingsDialogViewModel(Settings, new RelayCommand(() =>
            {
                SaveSettings();
                dialog.Close();
            }));
            dialog.ShowDialog();
        }

        public async Task Update()
        {
            // Without a connection or its settings there is nothing to analyse, so the call ends
            // quietly.
            if (SelectedSQLConnection == null || Settings == null) return;
            bool variationGroups = Setting.ProductStatistics.VariationGroups.Active;
            // An empty list replaces a null result, so a failed read is not retried on every
            // update, only after the next connection change.
            if (variationGroups && VariationNames == null)
            {
                VariationNames = (await JTLSQLAccess.GetAllVariationNames(SelectedSQLConnection)).Data ?? new List<string>();
                // The view may not have set the combo boxes; when it has, all three get the same
                // list of names.
                if (_varGroup1ComboBox != null)
                {
                    Dispatch(() =>
                    {
                        foreach (RadComboBox box in new[] { VarGroup1ComboBox, VarGroup2ComboBox, VarGroup3ComboBox })
                        {
                            box.ItemsSource = VariationNames;
                        }
                    });
                }
            }
            // The second filter list is empty when variation groups are off. Otherwise it has
            // three entries, one per VarGroup column, and some may be null.
            Statistics = await ProductStatisticsAnalyser.CalcProductStatistics(Setting, SelectedSQLConnection, Settings, From, To,
                new List<SQLFilter>(), variationGroups ? BuildVarGroupFilters() : new List<SQLFilter>());
            // Example: rows in classes A, A and B give two entries ordered by class: A with Count
            // 2 and Qty the sum of both SoldSum values, and B with Count 1.
            QtyClasses = Statistics.GroupBy(p => p.QtyClass).OrderBy(g => g.Key)
                .Select(g => new QtyClass { Class = g.Key, Count = g.Count(), Qty = g.Sum(p => p.SoldSum) }).ToList();
            RevenueClasses = Statistics.GroupBy(p => p.RevenueClass).OrderBy(g => g.Key)
                .Select(g => new RevenueClass { Class = g.Key, Count = g.Count(), Revenue = g.Sum(p => p.Revenue) }).ToList();
            // The computed lists stay available without a view; past this point the grid and both
            // doughnuts are used.
            if (_myResultGridView == null) return;
            Dispatch(() =>
            {
                MyResultGridView.ItemsSource = Statistics;
                if (!_gridLayoutLoaded)
                {
                    LoadGridLayout(MyResultGridView, PERSISTENCELOCATIONS.ProductStatisticsResultGridView);
                    _gridLayoutLoaded = true;
                }
                QtyClassDoughnut.ItemsSource = QtyClasses;
                QtyClassDoughnut.ValueBinding = new PropertyNameDataPointBinding(nameof(QtyClass.Count));
                RevenueClassDoughnut.ItemsSource = RevenueClasses;
                RevenueClassDoughnut.ValueBinding = new PropertyNameDataPointBinding(nameof(RevenueClass.Count));
            });
        }

        /// <summary>
        /// The variation groups chosen for the columns VarGroup1..3, by name; an unset one is null,
        /// which leaves its column empty.
        /// </summary>
        public List<SQLFilter> BuildVarGroupFilters()
        {
            // Example: the name Kid's Size becomes N'Kid''s Size'. Inner quotes are doubled, and
            // the N prefix makes it a Unicode string literal in SQL Server. An empty or null name
            // gives a null entry, so the list always has three items in column order.
            return new[] { Settings.VarGroup1, Settings.VarGroup2, Settings.VarGroup3 }
                .Select(name => string.IsNullOrEmpty(name) ? null
                    : new SQLFilter("tEigenschaftSprache.cName", SQLOPERATORS.EQUAL, SQLFILTERCONDITIONS.MANDATORY, new List<string> { $"N'{name.Replace("'", "''")}'" }))
                .ToList();
        }

        /// <summary>
        /// With the StockHistory function, loads the selected product's stock movements into the
        /// stock history chart.
        /// </summary>
        public async Task LoadStockHistory()
        {
            ProductStatistic product = SelectedStatistic;
            // With the StockHistory function off, nothing is queried and the chart keeps what it
            // showed last.
            if (product == null || SelectedSQLConnection == null || !Setting.ProductStatistics.StockHistory.Active) return;
            // IsJTL16 picks the query class for the connected Wawi version; both take the product
            // key and no extra filters.
            StockHistory = (IsJTL16
                ? await JTLSQLAccess16.GetProductHistoryByProductKey(SelectedSQLConnection, product.Key, new List<SQLFilter>())
                : await JTLSQLAccess.GetProductHistoryByProductKey(SelectedSQLConnection, product.Key, new List<SQLFilter>())).Data;
            if (_productHistoryChart == null) return;
            Dispatch(() =>
            {
                // Axes are created only when the chart has none, so axes defined in the view are
                // kept.
                ProductHistoryChart.HorizontalAxis = ProductHistoryChart.HorizontalAxis ?? new DateTimeContinuousAxis();
                ProductHistoryChart.VerticalAxis = ProductHistoryChart.VerticalAxis ?? new LinearAxis();
                // Clearing first leaves exactly one line on the chart: the history of the current
                // product.
                ProductHistoryChart.Series.Clear();
                ProductHistoryChart.Series.Add(new LineSeries
                {
                    ItemsSource = StockHistory,
                    CategoryBinding = new PropertyNameDataPointBinding(nameof(ProductHistory.Date)),
                    ValueBinding = new PropertyNameDataPointBinding(nameof(ProductHistory.Stock))
                });
            });
        }
    }
}
