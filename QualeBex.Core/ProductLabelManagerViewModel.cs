using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// Product label manager: the label settings of the selected JTL connection, top-seller
    /// and long-runner labels calculated by LabelManager and kept in the history tables of the JTL
    /// database, and their import into JTL through JTL-Ameise.
    /// </summary>
    public class ProductLabelManagerViewModel : AnalysisViewModel
    {
        // The label settings are stored with kConnectionType 1 for SQL connections, which is what
        // GetTopSellerLabelByConnection asks for.
        private const int SQLConnectionType = 1;

        // Controls are kept in object fields, so the view model also loads where WPF is missing.
        private object _topsellerGridView;
        private object _longrunnerGridView;

        public RadGridView TopsellerGridView { get { return (RadGridView)_topsellerGridView; } set { _topsellerGridView = value; } }

        public RadGridView LongrunnerGridView { get { return (RadGridView)_longrunnerGridView; } set { _longrunnerGridView = value; } }

        private TopsellerLabel _label;

        /// <summary>
        /// The label settings of the selected connection.
        /// </summary>
        public TopsellerLabel Label
        {
            get { return _label; }
            set
            {
                if (Equals(_label, value)) return;
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        private DateTime _labelDateFrom = DateTime.Today;

        /// <summary>
        /// First day labels are calculated for; on or after LabelDateTo only LabelDateTo is calculated.
        /// </summary>
        public DateTime LabelDateFrom
        {
            get { return _labelDateFrom; }
            set
            {
                if (_labelDateFrom == value) return;
                _labelDateFrom = value;
                OnPropertyChanged(nameof(LabelDateFrom));
            }
        }

        private DateTime _labelDateTo = DateTime.Today;

        public DateTime LabelDateTo
        {
            get { return _labelDateTo; }
            set
            {
                if (_labelDateTo == value) return;
                _labelDateTo = value;
                OnPropertyChanged(nameof(LabelDateTo));
            }
        }

        /// <summary>
        /// Labels are calculated once per day between LabelDateFrom and LabelDateTo.
        /// </summary>
        public TimeSpan Steps { get; } = TimeSpan.FromDays(1);

        /// <summary>
        /// The newest top-seller label per product in the history.
        /// </summary>
        public List<TopsellerLabeledProduct> Topsellers { get; private set; } = new List<TopsellerLabeledProduct>();

        /// <summary>
        /// The newest long-runner label per product in the history.
        /// </summary>
        public List<LongRunnerLabeledProduct> Longrunners { get; private set; } = new List<LongRunnerLabeledProduct>();

        private bool _isUpdating;

        public bool IsUpdating
        {
            get { return _isUpdating; }
            set
            {
                if (_isUpdating == value) return;
                _isUpdating = value;
                OnPropertyChanged(nameof(IsUpdating));
            }
        }

        public ICommand UpdateCommand { get; }

        public ICommand ImportCommand { get; }

        public ICommand SettingsCommand { get; }

        public ICommand ExportCommand { get; }

        public ICommand ExportLongrunnerCommand { get; }

        public ProductLabelManagerViewModel() : base(PERSISTENCELOCATIONS.ProductLabelManagerDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
            ImportCommand = new RelayCommand(async () => await Import());
            SettingsCommand = new RelayCommand(async () => await OpenSettings());
            ExportCommand = new RelayCommand(() => Export(TopsellerGridView, Setting.ProductLabelManager.Export));
            ExportLongrunnerCommand = new RelayCommand(() => Export(LongrunnerGridView, Setting.ProductLabelManager.Export));
        }

        /// <summary>
        /// Loads the label settings of the connection; a connection without settings gets the
        /// defaults stored.
        /// </summary>
        protected override void OnSQLConnectionChanged()
        {
            if (SelectedSQLConnection == null)
            {
                Label = null;
                return;
            }
            int key = SelectedSQLConnection.kSQLConnection;
            Label = ReadOrAddSettings(() => SQLiteAccess.GetTopSellerLabelByConnection(CONNECTIONTYPES.SQL, key).Data,
                () => SQLiteAccess.AddTopSellerLabel(new TopsellerLabel { kConnectionType = SQLConnectionType, kConnection = key }));
        }

        /// <summary>
        /// Calculates the labels of the active label functions for the days from LabelDateFrom to
        /// LabelDateTo, stores them in the history in place of an earlier run's labels for those days
        /// (removed before the calculation, so they do not count as the latest labels there) and
        /// shows the newest label per product.
        /// Long runners are read from the top-seller history, so top sellers come first.
        /// </summary>
        public async Task Update()
        {
            if (SelectedSQLConnection == null || Label == null) return;
            await RunCommand(() => IsUpdating, async () =>
            {
                SQLConnectionModel db = SelectedSQLConnection;
                bool v16 = IsJTL16;
                Message = "Labels werden berechnet ...";
                await CreateMissingHistoryTables(db, v16);
                ProductLabelManagerCoreFunction functions = Setting.ProductLabelManager;
                // The days recorded: only LabelDateTo when LabelDateFrom is not before it.
                DateTime from = LabelDateFrom < LabelDateTo ? LabelDateFrom : LabelDateTo;
                if (functions.TopsellerLabel.Active)
                {
                    await (v16 ? JTLSQLAccess16.DeleteAllTopsellerLabelsBetween(db, from, LabelDateTo) : JTLSQLAccess.DeleteAllTopsellerLabelsBetween(db, from, LabelDateTo));
                    // A copy, because relative thresholds are recalculated on the label passed in.
                    List<TopsellerLabeledProduct> labels = await LabelManager.RecalcTopseller(db, LabelDateTo, LabelDateFrom, Steps, new TopsellerLabel(Label));
                    if (labels.Count > 0)
                    {
                        await (v16 ? JTLSQLAccess16.AddTopsellers(db, labels) : JTLSQLAccess.AddTopsellers(db, labels));
                    }
                    Topsellers = (v16 ? await JTLSQLAccess16.GetLatestLabels(db) : await JTLSQLAccess.GetLatestLabels(db)).Data ?? new List<TopsellerLabeledProduct>();
                }
                if (functions.LongrunnerLabel.Active)
                {
                    await (v16 ? JTLSQLAccess16.DeleteAllLongrunnerLabelsBetween(db, from, LabelDateTo) : JTLSQLAccess.DeleteAllLongrunnerLabelsBetween(db, from, LabelDateTo));
                    List<LongRunnerLabeledProduct> labels = await LabelManager.RecalcLongrunners(db, LabelDateTo, LabelDateFrom, Steps, new TopsellerLabel(Label));
                    if (labels.Count > 0)
                    {
                        await (v16 ? JTLSQLAccess16.AddLongrunners(db, labels) : JTLSQLAccess.AddLongrunners(db, labels));
                    }
                    Longrunners = (v16 ? await JTLSQLAccess16.GetLatestLongrunnerLabels(db) : await JTLSQLAccess.GetLatestLongrunnerLabels(db)).Data ?? new List<LongRunnerLabeledProduct>();
                }
                if (_topsellerGridView != null || _longrunnerGridView != null)
                {
                    Dispatch(FillGrids);
                }
                Message = $"{Topsellers.Count(t => t.Labeled == 1)} Topseller und {Longrunners.Count(l => l.Labeled == 1)} Dauerbrenner gelabelt.";
            });
        }

        /// <summary>
        /// The history tables live in the JTL database, where they are read and written.
        /// </summary>
        private static async Task CreateMissingHistoryTables(SQLConnectionModel db, bool v16)
        {
            if (!(v16 ? await JTLSQLAccess16.CheckTopsellerHistoryExists(db) : await JTLSQLAccess.CheckTopsellerHistoryExists(db)))
            {
                await (v16 ? JTLSQLAccess16.CreateTopsellerHistoryDB(db) : JTLSQLAccess.CreateTopsellerHistoryDB(db));
            }
            if (!(v16 ? await JTLSQLAccess16.CheckLongrunnerHistoryExists(db) : await JTLSQLAccess.CheckLongrunnerHistoryExists(db)))
            {
                await (v16 ? JTLSQLAccess16.CreateLongrunnerHistoryDB(db) : JTLSQLAccess.CreateLongrunnerHistoryDB(db));
            }
        }

        private void FillGrids()
        {
            if (TopsellerGridView != null) TopsellerGridView.ItemsSource = Topsellers;
            if (LongrunnerGridView != null) LongrunnerGridView.ItemsSource = Longrunners;
        }

        /// <summary>
        /// Hands the shown labels of the active label functions to JTL through the Ameise import
        /// template for attributes.
        /// </summary>
        public async Task Import()
        {
            ProductLabelManagerCoreFunction functions = Setting.ProductLabelManager;
            if (SelectedSQLConnection == null || !functions.Import.Active) return;
            AmeiseTemplate template = SQLiteAccess.GetAllAmeiseTemplatesByTypeAndTarget(AmeiseTemplateType.Import, AmeiseTarget.Attribute).Data?.FirstOrDefault();
            if (template == null)
            {
                Message = "Keine Ameise-Importvorlage für Attribute gefunden.";
                return;
            }
            List<string> messages = new List<string>();
            if (functions.TopsellerLabel.Active)
            {
                Info info = await LabelManager.ImportTopsellerLabels(Topsellers, Label.LabelName, template, SelectedSQLConnection);
                messages.Add(info.Successfull ? "Topseller-Labels importiert." : info.Message);
            }
            if (functions.LongrunnerLabel.Active)
            {
                Info info = await LabelManager.ImportLongrunnerLabels(Longrunners, Label.LongRunnerLabelName, template, SelectedSQLConnection);
                messages.Add(info.Successfull ? "Dauerbrenner-Labels importiert." : info.Message);
            }
            Message = string.Join(" ", messages);
        }

        /// <summary>
        /// Opens the settings dialog on the label; OK stores it and closes the dialog.
        /// </summary>
        private async Task OpenSettings()
        {
            if (SelectedSQLConnection == null || Label == null) return;
            SQLConnectionModel db = SelectedSQLConnection;
            TopsellerInitialValues initials = (IsJTL16
                ? await JTLSQLAccess16.GetTopsellerInitialValues(db, LabelDateTo, Label.ReviewPeriod)
                : await JTLSQLAccess.GetTopsellerInitialValues(db, LabelDateTo, Label.ReviewPeriod)).Data ?? new TopsellerInitialValues();
            LabelManagerSettingsDialog dialog = null;
            LabelManagerSettingsDialogViewModel dialogViewModel = null;
            dialogViewModel = new LabelManagerSettingsDialogViewModel(Label, new RelayCommand(() =>
            {
                // Reset replaces the dialog's label, so the one shown there is stored.
                Label = dialogViewModel.Label;
                Info info = SQLiteAccess.UpdateTopSellerLabel(Label);
                Message = info.Successfull ? "Label-Einstellungen gespeichert." : info.Message;
                dialog.Close();
            }), initials, LabelDateTo, Label.ReviewPeriod);
            Dispatch(() =>
            {
                dialog = new LabelManagerSettingsDialog { DataContext = dialogViewModel };
                dialog.ShowDialog();
            });
        }
    }
}
