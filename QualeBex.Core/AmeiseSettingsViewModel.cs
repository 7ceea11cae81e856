/*
 * Backs a settings screen that edits one stored setting record and a list of templates, reading
 * and writing both through SQLiteAccess. The constructor loads the stored setting, or uses a new
 * unsaved one when none exists, loads all templates and binds each command to one of the methods
 * below. Add and update are chosen by the record's key: a key of 0 means the record is not stored
 * yet. After a successful template write, the list is reloaded from the database and the form goes
 * back to an empty template. A template can only be saved once the setting has a stored key,
 * because the template takes that key as its kAmeiseSetting.
 */
using TORMELIN.Core;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    public class AmeiseSettingsViewModel : BaseViewModel
    {
        #region Privates
        /// <summary>
        /// The single setting record edited on this screen; a kAmeiseSetting of 0 means it has not
        /// been written to the database yet.
        /// </summary>
        private AmeiseSetting ameiseSetting;
        private ObservableCollection<AmeiseTemplate> ameiseTemplates;
        /// <summary>
        /// The template bound to the form: a fresh object with key 0, which is added on save, or
        /// one taken from the list, which is updated.
        /// </summary>
        private AmeiseTemplate selectedAmeiseTemplate;
        private AmeiseTarget selectedAmeiseTarget;
        private AmeiseTemplateType selectedAmeiseTemplateType;
        private Info info;
        private ICommand saveAmeiseSettingCommand;
        private ICommand addAmeiseTemplateCommand;
        private ICommand deleteSelectedAmeiseTemplateCommand;
        private ICommand clearFormCommand;
        private ICommand selectAmeiseCommand;
        private ICommand selectLogPathCommand;
        private ICommand selectExportPathCommand;
        private ICommand openExportPathCommand;
        #endregion Privates

        #region Properties
        /// <summary>
        /// Setters raise change notification only when Equals reports a different value, so
        /// reassigning the same instance is silent; methods that change an object in place call
        /// OnPropertyChanged themselves.
        /// </summary>
        public AmeiseSetting AmeiseSetting { get => ameiseSetting; set { if (Equals(ameiseSetting, value)) return; ameiseSetting = value; OnPropertyChanged("AmeiseSetting"); } }
        public ObservableCollection<AmeiseTemplate> AmeiseTemplates { get => ameiseTemplates; set { if (Equals(AmeiseTemplates, value)) return; ameiseTemplates = value; OnPropertyChanged("AmeiseTemplates"); } }
        public AmeiseTemplate SelectedAmeiseTemplate { get => selectedAmeiseTemplate; set { if (Equals(selectedAmeiseTemplate, value)) return; selectedAmeiseTemplate = value; OnPropertyChanged("SelectedAmeiseTemplate"); } }
        public AmeiseTarget SelectedAmeiseTarget { get => selectedAmeiseTarget; set { if (selectedAmeiseTarget == value) return; selectedAmeiseTarget = value; OnPropertyChanged("SelectedAmeiseTarget"); } }
        public AmeiseTemplateType SelectedAmeiseTemplateType { get => selectedAmeiseTemplateType; set { if (selectedAmeiseTemplateType == value) return; selectedAmeiseTemplateType = value; OnPropertyChanged("SelectedAmeiseTemplateType"); } }
        public Info Info { get => info; set { if (Equals(info, value)) return; info = value; OnPropertyChanged("Info"); } }
        public ICommand SaveAmeiseSettingCommand { get => saveAmeiseSettingCommand; set { if (Equals(saveAmeiseSettingCommand, value)) return; saveAmeiseSettingCommand = value; OnPropertyChanged("SaveAmeiseSettingCommand"); } }
        public ICommand AddAmeiseTemplateCommand { get => addAmeiseTemplateCommand; set { if (Equals(addAmeiseTemplateCommand, value)) return; addAmeiseTemplateCommand = value; OnPropertyChanged("AddAmeiseTemplateCommand"); } }
        public ICommand DeleteSelectedAmeiseTemplateCommand { get => deleteSelectedAmeiseTemplateCommand; set { if (Equals(deleteSelectedAmeiseTemplateCommand, value)) return; deleteSelectedAmeiseTemplateCommand = value; OnPropertyChanged("DeleteSelectedAmeiseTemplateCommand"); } }
        public ICommand ClearFormCommand { get => clearFormCommand; set { if (Equals(clearFormCommand, value)) return; clearFormCommand = value; OnPropertyChanged("ClearFormCommand"); } }
        public ICommand SelectAmeiseCommand { get => selectAmeiseCommand; set { if (Equals(selectAmeiseCommand, value)) return; selectAmeiseCommand = value; OnPropertyChanged("SelectAmeiseCommand"); } }
        public ICommand SelectLogPathCommand { get => selectLogPathCommand; set { if (Equals(selectLogPathCommand, value)) return; selectLogPathCommand = value; OnPropertyChanged("SelectLogPathCommand"); } }
        public ICommand SelectExportPathCommand { get => selectExportPathCommand; set { if (Equals(selectExportPathCommand, value)) return; selectExportPathCommand = value; OnPropertyChanged("SelectExportPathCommand"); } }
        public ICommand OpenExportPathCommand { get => openExportPathCommand; set { if (Equals(openExportPathCommand, value)) return; openExportPathCommand = value; OnPropertyChanged("OpenExportPathCommand"); } }
        #endregion Properties

        #region Constructor

        public AmeiseSettingsViewModel()
        {
            this.SelectedAmeiseTarget = AmeiseTarget.Artikel;
            this.SelectedAmeiseTemplateType = AmeiseTemplateType.Import;
            // When no setting is stored, Data is null and the empty setting created below is used;
            // its key stays 0, so SaveAmeiseSetting will add it rather than update it.
            this.AmeiseSetting = SQLiteAccess.GetAmeiseSetting().Data;
            if (AmeiseSetting == null)
            {
                this.AmeiseSetting = new AmeiseSetting();
            }
            this.AmeiseTemplates = new ObservableCollection<AmeiseTemplate>(SQLiteAccess.GetAllAmeiseTemplates().Data);
            // An empty template puts the form in add mode from the start.
            this.SelectedAmeiseTemplate = new AmeiseTemplate();

            this.SaveAmeiseSettingCommand = new RelayCommand(() => { this.SaveAmeiseSetting(); });
            this.AddAmeiseTemplateCommand = new RelayCommand(() => { this.AddAmeiseTemplate(); });
            this.DeleteSelectedAmeiseTemplateCommand = new RelayCommand(() => { this.DeleteSelectedAmeiseTemplate(); });
            this.ClearFormCommand = new RelayCommand(() => { this.ClearForm(); });
            this.SelectAmeiseCommand = new RelayCommand(() => { this.SelectAmeise(); });
            this.SelectLogPathCommand = new RelayCommand(() => { this.SelectLogPath(); });
            this.SelectExportPathCommand = new RelayCommand(() => { this.SelectExportPath(); });
            // Only this command takes a parameter, the folder path handed over by the view.
            this.OpenExportPathCommand = new RelayParameterizedCommand((para) => { this.OpenExportPath(para); });
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Deletes the selected template and keeps the returned Info for display. Unlike
        /// AddAmeiseTemplate, it reloads the list and clears the form whether or not Info reports
        /// success.
        /// </summary>
        public void DeleteSelectedAmeiseTemplate()
        {
            this.Info = SQLiteAccess.DeleteSelectedAmeiseTemplate(SelectedAmeiseTemplate);
            this.AmeiseTemplates = new ObservableCollection<AmeiseTemplate>(SQLiteAccess.GetAllAmeiseTemplates().Data);
            this.ClearForm();
        }


        /// <summary>
        /// Validates the setting, then adds it when unsaved or updates it when it already has a
        /// key; an invalid setting only shows an alert.
        /// </summary>
        public void SaveAmeiseSetting()
        {
            if (!this.AmeiseSetting.IsValid())
            {
                RadWindow.Alert("Bitte Ameisesettings vollständig ausfüllen.");
                return;
            }

            if (this.AmeiseSetting.kAmeiseSetting == 0)
            {
                SQLiteAccess.AddAmeiseSetting(this.AmeiseSetting);
                // Replaces the in-memory object with the stored record so that it carries a
                // nonzero key, which AddAmeiseTemplate checks before any template can be saved.
                this.AmeiseSetting = SQLiteAccess.GetAmeiseSetting().Data;
                RadWindow.Alert("Settings gespeichert.");
                return;
            }

            // The update path shows its confirmation without checking a result.
            SQLiteAccess.UpdateAmeiseSetting(this.AmeiseSetting);
            RadWindow.Alert("Settings aktualisiert.");
        }

        public void AddAmeiseTemplate()
        {
            // Templates hang off the stored setting, so nothing can be saved while the setting's
            // key is still 0.
            if (this.AmeiseSetting.kAmeiseSetting == 0)
            {
                RadWindow.Alert("Bitte zuerst die Ameiseeinstellungen setzen.");
                return;
            }

            // A new template takes the current setting's key, and an existing nonzero key is kept.
            // This runs before IsValid so the check sees the filled key.
            if (SelectedAmeiseTemplate.kAmeiseSetting == 0)
            {
                SelectedAmeiseTemplate.kAmeiseSetting = this.AmeiseSetting.kAmeiseSetting;
            }


            if (!SelectedAmeiseTemplate.IsValid())
            {
                RadWindow.Alert("Bitte Daten ergänzen oder Template aus der Liste zum Bearbeiten wählen.");
                return;
            }

            // Key 0 means the template was never stored and is inserted; any other key updates the
            // existing row.
            if (SelectedAmeiseTemplate.kAmeiseTemplate == 0)
            {
                this.Info = SQLiteAccess.AddAmeiseTemplate(SelectedAmeiseTemplate);
            }
            else
            {
                this.Info = SQLiteAccess.UpdateAmeiseTemplate(SelectedAmeiseTemplate);
            }

            // Only on success is the list reloaded and the form reset; on failure the entered data
            // stays in the form for correction.
            if (this.Info.Successfull)
            {
                this.AmeiseTemplates = new ObservableCollection<AmeiseTemplate>(SQLiteAccess.GetAllAmeiseTemplates().Data);
                this.ClearForm();
            }
        }

        /// <summary>
        /// Lets the user pick the program file. The path is written into the existing AmeiseSetting
        /// instance, so the setter would not fire, and the notification is raised by hand.
        /// </summary>
        public void SelectAmeise()
        {
            var newWin = new RadOpenFileDialog();
            StyleManager.SetTheme(newWin, new FluentTheme());
            // Sets only the folder the dialog opens in; any file can still be chosen.
            newWin.InitialDirectory = @"C:\Program Files (x86)\JTL-Software";
            newWin.ShowDialog();

            // DialogResult is a nullable bool, and only true counts; cancelling or closing the
            // dialog leaves the stored path as it was.
            if (newWin.DialogResult == true)
            {
                AmeiseSetting.AmeisePath = newWin.FileName;
                OnPropertyChanged("AmeiseSetting");
            }
        }

        /// <summary>
        /// Picks the log folder in the same way. For this folder dialog, FileName holds the chosen
        /// folder path.
        /// </summary>
        public void SelectLogPath()
        {
            var newWin = new RadOpenFolderDialog();
            newWin.InitialDirectory = @"C:\Users";
            newWin.ShowDialog();

            if (newWin.DialogResult == true)
            {
                AmeiseSetting.LogPath = newWin.FileName;
                OnPropertyChanged("AmeiseSetting");
            }
        }
        /// <summary>
        /// Writes the chosen folder into the selected template only. It is stored when
        /// AddAmeiseTemplate runs.
        /// </summary>
        public void SelectExportPath()
        {
            var newWin = new RadOpenFolderDialog();
            newWin.InitialDirectory = @"C:\Users";
            newWin.ShowDialog();

            if (newWin.DialogResult == true)
            {
                SelectedAmeiseTemplate.ExportPath = newWin.FileName;
                OnPropertyChanged("SelectedAmeiseTemplate");
            }
        }

        /// <summary>
        /// Does nothing when the parameter is null or is not an existing directory. A parameter
        /// that is not a string makes the cast throw.
        /// </summary>
        public void OpenExportPath(object para)
        {
            if (para == null || !System.IO.Directory.Exists((string)para))
            {
                return;
            }

            System.Diagnostics.Process.Start((string)para);
        }

        /// <summary>
        /// A new template returns the form to add mode, so the next save inserts instead of
        /// updating.
        /// </summary>
        public void ClearForm()
        {
            this.SelectedAmeiseTemplate = new AmeiseTemplate();
        }


        #endregion Methods
    }
}
