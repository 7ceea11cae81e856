/*
 * Backs the main settings page. The constructor loads the local license check, the stored local
 * user and that user's sync settings from SQLite, and puts new empty objects in place of anything
 * not stored, so the bound form always has an object to edit. Commands built in the constructor
 * route button presses to the save and dialog methods. Both save methods choose update or insert
 * by whether a row exists, re-read the stored row, and queue the result's message on the snackbar.
 * Info holds the latest result, so each step that assigns it replaces the one before.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using TORMELIN.Core;
using MaterialDesignThemes.Wpf;

namespace QualeBex.Core
{
    public class MainSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Every property below has the same setter shape: it returns early when the value is
        /// unchanged, so OnPropertyChanged fires only on a real change, and assigning the same
        /// object again raises nothing.
        /// </summary>
        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        private LocalUser _user;
        public LocalUser User
        {
            get { return _user; }
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        private LocalUser _newUser;
        public LocalUser NewUser
        {
            get { return _newUser; }
            set
            {
                if (Equals(_newUser, value)) return;
                _newUser = value;
                OnPropertyChanged(nameof(NewUser));
            }
        }

        private LocalSyncSettings _syncSettings;
        public LocalSyncSettings SyncSettings
        {
            get { return _syncSettings; }
            set
            {
                if (Equals(_syncSettings, value)) return;
                _syncSettings = value;
                OnPropertyChanged(nameof(SyncSettings));
            }
        }

        private Info _info;
        public Info Info
        {
            get { return _info; }
            set
            {
                if (Equals(_info, value)) return;
                _info = value;
                OnPropertyChanged(nameof(Info));
            }
        }

        /// <summary>
        /// This is a bindable flag whose expression Login passes to RunCommand.
        /// </summary>
        private bool _loginIsRunning;
        public bool LoginIsRunning
        {
            get { return _loginIsRunning; }
            set
            {
                if (_loginIsRunning == value) return;
                _loginIsRunning = value;
                OnPropertyChanged(nameof(LoginIsRunning));
            }
        }

        private SnackbarMessageQueue _messageQueue;
        public SnackbarMessageQueue MessageQueue
        {
            get { return _messageQueue; }
            set
            {
                if (Equals(_messageQueue, value)) return;
                _messageQueue = value;
                OnPropertyChanged(nameof(MessageQueue));
            }
        }
        
        private TORMELINLicense _license;
        public TORMELINLicense License
        {
            get { return _license; }
            set
            {
                if (Equals(_license, value)) return;
                _license = value;
                OnPropertyChanged(nameof(License));
            }
        }

        private ICommand _loginCommand;
        public ICommand LoginCommand
        {
            get { return _loginCommand; }
            set
            {
                if (Equals(_loginCommand, value)) return;
                _loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        private ICommand _saveUserCommand;
        public ICommand SaveUserCommand
        {
            get { return _saveUserCommand; }
            set
            {
                if (Equals(_saveUserCommand, value)) return;
                _saveUserCommand = value;
                OnPropertyChanged(nameof(SaveUserCommand));
            }
        }

        private ICommand _saveSyncSettingsCommand;
        public ICommand SaveSyncSettingsCommand
        {
            get { return _saveSyncSettingsCommand; }
            set
            {
                if (Equals(_saveSyncSettingsCommand, value)) return;
                _saveSyncSettingsCommand = value;
                OnPropertyChanged(nameof(SaveSyncSettingsCommand));
            }
        }

        private ICommand _openFolderDialogCommand;
        public ICommand OpenFolderDialogCommand
        {
            get { return _openFolderDialogCommand; }
            set
            {
                if (Equals(_openFolderDialogCommand, value)) return;
                _openFolderDialogCommand = value;
                OnPropertyChanged(nameof(OpenFolderDialogCommand));
            }
        }

        public MainSettingsViewModel() 
        {
            // Each snackbar message is queued with a 500 ms display duration.
            MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(500));
            Transact<TORMELINLicense> transact = LicenseHelper.CheckLicenseLocal();

            // Info is taken from the check whether or not it returned a license.
            License = transact.Data;
            Info = transact.Info;

            // A blank license replaces a missing one, so bindings on License and the later
            // CheckNewLicense call get an object rather than null.
            if (License == null)
            {
                License = new TORMELINLicense();
            }

            User = SQLiteAccess.GetLocalUser().Data;

            // With no stored user, the form starts from empty user and sync-settings objects.
            // Otherwise NewUser is set to the loaded user and that user's settings are loaded too.
            if (User == null)
            {
                NewUser = new LocalUser();
                SyncSettings = new LocalSyncSettings();
            }
            else
            {
                NewUser = User;
                SyncSettings = SQLiteAccess.GetLocalSyncSettings().Data;

                // When no settings are stored yet, a new object is created that carries the user's
                // kUser, so the first save links the settings row to that user.
                if (SyncSettings == null)
                {
                    SyncSettings = new LocalSyncSettings
                    {
                        kUser = User.kUser
                    };
                }
            }

            // Login receives the command parameter and casts it to IHavePassword to read the
            // password. The other commands take no parameter.
            LoginCommand = new RelayParameterizedCommand(async (parameter) => await Login(parameter));
            SaveUserCommand = new RelayCommand(async () => await SaveUser());
            SaveSyncSettingsCommand = new RelayCommand(() => SaveSyncSettings());
            OpenFolderDialogCommand = new RelayCommand(() => OpenFolderDialog());
        }

        public async Task Login(object parameter)
        {
            // The work runs through RunCommand, with LoginIsRunning as the flag expression. A
            // one-second delay comes before the credentials are read.
            await RunCommand(() => LoginIsRunning, async () =>
            {
                await Task.Delay(1000);
                var username = Email;
                var password = (parameter as IHavePassword).SecurePassword.Unsecure();
            });
        }

        public async Task SaveUser()
        {
            // Whether a user row already exists decides between update and insert, and Info takes
            // the result of the save.
            if( SQLiteAccess.UserExists() )
            {
                Info = SQLiteAccess.UpdateUser(NewUser);
            }
            else
            {
                Info = SQLiteAccess.SetLocalUser(NewUser);
            }

            // User is re-read from the database so it reflects what was actually stored, not just
            // the edited object; from now on the form edits the stored row, as on a later visit.
            User = SQLiteAccess.GetLocalUser().Data;
            // If the re-read returns no user, the edited object stays in the form instead of null.
            NewUser = User ?? NewUser;
            // The save result's message must be queued before the next step, which replaces Info
            // with the license check result. That result's message is not queued.
            MessageQueue.Enqueue(Info.Message);
            Info = await LicenseHelper.CheckNewLicense(License);
        }

        public void SaveSyncSettings()
        {
            // As with the user, update or insert is chosen by whether a settings row already
            // exists. The row is tied to the stored user and re-read, so a later save updates it.
            SyncSettings.kUser = User?.kUser ?? SyncSettings.kUser;
            if (SQLiteAccess.SyncSettingsExists())
            {
                Info = SQLiteAccess.UpdateSyncSettings(SyncSettings);
            }
            else
            {
                Info = SQLiteAccess.SetLocalSyncSettings(SyncSettings);
            }
            // If the re-read fails, the in-memory settings stay bound instead of null.
            SyncSettings = SQLiteAccess.GetLocalSyncSettings().Data ?? SyncSettings;

            MessageQueue.Enqueue(Info.Message);
        }

        public void OpenFolderDialog()
        {
            // The dialog opens at C:\Users and lets the user create a new folder.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = @"C:\Users";

            // Only an OK result changes EntryPath. Cancelling leaves the settings untouched.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                SyncSettings.EntryPath = folderBrowserDialog.SelectedPath;
                // Setting EntryPath does not go through the SyncSettings setter, which would skip
                // an identical object anyway. The change is therefore raised by hand so that
                // bindings on SyncSettings refresh.
                OnPropertyChanged(nameof(SyncSettings));
            }
        }
    }
}
