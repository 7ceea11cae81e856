/*
 * Exercises the licence checks and the server-side function settings against the licence API and
 * Firebase servers of the shared "Online services" fixture. Each test starts from
 * TestProfile.Start() in the constructor. Dispose then deletes the licence row, writes an empty
 * ECSetting as the functions and restarts the profile with updated settings, so no licence, reset
 * code or function switch carries into the next test. Licence rows come from
 * OnlineServices.StoreLicense, which hashes each row before storing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// Joining the collection makes xUnit pass in the one OnlineServices instance and run these
    /// tests one at a time with the other classes of the collection.
    /// </summary>
    [Collection("Online services")]
    public class LicenseTests : IDisposable
    {
        private readonly OnlineServices services;

        public LicenseTests(OnlineServices services)
        {
            this.services = services;
            TestProfile.Start();
        }

        public void Dispose()
        {
            SQLiteAccess.DeleteLicense();
            SQLiteAccess.SetFunctions(new ECSetting());
            TestProfile.Start().UpdateSettings();
        }

        [Fact]
        public async Task NewKeyRefusedByServerStoresNothing()
        {
            // The test expects the server to refuse this key, so the result must be a failure and
            // SQLite must hold no licence row afterwards.
            Info info = await LicenseHelper.CheckNewLicense(new TORMELINLicense { cLicenseKey = "NEW-KEY", cDomain = "test.example" });

            Assert.False(info.Successfull);
            Assert.StartsWith("License invalid", info.Message);
            Assert.Null(SQLiteAccess.GetLicense().Data);
        }

        [Fact]
        public void AlteredLicenceRowIsRejectedAndDeleted()
        {
            TORMELINLicense license = OnlineServices.StoreLicense("ALTERED", DateTime.Now);
            Assert.True(LicenseHelper.CheckLicenseLocal().Info.Successfull);
            // The valid date moves ten years on but the hash is not recomputed, so the stored hash
            // no longer matches the row.
            license.dValidDate = license.dValidDate.AddYears(10);
            SQLiteAccess.UpdateLicense(license);

            // Constructing the settings page runs the local licence check, which must report the
            // corruption and delete the row.
            var settings = new MainSettingsViewModel();

            Assert.Equal("License corrupt. Renew License", settings.Info.Message);
            Assert.Null(SQLiteAccess.GetLicense().Data);
        }

        [Fact]
        public async Task LicenceDueForRecheckStaysStoredButFlaggedWhenServerRefuses()
        {
            // A last check 31 days back makes the licence due for a server recheck, and
            // CheckLicense(false) asks the server, which refuses "DUE".
            OnlineServices.StoreLicense("DUE", DateTime.Now.AddDays(-31));

            Transact<TORMELINLicense> result = await LicenseHelper.CheckLicense(false);

            Assert.NotNull(result.Data);
            // The refused recheck keeps the row but sets bForceCheckup to 1, and the local check
            // still succeeds.
            Assert.Equal(1, SQLiteAccess.GetLicense().Data.bForceCheckup);
            Assert.True(LicenseHelper.CheckLicenseLocal().Info.Successfull);
        }

        [Fact]
        public void ResetCodeAtStartSwitchesOffEveryNonDemoFunctionAndIsSaved()
        {
            OnlineServices.StoreLicense("RESET", DateTime.Now);
            var setting = new ECSetting();
            setting.PotentialAnalysis.Active = true;
            setting.ProductStatistics.Export.Active = true;
            setting.RevenueStatistics.Active = setting.RevenueStatistics.Demo = true;
            setting.RevenueStatistics.DemoStartDate = DateTimeOffset.Now;
            SQLiteAccess.SetFunctions(setting);
            // Puts a reset code into the RESET user's record on the Firebase server before the
            // application starts.
            services.Patch("users/RESET", "{\"ResetCode\":\"R-1\"}");

            // The reset is applied in the background, so the loop polls the stored functions up to
            // 100 times at 100 ms (about ten seconds) until the code shows up.
            new ApplicationViewModel();
            ECSetting stored = SQLiteAccess.GetFunctions().Data;
            for (int i = 0; i < 100 && stored.ResetCode != "R-1"; i++)
            {
                Thread.Sleep(100);
                stored = SQLiteAccess.GetFunctions().Data;
            }

            Assert.Equal("R-1", stored.ResetCode);
            Assert.False(stored.PotentialAnalysis.Active);
            Assert.False(stored.ProductStatistics.Export.Active);
            // Revenue statistics stays active because it runs as a demo, while the two non-demo
            // functions are switched off.
            Assert.True(stored.RevenueStatistics.Active);
        }

        [Fact]
        public async Task ServerSettingTakesCatalogueAndNoCreditsWithoutUserRecord()
        {
            services.PutFunctions();

            // NO-USER has no user record, so names and costs come from the catalogue written by
            // PutFunctions, and CreditsLeft drops from 99 to 0 instead of keeping the local value.
            ECSetting setting = await new FirebaseDBAccess(new TORMELINLicense { cLicenseKey = "NO-USER" }).GetECSetting(new ECSetting { CreditsLeft = 99 });

            Assert.Equal("Export", setting.PotentialAnalysis.Export.Name);
            Assert.Equal(30, setting.PotentialAnalysis.Cost);
            Assert.Equal(5, setting.ProductStatistics.Export.Cost);
            Assert.Equal(0, setting.CreditsLeft);
        }
    }
}
