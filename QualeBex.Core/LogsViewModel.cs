/*
 * Shows the logger's normal and error log entries to a view as observable collections, with
 * commands to reload both lists or clear one of them. Every action goes through the static Logger,
 * and a list is never edited in place: each refresh builds a new collection and assigns it through
 * the property setter, which raises the change notification the view binds to.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TORMELIN.Core;

namespace QualeBex.Core
{
    public class LogsViewModel : BaseViewModel
    {
        #region Fields

        private ObservableCollection<Log> _Logs;
        private ObservableCollection<ErrorLog> _ErrorLogs;
        private ICommand _UpdateLogsCommand;
        private ICommand _ClearLogsCommand;
        private ICommand _ClearErrorLogsCommand;

        #endregion
        #region Properties

        public ObservableCollection<Log> Logs
        {
            get => _Logs;
            set
            {
                // ObservableCollection compares by reference, so a newly built collection always
                // gets past this check and raises PropertyChanged; only reassigning the same
                // instance is skipped.
                if (Equals(Logs, value))
                {
                    return;
                }

                _Logs = value;
                OnPropertyChanged(nameof(Logs));
            }
        }
      
        public ObservableCollection<ErrorLog> ErrorLogs
        {
            get => _ErrorLogs;
            set
            {
                if (Equals(ErrorLogs, value))
                {
                    return;
                }

                _ErrorLogs = value;
                OnPropertyChanged(nameof(ErrorLogs));
            }
        }
       

        public ICommand UpdateLogsCommand
        {
            get => _UpdateLogsCommand;
            set
            {
                if (Equals(_UpdateLogsCommand, value))
                {
                    return;
                }

                _UpdateLogsCommand = value;
                OnPropertyChanged(nameof(UpdateLogsCommand));
            }
        }

        public ICommand ClearLogsCommand
        {
            get => _ClearLogsCommand;
            set
            {
                if (Equals(_ClearLogsCommand, value))
                {
                    return;
                }

                _ClearLogsCommand = value;
                OnPropertyChanged(nameof(ClearLogsCommand));
            }
        }

        public ICommand ClearErrorLogsCommand
        {
            get => _ClearErrorLogsCommand;
            set
            {
                if (Equals(_ClearErrorLogsCommand, value))
                {
                    return;
                }

                _ClearErrorLogsCommand = value;
                OnPropertyChanged(nameof(ClearErrorLogsCommand));
            }
        }


        #endregion

        public LogsViewModel()
        {
            UpdateLogs();

            // The commands are created after the first load, and each one calls the matching
            // public method.
            UpdateLogsCommand = new RelayCommand(() => { UpdateLogs(); });
            ClearLogsCommand = new RelayCommand(() => { ClearLogs(); });
            ClearErrorLogsCommand = new RelayCommand(() => { ClearErrorLogs(); });
            
           

        }
       
        public void UpdateLogs()
        {
            // Building a new collection from the logger's current entries, instead of clearing and
            // refilling the old one, gives a bound view one property change rather than per-item
            // events.
            Logs = new ObservableCollection<Log>(Logger.GetLogs());
            ErrorLogs = new ObservableCollection<ErrorLog>(Logger.GetErrorLogs());
          
        }
        public void ClearLogs()
        {
            // Deleting runs before the re-read, so the list shows whatever the logger still holds
            // after the delete.
            Logger.DeleteLogs();
            Logs = new ObservableCollection<Log>(Logger.GetLogs());
        }

        public void ClearErrorLogs()
        {
            // Like ClearLogs, but only the error list is replaced; Logs keeps its current
            // instance.
            Logger.DeleteErrorLogs();
            ErrorLogs = new ObservableCollection<ErrorLog>(Logger.GetErrorLogs());
        }
    }
}
