/*
 * Tracks which application page is shown and holds the shared state (license, remote database
 * access object, function settings, database version) that the pages bind to. The constructor
 * first hooks a logger for unhandled exceptions and then runs Init. Init creates the folder tree
 * under roaming AppData and any missing SQLite databases. It then loads the license, creates
 * FirebaseDBAccess only when a license exists, trims the log and temp folders, loads the settings
 * and starts a background reset check. After that every command is built: all but
 * UpdateSettingsCommand only call GoToPage, and views follow changes through the PropertyChanged
 * notifications each setter raises. The order matters: SQLiteAccess reads need the folders and
 * databases to exist, and CheckReset compares against Setting, so the settings must already be
 * loaded.
 */
using TORMELIN.Core;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for the page the shell shows; it starts at the enum's default value until
        /// a navigation command runs.
        /// </summary>
        private ApplicationPage _currentPage;

        public ApplicationPage CurrentPage
        {
            get { return _currentPage; }
            // Private, so outside code changes the page only through GoToPage or the commands;
            // setting the same page again raises no notification.
            private set
            {
                if (_currentPage == value) return;
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        private string _dbVersion;

        /// <summary>
        /// Set once in the constructor from the version stored in SQLite, after Init has made sure
        /// the database files exist.
        /// </summary>
        public string DBVersion
        {
            get { return _dbVersion; }
            set
            {
                // Ordinal comparison, so values that differ only in case or culture still count as
                // a change and notify.
                if (string.Equals(_dbVersion, value, StringComparison.Ordinal)) return;
                _dbVersion = value;
                OnPropertyChanged(nameof(DBVersion));
            }
        }

        private FirebaseDBAccess _firebaseDBAccess;

        /// <summary>
        /// Stays null when no license is stored, because Init creates it only for a non-null
        /// License; CheckReset relies on the License check to avoid using it while null.
        /// </summary>
        public FirebaseDBAccess FirebaseDBAccess
        {
            get { return _firebaseDBAccess; }
            set
            {
                if (Object.Equals(_firebaseDBAccess, value)) return;
                _firebaseDBAccess = value;
                OnPropertyChanged(nameof(FirebaseDBAccess));
            }
        }

        private TORMELINLicense _license;

        /// <summary>
        /// Read from SQLite in Init; null means no license is stored, and then both
        /// FirebaseDBAccess and the remote reset check are skipped.
        /// </summary>
        public TORMELINLicense License
        {
            get { return _license; }
            set
            {
                if (Object.Equals(_license, value)) return;
                _license = value;
                OnPropertyChanged(nameof(License));
            }
        }

        private ECSetting _setting;

        /// <summary>
        /// Replaced as a whole by UpdateSettings, but CheckReset changes the same instance in
        /// place, which the equality check in this setter would not report, so those paths raise
        /// the notification themselves.
        /// </summary>
        public ECSetting Setting
        {
            get { return _setting; }
            set
            {
                if (Object.Equals(_setting, value)) return;
                _setting = value;
                OnPropertyChanged(nameof(Setting));
            }
        }

        /// <summary>
        /// Each command property below is assigned once in the constructor; the setters notify so
        /// that bindings created before construction finishes still pick up the command.
        /// </summary>
        private ICommand _goToDashboardCommand;

        public ICommand GoToDashboardCommand
        {
            get { return _goToDashboardCommand; }
            set
            {
                if (Object.Equals(_goToDashboardCommand, value)) return;
                _goToDashboardCommand = value;
                OnPropertyChanged(nameof(GoToDashboardCommand));
            }
        }

        private ICommand _goToSettingsCommand;

        public ICommand GoToSettingsCommand
        {
            get { return _goToSettingsCommand; }
            set
            {
                if (Object.Equals(_goToSettingsCommand, value)) return;
                _goToSettingsCommand = value;
                OnPropertyChanged(nameof(GoToSettingsCommand));
            }
        }

        private ICommand _goToSQLSettingsCommand;

        public ICommand GoToSQLSettingsCommand
        {
            get { return _goToSQLSettingsCommand; }
            set
            {
                if (Object.Equals(_goToSQLSettingsCommand, value)) return;
                _goToSQLSettingsCommand = value;
                OnPropertyChanged(nameof(GoToSQLSettingsCommand));
            }
        }

        private ICommand _goToAmeiseSettingsCommand;

        public ICommand GoToAmeiseSettingsCommand
        {
            get { return _goToAmeiseSettingsCommand; }
            set
            {
                if (Object.Equals(_goToAmeiseSettingsCommand, value)) return;
                _goToAmeiseSettingsCommand = value;
                OnPropertyChanged(nameof(GoToAmeiseSettingsCommand));
            }
        }

        private ICommand _goToPotentialAnalysisCommand;

        public ICommand GoToPotentialAnalysisCommand
        {
            get { return _goToPotentialAnalysisCommand; }
            set
            {
                if (Object.Equals(_goToPotentialAnalysisCommand, value)) return;
                _goToPotentialAnalysisCommand = value;
                OnPropertyChanged(nameof(GoToPotentialAnalysisCommand));
            }
        }

        private ICommand _goToStatisticsCommand;

        public ICommand GoToStatisticsCommand
        {
            get { return _goToStatisticsCommand; }
            set
            {
                if (Object.Equals(_goToStatisticsCommand, value)) return;
                _goToStatisticsCommand = value;
                OnPropertyChanged(nameof(GoToStatisticsCommand));
            }
        }

        private ICommand _goToProductStatisticsCommand;

        public ICommand GoToProductStatisticsCommand
        {
            get { return _goToProductStatisticsCommand; }
            set
            {
                if (Object.Equals(_goToProductStatisticsCommand, value)) return;
                _goToProductStatisticsCommand = value;
                OnPropertyChanged(nameof(GoToProductStatisticsCommand));
            }
        }

        private ICommand _goToRevenueStatisticsCommand;

        public ICommand GoToRevenueStatisticsCommand
        {
            get { return _goToRevenueStatisticsCommand; }
            set
            {
                if (Object.Equals(_goToRevenueStatisticsCommand, value)) return;
                _goToRevenueStatisticsCommand = value;
                OnPropertyChanged(nameof(GoToRevenueStatisticsCommand));
            }
        }

        private ICommand _goToCustomerStatisticsCommand;

        public ICommand GoToCustomerStatisticsCommand
        {
            get { return _goToCustomerStatisticsCommand; }
            set
            {
                if (Object.Equals(_goToCustomerStatisticsCommand, value)) return;
                _goToCustomerStatisticsCommand = value;
                OnPropertyChanged(nameof(GoToCustomerStatisticsCommand));
            }
        }

        private ICommand _goToLabelManagerCommand;

        public ICommand GoToLabelManagerCommand
        {
            get { return _goToLabelManagerCommand; }
            set
            {
                if (Object.Equals(_goToLabelManagerCommand, value)) return;
                _goToLabelManagerCommand = value;
                OnPropertyChanged(nameof(GoToLabelManagerCommand));
            }
        }

        private ICommand _goToProductLabelManagerCommand;

        public ICommand GoToProductLabelManagerCommand
        {
            get { return _goToProductLabelManagerCommand; }
            set
            {
                if (Object.Equals(_goToProductLabelManagerCommand, value)) return;
                _goToProductLabelManagerCommand = value;
                OnPropertyChanged(nameof(GoToProductLabelManagerCommand));
            }
        }

        private ICommand _goToCustomSQLExporterCommand;

        public ICommand GoToCustomSQLExporterCommand
        {
            get { return _goToCustomSQLExporterCommand; }
            set
            {
                if (Object.Equals(_goToCustomSQLExporterCommand, value)) return;
                _goToCustomSQLExporterCommand = value;
                OnPropertyChanged(nameof(GoToCustomSQLExporterCommand));
            }
        }

        private ICommand _goToFunctionSettingsCommand;

        public ICommand GoToFunctionSettingsCommand
        {
            get { return _goToFunctionSettingsCommand; }
            set
            {
                if (Object.Equals(_goToFunctionSettingsCommand, value)) return;
                _goToFunctionSettingsCommand = value;
                OnPropertyChanged(nameof(GoToFunctionSettingsCommand));
            }
        }

        private ICommand _updateSettingsCommand;

        /// <summary>
        /// Unlike the navigation commands, this one reloads the settings from SQLite and runs the
        /// outdated-demo check again.
        /// </summary>
        public ICommand UpdateSettingsCommand
        {
            get { return _updateSettingsCommand; }
            set
            {
                if (Object.Equals(_updateSettingsCommand, value)) return;
                _updateSettingsCommand = value;
                OnPropertyChanged(nameof(UpdateSettingsCommand));
            }
        }

        private ICommand _goToLogsCommand;

        public ICommand GoToLogsCommand
        {
            get { return _goToLogsCommand; }
            set
            {
                if (Object.Equals(_goToLogsCommand, value)) return;
                _goToLogsCommand = value;
                OnPropertyChanged(nameof(GoToLogsCommand));
            }
        }

        /// <summary>
        /// The steps must stay in this order: handler, then Init, which prepares storage, then the
        /// version read, which needs the databases, then the commands.
        /// </summary>
        public ApplicationViewModel()
        {
            // Subscribed before Init so that an exception escaping the startup steps without being
            // caught is still logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Init();

            // Only the Data of the result is kept; any status the call returns is not looked at
            // here.
            DBVersion = SQLiteAccess.GetVersion().Data;

            GoToDashboardCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.Dashboard);
            });

            GoToSettingsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.MainSettings);
            });

            GoToSQLSettingsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.SQLSettings);
            });

            GoToAmeiseSettingsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.AmeiseSettings);
            });

            GoToPotentialAnalysisCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.PotentialAnalysis);
            });

            GoToStatisticsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.Statistics);
            });

            GoToProductStatisticsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.ProductStatisticsPage);
            });

            GoToRevenueStatisticsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.RevenueStatisticsPage);
            });

            GoToCustomerStatisticsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.CustomerStatisticsPage);
            });

            GoToProductLabelManagerCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.ProductLabelsPage);
            });

            GoToCustomSQLExporterCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.CustomSQLExporter);
            });

            GoToFunctionSettingsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.Functions);
            });

            GoToLabelManagerCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.LabelStatisticsPage);
            });

            UpdateSettingsCommand = new RelayCommand(() =>
            {
                UpdateSettings();
            });

            GoToLogsCommand = new RelayCommand(() =>
            {
                GoToPage(ApplicationPage.Logs);
            });
        }

        /// <summary>
        /// Logs the exception object at Warning level; logging does not stop the runtime from
        /// ending the process when the exception is terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log("Unhandled Exception", e.ExceptionObject, LogLevel.Warning);
        }

        /// <summary>
        /// Folders must exist before databases are created in them, and the databases before the
        /// license and settings are read from them.
        /// </summary>
        private void Init()
        {
            CreateDirectories();
            CreateDatabases();
            License = SQLiteAccess.GetLicense().Data;
            if (License != null)
            {
                // The remote access object is built from the loaded license, so it exists only
                // when a license was found.
                FirebaseDBAccess = new FirebaseDBAccess(License);
            }
            // Runs after CreateDirectories, so the log and temp folders it trims are there.
            CleanupDirectories();
            UpdateSettings(true);
            // CheckReset runs on a thread-pool task that the constructor does not wait for, so the
            // reset code may be applied after the window is already showing; it needs Setting,
            // which was loaded just before.
            Task.Run(async () =>
            {
                await CheckReset();
            });
        }

        /// <summary>
        /// Both callers pass true; checkDemo false would only reload without the demo check and
        /// save.
        /// </summary>
        public void UpdateSettings(bool checkDemo = true)
        {
            // If the stored functions come back null, Setting is null and the IsDemoOutdated call
            // throws a NullReferenceException when checkDemo is true.
            Setting = SQLiteAccess.GetFunctions().Data;
            if (checkDemo && Setting.IsDemoOutdated())
            {
                // When the demo is outdated the current settings are written back to SQLite, and
                // the notification is raised again for the same instance so bindings refresh.
                SQLiteAccess.SetFunctions(Setting);
                OnPropertyChanged(nameof(Setting));
            }
        }

        /// <summary>
        /// Asks the remote store for a reset code and applies it only when it is neither "void" nor
        /// the code already stored in Setting. Example: remote "R2" with stored "R1" leads to
        /// Reset("R2"), a save and a notification; on the next check both are "R2" and nothing
        /// happens.
        /// </summary>
        public async Task CheckReset()
        {
            if (License != null)
            {
                string resetCode = await FirebaseDBAccess.GetResetCode();
                // Setting must not be null here, and the comparison is an ordinal string equality,
                // so codes that differ only in case count as new.
                if(resetCode != "void" && resetCode != Setting.ResetCode)
                {
                    // Changes Setting in place, so the property setter never fires and the
                    // explicit OnPropertyChanged after the save is what informs the views.
                    Setting.Reset(resetCode);
                    SQLiteAccess.SetFunctions(Setting);
                    OnPropertyChanged(nameof(Setting));
                }
            }
        }

        /// <summary>
        /// Every navigation command goes through here; showing the current page again does nothing
        /// because the setter ignores equal values.
        /// </summary>
        public void GoToPage(ApplicationPage page)
        {
            CurrentPage = page;
        }

        /// <summary>
        /// Builds roaming AppData/"Northwind Studio"/product name, with PersistenceManager,
        /// Databases/Backup, temp/imports (with imported and failed) and log beneath it; existing
        /// folders are left as they are.
        /// </summary>
        private void CreateDirectories()
        {
            var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var vendorFolder = Path.Combine(applicationData, "Northwind Studio");
            // Application.ProductName is the WinForms product name taken from the assembly
            // attributes, so the folder name follows the product setting.
            var vendorApp = Path.Combine(vendorFolder, Application.ProductName);

            var persistenceDir = Path.Combine(vendorApp, "PersistenceManager");

            var databaseDir = Path.Combine(vendorApp, "Databases");
            var backupDir = Path.Combine(databaseDir, "Backup");

            var tempDir = Path.Combine(vendorApp, "temp");
            var importDir = Path.Combine(tempDir, "imports");

            var logDir = Path.Combine(vendorApp, "log");

            if (!Directory.Exists(vendorFolder))
            {
                Directory.CreateDirectory(vendorFolder);
            }
            if (!Directory.Exists(vendorApp))
            {
                Directory.CreateDirectory(vendorApp);
            }
            if (!Directory.Exists(persistenceDir))
            {
                Directory.CreateDirectory(persistenceDir);
            }
            if (!Directory.Exists(databaseDir))
            {
                Directory.CreateDirectory(databaseDir);
            }
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            // The imported and failed subfolders are made only when the imports folder itself is
            // new; if imports already exists without them, they are not recreated.
            if (!Directory.Exists(importDir))
            {
                Directory.CreateDirectory(importDir);
                Directory.CreateDirectory(Path.Combine(importDir, "imported"));
                Directory.CreateDirectory(Path.Combine(importDir, "failed"));
            }

            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }
        }

        /// <summary>
        /// For each SQLITEDB value, the file is named after the enum member, for example
        /// SQLITEDB.Label becomes "Label.db" in APPPATH.GetDbPath(); only missing files are
        /// created, so existing data is kept.
        /// </summary>
        private void CreateDatabases()
        {
            var databases = Enum.GetValues(typeof(SQLITEDB));
            foreach (SQLITEDB database in databases)
            {
                if (!File.Exists(Path.Combine(APPPATH.GetDbPath(), $"{database}.db")))
                {
                    // An enum value without a case here is skipped, so adding a database to
                    // SQLITEDB also needs a create call in this switch.
                    switch (database)
                    {
                        case SQLITEDB.Base:
                            SQLiteAccess.CreateBaseDB(Path.Combine(APPPATH.GetDbPath(), $"{database}.db"));
                            break;
                        case SQLITEDB.Label:
                            SQLiteAccess.CreateLabelDB(Path.Combine(APPPATH.GetDbPath(), $"{database}.db"));
                            break;
                        case SQLITEDB.Persistence:
                            SQLiteAccess.CreatePersistenceDB(Path.Combine(APPPATH.GetDbPath(), $"{database}.db"));
                            break;
                        case SQLITEDB.Functions:
                            SQLiteAccess.CreateFunctionsDB(Path.Combine(APPPATH.GetDbPath(), $"{database}.db"));
                            break;
                        case SQLITEDB.Logs:
                            SQLiteAccess.CreateLogsDB(Path.Combine(APPPATH.GetDbPath(), $"{database}.db"));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Both the log folder and the temp folder go through Helper.CleanupDirectory with the same
        /// arguments.
        /// </summary>
        private void CleanupDirectories()
        {
            Helper.CleanupDirectory(APPPATH.GetLogPath(), 100, true);
            Helper.CleanupDirectory(APPPATH.GetTempPath(), 100, true);
        }
    }
}
