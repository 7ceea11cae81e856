using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// Product labels: label settings per connection, the labels LabelManager's thresholds
    /// give on rows of the SQL Server stand-in and their way into the history, and the import
    /// through the JTL-Ameise stand-in.
    /// </summary>
    public class LabelTests
    {
        /// <summary>
        /// Columns and SQL types of the share rows answered in the Update test. Each row gives its
        /// values in this order.
        /// </summary>
        private static readonly string[] Shares = { "Key", "SKU", "ProductTitle", "VolumeShare", "RevenueShare" };
        private static readonly string[] ShareTypes = { "int", "nvarchar", "nvarchar", "real", "real" };

        [Fact]
        public void LabelSettingsAreAddedPerConnectionAndReadBackWithBothFlags()
        {
            TestProfile.Start();
            SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel { Name = "labels-settings", Server = "127.0.0.1,1", Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("p") });
            ProductLabelManagerViewModel vm = new ProductLabelManagerViewModel();
            // Selecting a connection that has no label yet gives the view model a label with a key
            // and relative thresholds switched on.
            vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.Name == "labels-settings");

            Assert.NotEqual(0, vm.Label.LabelKey);
            Assert.True(vm.Label.UseRelativeThresholds);
            vm.Label.UseRelativeThresholds = false;
            vm.Label.CalcLoosersToo = true;
            // Both flags are changed and stored, then read back by connection type and connection
            // key.
            Assert.True(SQLiteAccess.UpdateTopSellerLabel(vm.Label).Successfull);

            TopsellerLabel stored = SQLiteAccess.GetTopSellerLabelByConnection(CONNECTIONTYPES.SQL, vm.SelectedSQLConnection.kSQLConnection).Data;
            Assert.Equal(vm.Label.LabelKey, stored.LabelKey);
            Assert.False(stored.UseRelativeThresholds);
            Assert.True(stored.CalcLoosersToo);
        }

        [Fact]
        public async Task UpdateReplacesTheDaysLabelsInTheHistoryWithWhatTheThresholdsSay()
        {
            // One chained assignment switches on the label manager and both label kinds.
            AnalysisStandIn.SetFunctions(TestProfile.Start(), s => s.ProductLabelManager.Active = s.ProductLabelManager.TopsellerLabel.Active = s.ProductLabelManager.LongrunnerLabel.Active = true);
            using (TdsServer server = new TdsServer().Start())
            {
                server.AddResult("@@trancount", new[] { "n" }, new[] { "int" }, new object[] { 0 });
                // Each history table is described column by column for the bulk insert that writes
                // to it.
                AddHistoryTable(server, "tTORMELINTopsellerHistory", "kArtikel", "nLabeled", "dLabelDate", "fScore", "fMaxScore", "cLabel", "fRevenueSum", "fRevenueShare",
                    "fRevenueScore", "fVolumeSum", "fVolumeShare", "fVolumeScore", "fAvgPrice", "fStdPrice", "cSKU", "cProductTitle");
                AddHistoryTable(server, "tTORMELINLongrunnerHistory", "kArtikel", "nLabeled", "dLabelDate", "dLastTopsellerLabelDate", "cLabel", "nDaysLabeledAsTopseller", "nReviewPeriod", "fTopsellerQuote");
                // Scores with the default thresholds: A 4 + 7, B 3 + 2 (just the target), C 1 + 0.
                server.AddResult("WITH Totals AS", Shares, ShareTypes,
                    new object[] { 1, "A", "Alpha", 0.35, 0.6 },
                    new object[] { 2, "B", "Beta", 0.2, 0.15 },
                    new object[] { 3, "C", "Gamma", 0.12, 0.05 });
                string[] quotes = { "Key", "SKU", "LabelDate", "LastTopsellerLabelDate", "TopsellerQuote" };
                string[] quoteTypes = { "int", "nvarchar", "datetime", "datetime", "float" };
                // Topseller quotes of 60, 50 and 49.9. The longrunner rows below show products 1
                // and 2 labeled and product 3 not written at all.
                server.AddResult("SUM(Topseller.DaysLabeledAsTopseller) * 100", quotes, quoteTypes,
                    new object[] { 1, "A", DateTime.Today, DateTime.Today, 60.0 },
                    new object[] { 2, "B", DateTime.Today, DateTime.Today, 50.0 },
                    new object[] { 3, "C", DateTime.Today, DateTime.Today, 49.9 });
                // Labeled earlier, missing now: handed back unlabeled.
                server.AddResult("tTORMELINLongrunnerHistory", quotes.Concat(new[] { "Labeled", "Label" }).ToArray(), quoteTypes.Concat(new[] { "int", "nvarchar" }).ToArray(),
                    new object[] { 4, "D", DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-3), 70.0, 1, "Dauerbrenner" });
                // The topseller history has D labeled before, and D is missing from today's share
                // rows.
                server.AddResult("tTORMELINTopsellerHistory", new[] { "Key", "SKU", "Labeled", "Label" }, new[] { "int", "nvarchar", "int", "nvarchar" },
                    new object[] { 4, "D", 1, "Top Seller" });
                // The connection is stored as the user stores one, and the view model selects it
                // by its key.
                SQLConnectionModel db = AnalysisStandIn.Connect(server);
                ProductLabelManagerViewModel vm = new ProductLabelManagerViewModel();
                vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.kSQLConnection == db.kSQLConnection);
                // With relative thresholds off, the default thresholds give the scores noted
                // above. TargetScore 5 labels A (11) and B (5), but not C (1).
                vm.Label.UseRelativeThresholds = false;
                vm.Label.TargetScore = 5;

                await vm.Update();

                List<ReceivedStatement> received = server.Received.ToList();
                // Index gives the position of the first received statement that contains both
                // texts, or -1 if none does. Because the range checks use Index(...) - 1 as the
                // upper bound, they also fail when the later statement was never sent.
                int Index(string text, string table) => received.FindIndex(r => r.Text.Contains(text) && r.Text.Contains(table));
                foreach (string table in new[] { "tTORMELINTopsellerHistory", "tTORMELINLongrunnerHistory" })
                {
                    // The day's earlier labels go before they could count as the latest ones, and the new ones are written after.
                    ReceivedStatement delete = Assert.Single(received, r => r.Text.Contains("DELETE FROM") && r.Text.Contains(table));
                    // The delete covers only today: @from and @to are both today's date.
                    Assert.Equal(new object[] { DateTime.Today, DateTime.Today }, new[] { delete.Parameters["@from"], delete.Parameters["@to"] });
                    Assert.InRange(received.IndexOf(delete), 0, Index("dLabelDate <= @toDate", table) - 1);
                    Assert.InRange(Index("dLabelDate <= @toDate", table), 0, Index("insert bulk", table) - 1);
                }
                // Topseller rows are in bulk order. A scores 11 and B scores 5, both labeled. D is
                // written unlabeled with an empty label and score 0, and C is not written.
                Assert.Equal(new[] { "A:1:Top Seller:11", "B:1:Top Seller:5", "D:0::0" }, server.BulkRows.Where(r => r.Table.EndsWith("tTORMELINTopsellerHistory"))
                    .Select(r => $"{r.Values["cSKU"]}:{r.Values["nLabeled"]}:{r.Values["cLabel"]}:{r.Values["fScore"]}"));
                // Longrunner rows are keyed by kArtikel: 1 and 2 labeled, and 4 (D) unlabeled with
                // an empty label.
                Assert.Equal(new[] { "1:1:Dauerbrenner", "2:1:Dauerbrenner", "4:0:" }, server.BulkRows.Where(r => r.Table.EndsWith("tTORMELINLongrunnerHistory"))
                    .Select(r => $"{r.Values["kArtikel"]}:{r.Values["nLabeled"]}:{r.Values["cLabel"]}"));
                // The unlabeled row of a product missing now supersedes its earlier label.
                Assert.All(server.BulkRows, r => Assert.Equal(DateTime.Today, r.Values["dLabelDate"]));
            }
        }

        [Fact]
        public async Task ImportThroughAmeiseMovesTheFileToImported()
        {
            TestProfile.Start();
            StoreAmeisePath(FindAmeiseStandIn());
            SQLConnectionModel db = new SQLConnectionModel { Server = "127.0.0.1,1", Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("p") };
            // Two rows for product 1: labeled yesterday and unlabeled today.
            List<TopsellerLabeledProduct> labels = new List<TopsellerLabeledProduct>
            {
                new TopsellerLabeledProduct { Key = 1, SKU = "A", Label = "Top Seller", Labeled = 1, LabelDate = DateTime.Today.AddDays(-1) },
                new TopsellerLabeledProduct { Key = 1, SKU = "A", Label = "", Labeled = 0, LabelDate = DateTime.Today },
            };
            string imported = Path.Combine(APPPATH.GetTempImportPath(), "imported");
            // Files already in "imported" are noted, so the new file is found by difference.
            string[] before = Directory.GetFiles(imported);

            Info info = await LabelManager.ImportTopsellerLabels(labels, "Top Seller", new AmeiseTemplate { TemplateId = 7 }, db);

            Assert.True(info.Successfull, info.Message);
            string file = Assert.Single(Directory.GetFiles(imported).Except(before));
            // Only the newest label per product is handed over.
            string[] lines = File.ReadAllLines(file);
            // A header line and one row for product 1, the unlabeled one from today.
            Assert.Equal(2, lines.Length);
            // The un-labeled row names the attribute whose checkbox it clears.
            Assert.StartsWith("\"1\";\"A\";\"Top Seller\";\"0\";", lines[1]);
            // The import folder is left empty, so the file was moved rather than copied.
            Assert.Empty(Directory.GetFiles(APPPATH.GetTempImportPath()));
        }

        [Fact]
        public async Task DemoTemplateSkipsTheImport()
        {
            TestProfile.Start();
            // No tool exists at this path. The import still succeeds for a demo template and
            // leaves the file where it was.
            StoreAmeisePath(Path.Combine(TestProfile.Root, "no-ameise"));
            string path = Path.Combine(APPPATH.GetTempImportPath(), "demo.csv");
            File.WriteAllText(path, "\"ProductKey\"\n1\n");

            Info info = await AmeiseConnector.Import(new AmeiseTemplate { IsDemo = 1 }, new SQLConnectionModel(), path);

            Assert.True(info.Successfull);
            // The file is not moved, so the test deletes it itself.
            Assert.True(File.Exists(path));
            File.Delete(path);
        }

        [Fact]
        public async Task SilentImportReadsAToolOutputLargerThanThePipe()
        {
            TestProfile.Start();
            string tool = Path.Combine(TestProfile.Root, "chatty-ameise");
            // A shell script that writes 200000 'x' characters to standard output. That is more
            // than an OS pipe buffer usually holds, so the import waits forever unless the output
            // is read while the tool runs.
            File.WriteAllText(tool, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' x\n");
            // chmod makes the script executable, which needs a Unix system.
            System.Diagnostics.Process.Start("chmod", "+x " + tool).WaitForExit();
            StoreAmeisePath(tool);
            string path = Path.Combine(APPPATH.GetTempImportPath(), "chatty.csv");
            File.WriteAllText(path, "\"ProductKey\"\n1\n");

            // IsSilent = 1 chooses the silent import.
            Task<Info> import = AmeiseConnector.Import(new AmeiseTemplate { IsSilent = 1 }, new SQLConnectionModel { Pass = Helper.Encrypt("p") }, path);

            // WhenAny returns the import task only if it finishes within 20 seconds. Otherwise the
            // delay wins and Assert.Same fails instead of the test hanging.
            Assert.Same(import, await Task.WhenAny(import, Task.Delay(20000)));
            Assert.True(import.Result.Successfull, import.Result.Message);
        }

        [Fact]
        public void ThresholdsRecalculatedForTheSameProductCountStayTheSame()
        {
            TopsellerThresholds thresholds = new TopsellerThresholds();
            // After recalculation, the revenue thresholds must be 0.5, 0.2 and 0.1, and the volume
            // thresholds 0.3, 0.14 and 0.05.
            thresholds.RecalcThresholds(45000, 300000, 8500);

            // Rounding to four places and casting to float lets float rounding differences pass.
            Assert.Equal(new[] { 0.5f, 0.2f, 0.1f }, thresholds.RevenueThresholds.Select(t => (float)Math.Round(t.Threshold, 4)));
            Assert.Equal(new[] { 0.3f, 0.14f, 0.05f }, thresholds.VolumeThresholds.Select(t => (float)Math.Round(t.Threshold, 4)));
        }

        /// <summary>
        /// What SqlBulkCopy asks of a history table before it writes: its columns, typed by their
        /// prefix, and their collations.
        /// </summary>
        private static void AddHistoryTable(TdsServer server, string table, params string[] columns)
        {
            // Each column's SQL type comes from its name. nLabeled is tinyint, and the prefixes f,
            // c and d give decimal(25,13), nvarchar(255) and datetime. Anything else is int, as
            // for kArtikel.
            server.AddResult("FMTONLY ON select * from [eazybusiness].dbo." + table, columns,
                columns.Select(c => c == "nLabeled" ? "tinyint" : c[0] == 'f' ? "decimal(25,13)" : c[0] == 'c' ? "nvarchar(255)" : c[0] == 'd' ? "datetime" : "int").ToArray());
            // Collation rows number the columns from 1 in the given order and leave both collation
            // values null.
            server.AddResult("sp_tablecollations_100 N'[dbo].[" + table + "]'", new[] { "colid", "name", "tds_collation", "collation_name" },
                new[] { "int", "nvarchar", "varbinary", "nvarchar" }, columns.Select((c, i) => new object[] { i + 1, c, null, null }).ToArray());
        }

        private static void StoreAmeisePath(string path)
        {
            // Data is null when no setting is stored yet. One is then added with the test root as
            // log path; otherwise only the tool path changes.
            AmeiseSetting setting = SQLiteAccess.GetAmeiseSetting().Data;
            if (setting == null)
            {
                SQLiteAccess.AddAmeiseSetting(new AmeiseSetting { Name = "Ameise", AmeisePath = path, LogPath = TestProfile.Root });
                return;
            }
            setting.AmeisePath = path;
            SQLiteAccess.UpdateAmeiseSetting(setting);
        }

        private static string FindAmeiseStandIn()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up one directory at a time from the test output directory until a directory
            // holds stubs/JTLAmeise/ameise.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "JTLAmeise", "ameise")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "JTLAmeise", "ameise");
        }
    }
}
