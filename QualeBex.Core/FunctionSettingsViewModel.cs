using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// View model of the function settings page: credits left and, per feature and sub-function,
    /// its state; starts a function's 14-day demo or buys it with credits.
    /// </summary>
    public class FunctionSettingsViewModel : BaseViewModel
    {
        private const string LicenseNeeded = "Für Demos und den Kauf von Funktionen wird eine Lizenz benötigt. Bitte hinterlegen Sie Ihren Lizenzschlüssel in den Einstellungen.";

        private long _creditsLeft;
        public long CreditsLeft
        {
            get { return _creditsLeft; }
            set
            {
                if (_creditsLeft == value) return;
                _creditsLeft = value;
                OnPropertyChanged(nameof(CreditsLeft));
            }
        }

        private List<FunctionRow> _functions;
        public List<FunctionRow> Functions
        {
            get { return _functions; }
            set
            {
                if (Equals(_functions, value)) return;
                _functions = value;
                OnPropertyChanged(nameof(Functions));
            }
        }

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

        public ICommand ActivateCommand { get; set; }
        public ICommand RefreshCommand { get; set; }

        private ApplicationViewModel App => IoC.Get<ApplicationViewModel>();

        /// <summary>
        /// Shows the local state; the server state comes with RefreshCommand.
        /// </summary>
        public FunctionSettingsViewModel()
        {
            ActivateCommand = new RelayParameterizedCommand(async (function) => await Activate((ECCoreFunction)function));
            RefreshCommand = new RelayCommand(async () => await Refresh());
            Load();
        }

        /// <summary>
        /// Takes names, costs, credits and demo dates from the server into the current settings;
        /// Firebase access needs a licence that passes the licence check. False when it is refused.
        /// </summary>
        public async Task<bool> Refresh()
        {
            Transact<TORMELINLicense> check = App.License == null ? null : await LicenseHelper.CheckLicense();
            bool licensed = check != null && check.Info.Successfull;
            if (licensed)
            {
                await App.FirebaseDBAccess.GetECSetting(App.Setting);
            }
            else
            {
                Message = check == null ? LicenseNeeded : check.Info.Message;
            }
            Load();
            return licensed;
        }

        /// <summary>
        /// Starts the demo of a function whose demo never started; buys any other function that is
        /// not bought yet when the credits cover its cost. The change is pushed to the user's
        /// record (so a demo can't be restarted), saved locally and the settings are reloaded.
        /// </summary>
        public async Task Activate(ECCoreFunction function)
        {
            string path = Functions.First(row => row.Function == function).Path;
            // Credits and demo dates are taken fresh from the server before they are judged.
            if (!await Refresh())
            {
                return;
            }
            ECSetting setting = App.Setting;
            function = Functions.First(row => row.Path == path).Function;
            var update = new Dictionary<string, object>();

            if (function.DemoStartDate == default)
            {
                function.Demo = true;
                function.DemoStartDate = DateTimeOffset.Now;
                Message = $"Die 14-Tage-Demo von {function.Name} wurde gestartet.";
            }
            else if (function.Active && !function.Demo)
            {
                Message = $"{function.Name} ist bereits freigeschaltet.";
                return;
            }
            else if (setting.CreditsLeft < function.Cost)
            {
                Message = $"Ihre Credits reichen nicht aus: {function.Name} kostet {function.Cost} Credits, Ihnen bleiben {setting.CreditsLeft} Credits.";
                return;
            }
            else
            {
                setting.CreditsLeft -= function.Cost;
                function.Demo = false;
                update["CreditsLeft"] = setting.CreditsLeft;
                Message = $"{function.Name} wurde für {function.Cost} Credits freigeschaltet.";
            }
            function.Active = true;
            update[$"{path}/Active"] = true;
            update[$"{path}/DemoStartDate"] = function.DemoStartDate;

            await App.FirebaseDBAccess.UpdateECSetting(update);
            SQLiteAccess.SetFunctions(setting);
            App.UpdateSettings();
            Load();
        }

        /// <summary>
        /// One row per feature and per sub-function of the current settings, in declaration order.
        /// The path is the function's place in ECSetting, as the user's record on the server holds it.
        /// </summary>
        private void Load()
        {
            ECSetting setting = App.Setting;
            var rows = new List<FunctionRow>();
            foreach (var feature in typeof(ECSetting).GetProperties().Where(p => typeof(ECCoreFunction).IsAssignableFrom(p.PropertyType)))
            {
                var main = (ECCoreFunction)feature.GetValue(setting);
                rows.Add(new FunctionRow(feature.Name, main));
                foreach (var sub in feature.PropertyType.GetProperties().Where(p => p.PropertyType == typeof(ECCoreFunction)))
                {
                    rows.Add(new FunctionRow($"{feature.Name}/{sub.Name}", (ECCoreFunction)sub.GetValue(main)));
                }
            }
            CreditsLeft = setting.CreditsLeft;
            Functions = rows;
        }
    }

    /// <summary>
    /// One function as the page shows it; Function is handed to ActivateCommand and the converters.
    /// </summary>
    public class FunctionRow
    {
        public FunctionRow(string path, ECCoreFunction function)
        {
            Path = path;
            Function = function;
        }

        public string Path { get; }
        public ECCoreFunction Function { get; }
        public string Name => Function.Name;
        public long Cost => Function.Cost;
        public bool Active => Function.Active;
        public bool Demo => Function.Demo;
        public DateTimeOffset DemoStartDate => Function.DemoStartDate;
    }
}
