/*
 * Builds per-user folder paths under the roaming application-data folder, a fixed vendor folder
 * and the running WinForms application's product name. Database, backup, temp, import and log
 * folders each hang off that root or off each other. PersistanceManagerPath builds the same root
 * and appends its own subfolder. The methods only return strings and create no directories.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QualeBex.Core
{
    public class APPPATH
    {
        public static string GetPath()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "Northwind Studio"), Application.ProductName);
        }

        public static string GetDbPath()
        {
            return Path.Combine(GetPath(), "Databases");
        }

        public static string GetBackupPath()
        {
            return Path.Combine(GetDbPath(), "Backup");
        }

        public static string GetTempPath()
        {
            return Path.Combine(GetPath(), "temp");
        }

        public static string GetTempImportPath()
        {
            return Path.Combine(GetTempPath(), "imports");
        }

        public static string GetLogPath()
        {
            return Path.Combine(GetPath(), "log");
        }
    }

    public class PersistanceManagerPath
    {
        public static string GetPath()
        {
            // Rebuilds the same root as APPPATH.GetPath instead of calling it, so a change to one
            // root must be repeated here.
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "Northwind Studio"), Application.ProductName), "PersistenceManager");
        }
    }
}
