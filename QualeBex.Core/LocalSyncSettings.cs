/*
 * Stores a sync interval and an entry path for the user given by kUser.
 */
namespace QualeBex.Core
{
    public class LocalSyncSettings
    {
        public int kSyncSetting { get; set; }
        public int Interval { get; set; }
        public string EntryPath { get; set; }
        public int kUser { get; set; }

    }



}
