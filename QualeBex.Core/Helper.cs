/*
 * Builds connection strings for local SQLite files and for SQL Server, encrypts and decrypts
 * stored passwords, prunes old files from a folder, assembles the import command line and reads a
 * SecureString as plain text. Encrypt and Decrypt share one AES key, the SHA-256 hash of
 * CRYPT.SALT(), which is derived anew on each call. GetSQLString and GetAmeiseImportArguments both
 * pass SQLConnectionModel.Pass through Decrypt, so that field must hold Encrypt's output.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace QualeBex.Core
{
    public static class Helper
    {
        public static string GetSQLiteConnectionString(SQLITEDB db)
        {
            // The file name is the enum value's name plus ".db" inside APPPATH.GetDbPath(), so
            // renaming an SQLITEDB member points it at a different file.
            return $"Data Source={Path.Combine(APPPATH.GetDbPath(), $"{db}.db")};Version=3;";
        }

        /// <summary>
        /// The stored password is encrypted (see SQLSettingsViewModel) and decrypted here.
        /// </summary>
        public static string GetSQLString(SQLConnectionModel db)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = db.Server,
                InitialCatalog = db.Database,
                UserID = db.User,
                Password = Decrypt(db.Pass),
                ConnectTimeout = db.MaxTimeout
            };
            return builder.ConnectionString;
        }

        private static byte[] CryptKey()
        {
            // A 32-byte hash, so the cipher runs as AES-256, and the same salt always gives the
            // same key.
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(CRYPT.SALT()));
            }
        }

        /// <summary>
        /// AES with a key from CRYPT.SALT(); the random IV is stored in front of the cipher text.
        /// </summary>
        public static string Encrypt(string plain)
        {
            // Aes.Create makes a fresh random IV per call, and its own random key is replaced by
            // CryptKey(). Mode and padding stay at their defaults, which Decrypt relies on.
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(CryptKey(), aes.IV))
            {
                // Null encrypts like an empty string, which still yields one padding block: 16 IV
                // bytes plus 16 cipher bytes, 44 Base64 characters.
                byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string cipher)
        {
            // The first 16 bytes, one AES block, are the IV that Encrypt wrote in front; the rest
            // is the cipher text.
            byte[] data = Convert.FromBase64String(cipher ?? "");
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(CryptKey(), data.Take(16).ToArray()))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        /// <summary>
        /// Keeps the newest maxFiles files in path (with its subfolders when recursive) and deletes
        /// the older ones.
        /// </summary>
        public static void CleanupDirectory(string path, int maxFiles, bool recursive)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            // Files are sorted newest first by UTC write time, so Skip passes on everything after
            // the newest maxFiles: 12 files with maxFiles 10 delete the oldest 2. With recursive
            // the count covers all subfolders together, and a maxFiles of zero or less deletes
            // every file.
            var files = new DirectoryInfo(path)
                .GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(maxFiles);
            foreach (FileInfo file in files)
            {
                // Only IOException is logged and skipped; any other exception from Delete ends the
                // loop and reaches the caller.
                try
                {
                    file.Delete();
                }
                catch (IOException e)
                {
                    Logger.LogError("Error on Helper::CleanupDirectory", e);
                }
            }
        }

        /// <summary>
        /// The command line of JTL-Ameise for an import of importFile with the template's options.
        /// </summary>
        public static string GetAmeiseImportArguments(AmeiseTemplate template, AmeiseSetting setting, SQLConnectionModel con, string importFile)
        {
            StringBuilder args = new StringBuilder();
            // Every value is wrapped in double quotes, and the template id gets the IMP prefix, so
            // TemplateId 7 gives -t IMP7.
            args.Append($"-s \"{con.Server}\" -d \"{con.Database}\" -u \"{con.User}\" -p \"{Decrypt(con.Pass)}\"");
            args.Append($" -t IMP{template.TemplateId} -i \"{importFile}\"");
            // A flag is added only for the value 1, and the five log flags count only together
            // with WriteLog.
            if (template.WriteLog == 1)
            {
                args.Append($" --log \"{setting.LogPath}\"");
                if (template.LogErrors == 1) args.Append(" --log-errors");
                if (template.LogWarnings == 1) args.Append(" --log-warnings");
                if (template.LogImport == 1) args.Append(" --log-import");
                if (template.LogUpdates == 1) args.Append(" --log-updates");
                if (template.LogOthers == 1) args.Append(" --log-others");
            }
            if (template.WriteErrorsCSV == 1) args.Append(" --errors-csv");
            if (template.WriteWarningsCSV == 1) args.Append(" --warnings-csv");
            if (template.ExecuteWorkflows == 1) args.Append(" --workflows");
            return args.ToString();
        }

        /// <summary>
        /// The plain text of a SecureString.
        /// </summary>
        public static string Unsecure(this SecureString secure)
        {
            if (secure == null)
            {
                return "";
            }
            IntPtr unmanaged = IntPtr.Zero;
            try
            {
                unmanaged = Marshal.SecureStringToGlobalAllocUnicode(secure);
                return Marshal.PtrToStringUni(unmanaged);
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, so the plain text remains only in
                // the returned string.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
            }
        }
    }

    public interface IHavePassword
    {
        SecureString SecurePassword { get; }
    }
}
