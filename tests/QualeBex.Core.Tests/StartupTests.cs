using System;
using System.IO;
using System.Linq;
using QualeBex.Core;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class StartupTests
    {
        private static readonly string[] Databases = { "Base", "Label", "Persistence", "Functions", "Logs" };

        [Fact]
        public void FreshProfileGetsFoldersDatabasesSettingsAndNoLicense()
        {
            ApplicationViewModel app = TestProfile.Start();

            foreach (string db in Databases)
            {
                Assert.True(File.Exists(Path.Combine(APPPATH.GetDbPath(), db + ".db")), db);
            }
            Assert.True(Directory.Exists(APPPATH.GetBackupPath()));
            Assert.True(Directory.Exists(Path.Combine(APPPATH.GetTempImportPath(), "imported")));
            Assert.True(Directory.Exists(APPPATH.GetLogPath()));
            Assert.StartsWith(TestProfile.Root, APPPATH.GetPath());
            Assert.NotNull(app.Setting);
            Assert.Null(app.License);
            Assert.Null(app.FirebaseDBAccess);
        }

        [Fact]
        public void SecondStartLeavesExistingFilesUntouched()
        {
            TestProfile.Start();
            string basePath = Path.Combine(APPPATH.GetDbPath(), "Base.db");
            DateTime written = File.GetLastWriteTimeUtc(basePath);
            long size = new FileInfo(basePath).Length;

            new ApplicationViewModel();

            Assert.Equal(written, File.GetLastWriteTimeUtc(basePath));
            Assert.Equal(size, new FileInfo(basePath).Length);
        }

        [Fact]
        public void ExpiredDemoIsSwitchedOffAndSaved()
        {
            ApplicationViewModel app = TestProfile.Start();
            ECSetting stored = new ECSetting();
            stored.RevenueStatistics.Demo = true;
            stored.RevenueStatistics.Active = true;
            stored.RevenueStatistics.DemoStartDate = DateTimeOffset.Now.AddDays(-15);
            stored.CustomerStatistics.Demo = true;
            stored.CustomerStatistics.Active = true;
            stored.CustomerStatistics.DemoStartDate = DateTimeOffset.Now.AddDays(-3);
            SQLiteAccess.SetFunctions(stored);

            app.UpdateSettings();

            ECSetting saved = SQLiteAccess.GetFunctions().Data;
            Assert.False(saved.RevenueStatistics.Active);
            Assert.False(saved.RevenueStatistics.Demo);
            Assert.True(saved.CustomerStatistics.Active);
            Assert.False(app.Setting.RevenueStatistics.Active);
        }
    }
}
