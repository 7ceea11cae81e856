using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// Customers of a period with their A/B/C classes; the customer picked by number gets its
    /// orders per month and, with the HealthStatus function, its health figures.
    /// </summary>
    public class CustomerStatisticsViewModel : AnalysisViewModel
    {
        // Kept in an object field, as in AnalysisViewModel, so the view model loads without WPF.
        private object _myResultGridView;
        private bool _gridLayoutLoaded;

        public CustomerStatisticsViewModel() : base(PERSISTENCELOCATIONS.CustomerStatisticsDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
            ExportCommand = new RelayCommand(() => Export(MyResultGridView, Setting.CustomerStatistics.Export));
        }

        public RadGridView MyResultGridView { get { return (RadGridView)_myResultGridView; } set { _myResultGridView = value; } }

        public ICommand UpdateCommand { get; }

        public ICommand ExportCommand { get; }

        public DateTime From { get; set; } = new DateTime(DateTime.Today.Year, 1, 1);

        public DateTime To { get; set; } = DateTime.Today;

        public bool BuyingCustomersOnly { get; set; } = true;

        private CustomerStatisticsSettings _statisticsSettings;

        /// <summary>
        /// The class thresholds of the selected connection.
        /// </summary>
        public CustomerStatisticsSettings StatisticsSettings
        {
            get { return _statisticsSettings; }
            private set
            {
                _statisticsSettings = value;
                OnPropertyChanged(nameof(StatisticsSettings));
            }
        }

        private List<string> _customerNumbers;

        public List<string> CustomerNumbers
        {
            get { return _customerNumbers; }
            private set
            {
                _customerNumbers = value;
                OnPropertyChanged(nameof(CustomerNumbers));
            }
        }

        private string _selectedCustomerNumber;

        public string SelectedCustomerNumber
        {
            get { return _selectedCustomerNumber; }
            set
            {
                _selectedCustomerNumber = value;
                OnPropertyChanged(nameof(SelectedCustomerNumber));
                _ = UpdateCustomer();
            }
        }

        public List<CustomerStatistic> CustomerStatistics { get; private set; }

        private List<CustomersMonthSalesStatistics> _customerMonthSales;
        private List<CustomerHealth> _healthFigures, _avgHealthFigures;

        public List<CustomersMonthSalesStatistics> CustomerMonthSales { get { return _customerMonthSales; } private set { _customerMonthSales = value; OnPropertyChanged(nameof(CustomerMonthSales)); } }

        /// <summary>
        /// The picked customer against the best figure of all customers.
        /// </summary>
        public List<CustomerHealth> HealthFigures { get { return _healthFigures; } private set { _healthFigures = value; OnPropertyChanged(nameof(HealthFigures)); } }

        /// <summary>
        /// The picked customer against the average of all customers.
        /// </summary>
        public List<CustomerHealth> AvgHealthFigures { get { return _avgHealthFigures; } private set { _avgHealthFigures = value; OnPropertyChanged(nameof(AvgHealthFigures)); } }

        /// <summary>
        /// Loads the connection's thresholds (stored with their defaults when it has none yet) and
        /// its customer numbers.
        /// </summary>
        protected override async void OnSQLConnectionChanged()
        {
            SQLConnectionModel db = SelectedSQLConnection;
            StatisticsSettings = db == null ? null : LoadSettings(db.kSQLConnection);
            CustomerNumbers = db == null ? null : (await JTLSQLAccess.GetAllCustomerNumbers(db)).Data;
        }

        private static CustomerStatisticsSettings LoadSettings(int kConnection)
        {
            return ReadOrAddSettings(() => SQLiteAccess.GetCustomerStatisticsSettings(CONNECTIONTYPES.SQL, kConnection).Data,
                () => SQLiteAccess.AddCustomerStatisticsSettings(new CustomerStatisticsSettings { kConnectionType = 1, kConnection = kConnection }));
        }

        /// <summary>
        /// Saves the thresholds it runs with.
        /// </summary>
        public async Task Update()
        {
            if (SelectedSQLConnection == null) return;
            SQLiteAccess.UpdateCustomerStatisticsSettings(StatisticsSettings);
            CustomerStatistics = await CustomerStatisticsAnalyser.CalcCustomerStatistics(Setting, SelectedSQLConnection, StatisticsSettings, null, From, To, BuyingCustomersOnly);
            if (_myResultGridView != null)
            {
                Dispatch(() =>
                {
                    MyResultGridView.ItemsSource = CustomerStatistics;
                    if (!_gridLayoutLoaded)
                    {
                        LoadGridLayout(MyResultGridView, PERSISTENCELOCATIONS.CustomerStatisticsResultGridView);
                        _gridLayoutLoaded = true;
                    }
                });
            }
            await UpdateCustomer();
        }

        /// <summary>
        /// Monthly orders in the year of To; only customers of the last update can be looked up.
        /// </summary>
        public async Task UpdateCustomer()
        {
            CustomerStatistic customer = CustomerStatistics?.FirstOrDefault(c => c.CustomerNr == SelectedCustomerNumber);
            CustomerMonthSales = customer == null ? null : (IsJTL16
                ? await JTLSQLAccess16.GetCustomersYearSalesStatistics(SelectedSQLConnection, customer.Key, To.Year)
                : await JTLSQLAccess.GetCustomersYearSalesStatistics(SelectedSQLConnection, customer.Key, To.Year)).Data;
            bool health = customer != null && Setting.CustomerStatistics.HealthStatus.Active;
            CustomerTopMarks marks = health ? new CustomerTopMarks(CustomerStatistics) : null;
            List<CustomerHealthType> types = Enum.GetValues(typeof(CustomerHealthType)).Cast<CustomerHealthType>().ToList();
            HealthFigures = health ? types.Select(t => new CustomerHealth(customer, marks, t)).ToList() : null;
            AvgHealthFigures = health ? types.Select(t => new CustomerHealth(customer, marks, t, true)).ToList() : null;
        }
    }
}
