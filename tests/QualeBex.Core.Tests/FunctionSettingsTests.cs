/*
 * Tests buying and demo activation of functions through FunctionSettingsViewModel, with the shared
 * OnlineServices fixture as the remote store. Each test starts a fresh profile and calls
 * PutFunctions on the services. UseLicense stores a licence and gives the app a FirebaseDBAccess
 * for it. AfterDemoWithCredits then patches the user's credits and a demo start date 20 days back,
 * and Refreshed creates and loads a view model. Tests read results both from the local database
 * and from the service paths. Dispose removes the licence and resets the stored functions, so the
 * next test starts without them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one OnlineServices instance, which is passed to the
    /// constructor, and do not run in parallel with each other.
    /// </summary>
    [Collection("Online services")]
    public class FunctionSettingsTests : IDisposable
    {
        private readonly OnlineServices services;
        private readonly ApplicationViewModel app;

        public FunctionSettingsTests(OnlineServices services)
        {
            this.services = services;
            app = TestProfile.Start();
            services.PutFunctions();
        }

        public void Dispose()
        {
            // The app's License and FirebaseDBAccess are cleared as well as the database, and the
            // settings are reloaded, so no state from this test remains.
            SQLiteAccess.DeleteLicense();
            app.License = null;
            app.FirebaseDBAccess = null;
            SQLiteAccess.SetFunctions(new ECSetting());
            app.UpdateSettings();
        }

        /// <summary>A stored licence, taken up as start-up takes it up.</summary>
        private void UseLicense(string key)
        {
            app.License = OnlineServices.StoreLicense(key, DateTime.Now);
            app.FirebaseDBAccess = new FirebaseDBAccess(app.License);
        }

        /// <summary>A user whose Potentialanalyse demo ran out, with the given credits, on the server.</summary>
        private async Task<FunctionSettingsViewModel> AfterDemoWithCredits(string key, int credits)
        {
            UseLicense(key);
            // The JSON is built by hand, with the start date in round-trip ("o") format.
            services.Patch("users/" + key, "{\"CreditsLeft\":" + credits + ",\"PotentialAnalysis\":{\"DemoStartDate\":\"" + DateTimeOffset.Now.AddDays(-20).ToString("o") + "\"}}");
            return await Refreshed();
        }

        private static async Task<FunctionSettingsViewModel> Refreshed()
        {
            var vm = new FunctionSettingsViewModel();
            await vm.Refresh();
            return vm;
        }

        private static ECCoreFunction Row(FunctionSettingsViewModel vm, string path)
        {
            // Single throws if no row, or more than one row, has the path.
            return vm.Functions.Single(row => row.Path == path).Function;
        }

        [Fact]
        public async Task BuyingDebitsCostActivatesAndStoresLocallyAndRemotely()
        {
            // 100 credits turning into the 70 asserted below means the purchase debits 30.
            FunctionSettingsViewModel vm = await AfterDemoWithCredits("BUYER", 100);

            await vm.Activate(Row(vm, "PotentialAnalysis"));

            Assert.Equal(70, vm.CreditsLeft);
            Assert.True(Row(vm, "PotentialAnalysis").Active);
            ECSetting stored = SQLiteAccess.GetFunctions().Data;
            Assert.True(stored.PotentialAnalysis.Active && !stored.PotentialAnalysis.Demo);
            Assert.Equal(70, stored.CreditsLeft);
            // Get returns the raw JSON of a path, so numbers and booleans come back as text such
            // as "70" and "true", and an unset path as "null".
            Assert.Equal("70", services.Get("users/BUYER/CreditsLeft"));
            Assert.Equal("true", services.Get("users/BUYER/PotentialAnalysis/Active"));
        }

        [Fact]
        public async Task TooFewCreditsChangeNothing()
        {
            // 10 credits fall short of the 30 the purchase in the test above debits.
            FunctionSettingsViewModel vm = await AfterDemoWithCredits("POOR", 10);

            await vm.Activate(Row(vm, "PotentialAnalysis"));

            Assert.Contains("Credits reichen nicht aus", vm.Message);
            Assert.False(SQLiteAccess.GetFunctions().Data.PotentialAnalysis.Active);
            Assert.Equal("10", services.Get("users/POOR/CreditsLeft"));
            // "null" shows that nothing was written for the function on the server.
            Assert.Equal("null", services.Get("users/POOR/PotentialAnalysis/Active"));
        }

        [Fact]
        public async Task DemoCannotBeStartedTwice()
        {
            UseLicense("DEMO");
            FunctionSettingsViewModel vm = await Refreshed();

            // The first activation of Export is stored as an active demo.
            await vm.Activate(Row(vm, "ProductStatistics/Export"));

            ECSetting stored = SQLiteAccess.GetFunctions().Data;
            Assert.True(stored.ProductStatistics.Export.Active && stored.ProductStatistics.Export.Demo);
            // A fresh local state (e.g. reinstalled) gets the start date back from the server.
            SQLiteAccess.SetFunctions(new ECSetting());
            // UpdateSettings reloads the emptied local functions before the new view model is
            // loaded.
            app.UpdateSettings();
            vm = await Refreshed();

            await vm.Activate(Row(vm, "ProductStatistics/Export"));

            // Once the start date is known again, the second activation stores nothing and answers
            // with the credits message.
            Assert.False(SQLiteAccess.GetFunctions().Data.ProductStatistics.Export.Active);
            Assert.Contains("Credits reichen nicht aus", vm.Message);
        }

        [Fact]
        public async Task TamperedLicenceIsRefusedAndNothingReachesTheServer()
        {
            UseLicense("TAMPERED");
            // The licence's domain is changed after it was stored and then saved. Activate then
            // answers with the corrupt licence message.
            app.License.cDomain = "other.example";
            SQLiteAccess.UpdateLicense(app.License);
            var vm = new FunctionSettingsViewModel();

            await vm.Activate(Row(vm, "PotentialAnalysis"));

            Assert.Equal("License corrupt. Renew License", vm.Message);
            Assert.False(SQLiteAccess.GetFunctions().Data.PotentialAnalysis.Active);
            // "null" for the whole user path shows that nothing at all was written for this user.
            Assert.Equal("null", services.Get("users/TAMPERED"));
        }

        [Fact]
        public async Task WithoutLicenceNothingChangesAndLicenceIsAskedFor()
        {
            // This test stores no licence.
            FunctionSettingsViewModel vm = await Refreshed();

            await vm.Activate(Row(vm, "PotentialAnalysis"));

            Assert.Contains("Lizenz benötigt", vm.Message);
            // The demo start date keeps its default, so no demo was started.
            Assert.Equal(default(DateTimeOffset), SQLiteAccess.GetFunctions().Data.PotentialAnalysis.DemoStartDate);
        }
    }
}
