using Dapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.SyntaxEditor.Core.Text;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// Runs a statement typed into the SQL editor (or opened from a file) on the selected JTL
    /// connection, with the parameters as @names, and shows the rows in the result grid.
    /// </summary>
    public class CustomSQLExporterViewModel : AnalysisViewModel
    {
        public CustomSQLExporterViewModel() : base(PERSISTENCELOCATIONS.CustomSQLExporterDocking)
        {
            UpdateCommand = new RelayCommand(async () => await Update());
            OpenCommand = new RelayCommand(Open);
            SaveCommand = new RelayCommand(Save);
            ExportCommand = new RelayCommand(() => Export(MyResultGridView, Setting.CustomSQLExporter.Export));
            AddFieldCommand = new RelayCommand(AddField);
            RemoveFieldCommand = new RelayCommand(RemoveField);
        }

        // Controls in object fields, as in AnalysisViewModel, so the view model loads without WPF.
        private object _myResultGridView;
        private object _settingsGrid;
        private object _settingsStack;

        public RadGridView MyResultGridView { get { return (RadGridView)_myResultGridView; } set { _myResultGridView = value; } }

        public Grid SettingsGrid { get { return (Grid)_settingsGrid; } set { _settingsGrid = value; } }

        public StackPanel SettingsStack { get { return (StackPanel)_settingsStack; } set { _settingsStack = value; } }

        public ICommand UpdateCommand { get; }
        public ICommand OpenCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand AddFieldCommand { get; }
        public ICommand RemoveFieldCommand { get; }

        private TextDocument _document = new TextDocument();

        /// <summary>
        /// The editor's document (bound through SyntaxEditorAttachedProperties.TextDocument); the
        /// editor edits this instance, so its text is the statement.
        /// </summary>
        public TextDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                OnPropertyChanged(nameof(Document));
            }
        }

        public string Statement => Document.CurrentSnapshot.GetText();

        /// <summary>
        /// The file the statement was opened from or saved to.
        /// </summary>
        public string FilePath { get; private set; }

        // The statement's text as last opened or saved; CheckUnsavedFile compares against it.
        private string _savedText = string.Empty;

        public List<CustomSQLField> Fields { get; } = new List<CustomSQLField>();

        public string NewFieldName { get; set; }

        public SQLFieldTypes NewFieldType { get; set; }

        public Array FieldTypes => Enum.GetValues(typeof(SQLFieldTypes));

        private List<object> _rows;

        /// <summary>
        /// The rows of the last run, as shown in the result grid.
        /// </summary>
        public List<object> Rows
        {
            get { return _rows; }
            private set
            {
                _rows = value;
                OnPropertyChanged(nameof(Rows));
            }
        }

        /// <summary>
        /// Runs the statement; the parameter values are bound only while the Filter function is
        /// active. Without a connection or with an empty editor (the page runs this on load)
        /// nothing runs.
        /// </summary>
        public async Task Update()
        {
            if (SelectedSQLConnection == null || string.IsNullOrWhiteSpace(Statement)) return;
            DynamicParameters parameters = new DynamicParameters();
            if (Setting.CustomSQLExporter.Filter.Active)
            {
                foreach (CustomSQLField field in Fields)
                {
                    parameters.Add(field.Name, GetValue(field));
                }
            }
            Transact<List<object>> result = IsJTL16
                ? await JTLSQLAccess16.ExecuteCustomSQL(SelectedSQLConnection, Statement, parameters)
                : await JTLSQLAccess.ExecuteCustomSQL(SelectedSQLConnection, Statement, parameters);
            if (!result.Info.Successfull)
            {
                Message = result.Info.ErrorMessage;
                return;
            }
            Message = string.Empty;
            Rows = result.Data;
            if (_myResultGridView != null)
            {
                Dispatch(() => MyResultGridView.ItemsSource = Rows);
            }
        }

        private static object GetValue(CustomSQLField field)
        {
            switch (field.Type)
            {
                case SQLFieldTypes.Date: return field.DateValue;
                case SQLFieldTypes.Integer: return field.IntValue;
                case SQLFieldTypes.Double: return field.DoubleValue;
                case SQLFieldTypes.Boolean: return field.BoolValue;
                default: return field.TextValue;
            }
        }

        /// <summary>
        /// Shows the parameter settings only while the Filter function is active, with one input
        /// per parameter bound to its value.
        /// </summary>
        public void UpdateView()
        {
            bool filter = Setting.CustomSQLExporter.Filter.Active;
            SettingsGrid.Visibility = filter ? Visibility.Visible : Visibility.Collapsed;
            SettingsStack.Children.Clear();
            if (!filter) return;
            foreach (CustomSQLField field in Fields)
            {
                SettingsStack.Children.Add(new TextBlock { Text = $"@{field.Name} ({field.Type})" });
                SettingsStack.Children.Add(CreateInput(field));
            }
        }

        private static FrameworkElement CreateInput(CustomSQLField field)
        {
            switch (field.Type)
            {
                case SQLFieldTypes.Date: return Bind(new DatePicker(), DatePicker.SelectedDateProperty, field, nameof(CustomSQLField.DateValue));
                case SQLFieldTypes.Boolean: return Bind(new CheckBox(), ToggleButton.IsCheckedProperty, field, nameof(CustomSQLField.BoolValue));
                case SQLFieldTypes.Integer: return Bind(new TextBox(), TextBox.TextProperty, field, nameof(CustomSQLField.IntValue));
                case SQLFieldTypes.Double: return Bind(new TextBox(), TextBox.TextProperty, field, nameof(CustomSQLField.DoubleValue));
                default: return Bind(new TextBox(), TextBox.TextProperty, field, nameof(CustomSQLField.TextValue));
            }
        }

        private static FrameworkElement Bind(FrameworkElement input, DependencyProperty property, CustomSQLField field, string path)
        {
            input.SetBinding(property, new Binding(path) { Source = field, Mode = BindingMode.TwoWay });
            return input;
        }

        private void AddField()
        {
            if (string.IsNullOrWhiteSpace(NewFieldName)) return;
            Fields.Add(new CustomSQLField { Name = NewFieldName.Trim().TrimStart('@'), Type = NewFieldType });
            UpdateView();
        }

        /// <summary>
        /// Removes the parameter named in the name box.
        /// </summary>
        private void RemoveField()
        {
            Fields.RemoveAll(f => f.Name == NewFieldName?.Trim().TrimStart('@'));
            UpdateView();
        }

        private void Open()
        {
            CheckUnsavedFile();
            RadOpenFileDialog dialog = new RadOpenFileDialog();
            dialog.ShowDialog();
            if (dialog.DialogResult != true) return;
            FilePath = dialog.FileName;
            _savedText = File.ReadAllText(FilePath);
            Document = new TextDocument(_savedText);
        }

        /// <summary>
        /// Writes the statement to its file, asking for one when it has none yet.
        /// </summary>
        private void Save()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = ".sql", Filter = "SQL-Dateien (*.sql)|*.sql|Alle Dateien (*.*)|*.*" };
                if (dialog.ShowDialog() != true) return;
                FilePath = dialog.FileName;
            }
            _savedText = Statement;
            File.WriteAllText(FilePath, _savedText);
        }

        /// <summary>
        /// Offers to save the statement when its text differs from the last opened or saved text.
        /// </summary>
        public void CheckUnsavedFile()
        {
            if (Statement == _savedText) return;
            if (MessageBox.Show("Die SQL-Abfrage wurde nicht gespeichert. Möchten Sie sie jetzt speichern?", "Ungespeicherte Änderungen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Save();
            }
        }
    }
}
