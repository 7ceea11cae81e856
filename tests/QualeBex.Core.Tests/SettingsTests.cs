/*
 * Exercises the settings view models against the shared temporary profile and checks what they
 * write to the local SQLite store by reading it back. An SQL connection is added against a local
 * TDS server that records each login, saved a second time and then deleted. An Ameise setting and
 * its templates are stored and queried by type and target. User and sync settings are saved twice
 * on one page and then read by a new view model, and a deep copy of ECSetting is shown to be
 * independent of its original. Every test except the deep-copy one calls TestProfile.Start first,
 * so the profile and its databases exist before any view model is built.
 */
using System.Linq;
using System.Threading.Tasks;
using LicenseApiStandIn;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SqlConnectionSavedWithPasswordEncryptedOnceSavedAgainAndDeleted()
        {
            TestProfile.Start();
            // Start returns the server itself, so it can be used in the using statement, and the
            // server is disposed when the block ends.
            using (TdsServer server = new TdsServer().Start())
            {
                SQLSettingsViewModel vm = new SQLSettingsViewModel();
                // The server uses the "host,port" form, which points the connection at the port
                // the local server chose. The password is given in plain text here.
                vm.SelectedSQLConnection = new SQLConnectionModel { Name = "Shop", Server = "127.0.0.1," + server.Port, Database = "eazybusiness", User = "sa", Pass = "geheim" };
                // The next asserts show two things about AddConnection: a login reaching the
                // server with the plain password, and a stored Pass that decrypts to it. So the
                // model is encrypted on the way into the store.
                vm.AddConnection();

                // Single throws if "Shop" is missing or stored twice, so this also checks that one
                // add gives exactly one entry.
                SQLConnectionModel stored = vm.SQLConnections.Single(c => c.Name == "Shop");
                Assert.Equal("geheim", server.Logins.Last().Password);
                Assert.Equal("geheim", Helper.Decrypt(stored.Pass));

                // A stored connection holds the encrypted password; saving it again keeps it.
                vm.SelectedSQLConnection = stored;
                // The change goes onto the stored instance, whose Pass already holds ciphertext.
                stored.Database = "eazybusiness2";
                vm.AddConnection();

                // Reading from SQLite rather than from vm.SQLConnections checks what was
                // persisted. Single also proves the second save updated the row instead of adding
                // a second "Shop".
                stored = SQLiteAccess.GetAllSQLConnectionModels().Data.Single(c => c.Name == "Shop");
                Assert.Equal("eazybusiness2", stored.Database);
                // If the second save had encrypted the already encrypted Pass again, one Decrypt
                // would give back ciphertext and this would fail.
                Assert.Equal("geheim", Helper.Decrypt(stored.Pass));

                vm.SelectedSQLConnection = stored;
                vm.DeleteSelected();

                // The delete must reach both the store and the view model's list, as the next
                // assert also checks.
                Assert.DoesNotContain(SQLiteAccess.GetAllSQLConnectionModels().Data, c => c.Name == "Shop");
                Assert.DoesNotContain(vm.SQLConnections, c => c.Name == "Shop");
            }
        }

        [Fact]
        public void AmeiseSettingAndTemplatesSavedAndFilteredByTypeAndTarget()
        {
            TestProfile.Start();
            AmeiseSettingsViewModel vm = new AmeiseSettingsViewModel();
            vm.AmeiseSetting.Name = "Ameise";
            vm.AmeiseSetting.AmeisePath = "/opt/ameise.exe";
            vm.AmeiseSetting.LogPath = "/opt/log";
            vm.SaveAmeiseSetting();

            Assert.NotEqual(0, vm.AmeiseSetting.kAmeiseSetting);
            Assert.Equal("/opt/ameise.exe", SQLiteAccess.GetAmeiseSetting().Data.AmeisePath);

            // Import templates are accepted with only a name, an id, a target and a type.
            vm.SelectedAmeiseTemplate = new AmeiseTemplate { TemplateName = "T-Artikel-Import", TemplateId = 7, Target = AmeiseTarget.Artikel, Type = AmeiseTemplateType.Import };
            vm.AddAmeiseTemplate();
            vm.SelectedAmeiseTemplate = new AmeiseTemplate { TemplateName = "T-Auftrag-Import", TemplateId = 8, Target = AmeiseTarget.Auftrag, Type = AmeiseTemplateType.Import };
            vm.AddAmeiseTemplate();
            // An export template needs a prefix and an export path before it is stored.
            vm.SelectedAmeiseTemplate = new AmeiseTemplate { TemplateName = "T-Artikel-Export", TemplateId = 9, Target = AmeiseTarget.Artikel, Type = AmeiseTemplateType.Export };
            vm.AddAmeiseTemplate();
            // The rejected export template stays selected, so the next lines complete that same
            // instance and add it again.
            Assert.DoesNotContain(vm.AmeiseTemplates, t => t.TemplateName == "T-Artikel-Export");
            vm.SelectedAmeiseTemplate.Prefix = "exp";
            vm.SelectedAmeiseTemplate.ExportPath = "/opt/export";
            vm.AddAmeiseTemplate();

            // Only names starting with "T-" are kept and sorted, so templates stored by other
            // tests in the shared profile, or a different storage order, do not affect the
            // comparisons.
            string[] Names(System.Collections.Generic.List<AmeiseTemplate> list) => list.Select(t => t.TemplateName).Where(n => n.StartsWith("T-")).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "T-Artikel-Import" }, Names(SQLiteAccess.GetAllAmeiseTemplatesByTypeAndTarget(AmeiseTemplateType.Import, AmeiseTarget.Artikel).Data));
            // A query by type alone returns import templates of both targets, while the query by
            // type and target above returns only the Artikel one.
            Assert.Equal(new[] { "T-Artikel-Import", "T-Auftrag-Import" }, Names(SQLiteAccess.GetAllAmeiseTemplatesByType(AmeiseTemplateType.Import).Data));
            Assert.Equal(new[] { "T-Artikel-Export" }, Names(SQLiteAccess.GetAllAmeiseTemplatesByTypeAndTarget(AmeiseTemplateType.Export, AmeiseTarget.Artikel).Data));
            // The stored export template references the saved Ameise setting by its key.
            Assert.Equal(vm.AmeiseSetting.kAmeiseSetting, SQLiteAccess.GetAllAmeiseTemplates().Data.Single(t => t.TemplateName == "T-Artikel-Export").kAmeiseSetting);
        }

        [Fact]
        public async Task LocalUserAndSyncSettingsSavedTwiceOnOnePageAndReadBack()
        {
            TestProfile.Start();
            // The license API server listens on port 47811 for the whole block, which covers both
            // awaited SaveUser calls.
            using (LicenseApiServer licenseApi = new LicenseApiServer(47811))
            {
                licenseApi.Start();
                MainSettingsViewModel vm = new MainSettingsViewModel();
                vm.NewUser.Company = "Muster GmbH";
                vm.NewUser.City = "Berlin";
                // SaveUser is asynchronous and must be awaited before the sync settings are saved.
                await vm.SaveUser();
                vm.SyncSettings.Interval = 15;
                vm.SyncSettings.EntryPath = "/srv/eingang";
                vm.SaveSyncSettings();

                // A second save on the same page updates the rows it stored first.
                vm.NewUser.City = "Hamburg";
                await vm.SaveUser();
                vm.SyncSettings.Interval = 30;
                vm.SaveSyncSettings();

                // A new view model loads User and SyncSettings from the store, so the asserts test
                // what was persisted rather than the first instance's fields.
                MainSettingsViewModel again = new MainSettingsViewModel();
                // Company was set only before the first save and survives the second one, which
                // changed only City.
                Assert.Equal("Muster GmbH", again.User.Company);
                Assert.Equal("Hamburg", again.User.City);
                Assert.Equal(30, again.SyncSettings.Interval);
                Assert.Equal("/srv/eingang", again.SyncSettings.EntryPath);
                // The sync settings row carries the key of the user row.
                Assert.Equal(again.User.kUser, again.SyncSettings.kUser);
            }
        }

        [Fact]
        public void DeepCopyOfTheFunctionSettingsSharesNoFunctionWithTheOriginal()
        {
            // No profile is needed, because the test works only on objects in memory.
            ECSetting original = new ECSetting();
            ECSetting copy = original.CreateDeepCopy();
            copy.CustomSQLExporter.Active = copy.RevenueStatistics.Active = copy.ProductStatistics.Active = true;
            copy.CustomerStatistics.Active = copy.ProductLabelManager.Active = true;
            // Nested functions are changed too, so the test checks the copy reaches that depth and
            // not just the top-level functions.
            copy.PotentialAnalysis.ProductHistory.Active = copy.PotentialAnalysis.LastOrderDate.Active = true;
            copy.RevenueStatistics.Distribution.Active = copy.ProductStatistics.StockHistory.Active = copy.CustomerStatistics.ABCAnalysis.Active = true;

            // These asserts hold only if a new ECSetting starts with every flag false. A true here
            // means the copy shares that object with the original.
            Assert.False(original.CustomSQLExporter.Active || original.RevenueStatistics.Active || original.ProductStatistics.Active);
            Assert.False(original.CustomerStatistics.Active || original.ProductLabelManager.Active);
            Assert.False(original.PotentialAnalysis.ProductHistory.Active || original.PotentialAnalysis.LastOrderDate.Active);
            Assert.False(original.RevenueStatistics.Distribution.Active || original.ProductStatistics.StockHistory.Active || original.CustomerStatistics.ABCAnalysis.Active);
        }
    }
}
