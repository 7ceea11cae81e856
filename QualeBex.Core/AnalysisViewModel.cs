using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Persistence;
using Telerik.Windows.Persistence.Services;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// What every analysis page shares: the JTL connection choice, the docking layout kept under
    /// its PERSISTENCELOCATIONS entry, grid layouts through the PersistenceManager, and filling
    /// controls on the dispatcher. Controls are kept in object fields and touched only inside
    /// methods that run with WPF, so the view model's logic also loads where WPF is missing (tests
    /// under Mono).
    /// </summary>
    public class AnalysisViewModel : BaseViewModel
    {
        private static bool _gridProviderRegistered;

        private readonly PERSISTENCELOCATIONS _dockingLocation;

        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public AnalysisViewModel(PERSISTENCELOCATIONS dockingLocation)
        {
            _dockingLocation = dockingLocation;
            SQLConnections = (SQLiteAccess.GetAllSQLConnectionModels().Data ?? new List<SQLConnectionModel>())
                .Where(c => c.Type == SQLCONTYPES.JTL).ToList();
            SelectedSQLConnection = SQLConnections.FirstOrDefault();
            DockingSetting = SQLiteAccess.GetSinglePersistenceSettingByLocation(dockingLocation).Data;
        }

        public ECSetting Setting => IoC.Get<ApplicationViewModel>().Setting;

        public List<SQLConnectionModel> SQLConnections { get; }

        private SQLConnectionModel _selectedSQLConnection;

        public SQLConnectionModel SelectedSQLConnection
        {
            get { return _selectedSQLConnection; }
            set
            {
                if (Object.Equals(_selectedSQLConnection, value)) return;
                _selectedSQLConnection = value;
                OnPropertyChanged(nameof(SelectedSQLConnection));
                OnSQLConnectionChanged();
            }
        }

        /// <summary>
        /// Derived view models load what belongs to the connection (settings, filter sources).
        /// </summary>
        protected virtual void OnSQLConnectionChanged()
        {
        }

        /// <summary>
        /// Reads a connection's stored settings; when there are none, stores the defaults and reads
        /// them back, so the returned settings carry their key.
        /// </summary>
        protected static T ReadOrAddSettings<T>(Func<T> read, Action addDefaults) where T : class
        {
            T settings = read();
            if (settings == null)
            {
                addDefaults();
                settings = read();
            }
            return settings;
        }

        protected bool IsJTL16 => SelectedSQLConnection != null && SelectedSQLConnection.Version is JTLVERSION version && version == JTLVERSION.v16xx;

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private object _myRadDocking;

        public RadDocking MyRadDocking { get { return (RadDocking)_myRadDocking; } set { _myRadDocking = value; } }

        public PersistenceSetting DockingSetting { get; private set; }

        public void SaveDocking()
        {
            if (MyRadDocking == null) return;
            using (MemoryStream stream = new MemoryStream())
            {
                MyRadDocking.SaveLayout(stream);
                DockingSetting = SavePersistence(DockingSetting, _dockingLocation, stream.ToArray());
            }
        }

        public void LoadDocking()
        {
            if (MyRadDocking == null || DockingSetting?.SettingsStream == null) return;
            using (MemoryStream stream = new MemoryStream(DockingSetting.SettingsStream))
            {
                MyRadDocking.LoadLayout(stream);
            }
        }

        /// <summary>
        /// Keeps a grid's columns, sorting, grouping and filters under its location.
        /// </summary>
        public void SaveGridLayout(RadGridView grid, PERSISTENCELOCATIONS location)
        {
            if (grid == null) return;
            RegisterGridProvider();
            using (Stream stream = new PersistenceManager().Save(grid))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                SavePersistence(SQLiteAccess.GetSinglePersistenceSettingByLocation(location).Data, location, bytes.ToArray());
            }
        }

        public void LoadGridLayout(RadGridView grid, PERSISTENCELOCATIONS location)
        {
            PersistenceSetting setting = SQLiteAccess.GetSinglePersistenceSettingByLocation(location).Data;
            if (grid == null || setting?.SettingsStream == null) return;
            RegisterGridProvider();
            using (MemoryStream stream = new MemoryStream(setting.SettingsStream))
            {
                new PersistenceManager().Load(grid, stream);
            }
        }

        private static void RegisterGridProvider()
        {
            if (_gridProviderRegistered) return;
            ServiceProvider.RegisterPersistenceProvider<ICustomPropertyProvider>(typeof(RadGridView), new GridViewCustomPropertyProvider());
            _gridProviderRegistered = true;
        }

        /// <summary>
        /// Inserts the setting when it has no key yet and reads it back, so the key is set;
        /// otherwise updates it.
        /// </summary>
        private static PersistenceSetting SavePersistence(PersistenceSetting setting, PERSISTENCELOCATIONS location, byte[] data)
        {
            if (setting == null || setting.Key == 0)
            {
                SQLiteAccess.AddNewPersistenceSetting(new PersistenceSetting { Location = location, Name = location.ToString(), SettingsStream = data });
                return SQLiteAccess.GetSinglePersistenceSettingByLocation(location).Data;
            }
            setting.SettingsStream = data;
            SQLiteAccess.UpdatePersistenceSetting(setting);
            return setting;
        }

        /// <summary>
        /// Pages start Update() on a worker thread; controls are touched on the UI thread that built
        /// the view model. Without one (tests) the action runs directly.
        /// </summary>
        protected void Dispatch(Action action)
        {
            if (_uiContext != null)
            {
                _uiContext.Send(state => action(), null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Exports a grid as CSV when the page's Export function is active.
        /// </summary>
        protected void Export(RadGridView grid, ECCoreFunction exportFunction)
        {
            if (grid != null && exportFunction != null && exportFunction.Active)
            {
                CSVHandler.ExportGridToCSV(grid);
            }
        }
    }
}
