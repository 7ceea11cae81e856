/*
 * Tests the product statistics page and its analyser against TdsServer results. It covers settings
 * kept per connection, the Update path that fills variation names, statistics and class counts,
 * and ABC classes ranked by cumulative share. The four shared rows are shaped so that the default
 * thresholds of 75 and 90 put products into distinct classes. ViewModelFor selects a connection by
 * key on a fresh view model, which loads that connection's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class ProductStatisticsTests
    {
        /// <summary>
        /// This text occurs in the statistics query. It both registers its result and finds the
        /// statement again in server.Received.
        /// </summary>
        private const string StatisticsQuery = "AS 'SoldSum'";

        private static readonly string[] Columns = { "Key", "SKU", "Revenue", "SoldSum" };
        private static readonly string[] Types = { "int", "nvarchar", "float", "float" };

        // Revenue shares 50/30/15/5 % and quantity shares 10/60/20/10 % against the default
        // thresholds 75 and 90.
        private static readonly object[][] Rows =
        {
            new object[] { 1, "P1", 500.0, 10.0 },
            new object[] { 2, "P2", 300.0, 60.0 },
            new object[] { 3, "P3", 150.0, 20.0 },
            new object[] { 4, "P4", 50.0, 10.0 }
        };

        private static ProductStatisticsViewModel ViewModelFor(SQLConnectionModel db)
        {
            ProductStatisticsViewModel vm = new ProductStatisticsViewModel();
            vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.kSQLConnection == db.kSQLConnection);
            return vm;
        }

        [Fact]
        public void SettingsAreAddedWithDefaultsAndKeptPerConnection()
        {
            TestProfile.Start();
            using (TdsServer first = new TdsServer().Start())
            using (TdsServer second = new TdsServer().Start())
            {
                SQLConnectionModel a = AnalysisStandIn.Connect(first);
                SQLConnectionModel b = AnalysisStandIn.Connect(second);
                ProductStatisticsViewModel vm = ViewModelFor(a);
                // A connection with nothing saved starts with the default threshold of 75.
                Assert.Equal(75, vm.Settings.RevClassThreshold1);
                vm.Settings.RevClassThreshold1 = 60;
                vm.Settings.VarGroup1 = "Farbe";
                // SaveSettings stores the values under connection a only. Switching to b shows 75
                // again, and a fresh view model for a reads back 60, "Farbe" and a's key.
                vm.SaveSettings();

                vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.kSQLConnection == b.kSQLConnection);
                Assert.Equal(75, vm.Settings.RevClassThreshold1);

                ProductStatisticsSettings stored = ViewModelFor(a).Settings;
                Assert.Equal(60, stored.RevClassThreshold1);
                Assert.Equal("Farbe", stored.VarGroup1);
                Assert.Equal(a.kSQLConnection, stored.kConnection);
            }
        }

        /// <summary>
        /// The page's update: the variation groups fill the combo boxes' source and the chosen
        /// ones reach the statistics query; the products get their classes and the class
        /// doughnuts their counts.
        /// </summary>
        [Fact]
        public void UpdateFillsStatisticsClassesAndVariationGroups()
        {
            ApplicationViewModel app = TestProfile.Start();
            using (TdsServer server = new TdsServer().Start())
            {
                server.AddResult(StatisticsQuery, Columns, Types, Rows);
                server.AddResult("tEigenschaftSprache", new[] { "cName" }, new[] { "nvarchar" }, new object[] { "Farbe" }, new object[] { "Größe" });
                AnalysisStandIn.SetFunctions(app, s =>
                {
                    s.ProductStatistics.ABCAnalysis.Active = true;
                    s.ProductStatistics.VariationGroups.Active = true;
                });
                ProductStatisticsViewModel vm = ViewModelFor(AnalysisStandIn.Connect(server));
                // VarGroup1 is chosen before Update, so the statistics query carries it as the
                // literal N'Größe'.
                vm.Settings.VarGroup1 = "Größe";

                vm.Update().GetAwaiter().GetResult();

                Assert.Equal(new[] { "Farbe", "Größe" }, vm.VariationNames);
                Assert.Contains("N'Größe'", server.Received.Last(r => r.Text.Contains(StatisticsQuery)).Text);
                Assert.Equal(4, vm.Statistics.Count);
                // Cumulative revenue: P1 at 50 % is A, P2 at 80 % is B, and P3 at 95 % and P4 at
                // 100 % are C, which gives A:1, B:1, C:2.
                Assert.Equal(new[] { "A:1", "B:1", "C:2" }, vm.RevenueClasses.Select(c => c.Class + ":" + c.Count));
                // Quantity class A holds P2 alone, with its 60 units.
                Assert.Equal(60, vm.QtyClasses.Single(c => c.Class == "A").Qty);
            }
        }

        /// <summary>
        /// The analyser ranks by cumulative share against the connection's thresholds, and marks
        /// every product "-" while the ABC function is off.
        /// </summary>
        [Fact]
        public void CalcProductStatisticsGivesAbcClassesOrDashWithoutFunction()
        {
            ApplicationViewModel app = TestProfile.Start();
            using (TdsServer server = new TdsServer().Start())
            {
                server.AddResult(StatisticsQuery, Columns, Types, Rows);
                SQLConnectionModel db = AnalysisStandIn.Connect(server);
                ProductStatisticsSettings settings = new ProductStatisticsSettings();
                Func<List<ProductStatistic>> calc = () => ProductStatisticsAnalyser.CalcProductStatistics(app.Setting, db, settings,
                    new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), new List<SQLFilter>(), new List<SQLFilter>()).GetAwaiter().GetResult();

                AnalysisStandIn.SetFunctions(app, s => s.ProductStatistics.ABCAnalysis.Active = true);
                // Ordering by Key lets the expected arrays list products 1 to 4 in turn.
                List<ProductStatistic> ranked = calc().OrderBy(p => p.Key).ToList();
                // Revenue 50, 80, 95, 100 %; quantity (by 60, 20, 10, 10) 60, 80, 90, 100 %.
                Assert.Equal(new[] { "A", "B", "C", "C" }, ranked.Select(p => p.RevenueClass));
                // P2's 60 reaches 60 % (A) and P3's 20 reaches 80 % (B). Whichever 10-unit product
                // comes third reaches exactly 90 % and is already C, as is the last at 100 %.
                Assert.Equal(new[] { "C", "A", "B", "C" }, ranked.Select(p => p.QtyClass));

                AnalysisStandIn.SetFunctions(app, s => s.ProductStatistics.ABCAnalysis.Active = false);
                // With ABC analysis off, both classes are "-", checked together as "--".
                Assert.All(calc(), p => Assert.Equal("--", p.RevenueClass + p.QtyClass));
            }
        }
    }
}
