/*
 * Backs a dashboard that shows the application's folders, its version and local database version,
 * license status and update availability. It offers commands to open the application folder, check
 * the license, and delete or reinstall the internal databases. The constructor binds the commands,
 * builds the folder paths under the user's roaming application data folder and runs the local
 * database update synchronously, keeping its version and Info. It then starts the version check
 * without waiting for it. Reinstalling reuses the silent delete, then rebuilds the folder tree and
 * creates one database file for each SQLITEDB value.
 */
using TORMELIN.Core;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;
using Telerik.Windows.Controls;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class DashboardViewModel : BaseViewModel
    {
        #region Privates

        /// <summary>
        /// Path fields for display: AppDataPath is the roaming folder, VendorPath a fixed vendor
        /// folder inside it, and AppPath the product's folder inside that.
        /// </summary>
        private string appDataPath;
        private string vendorPath;
        private string appPath;
        private string dbVersion;
        private TORMELINLicense license;
        private Info info;
        private Info licenseInfo;
        /// <summary>
        /// Set by CheckVersion from the latest version it receives.
        /// </summary>
        private bool updateAvailable;
        private AppVersion latestVersion;
        private string currentVersion;
        private ICommand openAppPathCommand;
        private ICommand updateLicenseCommand;
        private ICommand deleteDatabasesCommand;
        private ICommand reinstallDatabasesCommand;
        #endregion Privates

        #region Properties

        /// <summary>
        /// String setters compare ordinally, so a value that differs only in letter case still
        /// counts as a change and raises notification.
        /// </summary>
        public string AppDataPath { get => appDataPath; set { if (string.Equals(appDataPath, value, System.StringComparison.Ordinal)) return; appDataPath = value; OnPropertyChanged("AppDataPath"); } }
        public string VendorPath { get => vendorPath; set { if (string.Equals(vendorPath, value, System.StringComparison.Ordinal)) return; vendorPath = value; OnPropertyChanged("VendorPath"); } }
        public string AppPath { get => appPath; set { if (string.Equals(appPath, value, System.StringComparison.Ordinal)) return; appPath = value; OnPropertyChanged("AppPath"); } }
        public string DBVersion { get => dbVersion; set { if (string.Equals(dbVersion, value, System.StringComparison.Ordinal)) return; dbVersion = value; OnPropertyChanged("DBVersion"); } }
        
        public TORMELINLicense License { get => license; set { if (Equals(license, value)) return; license = value; OnPropertyChanged("License"); } }
        public Info Info { get => info; set { if (Equals(info, value)) return; info = value; OnPropertyChanged("Info"); } }
        public Info LicenseInfo { get => licenseInfo; set { if (Equals(licenseInfo, value)) return; licenseInfo = value; OnPropertyChanged("LicenseInfo"); } }
        public bool UpdateAvailable { get => updateAvailable; set { if (updateAvailable == value) return; updateAvailable = value; OnPropertyChanged("UpdateAvailable"); } }
        public AppVersion LatestVersion { get => latestVersion; set { if (Equals(latestVersion, value)) return; latestVersion = value; OnPropertyChanged("LatestVersion"); } }
        public string CurrentVersion { get => currentVersion; set { if (string.Equals(currentVersion, value, System.StringComparison.Ordinal)) return; currentVersion = value; OnPropertyChanged("CurrentVersion"); } }
        public ICommand OpenAppPathCommand { get => openAppPathCommand; set { if (Equals(openAppPathCommand, value)) return; openAppPathCommand = value; OnPropertyChanged("OpenAppPathCommand"); } }
        public ICommand UpdateLicenseCommand { get => updateLicenseCommand; set { if (Equals(updateLicenseCommand, value)) return; updateLicenseCommand = value; OnPropertyChanged("UpdateLicenseCommand"); } }
        public ICommand DeleteDatabasesCommand { get => deleteDatabasesCommand; set { if (Equals(deleteDatabasesCommand, value)) return; deleteDatabasesCommand = value; OnPropertyChanged("DeleteDatabasesCommand"); } }
        public ICommand ReinstallDatabasesCommand { get => reinstallDatabasesCommand; set { if (Equals(reinstallDatabasesCommand, value)) return; reinstallDatabasesCommand = value; OnPropertyChanged("ReinstallDatabasesCommand"); } }
        #endregion Properties

        #region Constructor

        public DashboardViewModel()
        {
            OpenAppPathCommand = new RelayCommand(() => { OpenAppPath(); });
            // With the async lambda, Execute returns at the first await inside UpdateLicense, and
            // the rest of the license check runs when that await completes.
            UpdateLicenseCommand = new RelayCommand(async () => { await UpdateLicense(); });
            DeleteDatabasesCommand = new RelayCommand(() => { DeleteDatabases(); });
            ReinstallDatabasesCommand = new RelayCommand(() => { ReinstallDataBases(); });

            // SpecialFolder.ApplicationData is the current user's roaming application data folder.
            AppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            VendorPath = Path.Combine(this.AppDataPath, "Northwind Studio");
            // Application.ProductName comes from the assembly's product information, so the folder
            // name follows the build rather than a literal.
            AppPath = Path.Combine(this.VendorPath, System.Windows.Forms.Application.ProductName);
            CurrentVersion = VersionHelper.GetCurrentVersion();

            // Runs synchronously inside the constructor, so the view model is ready only once the
            // local database update returns; Data carries the database version string.
            var updateResult = SQLiteAccess.UpdateLocalDB();
            DBVersion = updateResult.Data;
            Info = updateResult.Info;

            // Not awaited: the constructor returns before the version result arrives, and
            // LatestVersion and UpdateAvailable are filled later.
            CheckVersion();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// After the user confirms, recursively deletes this application's database folder, so no
        /// other product of the vendor folder is touched. When the folder does not exist, it does
        /// nothing and shows no message.
        /// </summary>
        public void DeleteDatabases()
        {
            // The window only holds the question text, which is then shown in a Windows Forms
            // MessageBox.
            RadWindow win = new RadWindow();
            win.Content = "Interne Datenbanken wirklich löschen? Betroffen sind nur programminterne Datenbanken. Der Vorgang kann nicht rückgängig gemacht werden. Sie müssen die Datenbanken neu Installieren und alle Einstellungen neu setzen.";
            string dbFolderPath = APPPATH.GetDbPath();


            // Because && short-circuits, no question is asked when the folder is missing.
            if (Directory.Exists(dbFolderPath) && System.Windows.Forms.MessageBox.Show((string)win.Content, "Interne Datenbanken löschen?", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
            {
                // Passing true deletes the folder with all its files and subfolders, including the
                // Backup folder.
                Directory.Delete(dbFolderPath, true);
                RadWindow.Alert("Interne Datenbanken gelöscht. Bitte Neuinstallation durchführen");
            }

        }

        /// <summary>
        /// Same deletion as DeleteDatabases but without the question and the alert, so
        /// ReinstallDataBases can show a single message at the end.
        /// </summary>
        public void DeleteDatabasesWithoutAsking()        {
            RadWindow win = new RadWindow();
            win.Content = "Interne Datenbanken wirklich löschen? Betroffen sind nur programminterne Datenbanken. Der Vorgang kann nicht rückgängig gemacht werden. Sie müssen die Datenbanken neu Installieren und alle Einstellungen neu setzen.";
            string dbFolderPath = APPPATH.GetDbPath();

            // A missing folder is not treated as an error; the method then does nothing.
            if (Directory.Exists(dbFolderPath))
            {
                Directory.Delete(dbFolderPath, true);
            }
        }

        /// <summary>
        /// Deletes the database folder, recreates the folder tree, then creates one database file for
        /// each SQLITEDB value. The deletion must come first so that every file is recreated empty
        /// rather than skipped as existing.
        /// </summary>
        public void ReinstallDataBases()
        {
            this.DeleteDatabasesWithoutAsking();

            // The paths are built again here rather than taken from the fields; the databases go
            // into a Databases folder under AppPath, with Backup inside it.
            string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string vendorPath = Path.Combine(appDataPath, "Northwind Studio");
            string appPath = Path.Combine(vendorPath, System.Windows.Forms.Application.ProductName);
            string persManPath = Path.Combine(appPath, "PersistenceManager");
            string dbFolderPath = Path.Combine(appPath, "Databases");
            string dbBackupPath = Path.Combine(dbFolderPath, "Backup");

            // Create paths
            if (!Directory.Exists(vendorPath))
            {
                Directory.CreateDirectory(vendorPath);
            }
            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }
            if (!Directory.Exists(persManPath))
            {
                Directory.CreateDirectory(persManPath);
            }
            if (!Directory.Exists(dbFolderPath))
            {
                Directory.CreateDirectory(dbFolderPath);
            }
            if (!Directory.Exists(dbBackupPath))
            {
                Directory.CreateDirectory(dbBackupPath);
            }

            // Create Databases
            foreach (SQLITEDB db in Enum.GetValues(typeof(SQLITEDB)))
            {
                // Each file is named after its enum value, so SQLITEDB.Base becomes Base.db in the
                // Databases folder; files that already exist are skipped.
                if (!File.Exists(Path.Combine(dbFolderPath, string.Format("{0}.db", db))))
                {
                    switch (db)
                    {
                        // Each case creates its file with the matching SQLiteAccess method;
                        // continue inside the switch moves on to the next enum value.
                        case SQLITEDB.Base:
                            SQLiteAccess.CreateBaseDB(Path.Combine(dbFolderPath, string.Format("{0}.db", db)));
                            continue;

                        case SQLITEDB.Label:
                            SQLiteAccess.CreateLabelDB(Path.Combine(dbFolderPath, string.Format("{0}.db", db)));
                            continue;
                            
                        case SQLITEDB.Persistence:
                            SQLiteAccess.CreatePersistenceDB(Path.Combine(dbFolderPath, string.Format("{0}.db", db)));
                            continue;

                        case SQLITEDB.Functions:
                            SQLiteAccess.CreateFunctionsDB(Path.Combine(dbFolderPath, string.Format("{0}.db", db)));
                            continue;

                        case SQLITEDB.Logs:
                            SQLiteAccess.CreateLogsDB(Path.Combine(dbFolderPath, string.Format("{0}.db", db)));
                            continue;

                        // Any enum value without a case here gets no file.
                        default:
                            continue;
                    }
                }
            }
            // Shown after the loop whether or not any file was created.
            RadWindow.Alert("Interne Datenbanken neu installiert. Bitte konfigurieren Sie das Programm.");
            return;
        }
        /// <summary>
        /// Passes AppPath to Process.Start without first checking that the folder exists.
        /// </summary>
        private void OpenAppPath()
        {
            System.Diagnostics.Process.Start(AppPath);
        }

        /// <summary>
        /// Fills the update notice from the vendor's latest version. Started from the constructor on
        /// the UI thread, it resumes there, so the popup is built on that thread.
        /// </summary>
        private async void CheckVersion()
        {
            LatestVersion = (await DZMAPIConnector.CheckVersion()).Data;
            // The update check is based only on the received LatestVersion; the popup text comes
            // from VersionHelper.
            UpdateAvailable = VersionHelper.IsUpdateAvailable(LatestVersion);
            if (UpdateAvailable)
            {
                RadWindow.Alert(VersionHelper.UpdatePopup(LatestVersion));
            }
        }

        /// <summary>
        /// Queries the license, stores the license and its Info for binding, and ends with a
        /// completion message whatever the outcome; details are left in LicenseInfo.
        /// </summary>
        private async Task UpdateLicense()
        {
            var transact = await LicenseHelper.CheckLicense(false, true);
            License = transact.Data;
            LicenseInfo = transact.Info;

            // A missing license is replaced by an empty one, so bindings on License always have an
            // object to read.
            if (License == null)
            {
                License = new TORMELINLicense();
            }

            System.Windows.Forms.MessageBox.Show("Prüfung abgeschlossen!", "Erledigt");
        }
        #endregion Methods
    }
}
