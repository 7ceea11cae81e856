/*
 * Exposes a fixed salt string to other code through SALT().
 */
namespace QualeBex.Core
{
    public static class CRYPT
    {
        public static string SALT() { return salt; }

        private static string salt = "<SALT_PLACEHOLDER>";
    }
}
