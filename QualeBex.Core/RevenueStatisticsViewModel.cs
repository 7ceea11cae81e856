/*
 * Loads a year's orders and revenue per month on the selected SQL connection into two grids and
 * two bar charts. It also fills doughnuts showing how the year splits over product groups,
 * manufacturers, shops, platforms and companies. Each query has a Wawi 1.6 and a 1.4 form, chosen
 * by IsJTL16; the forms differ in filter columns, in revenue rows and in which distributions
 * exist. A connection change drops the chosen shop, company and platform and reloads their lists.
 * Update builds filters from those choices, runs the queries one after another and hands each
 * result to its control through Show.
 */
using System;
using System.Collections;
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
    /// Orders, revenue, costs and returns of a year per month, optionally for one shop, company or
    /// platform, and the year's distributions.
    /// </summary>
    public class RevenueStatisticsViewModel : AnalysisViewModel
    {
        /// <summary>
        /// Shares below this percentage are grouped as "Sonstige" in the distributions.
        /// </summary>
        private const double DistributionLevel = 2;

        // Controls in object fields, as in AnalysisViewModel, so the view model loads without WPF.
        private object _myRevGridView, _mySalesGridView, _salesChart, _revenueChart;
        private object _productGroupDoughnut, _manufacturerDoughnut, _shopDoughnut, _platformDoughnut, _companyDoughnut;

        /// <summary>
        /// Year and the three Selected filters have public setters and are read only when Update
        /// runs.
        /// </summary>
        public RevenueStatisticsViewModel() : base(PERSISTENCELOCATIONS.RevenueStatisticsDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
        }

        public RadGridView MyRevGridView { get { return (RadGridView)_myRevGridView; } set { _myRevGridView = value; } }
        public RadGridView MySalesGridView { get { return (RadGridView)_mySalesGridView; } set { _mySalesGridView = value; } }
        public RadCartesianChart SalesChart { get { return (RadCartesianChart)_salesChart; } set { _salesChart = value; } }
        public RadCartesianChart RevenueChart { get { return (RadCartesianChart)_revenueChart; } set { _revenueChart = value; } }
        public DoughnutSeries ProductGroupDoughnut { get { return (DoughnutSeries)_productGroupDoughnut; } set { _productGroupDoughnut = value; } }
        public DoughnutSeries ManufacturerDoughnut { get { return (DoughnutSeries)_manufacturerDoughnut; } set { _manufacturerDoughnut = value; } }
        public DoughnutSeries ShopDoughnut { get { return (DoughnutSeries)_shopDoughnut; } set { _shopDoughnut = value; } }
        public DoughnutSeries PlatformDoughnut { get { return (DoughnutSeries)_platformDoughnut; } set { _platformDoughnut = value; } }
        public DoughnutSeries CompanyDoughnut { get { return (DoughnutSeries)_companyDoughnut; } set { _companyDoughnut = value; } }

        public ICommand UpdateCommand { get; }

        /// <summary>
        /// Ten years ending with the current one, newest first: if this year is Y, the list runs Y,
        /// Y-1, down to Y-9.
        /// </summary>
        public List<int> Years { get; } = Enumerable.Range(DateTime.Today.Year - 9, 10).Reverse().ToList();

        public int Year { get; set; } = DateTime.Today.Year;

        private List<JTLShop> _shops;
        private List<JTLCompany> _companies;
        private List<JTLPlatform> _platforms;

        public List<JTLShop> Shops { get { return _shops; } private set { _shops = value; OnPropertyChanged(nameof(Shops)); } }
        public List<JTLCompany> Companies { get { return _companies; } private set { _companies = value; OnPropertyChanged(nameof(Companies)); } }
        public List<JTLPlatform> Platforms { get { return _platforms; } private set { _platforms = value; OnPropertyChanged(nameof(Platforms)); } }

        /// <summary>
        /// Read only inside GetFilters, so a change takes effect on the next Update.
        /// </summary>
        public JTLShop SelectedShop { get; set; }
        public JTLCompany SelectedCompany { get; set; }
        public JTLPlatform SelectedPlatform { get; set; }

        /// <summary>
        /// Set by each Update; like the other result lists, it raises no change notification and
        /// reaches the view through Show.
        /// </summary>
        public List<YearSalesStatistics> SalesStatistics { get; private set; }

        /// <summary>
        /// Wawi 1.6: the month rows built from revenues, costs and returns.
        /// </summary>
        public List<YearRevenueStatistics> YearRevenues { get; private set; }

        /// <summary>
        /// Wawi 1.4: the month rows of the 1.4 revenue query.
        /// </summary>
        public List<MonthRevenueStatistics> MonthRevenues { get; private set; }

        public List<GroupedDistribution> ProductGroupDistribution { get; private set; }
        public List<GroupedDistribution> ManufacturerDistribution { get; private set; }
        public List<GroupedDistribution> ShopDistribution { get; private set; }
        public List<GroupedDistribution> PlatformDistribution { get; private set; }
        public List<GroupedDistribution> CompanyDistribution { get; private set; }

        /// <summary>
        /// The filter sources belong to the connection; the choices made for another one are dropped.
        /// </summary>
        protected override async void OnSQLConnectionChanged()
        {
            // Cleared first, even when the Filter function is off, so keys from another connection
            // never reach GetFilters.
            SelectedShop = null;
            SelectedCompany = null;
            SelectedPlatform = null;
            // With the Filter function off, the shop, company and platform lists are not loaded.
            if (SelectedSQLConnection == null || !Setting.RevenueStatistics.Filter.Active) return;
            SQLConnectionModel db = SelectedSQLConnection;
            // The three queries run one after another; a failed one still assigns the query's Data
            // and puts its error in Message.
            Shops = Rows(await JTLSQLAccess.GetAllActiveShops(db));
            Companies = Rows(await JTLSQLAccess.GetAllActiveCompanies(db));
            Platforms = Rows(await JTLSQLAccess.GetAllActivePlatforms(db));
        }

        /// <summary>
        /// Cost parameters come from the connection's product statistics settings (their defaults
        /// when none are stored).
        /// </summary>
        public async Task Update()
        {
            if (SelectedSQLConnection == null) return;
            SQLConnectionModel db = SelectedSQLConnection;
            // Read once, so every query and display in this run uses the same version.
            bool jtl16 = IsJTL16;
            // Cleared so that only failures of this run show; when several queries fail, Message
            // keeps the last error.
            Message = string.Empty;
            List<SQLFilter> filters = GetFilters(jtl16);
            // With no stored settings, a new ProductStatisticsSettings supplies its default cost
            // factors.
            ProductStatisticsSettings costs = SQLiteAccess.GetProductStatisticsSettings(CONNECTIONTYPES.SQL, db.kSQLConnection).Data ?? new ProductStatisticsSettings();

            SalesStatistics = YearSalesStatistics.FillEmptyMonths(Rows(jtl16
                ? await JTLSQLAccess16.GetRevenuesAndOrdersStatisticsByYear(db, Year, filters)
                : await JTLSQLAccess.GetRevenuesAndOrdersStatisticsByYear(db, Year, filters)));
            // 1.6 builds the month rows from three queries: revenues, costs using the fallback and
            // plausibility factors, and returns. 1.4 gets them from one query that takes EKFactor,
            // Lower, Upper and the UseUVP flag.
            if (jtl16)
            {
                YearRevenues = YearRevenueStatistics.CalcYearRevenueStatistics(
                    Rows(await JTLSQLAccess16.GetYearRevenues(db, Year, filters)),
                    Rows(await JTLSQLAccess16.GetYearCosts(db, Year, costs.FallbackFactor, costs.PlausibilityFactor, filters)),
                    Rows(await JTLSQLAccess16.GetYearRetoures(db, Year, filters)));
                // The other version's list is set to null, so it never holds rows from an earlier
                // run.
                MonthRevenues = null;
            }
            else
            {
                MonthRevenues = Rows(await JTLSQLAccess.GetMonthlyRevenueStatisticsByYear(db, Year, costs.EKFactor, costs.Lower, costs.Upper, costs.UseUVP, filters));
                YearRevenues = null;
            }
            Show(_mySalesGridView, SalesStatistics);
            Show(_salesChart, SalesStatistics, nameof(YearSalesStatistics.OrdersCount));
            // The cast gives both list types a common type for the conditional. The revenue chart
            // reads Revenue from 1.6 rows and NetRevenue from 1.4 rows.
            Show(_myRevGridView, jtl16 ? (IEnumerable)YearRevenues : MonthRevenues);
            Show(_revenueChart, jtl16 ? (IEnumerable)YearRevenues : MonthRevenues, jtl16 ? "Revenue" : "NetRevenue");

            // Sales and revenue are already shown by now, so with the Distribution function off
            // only the doughnuts are skipped.
            if (!Setting.RevenueStatistics.Distribution.Active) return;
            if (jtl16)
            {
                ProductGroupDistribution = Rows(await JTLSQLAccess16.GetProductGroupDistributionsByYear(db, Year, DistributionLevel, filters));
                ManufacturerDistribution = Rows(await JTLSQLAccess16.GetManufacturerDistributionsByYear(db, Year, DistributionLevel, filters));
                ShopDistribution = Rows(await JTLSQLAccess16.GetShopDistributionsByYear(db, Year, DistributionLevel, filters));
                PlatformDistribution = Rows(await JTLSQLAccess16.GetPlatformDistributionsByYear(db, Year, DistributionLevel, filters));
                CompanyDistribution = Rows(await JTLSQLAccess16.GetCompanyDistributionsByYear(db, Year, DistributionLevel, filters));
            }
            else
            {
                // Wawi 1.4 has no manufacturer or shop distribution query.
                ProductGroupDistribution = Rows(await JTLSQLAccess.GetProductGroupDistributionsByYear(db, Year, DistributionLevel, filters));
                // These null lists reach Show like any other and clear the items of those
                // doughnuts.
                ManufacturerDistribution = null;
                ShopDistribution = null;
                PlatformDistribution = Rows(await JTLSQLAccess.GetPlatformDistributionsByYear(db, Year, DistributionLevel, filters));
                CompanyDistribution = Rows(await JTLSQLAccess.GetCompanyDistributionsByYear(db, Year, DistributionLevel, filters));
            }
            // Every doughnut sizes its slices by the Qty of each row.
            Show(_productGroupDoughnut, ProductGroupDistribution, nameof(GroupedDistribution.Qty));
            Show(_manufacturerDoughnut, ManufacturerDistribution, nameof(GroupedDistribution.Qty));
            Show(_shopDoughnut, ShopDistribution, nameof(GroupedDistribution.Qty));
            Show(_platformDoughnut, PlatformDistribution, nameof(GroupedDistribution.Qty));
            Show(_companyDoughnut, CompanyDistribution, nameof(GroupedDistribution.Qty));
        }

        /// <summary>
        /// One mandatory condition on the order per chosen shop, company and platform.
        /// </summary>
        private List<SQLFilter> GetFilters(bool jtl16)
        {
            // With the Filter function off, the list stays empty and any chosen shop, company or
            // platform is ignored.
            List<SQLFilter> filters = new List<SQLFilter>();
            if (!Setting.RevenueStatistics.Filter.Active) return filters;
            // A missing choice adds nothing. Example: shop key 7 on 1.6 adds tAuftrag.kShop EQUAL
            // 7 as a mandatory condition.
            Action<string, int?> add = (column, key) =>
            {
                if (key != null) filters.Add(new SQLFilter(column, SQLOPERATORS.EQUAL, SQLFILTERCONDITIONS.MANDATORY, new List<string> { key.ToString() }));
            };
            // The column names differ between the 1.6 and 1.4 order tables, so each choice maps to
            // its version's column.
            add(jtl16 ? "tAuftrag.kShop" : "tBestellung.kShop", SelectedShop?.Key);
            add(jtl16 ? "tAuftrag.kFirmaHistory" : "tBestellung.kFirma", SelectedCompany?.Key);
            add(jtl16 ? "tAuftrag.kPlattform" : "tBestellung.nPlatform", SelectedPlatform?.Key);
            return filters;
        }

        private List<T> Rows<T>(Transact<List<T>> result)
        {
            // A failure records its error in Message but still returns Data, which callers use as
            // it is.
            if (!result.Info.Successfull) Message = result.Info.ErrorMessage;
            return result.Data;
        }

        /// <summary>
        /// Hands the rows to a grid, doughnut or chart (as bars per month) on the dispatcher.
        /// </summary>
        private void Show(object control, IEnumerable items, string valueProperty = null)
        {
            // Controls the view has not set are null and are skipped, so the view model works
            // without a view.
            if (control != null)
            {
                Dispatch(() => ShowOn(control, items, valueProperty));
            }
        }

        private static void ShowOn(object control, IEnumerable items, string valueProperty)
        {
            // A chart gets a fresh bar series each time, with categories from each row's Month
            // property and values from the named property. Any control that is neither a chart nor
            // a doughnut is cast to RadGridView, and a different type throws InvalidCastException.
            if (control is RadCartesianChart chart)
            {
                chart.Series.Clear();
                chart.Series.Add(new BarSeries { ItemsSource = items, CategoryBinding = new PropertyNameDataPointBinding("Month"), ValueBinding = new PropertyNameDataPointBinding(valueProperty) });
            }
            else if (control is DoughnutSeries doughnut)
            {
                doughnut.ValueBinding = new PropertyNameDataPointBinding(valueProperty);
                doughnut.ItemsSource = items;
            }
            else
            {
                ((RadGridView)control).ItemsSource = items;
            }
        }
    }
}
