/*
 * Holds the database version and the build number as static strings.
 */
namespace QualeBex.Core
{
    public static class VERSION
    {
        public static string DBVERSION = "1.3.1";
        public static string BUILD = "1";
    }
}
