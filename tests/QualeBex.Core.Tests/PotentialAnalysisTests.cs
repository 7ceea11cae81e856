/*
 * Runs the potential analysis against a TdsServer that holds fixed result rows registered under a
 * piece of query text, with the connection and function switches set up through AnalysisStandIn.
 * Run starts the profile and server, loads two products, registers the connection, runs Update and
 * returns the view model. The caller disposes the server it hands out. Further tests check that
 * chosen product groups reach the query's WHERE text, that details come from version-dependent
 * tables, and how SQLFilter renders a nested group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class PotentialAnalysisTests
    {
        /// <summary>
        /// Columns and Types pair up by position, and each row's values follow the same order.
        /// </summary>
        private static readonly string[] Columns = { "Key", "ReviewPeriodDays", "DaysNotAvailable", "SoldInReviewPeriod", "AvailableStock", "OwnStock", "InFlow", "RealAvgNetSalesPrice", "TotalEK", "FallbackDeliveryTime" };
        private static readonly string[] Types = { "int", "int", "int", "float", "int", "int", "int", "float", "float", "int" };

        /// <summary>
        /// Product 1 was available 60 of 90 days (plausible at 50 %): 1 sold a day, so 30 missed
        /// units at 20 (cover 12) and 40 days of reach with inflow against 20 days of delivery.
        /// Product 2 was available 30 of 90 days (implausible): no potential, 3 days of reach
        /// against 5 days of delivery.
        /// </summary>
        private static PotentialAnalysisViewModel Run(Action<ECSetting> functions, out TdsServer server)
        {
            ApplicationViewModel app = TestProfile.Start();
            server = new TdsServer().Start();
            server.AddResult("FallbackDeliveryTime", Columns, Types,
                new object[] { 1, 90, 30, 60.0, 30, 30, 10, 20.0, 8.0, 20 },
                new object[] { 2, 90, 60, 30.0, 1, 1, 0, 20.0, 8.0, 5 });
            SQLConnectionModel db = AnalysisStandIn.Connect(server);
            AnalysisStandIn.SetFunctions(app, functions);
            // ShowOnlyPlausible is set, yet the tests below still find the implausible row and
            // both rows in Results.
            PotentialAnalysisViewModel vm = new PotentialAnalysisViewModel { ShowOnlyPlausible = true };
            // Picks the connection just registered by its key rather than by its position in the
            // list.
            vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.kSQLConnection == db.kSQLConnection);
            // Update is async, and GetAwaiter().GetResult() blocks the synchronous caller until
            // Results is filled.
            vm.Update().GetAwaiter().GetResult();
            return vm;
        }

        [Fact]
        public void UpdateGivesPotentialPlausibilityAndPriority()
        {
            PotentialAnalysisViewModel vm = Run(s => s.PotentialAnalysis.LastOrderDate.Active = true, out TdsServer server);
            using (server)
            {
                PotentialanalysisModel plausible = vm.Results.Single(r => r.Key == 1);
                PotentialanalysisModel implausible = vm.Results.Single(r => r.Key == 2);

                Assert.True(plausible.PlausiblePotential);
                // Row 1 sells 60 in 60 available days, which is 1 a day. Its 30 unavailable days
                // give 30 units, 30 × 20 = 600 turnover and 30 × (20 − 8) = 360 cover.
                Assert.Equal(30, plausible.QtyIfAvailable, 6);
                Assert.Equal(600, plausible.PotentialGrossTurnOver, 6);
                Assert.Equal(360, plausible.PotentialCoverAmount, 6);
                // With LastOrderDate on, the priority is graded by reach against delivery time:
                // row 1 gets "medium" and row 2, whose reach falls short of its delivery time,
                // gets "urgent".
                Assert.Equal("medium", plausible.OrderPriority);

                Assert.False(implausible.PlausiblePotential);
                // An implausible row gets no turnover at all, although its 60 missing days would
                // otherwise yield some.
                Assert.Equal(0, implausible.PotentialGrossTurnOver);
                Assert.Equal("urgent", implausible.OrderPriority);
            }
        }

        [Fact]
        public void EveryRowIsUrgentWithoutLastOrderDateFunction()
        {
            // With LastOrderDate off the priority is not graded, and every row reads "urgent".
            PotentialAnalysisViewModel vm = Run(s => s.PotentialAnalysis.LastOrderDate.Active = false, out TdsServer server);
            using (server)
            {
                Assert.Equal(2, vm.Results.Count);
                Assert.All(vm.Results, r => Assert.Equal("urgent", r.OrderPriority));
            }
        }

        /// <summary>
        /// The product groups chosen on the page reach the analysis query as WHERE text; the
        /// selected row loads its details, from the 1.6 tables for a Wawi 1.6 connection.
        /// </summary>
        [Fact]
        public void ChosenFiltersReachTheQueryAndSelectedRowLoadsDetails()
        {
            ApplicationViewModel app = TestProfile.Start();
            using (TdsServer server = new TdsServer().Start())
            {
                // A result with only a Key column is enough to give one row to select later.
                server.AddResult("FallbackDeliveryTime", new[] { "Key" }, new[] { "int" }, new object[] { 7 });
                server.AddResult("tWarengruppe", new[] { "Key", "Name" }, new[] { "int", "nvarchar" }, new object[] { 3, "Bücher" }, new object[] { 4, "Spiele" });
                // Sales-per-day rows registered under tBestellung text, which the details query of
                // a default-version connection contains.
                server.AddResult("CONVERT(DATE,tBestellung.dErstellt)", new[] { "SaleDay", "Sold", "Orders" }, new[] { "datetime", "int", "int" }, new object[] { new DateTime(2024, 5, 2), 4, 2 });
                SQLConnectionModel db = AnalysisStandIn.Connect(server);
                AnalysisStandIn.SetFunctions(app, s =>
                {
                    s.PotentialAnalysis.DefaultFilters.Active = true;
                    s.PotentialAnalysis.ProductHistory.Active = true;
                });
                PotentialAnalysisViewModel vm = new PotentialAnalysisViewModel();
                vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.kSQLConnection == db.kSQLConnection);
                vm.Update().GetAwaiter().GetResult();
                // The first Update fills ProductGroups. Selecting group 3 then needs a second
                // Update to rerun the query with the filter.
                vm.ProductGroups.Single(g => g.Item.Key == 3).Selected = true;
                vm.Update().GetAwaiter().GetResult();

                // The last query containing FallbackDeliveryTime comes from the second Update and
                // must carry the group filter.
                Assert.Contains(" AND (tArtikel.kWarengruppe IN (3)) ", server.Received.Last(r => r.Text.Contains("FallbackDeliveryTime")).Text);

                vm.SelectedResult = vm.Results.Single();
                vm.LoadDetails().GetAwaiter().GetResult();
                Assert.Equal(4, vm.SalesPerDay.Single().Sold);

                // A Wawi 1.6 connection reads the details from the 1.6 tables.
                server.AddResult("CONVERT(DATE,tAuftrag.dErstellt)", new[] { "SaleDay", "Sold", "Orders" }, new[] { "datetime", "int", "int" }, new object[] { new DateTime(2024, 5, 2), 6, 3 });
                // A v16xx connection on the same server switches the details query to the tAuftrag
                // tables. It then hits the second registered row (6 sold), and its text names
                // Verkauf.tAuftragPosition.
                vm.SelectedSQLConnection = AnalysisStandIn.Connect(server, "v16xx");
                vm.LoadDetails().GetAwaiter().GetResult();
                Assert.Equal(6, vm.SalesPerDay.Single().Sold);
                Assert.Contains("Verkauf.tAuftragPosition", server.Received.Last(r => r.Text.Contains("SaleDay")).Text);
            }
        }

        /// <summary>
        /// A filter list renders the WHERE text that the queries embed; a nested group closes the
        /// parenthesis it opens.
        /// </summary>
        [Fact]
        public void FilterListRendersWhereText()
        {
            SQLFilter first = new SQLFilter("tArtikel.kWarengruppe", SQLOPERATORS.IN, SQLFILTERCONDITIONS.MANDATORY, new List<string> { "1", "2" });
            SQLFilter nested = new SQLFilter(SQLFILTERCONDITIONS.MANDATORY, new List<SQLFilter>
            {
                new SQLFilter("tArtikel.kHersteller", SQLOPERATORS.EQUAL, SQLFILTERCONDITIONS.NULL, new List<string> { "5" }),
                new SQLFilter("tArtikel.kHersteller", SQLOPERATORS.ISNULL, SQLFILTERCONDITIONS.OPTIONAL)
            });

            // GetExpression(true) writes the leading WHERE. The nested filter, called without it,
            // is joined by AND, and its optional member by OR.
            string where = first.GetExpression(true) + nested.GetExpression();

            Assert.StartsWith(" WHERE (tArtikel.kWarengruppe IN (1,2)) \r\n AND ( (tArtikel.kHersteller = 5) \r\n OR (tArtikel.kHersteller IS NULL ) \r\n)", where);
            // Equal counts of opening and closing parentheses show the nested group closes what it
            // opens.
            Assert.Equal(where.Count(c => c == '('), where.Count(c => c == ')'));
        }
    }
}
