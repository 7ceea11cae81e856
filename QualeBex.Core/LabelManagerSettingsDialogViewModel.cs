/*
 * Backs a dialog for editing one label's thresholds, shown next to a second label whose thresholds
 * are recalculated from initial values. The caller supplies the label, the OK command, the initial
 * values, and the date and day count. Transfer copies the recalculated values into the edited
 * label, and Reset swaps the label for a blank one that keeps only its key and connection
 * identifiers. Because Reset replaces the instance, the caller has to read the result from Label,
 * not from the object it passed in.
 */
using TORMELIN.Core;
using System;
using System.Windows.Input;

namespace QualeBex.Core
{
    public class LabelManagerSettingsDialogViewModel : BaseViewModel
    {
        #region PrivateProperties

        private TopsellerLabel label;
        private TopsellerLabel relativeLabel;
        private TopsellerInitialValues initials;
        private DateTime labelDate;
        private int lastDays;
        private ICommand okCommand;
        private ICommand transferCommand;
        private ICommand resetCommand;

        #endregion PrivateProperties

        #region Properties

        public TopsellerLabel Label { get => label; set { if (Equals(label, value)) return; label = value; OnPropertyChanged("Label"); } }
        public TopsellerLabel RelativeLabel { get => relativeLabel; set { if (Equals(relativeLabel, value)) return; relativeLabel = value; OnPropertyChanged("RelativeLabel"); } }

        public TopsellerInitialValues Initials { get => initials; set { if (Equals(initials, value)) return; initials = value; OnPropertyChanged("Initials"); } }

        public DateTime LabelDate { get => labelDate; set { if (DateTime.Equals(labelDate, value)) return; labelDate = value; OnPropertyChanged("LabelDate"); } }

        public int LastDays { get => lastDays; set { if (lastDays == value) return; lastDays = value; OnPropertyChanged("LastDays"); } }

        public ICommand OKCommand { get => okCommand; set { if (Equals(okCommand, value)) return; okCommand = value; OnPropertyChanged("OKCommand"); } }
        public ICommand TransferCommand { get => transferCommand; set { if (Equals(transferCommand, value)) return; transferCommand = value; OnPropertyChanged("TransferCommand"); } }
        public ICommand ResetCommand { get => resetCommand; set { if (Equals(resetCommand, value)) return; resetCommand = value; OnPropertyChanged("ResetCommand"); } }
        #endregion Properties

        #region Constructor

        public LabelManagerSettingsDialogViewModel(TopsellerLabel label, ICommand okCommand, TopsellerInitialValues initials, DateTime labelDate, int lastDays)
        {
            Label = label;
            LabelDate = labelDate;
            LastDays = lastDays;
            Initials = initials;
            // RelativeLabel is a separate TopsellerLabel built from label; RecalcThresholds runs
            // on it, and its values reach Label only through Transfer.
            RelativeLabel = new TopsellerLabel(label);
            RelativeLabel.RecalcThresholds(Initials);
            TransferCommand = new RelayCommand(() => { Transfer(); });
            ResetCommand = new RelayCommand(() => { Reset(); });
            // The OK command comes from the caller, so what OK does is decided outside this
            // dialog.
            OKCommand = okCommand;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Copies the two initial values, the three volume thresholds, the three revenue thresholds
        /// and the review period; all other fields of Label stay as they are. The notification is
        /// raised by hand because the same instance is changed in place.
        /// </summary>
        public void Transfer()
        {
            Label.InitVolumeSum = RelativeLabel.InitVolumeSum;
            Label.InitProductCount = RelativeLabel.InitProductCount;
            Label.VolumeThreshold1 = RelativeLabel.VolumeThreshold1;
            Label.VolumeThreshold2 = RelativeLabel.VolumeThreshold2;
            Label.VolumeThreshold3 = RelativeLabel.VolumeThreshold3;
            Label.RevenueThreshold1 = RelativeLabel.RevenueThreshold1;
            Label.RevenueThreshold2 = RelativeLabel.RevenueThreshold2;
            Label.RevenueThreshold3 = RelativeLabel.RevenueThreshold3;
            Label.ReviewPeriod = RelativeLabel.ReviewPeriod;
            OnPropertyChanged("Label");
        }

        public void Reset()
        {
            // The key and the two connection identifiers are saved first, because they would be
            // lost when Label is replaced.
            int key = Label.LabelKey;
            int conType = Label.kConnectionType;
            int con = Label.kConnection;

            // Every other value falls back to what a new TopsellerLabel holds. The explicit
            // notification after the identifiers are restored makes the view read them as well.
            Label = new TopsellerLabel();
            Label.LabelKey = key;
            Label.kConnectionType = conType;
            Label.kConnection = con;
            OnPropertyChanged("Label");
        }
        #endregion Methods
    }
}
