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
    /// Product labels (J12): label settings per connection, LabelManager's thresholds on rows of
    /// the SQL Server stand-in, and the import through the JTL-Ameise stand-in.
    /// </summary>
    public class LabelTests
    {
        private static readonly string[] Shares = { "Key", "SKU", "ProductTitle", "VolumeShare", "RevenueShare" };
        private static readonly string[] ShareTypes = { "int", "nvarchar", "nvarchar", "real", "real" };

        [Fact]
        public void LabelSettingsAreAddedPerConnectionAndReadBackWithBothFlags()
        {
            TestProfile.Start();
            SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel { Name = "labels-settings", Server = "127.0.0.1,1", Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("p") });
            ProductLabelManagerViewModel vm = new ProductLabelManagerViewModel();
            vm.SelectedSQLConnection = vm.SQLConnections.Single(c => c.Name == "labels-settings");

            Assert.NotEqual(0, vm.Label.LabelKey);
            Assert.True(vm.Label.UseRelativeThresholds);
            vm.Label.UseRelativeThresholds = false;
            vm.Label.CalcLoosersToo = true;
            Assert.True(SQLiteAccess.UpdateTopSellerLabel(vm.Label).Successfull);

            TopsellerLabel stored = SQLiteAccess.GetTopSellerLabelByConnection(CONNECTIONTYPES.SQL, vm.SelectedSQLConnection.kSQLConnection).Data;
            Assert.Equal(vm.Label.LabelKey, stored.LabelKey);
            Assert.False(stored.UseRelativeThresholds);
            Assert.True(stored.CalcLoosersToo);
        }

        [Fact]
        public async Task LabelManagerLabelsTopsellersAndLongrunnersAsItsThresholdsSay()
        {
            TestProfile.Start();
            using (TdsServer server = new TdsServer().Start())
            {
                // Scores with the default thresholds: A 4 + 7, B 3 + 2 (just the target), C 1 + 0.
                server.AddResult("WITH Totals AS", Shares, ShareTypes,
                    new object[] { 1, "A", "Alpha", 0.35, 0.6 },
                    new object[] { 2, "B", "Beta", 0.2, 0.15 },
                    new object[] { 3, "C", "Gamma", 0.12, 0.05 });
                server.AddResult("SUM(Topseller.DaysLabeledAsTopseller) * 100", new[] { "Key", "SKU", "TopsellerQuote" }, new[] { "int", "nvarchar", "float" },
                    new object[] { 1, "A", 60.0 },
                    new object[] { 2, "B", 50.0 },
                    new object[] { 3, "C", 49.9 });
                // Labeled earlier, missing now: handed back unlabeled.
                server.AddResult("tTORMELINLongrunnerHistory", new[] { "Key", "SKU", "Labeled", "Label" }, new[] { "int", "nvarchar", "int", "nvarchar" },
                    new object[] { 4, "D", 1, "Dauerbrenner" });
                server.AddResult("tTORMELINTopsellerHistory", new[] { "Key", "SKU", "Labeled", "Label" }, new[] { "int", "nvarchar", "int", "nvarchar" },
                    new object[] { 4, "D", 1, "Top Seller" });
                SQLConnectionModel db = new SQLConnectionModel { Server = "127.0.0.1," + server.Port, Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("p"), MaxTimeout = 5 };
                TopsellerLabel label = new TopsellerLabel { UseRelativeThresholds = false, TargetScore = 5 };

                List<TopsellerLabeledProduct> topsellers = await LabelManager.CalcTopsellerLabel(db, DateTime.Today, label);
                List<LongRunnerLabeledProduct> longrunners = await LabelManager.CalcLongrunnerLabel(db, DateTime.Today, label);

                Assert.Equal(new[] { "A:1:Top Seller:11", "B:1:Top Seller:5", "D:0::0" }, topsellers.Select(t => $"{t.SKU}:{t.Labeled}:{t.Label}:{t.Score}"));
                Assert.Equal(new[] { "A:1:Dauerbrenner", "B:1:Dauerbrenner", "D:0:" }, longrunners.Select(l => $"{l.SKU}:{l.Labeled}:{l.Label}"));
            }
        }

        [Fact]
        public async Task ImportThroughAmeiseMovesTheFileToImported()
        {
            TestProfile.Start();
            StoreAmeisePath(FindAmeiseStandIn());
            SQLConnectionModel db = new SQLConnectionModel { Server = "127.0.0.1,1", Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("p") };
            List<TopsellerLabeledProduct> labels = new List<TopsellerLabeledProduct>
            {
                new TopsellerLabeledProduct { Key = 1, SKU = "A", Label = "Top Seller", Labeled = 1, LabelDate = DateTime.Today.AddDays(-1) },
                new TopsellerLabeledProduct { Key = 1, SKU = "A", Label = "", Labeled = 0, LabelDate = DateTime.Today },
            };
            string imported = Path.Combine(APPPATH.GetTempImportPath(), "imported");
            string[] before = Directory.GetFiles(imported);

            Info info = await LabelManager.ImportTopsellerLabels(labels, new AmeiseTemplate { TemplateId = 7 }, db);

            Assert.True(info.Successfull, info.Message);
            string file = Assert.Single(Directory.GetFiles(imported).Except(before));
            // Only the newest label per product is handed over.
            Assert.Equal(2, File.ReadAllLines(file).Length);
            Assert.Empty(Directory.GetFiles(APPPATH.GetTempImportPath()));
        }

        [Fact]
        public async Task DemoTemplateSkipsTheImport()
        {
            TestProfile.Start();
            StoreAmeisePath(Path.Combine(TestProfile.Root, "no-ameise"));
            string path = Path.Combine(APPPATH.GetTempImportPath(), "demo.csv");
            File.WriteAllText(path, "\"ProductKey\"\n1\n");

            Info info = await AmeiseConnector.Import(new AmeiseTemplate { IsDemo = 1 }, new SQLConnectionModel(), path);

            Assert.True(info.Successfull);
            Assert.True(File.Exists(path));
            File.Delete(path);
        }

        private static void StoreAmeisePath(string path)
        {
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
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "JTLAmeise", "ameise")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "JTLAmeise", "ameise");
        }
    }
}
