/*
 * Backs the product statistics settings dialog. It exposes the settings instance to edit and an OK
 * command, both given by the caller, so the dialog edits the caller's object. Whatever OK does is
 * defined by whoever creates the dialog.
 */
using TORMELIN.Core;
using System.Windows.Input;

namespace QualeBex.Core
{
    public class ProductStatisticsSettingsDialogViewModel : BaseViewModel
    {
        private ProductStatisticsSettings _settings;

        public ProductStatisticsSettings Settings
        {
            get { return _settings; }
            set
            {
                // The static object.Equals handles nulls and compares references unless the
                // settings type overrides Equals.
                if (Equals(_settings, value)) return;
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        private ICommand _okCommand;

        public ICommand OKCommand
        {
            get { return _okCommand; }
            set
            {
                if (Equals(_okCommand, value)) return;
                _okCommand = value;
                OnPropertyChanged(nameof(OKCommand));
            }
        }

        public ProductStatisticsSettingsDialogViewModel(ProductStatisticsSettings settings, ICommand okCommand)
        {
            Settings = settings;
            OKCommand = okCommand;
        }
    }
}
