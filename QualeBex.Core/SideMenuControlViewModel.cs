/*
 * Supplies the side menu's navigation. The constructor builds one command per menu entry, and each
 * command calls GoToPage with a fixed ApplicationPage value. GoToPage forwards that value to the
 * ApplicationViewModel resolved from the IoC container. This view model keeps no navigation state
 * of its own; the application view model holds which page is shown. License is a bindable property
 * with the same change-notifying setter as the commands.
 */
using System.Windows.Input;
using TORMELIN.Core;

namespace QualeBex.Core
{
    public class SideMenuControlViewModel : BaseViewModel
    {
        /// <summary>
        /// Setters here return early on an unchanged value, so OnPropertyChanged fires only on a
        /// real change.
        /// </summary>
        private License _license;
        public License License
        {
            get { return _license; }
            set
            {
                if (Equals(_license, value)) return;
                _license = value;
                OnPropertyChanged(nameof(License));
            }
        }

        private ICommand _goToDashboardCommand;
        public ICommand GoToDashboardCommand
        {
            get { return _goToDashboardCommand; }
            set
            {
                if (Equals(_goToDashboardCommand, value)) return;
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
                if (Equals(_goToSettingsCommand, value)) return;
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
                if (Equals(_goToSQLSettingsCommand, value)) return;
                _goToSQLSettingsCommand = value;
                OnPropertyChanged(nameof(GoToSQLSettingsCommand));
            }
        }

        private ICommand _goToPotentialAnalysisCommand;
        public ICommand GoToPotentialAnalysisCommand
        {
            get { return _goToPotentialAnalysisCommand; }
            set
            {
                if (Equals(_goToPotentialAnalysisCommand, value)) return;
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
                if (Equals(_goToStatisticsCommand, value)) return;
                _goToStatisticsCommand = value;
                OnPropertyChanged(nameof(GoToStatisticsCommand));
            }
        }

        private ICommand _goToLabelManagerCommand;
        public ICommand GoToLabelManagerCommand
        {
            get { return _goToLabelManagerCommand; }
            set
            {
                if (Equals(_goToLabelManagerCommand, value)) return;
                _goToLabelManagerCommand = value;
                OnPropertyChanged(nameof(GoToLabelManagerCommand));
            }
        }
        

        /// <summary>
        /// Each command maps one menu entry to one page. The settings entry opens MainSettings, and
        /// the label manager entry opens ApplicationPage.LabelStatisticsPage.
        /// </summary>
        public SideMenuControlViewModel() 
        {
            GoToDashboardCommand = new RelayCommand(() => GoToPage(ApplicationPage.Dashboard));
            GoToSettingsCommand = new RelayCommand(() => GoToPage(ApplicationPage.MainSettings));
            GoToSQLSettingsCommand = new RelayCommand(() => GoToPage(ApplicationPage.SQLSettings));
            GoToPotentialAnalysisCommand = new RelayCommand(() => GoToPage(ApplicationPage.PotentialAnalysis));
            GoToStatisticsCommand = new RelayCommand(() => GoToPage(ApplicationPage.Statistics));
            GoToLabelManagerCommand = new RelayCommand(() => GoToPage(ApplicationPage.LabelStatisticsPage));
        }

        /// <summary>
        /// ApplicationViewModel is resolved on each call instead of being held in a field, so every
        /// command reaches whatever instance the container returns when it runs. The page switch
        /// itself happens in that instance.
        /// </summary>
        public void GoToPage(ApplicationPage page)
        {
            IoC.Get<ApplicationViewModel>().GoToPage(page);
        }
    }
}
