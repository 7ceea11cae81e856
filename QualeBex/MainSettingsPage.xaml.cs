using QualeBex.Core;
using System.Security;

namespace QualeBex
{
    /// <summary>
    /// Interaktionslogik für MainSettingsPage.xaml. The page hands itself to the login command,
    /// so the password leaves the PasswordBox only as a SecureString.
    /// </summary>
    public partial class MainSettingsPage : BasePage<QualeBex.Core.MainSettingsViewModel>, IHavePassword
    {
        public MainSettingsPage()
        {
            this.InitializeComponent();
        }

        public SecureString SecurePassword => PasswordText.SecurePassword;
    }
}
