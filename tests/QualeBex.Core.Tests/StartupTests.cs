/*
 * Checks the program's start-up on the temporary profile. A fresh start creates the folders and
 * the five SQLite databases, and a second start does not rewrite Base.db. A failed update step
 * leaves the stored version as it was, and an expired demo is switched off and saved. All tests
 * share one profile, so a test that changes Base.db restores it afterwards.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using QualeBex.Core;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Each name becomes a file "&lt;name&gt;.db" under the database path.
        /// </summary>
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
            // All paths lying under the temp root shows that the profile redirection took effect
            // before start-up.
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

            // Building a second ApplicationViewModel runs start-up again on the existing profile.
            // Unchanged write time and size show Base.db was left alone.
            new ApplicationViewModel();

            Assert.Equal(written, File.GetLastWriteTimeUtc(basePath));
            Assert.Equal(size, new FileInfo(basePath).Length);
        }

        [Fact]
        public void FailedUpdateStepKeepsTheVersionAndReportsTheError()
        {
            TestProfile.Start();
            string basePath = Path.Combine(APPPATH.GetDbPath(), "Base.db");
            // Base.db is copied aside because the test rewinds its version. The finally block
            // restores it so later tests see the database as start-up left it.
            File.Copy(basePath, basePath + ".saved", true);
            try
            {
                // The tables of 1.2.1 exist already, so that step's CREATE fails.
                using (SQLiteConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(SQLITEDB.Base)))
                {
                    conn.Open();
                    // Rewinding the version to 1.2.0 makes UpdateLocalDB replay the 1.2.1 step.
                    new SQLiteCommand("UPDATE tVersion SET cVersion = '1.2.0'", conn).ExecuteNonQuery();
                }

                Assert.False(SQLiteAccess.UpdateLocalDB().Info.Successfull);
                // The failed step must not advance the stored version.
                Assert.Equal("1.2.0", SQLiteAccess.GetVersion().Data);
            }
            finally
            {
                File.Copy(basePath + ".saved", basePath, true);
            }
        }

        [Fact]
        public void ExpiredDemoIsSwitchedOffAndSaved()
        {
            ApplicationViewModel app = TestProfile.Start();
            ECSetting stored = new ECSetting();
            stored.RevenueStatistics.Demo = true;
            stored.RevenueStatistics.Active = true;
            // A demo started 15 days ago is treated as expired, while the one started 3 days ago
            // below is not.
            stored.RevenueStatistics.DemoStartDate = DateTimeOffset.Now.AddDays(-15);
            stored.CustomerStatistics.Demo = true;
            stored.CustomerStatistics.Active = true;
            stored.CustomerStatistics.DemoStartDate = DateTimeOffset.Now.AddDays(-3);
            // The functions are stored first because UpdateSettings works from the stored
            // functions.
            SQLiteAccess.SetFunctions(stored);

            app.UpdateSettings();

            ECSetting saved = SQLiteAccess.GetFunctions().Data;
            Assert.False(saved.RevenueStatistics.Active);
            Assert.False(saved.RevenueStatistics.Demo);
            // The demo that is still running stays active.
            Assert.True(saved.CustomerStatistics.Active);
            // The in-memory setting of the application is switched off as well as the stored one.
            Assert.False(app.Setting.RevenueStatistics.Active);
        }
    }
}
