/*
 * Backs a settings screen for SQL connections. It loads the saved connections through SQLiteAccess
 * and lets the user edit, test and save one connection in a form bound to SelectedSQLConnection.
 * It also sets up a local SQL Server instance with its database and tables. Each form action
 * records its result in Info, queues that message on MessageQueue and reloads SQLConnections after
 * a successful change. InstanceConnection is kept apart from the form. It is either the stored
 * connection of type SQLCONTYPES.eConnect or a new one built in the constructor.
 * InstallSQLInstance then takes it through the connect, install, database and table steps, with
 * InstallingSQL handed to RunCommand for each long step.
 */
using TORMELIN.Core;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    public class SQLSettingsViewModel : BaseViewModel
    {
        #region Properties
        private ObservableCollection<SQLConnectionModel> sQLConnections;

        public ObservableCollection<SQLConnectionModel> SQLConnections
        {
            get { return sQLConnections; }
            set
            {
                // The methods below refresh the list by replacing the whole collection, not by
                // editing it in place. This check only skips the notification when the same
                // instance is set again.
                if (object.Equals(this.SQLConnections, value)) return;
                this.sQLConnections = value;
                this.OnPropertyChanged("SQLConnections");
            }
        }

        /// <summary>
        /// Editing target of the form. A fresh model means a new connection. After a save or delete
        /// it is replaced by a fresh one through ClearForm.
        /// </summary>
        private SQLConnectionModel selectedSQLConnection;

        public SQLConnectionModel SelectedSQLConnection
        {
            get { return selectedSQLConnection; }
            set
            {
                if (object.Equals(this.selectedSQLConnection, value)) return;
                this.selectedSQLConnection = value;
                this.OnPropertyChanged("SelectedSQLConnection");
            }
        }

        /// <summary>
        /// Held apart from SelectedSQLConnection, so clearing the form never touches the instance
        /// settings.
        /// </summary>
        private SQLConnectionModel instanceConnection;

        public SQLConnectionModel InstanceConnection
        {
            get { return instanceConnection; }
            set
            {
                if (object.Equals(this.instanceConnection, value)) return;
                this.instanceConnection = value;
                this.OnPropertyChanged("InstanceConnection");
            }
        }

        private bool instanceInstalled;

        /// <summary>
        /// Set to true only in the constructor, when a stored connection of the instance type is
        /// found.
        /// </summary>
        public bool InstanceInstalled
        {
            get { return instanceInstalled; }
            set
            {
                if (this.instanceInstalled == value) return;
                this.instanceInstalled = value;
                this.OnPropertyChanged("InstanceInstalled");
            }
        }


        private string installer;

        /// <summary>
        /// Path of the setup executable chosen in SelectSQLInstaller and started by
        /// InstallSQLInstance. The comparison is ordinal, so a change that only alters letter case
        /// still notifies.
        /// </summary>
        public string Installer
        {
            get { return installer; }
            set
            {
                if (String.Equals(this.installer, value, StringComparison.Ordinal)) return;
                this.installer = value;
                this.OnPropertyChanged("Installer");
            }
        }

        private bool installingSQL;

        /// <summary>
        /// Passed to RunCommand as the busy flag for each long step of InstallSQLInstance.
        /// </summary>
        public bool InstallingSQL
        {
            get { return installingSQL; }
            set
            {
                if (this.installingSQL == value) return;
                this.installingSQL = value;
                this.OnPropertyChanged("InstallingSQL");
            }
        }


        /// <summary>
        /// Receives the result message of every form action. The constructor creates it before any
        /// command can run, so Enqueue always has a queue.
        /// </summary>
        private SnackbarMessageQueue messageQueue;

        public SnackbarMessageQueue MessageQueue
        {
            get { return messageQueue; }
            set
            {
                if (object.Equals(this.messageQueue, value)) return;
                this.messageQueue = value;
                this.OnPropertyChanged("MessageQueue");
            }
        }

        private SQLCONTYPES selectedConType;

        public SQLCONTYPES SelectedConType
        {
            get { return selectedConType; }
            set
            {
                if (this.selectedConType == value) return;
                this.selectedConType = value;
                this.OnPropertyChanged("SelectedConType");
            }
        }

        private object selectedVersion;

        public object SelectedVersion
        {
            get { return selectedVersion; }
            set
            {
                if (object.Equals(this.selectedVersion, value)) return;
                this.selectedVersion = value;
                this.OnPropertyChanged("SelectedVersion");
            }
        }

        /// <summary>
        /// Result of the last operation. ShowCredentials also uses its ErrorMessage to show the
        /// instance credentials.
        /// </summary>
        private Info info;

        public Info Info
        {
            get { return info; }
            set
            {
                if (object.Equals(this.info, value)) return;
                this.info = value;
                this.OnPropertyChanged("Info");
            }
        }

        private TORMELINLicense license;

        public TORMELINLicense License
        {
            get { return license; }
            set
            {
                if (object.Equals(this.license, value)) return;
                this.license = value;
                this.OnPropertyChanged("License");
            }
        }

        #endregion

        #region Commands
        private ICommand deleteSelectedCommand;

        public ICommand DeleteSelectedCommand
        {
            get { return deleteSelectedCommand; }
            set
            {
                if (object.Equals(this.deleteSelectedCommand, value)) return;
                this.deleteSelectedCommand = value;
                this.OnPropertyChanged("DeleteSelectedCommand");
            }
        }
        private ICommand addConnectionCommand;

        public ICommand AddConnectionCommand
        {
            get { return addConnectionCommand; }
            set
            {
                if (object.Equals(this.addConnectionCommand, value)) return;
                this.addConnectionCommand = value;
                this.OnPropertyChanged("AddConnectionCommand");
            }
        }
        private ICommand clearFormCommand;

        public ICommand ClearFormCommand
        {
            get { return clearFormCommand; }
            set
            {
                if (object.Equals(this.clearFormCommand, value)) return;
                this.clearFormCommand = value;
                this.OnPropertyChanged("ClearFormCommand");
            }
        }
        private ICommand deletePasswordFromSelectionCommand;

        public ICommand DeletePasswordFromSelectionCommand
        {
            get { return deletePasswordFromSelectionCommand; }
            set
            {
                if (object.Equals(this.deletePasswordFromSelectionCommand, value)) return;
                this.deletePasswordFromSelectionCommand = value;
                this.OnPropertyChanged("DeletePasswordFromSelectionCommand");
            }
        }
        private ICommand installSQLInstanceCommand;

        public ICommand InstallSQLInstanceCommand
        {
            get { return installSQLInstanceCommand; }
            set
            {
                if (object.Equals(this.installSQLInstanceCommand, value)) return;
                this.installSQLInstanceCommand = value;
                this.OnPropertyChanged("InstallSQLInstanceCommand");
            }
        }
        private ICommand selectSQLInstallerCommand;

        public ICommand SelectSQLInstallerCommand
        {
            get { return selectSQLInstallerCommand; }
            set
            {
                if (object.Equals(this.selectSQLInstallerCommand, value)) return;
                this.selectSQLInstallerCommand = value;
                this.OnPropertyChanged("SelectSQLInstallerCommand");
            }
        }
        private ICommand showCredentialsCommand;

        public ICommand ShowCredentialsCommand
        {
            get { return showCredentialsCommand; }
            set
            {
                if (object.Equals(this.showCredentialsCommand, value)) return;
                this.showCredentialsCommand = value;
                this.OnPropertyChanged("ShowCredentialsCommand");
            }
        }        
        #endregion
        #region Ctor
        public SQLSettingsViewModel()
        {
            // The queue must exist before any command runs, because every action enqueues into it.
            MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(500));
            License = SQLiteAccess.GetLicense().Data;
            SelectedConType = SQLCONTYPES.JTL;
            // The list is loaded before the instance lookup below, which searches this collection.
            SQLConnections = new ObservableCollection<SQLConnectionModel>(SQLiteAccess.GetAllSQLConnectionModels().Data);
            SelectedSQLConnection = new SQLConnectionModel();
            // Takes the first stored connection of the instance type. If several exist, the one
            // earliest in the loaded order wins.
            InstanceConnection = SQLConnections.Where(s => s.Type == SQLCONTYPES.eConnect).FirstOrDefault();
            if(InstanceConnection != null)
            {
                InstanceInstalled = true;
            }
            else
            {
                // No stored instance connection was found. The new model is preset to the instance
                // type and version v100, so InstallSQLInstance has a starting point.
                InstanceConnection = new SQLConnectionModel();
                InstanceConnection.Type = SQLCONTYPES.eConnect;
                InstanceConnection.Version = ECONNECTDBVERSION.v100;                
            }

            DeleteSelectedCommand = new RelayCommand(() => DeleteSelected());
            AddConnectionCommand = new RelayCommand(()=> AddConnection());
            ClearFormCommand = new RelayCommand(() => ClearForm());
            DeletePasswordFromSelectionCommand = new RelayCommand(()=> DeletePasswordFromSelection());
            InstallSQLInstanceCommand = new RelayCommand(async ()=> await InstallSQLInstance());
            SelectSQLInstallerCommand = new RelayCommand(()=> SelectSQLInstaller());
            ShowCredentialsCommand = new RelayCommand(()=> ShowCredentials());
        }

        #endregion
        #region Methods
        /// <summary>
        /// Deletes whatever the form currently holds. It then reloads the list from the store and
        /// resets the form, so the deleted entry cannot stay selected.
        /// </summary>
        public void DeleteSelected()
        {
            Info = SQLiteAccess.DeleteSelectedSQLConnection(SelectedSQLConnection);
            MessageQueue.Enqueue(Info.Message);
            SQLConnections = new ObservableCollection<SQLConnectionModel>(SQLiteAccess.GetAllSQLConnectionModels().Data);
            ClearForm();
        }

        /// <summary>
        /// Validates the form and brings the password to its encrypted form. It tests the
        /// connection, then inserts or updates it in the store. The list is reloaded and the form
        /// cleared only when both the test and the store step succeed.
        /// </summary>
        public void AddConnection()
        {
            if(SelectedSQLConnection.IsValid() == false)
            {
                RadWindow.Alert("Bitte Daten ergänzen oder SQL Verbindung aus der Liste zum Bearbeiten wählen.");
                return;
            }

            // Keeps a text copy of the enum value next to it; for example v100 becomes "v100".
            SelectedSQLConnection.cVersion = SelectedSQLConnection.Version.ToString();
            // The password is tested and stored in encrypted form. The form therefore holds the
            // encrypted value from this point on, and a password that already decrypts (a stored
            // connection or a repeated attempt) is not encrypted again.
            try
            {
                Helper.Decrypt(SelectedSQLConnection.Pass);
            }
            catch (Exception)
            {
                SelectedSQLConnection.Pass = Helper.Encrypt(SelectedSQLConnection.Pass);
            }
            // The test receives the model with its password already encrypted.
            Info = SQLAccess.TrySqlConnect(SelectedSQLConnection);
            if (Info.Successfull == true)
            {
                MessageQueue.Enqueue(Info.Message);
                // A key of 0 marks a connection that is not in the store yet, as in every model
                // made by ClearForm. Any other key updates that existing row.
                if (SelectedSQLConnection.kSQLConnection == 0)
                {
                    Info = SQLiteAccess.AddNewSQLConnection(SelectedSQLConnection);
                    MessageQueue.Enqueue(Info.Message);
                }
                else
                {
                    Info = SQLiteAccess.UpdateSQLConnection(SelectedSQLConnection);
                    MessageQueue.Enqueue(Info.Message);
                }

                // Info now holds the result of the store step, not the connection test.
                if (Info.Successfull == true)
                {
                    SQLConnections = new ObservableCollection<SQLConnectionModel>(SQLiteAccess.GetAllSQLConnectionModels().Data);
                    ClearForm();
                }
            }
            else
            {
                // On a failed test the form is kept so the user can correct it. Its password stays
                // encrypted, and the Decrypt check above then prevents a second encryption.
                MessageQueue.Enqueue(Info.Message);
            }
        }

        /// <summary>
        /// The same instance stays selected. The property setter would skip an unchanged reference,
        /// so the change notification is raised by hand.
        /// </summary>
        public void DeletePasswordFromSelection()
        {
            if(SelectedSQLConnection != null)
            {
                SelectedSQLConnection.Pass = "";
                OnPropertyChanged("SelectedSQLConnection");
            }
        }

        public void ClearForm()
        {
            // A fresh model leaves kSQLConnection at its default, which AddConnection treats as a
            // new connection.
            SelectedSQLConnection = new SQLConnectionModel();
        }

        /// <summary>
        /// Installer changes only when the dialog is confirmed. Cancelling keeps any earlier
        /// choice.
        /// </summary>
        public void SelectSQLInstaller()
        {
            RadOpenFileDialog openFileDialog = new RadOpenFileDialog();
            StyleManager.SetTheme(openFileDialog, new FluentTheme());
            openFileDialog.InitialDirectory = "C:\\Program Files (x86)\\JTL-Software";
            openFileDialog.ShowDialog();
            if(openFileDialog.DialogResult == true)
            {
                Installer = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Builds a three-line text with server, user and the decrypted password of
        /// InstanceConnection, and shows it through Info.ErrorMessage.
        /// </summary>
        public void ShowCredentials()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Server: " + InstanceConnection.Server);
            sb.AppendLine("User: " + InstanceConnection.User);
            sb.AppendLine("Pass: " + Helper.Decrypt(this.InstanceConnection.Pass));
            if (Info == null)
            {
                // A missing Info is created so ErrorMessage can be written.
                Info = new Info();
            }
            Info.ErrorMessage = sb.ToString();
            // When Info already existed, its reference is unchanged and the setter never ran. The
            // notification is therefore raised by hand, so bindings reread ErrorMessage.
            OnPropertyChanged("Info");
        }

        /// <summary>
        /// First probes master on the local instance and offers to run the installer if it cannot
        /// be reached. Then it probes eConnectDB and, if that fails, offers to create the database
        /// and its tables. The connection is stored only on the path where the database is created
        /// here.
        /// </summary>
        public async Task InstallSQLInstance()
        {
            // The plain-text password is escaped here, before it is encrypted below, because it is
            // placed inside the double-quoted /SAPWD argument. A quote in the password, such as
            // ab"c, becomes ab\"c so the quoted argument stays intact.
            // A run after an earlier one that failed partway finds the password encrypted
            // already; it is taken back to plain text first, as AddConnection tells the two apart.
            try
            {
                InstanceConnection.Pass = Helper.Decrypt(InstanceConnection.Pass);
            }
            catch (Exception)
            {
            }
            var escapedPass = this.InstanceConnection.Pass?.Replace("\"", "\\\"");
            // SQL Server setup arguments for a quiet install of instance ECONNECT. They enable SQL
            // authentication and set the sa password to the plain text escaped above.
            var args = $@"/QUIETSIMPLE=True /ACTION=install  /FEATURES=SQL,Tools  /INSTANCENAME=ECONNECT  /SQLSVCACCOUNT=""NT AUTHORITY\SYSTEM""  /SAPWD=""{escapedPass}"" /SECURITYMODE=SQL  /IAcceptSQLServerLicenseTerms=True";

            // The model is pointed at the local ECONNECT instance as sa. This overwrites whatever
            // it held before.
            InstanceConnection.Name = "eConnect SQL Instance";
            InstanceConnection.User = "sa";
            InstanceConnection.Server = ".\\ECONNECT";
            InstanceConnection.cVersion = ECONNECTDBVERSION.v100.ToString();
            InstanceConnection.Version = ECONNECTDBVERSION.v100;
            // Encryption happens only after args was built, so setup gets the plain text while the
            // model keeps the encrypted form.
            InstanceConnection.Pass = Helper.Encrypt(this.InstanceConnection.Pass);
            // master is probed first, because eConnectDB may not exist yet on a new instance.
            InstanceConnection.Database = "master";
            var isSQLAvailable = await SQLAccess.TrySqlConnectAsync(InstanceConnection);
            
            if (isSQLAvailable.Successfull == false)
            {
                // If the user cancels, the method still goes on to probe the database below.
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Keine SQL Instanz gefunden. Soll eine installiert werden?", "SQL Instanz installieren?", System.Windows.Forms.MessageBoxButtons.OKCancel);
                if(result == System.Windows.Forms.DialogResult.OK)
                {
                    await RunCommand(() => InstallingSQL, async () =>
                    {
                        // The installer is waited for, so the probes below run against the
                        // installed instance. Task.Run keeps the wait off the UI thread.
                        await Task.Run(() => Process.Start(this.Installer, args).WaitForExit());
                    });
                }
            }
            // Created up front so info is never null when it is checked, even if the lambda does
            // not assign it.
            var info = new Info();
            // A failed probe here is read as a missing database and leads to the offer to create
            // it.
            InstanceConnection.Database = "eConnectDB";
            await RunCommand(() => InstallingSQL, async () =>
            {
                info = await SQLAccess.TrySqlConnectAsync(InstanceConnection);
            });
            if (info.Successfull == false)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Datenbank nicht gefunden. Soll die Datenbank angelegt werden?", "Datenbank anlegen?", System.Windows.Forms.MessageBoxButtons.OKCancel);
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The database is created from a connection to master, since eConnectDB does
                    // not exist yet.
                    InstanceConnection.Database = "master";
                    await RunCommand(() => InstallingSQL, async () =>
                    {
                        info = await EConnectSQLAccess.CreateDatabase(InstanceConnection);
                    });
                    if(info.Successfull == true)
                    {
                        // The table steps and the stored connection use the new database.
                        InstanceConnection.Database = "eConnectDB";
                        // Creating the tables is optional. The connection below is stored whether
                        // or not this is accepted.
                        System.Windows.Forms.DialogResult createTablesResult = System.Windows.Forms.MessageBox.Show("Sollen fehlende Tabellen angelegt werden?", "Tabellen anlegen?", System.Windows.Forms.MessageBoxButtons.OKCancel);
                        if (createTablesResult == System.Windows.Forms.DialogResult.OK)
                        {
                            await RunCommand(() => InstallingSQL, async () =>
                            {
                                await EConnectSQLAccess.CreateTopsellerHistoryDB(InstanceConnection);
                                await EConnectSQLAccess.CreateLongrunnerHistoryDB(InstanceConnection);
                            });
                        }

                        // The connection is added as a new entry, with the encrypted password set
                        // above.
                        Info = SQLiteAccess.AddNewSQLConnection(InstanceConnection);
                        MessageQueue.Enqueue(Info.Message);
                        if (Info.Successfull == true)
                        {
                            SQLConnections = new ObservableCollection<SQLConnectionModel>(SQLiteAccess.GetAllSQLConnectionModels().Data);
                            // This resets only the form model; InstanceConnection keeps the
                            // installed settings.
                            ClearForm();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
