/*
 * Compares the running program's version with an offered one and builds the popup that points to
 * the download.
 */
using System;
using System.Reflection;
using System.Windows.Controls;

namespace QualeBex.Core
{
    public class VersionHelper
    {
        public static bool IsUpdateAvailable(AppVersion appVersion)
        {
            if (appVersion == null)
            {
                return false;
            }

            string currentVersion = GetCurrentVersion();
            string[] availableParts = appVersion.Version.Split('.');
            string[] currentParts = currentVersion.Split('.');

            for (int i = 0; i < 4; i++)
            {
                int available = int.Parse(availableParts[i]);
                int current = int.Parse(currentParts[i]);
                if (available > current)
                {
                    return true;
                }
                if (available < current)
                {
                    return false;
                }
            }
            return false;
        }

        public static string GetCurrentVersion()
        {
            // Reads the version of the entry assembly, not of this library.
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public static Grid UpdatePopup(AppVersion version)
        {
            TextBlock headline = new TextBlock();
            headline.Text = "Eine neue Version steht bereit!";

            TextBlock versionText = new TextBlock();
            versionText.Text = version.Version;

            TextBlock downloadText = new TextBlock();
            downloadText.Text = "Laden Sie sich die neuste Version herunter:";

            Telerik.Windows.Controls.RadHyperlinkButton downloadLink = new Telerik.Windows.Controls.RadHyperlinkButton();
            // new Uri throws if DownloadUrl is null or not an absolute URI, so in that case no
            // popup is returned.
            downloadLink.NavigateUri = new Uri(version.DownloadUrl);
            downloadLink.Content = "e-Connect+ V" + version.Version;

            StackPanel panel = new StackPanel();
            panel.Children.Add(headline);
            panel.Children.Add(versionText);
            panel.Children.Add(downloadText);
            panel.Children.Add(downloadLink);

            Grid grid = new Grid();
            grid.Children.Add(panel);
            return grid;
        }
    }
}
