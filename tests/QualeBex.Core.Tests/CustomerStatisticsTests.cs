using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class CustomerStatisticsTests
    {
        /// <summary>
        /// Columns and SQL types of the ranked customer rows. Every row passed to StartServer gives
        /// its values in this order.
        /// </summary>
        private static readonly string[] CustomerColumns = { "Key", "CustomerNr", "OrdersCount", "QtySum", "RevenueSum", "RevenueLessCredit" };
        private static readonly string[] CustomerTypes = { "int", "nvarchar", "int", "int", "float", "float" };

        private static TdsServer StartServer(params object[][] customers)
        {
            TdsServer server = new TdsServer().Start();
            // The monthly rows belong to customer key 2: month 1 with 0 orders and month 2 with 3.
            server.AddResult("v(SalesMonth)", new[] { "Key", "Month", "OrdersCount" }, new[] { "int", "int", "int" }, new object[] { 2, 1, 0 }, new object[] { 2, 2, 3 });
            server.AddResult("SELECT cKundenNr FROM", new[] { "cKundenNr" }, null, new object[] { "K1" }, new object[] { "K2" }, new object[] { "K3" });
            // The customers go in as the rows, so StartServer() with no arguments answers the
            // ranked query with no rows.
            server.AddResult("OrderSum.RevenueSum DESC", CustomerColumns, CustomerTypes, customers);
            return server;
        }

        private static CustomerStatisticsViewModel Connect(TdsServer server, string name)
        {
            SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel { Name = name, Server = "127.0.0.1," + server.Port, Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("pw"), cVersion = "v14xx" });
            CustomerStatisticsViewModel vm = new CustomerStatisticsViewModel();
            vm.SelectedSQLConnection = vm.SQLConnections.Last(c => c.Name == name);
            return vm;
        }

        [Fact]
        public async Task UpdateRanksCustomersAndThePickedOneGetsMonthlySalesAndHealth()
        {
            TestProfile.Start();
            // One chained assignment switches on the customer statistics, the ABC analysis and the
            // health status together.
            AnalysisStandIn.SetFunctions(TestProfile.Start(), s => s.CustomerStatistics.Active = s.CustomerStatistics.ABCAnalysis.Active = s.CustomerStatistics.HealthStatus.Active = true);

            using (TdsServer server = StartServer(new object[] { 1, "K1", 6, 30, 300.0, 300.0 }, new object[] { 2, "K2", 3, 15, 150.0, 150.0 }, new object[] { 3, "K3", 1, 5, 50.0, 50.0 }))
            {
                CustomerStatisticsViewModel vm = Connect(server, "Customers");
                // Revenues 300, 150 and 50 of 500 give running shares 60, 90 and 100. None is
                // below 50, so no customer is class A.
                vm.StatisticsSettings.RevClassThreshold1 = 50;
                await vm.Update();
                vm.SelectedCustomerNumber = "K2";
                await vm.UpdateCustomer();

                Assert.Equal(new[] { "B", "C", "C" }, vm.CustomerStatistics.Select(c => c.RevenueClass));
                Assert.Equal(new[] { 0, 3 }, vm.CustomerMonthSales.Select(m => m.OrdersCount));
                // The monthly query is sent for K2, whose key in the ranked rows is 2.
                Assert.Equal(2, Convert.ToInt32(server.Received.Last(s => s.Text.Contains("v(SalesMonth)")).Parameters["@kKunde"]));
                // K2's 3 orders against the top customer's 6 give 50.
                Assert.Equal(50, vm.HealthFigures.Single(h => h.Label == "Bestellungen").Value);
                // The third argument compares the double to six decimal places.
                Assert.Equal(45, vm.AvgHealthFigures.Single(h => h.Label == "Artikel").Value, 6);
            }
        }

        [Fact]
        public async Task SettingsAreAddedWithDefaultsAndReadBackPerConnection()
        {
            TestProfile.Start();
            using (TdsServer server = StartServer())
            {
                CustomerStatisticsViewModel vm = Connect(server, "SettingsA");
                // The view model gets settings for SettingsA here, and a is kept to compare after
                // switching connections.
                CustomerStatisticsSettings a = vm.StatisticsSettings;
                // Only A is changed, so the checks below show that B starts from the defaults and
                // that A's 95 comes back when A is selected again.
                a.SoldClassThreshold2 = 95;
                await vm.Update();
                // Connect stores a second connection and builds a second view model only to reach
                // it. That connection is then selected on the first view model.
                vm.SelectedSQLConnection = Connect(server, "SettingsB").SelectedSQLConnection;
                CustomerStatisticsSettings b = vm.StatisticsSettings;
                vm.SelectedSQLConnection = vm.SQLConnections.Last(c => c.Name == "SettingsA");

                Assert.NotEqual(a.Key, b.Key);
                // 90 and 75 are the defaults a new connection's settings get.
                Assert.Equal(90, b.SoldClassThreshold2);
                Assert.Equal(75, b.RevClassThreshold1);
                Assert.Equal(a.Key, vm.StatisticsSettings.Key);
                Assert.Equal(95, vm.StatisticsSettings.SoldClassThreshold2);
            }
        }

        [Fact]
        public async Task AnalyserGivesClassesByCumulativeShareAndDashesWithoutAbc()
        {
            TestProfile.Start();
            using (TdsServer server = StartServer(new object[] { 1, "K1", 1, 10, 50.0, 40.0 }, new object[] { 2, "K2", 1, 60, 30.0, 30.0 }, new object[] { 3, "K3", 1, 30, 20.0, 20.0 }))
            {
                SQLConnectionModel db = Connect(server, "Analyser").SelectedSQLConnection;
                ECSetting setting = new ECSetting();
                setting.CustomerStatistics.ABCAnalysis.Active = true;

                // The same settings and dates are used in both calls. The result is sorted by Key
                // so the asserted classes line up with K1, K2 and K3.
                List<CustomerStatistic> ranked = (await CustomerStatisticsAnalyser.CalcCustomerStatistics(setting, db, new CustomerStatisticsSettings(), null, DateTime.Today.AddYears(-1), DateTime.Today, true))
                    .OrderBy(c => c.Key).ToList();
                setting.CustomerStatistics.ABCAnalysis.Active = false;
                List<CustomerStatistic> plain = await CustomerStatisticsAnalyser.CalcCustomerStatistics(setting, db, new CustomerStatisticsSettings(), null, DateTime.Today.AddYears(-1), DateTime.Today, true);

                // Revenue 50/30/20 gives running shares 50, 80, 100; quantity 60/30/10 gives 60, 90, 100
                // (90 is not below 90); revenue less credit 40/30/20 of 90 gives 44, 78, 100.
                Assert.Equal(new[] { "A", "B", "C" }, ranked.Select(c => c.RevenueClass));
                // Ordered by key, the quantities give K1 (10, share 100) C, K2 (60) A and K3 (30,
                // share 90) C.
                Assert.Equal(new[] { "C", "A", "C" }, ranked.Select(c => c.SoldClass));
                Assert.Equal(new[] { "A", "B", "C" }, ranked.Select(c => c.RevenueLessCreditClass));
                // With the ABC analysis off, each class is "-", so the three joined give "---".
                Assert.All(plain, c => Assert.Equal("---", c.RevenueClass + c.SoldClass + c.RevenueLessCreditClass));
            }
        }

        [Fact]
        public void HealthAgainstTopMarksFollowsTheTopAndAverageRules()
        {
            // best holds every top mark: 12 orders, 1000 revenue, 100 credit, 4 returned and 50
            // quantity. none leaves every figure at its default.
            CustomerStatistic best = new CustomerStatistic { OrdersCount = 12, RevenueSum = 1000, CreditValue = 100, RetQtySum = 4, QtySum = 50 };
            CustomerStatistic middle = new CustomerStatistic { OrdersCount = 3, RevenueSum = 500, QtySum = 20 };
            CustomerStatistic none = new CustomerStatistic();
            CustomerTopMarks marks = new CustomerTopMarks(new List<CustomerStatistic> { best, middle, none });
            Func<CustomerStatistic, CustomerHealthType, bool, double> health = (c, type, avg) => new CustomerHealth(c, marks, type, avg).Value;

            // Without the average, a figure is the share of the top mark: 3 of 12 orders is 25,
            // 500 of 1000 revenue is 50, and 20 of 50 quantity is 40.
            Assert.Equal(25, health(middle, CustomerHealthType.ORDERS, false));
            Assert.Equal(50, health(middle, CustomerHealthType.REV, false));
            Assert.Equal(40, health(middle, CustomerHealthType.QTY, false));
            // Credit and returns count the other way. middle, with no credit, scores 100, and
            // best, with the top returns of 4, scores 0.
            Assert.Equal(100, health(middle, CustomerHealthType.CREDITVAL, false));
            Assert.Equal(0, health(best, CustomerHealthType.RET, false));
            Assert.Equal(100, health(best, CustomerHealthType.ORDERS, true));
            Assert.Equal(30, health(middle, CustomerHealthType.ORDERS, true));
            Assert.Equal(0, health(best, CustomerHealthType.CREDITVAL, true));
            // none, with nothing canceled, scores 100 against the average.
            Assert.Equal(100, health(none, CustomerHealthType.CANCELED, true));
            // health captured the variable marks, so it uses this new instance. Even with every
            // top mark at zero, the empty customer scores 100 on orders.
            marks = new CustomerTopMarks(new List<CustomerStatistic> { none });
            Assert.Equal(100, health(none, CustomerHealthType.ORDERS, false));
        }
    }
}
