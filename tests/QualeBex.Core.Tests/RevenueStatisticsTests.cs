/*
 * Checks that a Wawi 1.6 connection brings monthly orders, revenue, cost, returns and both
 * distributions to the revenue page for one shop and year, with zeros in months that have no data.
 * A second test feeds CalcYearRevenueStatistics unsorted month lists with a gap and checks the
 * per-month values and running totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class RevenueStatisticsTests
    {
        [Fact]
        public async Task UpdateOnWawi16FillsSalesRevenueAndDistributionsForTheChosenShop()
        {
            TestProfile.Start();
            // Turns on revenue statistics together with its filter and distribution functions in
            // one chained assignment.
            AnalysisStandIn.SetFunctions(TestProfile.Start(), s => s.RevenueStatistics.Active = s.RevenueStatistics.Filter.Active = s.RevenueStatistics.Distribution.Active = true);

            using (TdsServer server = new TdsServer().Start())
            {
                // Only months 2 and 5 have rows, so months 1, 3 and 4 read 0 orders, while the
                // cumulative count carries 4 through months 3 and 4.
                server.AddResult("OrdersCountCumulative", new[] { "Month", "OrdersCount", "OrdersCountDiff", "OrdersCountCumulative", "AvgBasket", "AvgCumulativeBasket" },
                    new[] { "int", "int", "int", "int", "real", "real" }, new object[] { 2, 4, 0, 4, 25f, 25f }, new object[] { 5, 6, 2, 10, 50f, 40f });
                // The return rows arrive with month 5 before month 2. They are matched by month,
                // giving 2 in February and 6 in May.
                server.AddResult("'RetouredValue'", new[] { "Month", "RetouredValue" }, new[] { "int", "real" }, new object[] { 5, 6f }, new object[] { 2, 2f });
                server.AddResult("AS 'Cost'", new[] { "Month", "Cost" }, new[] { "int", "real" }, new object[] { 5, 60f });
                server.AddResult("AS 'Revenue'", new[] { "Month", "Revenue" }, new[] { "int", "real" }, new object[] { 2, 100f }, new object[] { 5, 300f });
                // The product group distribution is registered under tWarengruppe, and the shop
                // distribution under the more general DistributionName text.
                server.AddResult("tWarengruppe", new[] { "DistributionName", "Qty", "TotalSum", "Percentage" }, new[] { "nvarchar", "int", "int", "real" },
                    new object[] { "Bücher", 8, 10, 80f }, new object[] { "Sonstige", 2, 10, 20f });
                server.AddResult("DistributionName", new[] { "DistributionName", "Qty", "TotalSum", "Percentage" }, new[] { "nvarchar", "int", "int", "real" },
                    new object[] { "Alle", 10, 10, 100f });
                // A v16xx connection makes the queries use the tAuftrag tables. Its password goes
                // through Helper.Encrypt, as stored connections hold it.
                SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel { Name = "Revenue16", Server = "127.0.0.1," + server.Port, Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("pw"), Version = JTLVERSION.v16xx, cVersion = "v16xx" });

                RevenueStatisticsViewModel vm = new RevenueStatisticsViewModel();
                // Last picks the newest row named Revenue16 if the profile holds more than one.
                vm.SelectedSQLConnection = vm.SQLConnections.Last(c => c.Name == "Revenue16");
                vm.Year = 2024;
                vm.SelectedShop = new JTLShop { Key = 3, Name = "Shop" };
                await vm.Update();

                // Five rows cover months 1 to 5, the last month with data.
                Assert.Equal(new[] { 0, 4, 0, 0, 6 }, vm.SalesStatistics.Select(s => s.OrdersCount));
                Assert.Equal(new[] { 0, 4, 4, 4, 10 }, vm.SalesStatistics.Select(s => s.OrdersCountCumulative));
                Assert.Equal(new float[] { 0, 100, 0, 0, 300 }, vm.YearRevenues.Select(r => r.Revenue));
                Assert.Equal(new float[] { 0, 0, 0, 0, 60 }, vm.YearRevenues.Select(r => r.Cost));
                Assert.Equal(new float[] { 0, 2, 0, 0, 6 }, vm.YearRevenues.Select(r => r.RetouredValue));
                Assert.Equal(new[] { "Bücher", "Sonstige" }, vm.ProductGroupDistribution.Select(d => d.DistributionName));
                Assert.Equal("Alle", vm.ShopDistribution.Single().DistributionName);
                List<ReceivedStatement> yearly = server.Received.Where(s => s.Text.Contains("YEAR(tAuftrag.dErstellt) = @year")).ToList();
                // Nine statements filter by @year, and each must carry the chosen shop's key 3.
                Assert.Equal(9, yearly.Count);
                Assert.All(yearly, s => Assert.Contains("tAuftrag.kShop = 3", s.Text));
            }
        }

        [Fact]
        public void CalcYearRevenueStatisticsGivesEachMonthItsOwnCostsAndReturnsAndCarriesTotalsOverAnEmptyMonth()
        {
            // Revenue covers months 1, 2 and 4, while the costs and returns are listed out of
            // month order.
            List<YearRevenueStatistics> rows = YearRevenueStatistics.CalcYearRevenueStatistics(
                new List<MonthRevenueSum> { new MonthRevenueSum { Month = 1, Revenue = 100 }, new MonthRevenueSum { Month = 2, Revenue = 200 }, new MonthRevenueSum { Month = 4, Revenue = 400 } },
                new List<MonthCostSum> { new MonthCostSum { Month = 4, Cost = 40 }, new MonthCostSum { Month = 1, Cost = 10 } },
                new List<MonthRetoureSum> { new MonthRetoureSum { Month = 2, RetouredValue = 2 }, new MonthRetoureSum { Month = 4, RetouredValue = 4 }, new MonthRetoureSum { Month = 1, RetouredValue = 1 } });

            // Month 3 appears in none of the lists and is inserted as a zero row.
            Assert.Equal(new[] { 1, 2, 3, 4 }, rows.Select(r => r.Month));
            Assert.Equal(new float[] { 10, 0, 0, 40 }, rows.Select(r => r.Cost));
            Assert.Equal(new float[] { 1, 2, 0, 4 }, rows.Select(r => r.RetouredValue));
            // Profit is revenue minus cost, leaving returns aside: 100 − 10 = 90, 200 − 0 = 200
            // and 400 − 40 = 360.
            Assert.Equal(new float[] { 90, 200, 0, 360 }, rows.Select(r => r.Profit));
            // Revenue runs 100, 300, then holds 300 over the empty month, then 700. Profit
            // likewise runs 90, 290, 290, 650.
            Assert.Equal(new float[] { 100, 300, 300, 700 }, rows.Select(r => r.RevenueCumulative));
            Assert.Equal(new float[] { 90, 290, 290, 650 }, rows.Select(r => r.ProfitCumulative));
        }
    }
}
