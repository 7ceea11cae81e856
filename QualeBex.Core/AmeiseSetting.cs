/*
 * Holds a name and two paths under the key kAmeiseSetting. The constructor sets all three strings
 * to empty, so IsValid reports false until each one has been filled in.
 */
using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Timers;

namespace QualeBex.Core
{
    public class AmeiseSetting
    {
        public int kAmeiseSetting { get; set; }

        public string Name { get; set; }

        public string AmeisePath { get; set; }

        public string LogPath { get; set; }

        public AmeiseSetting()
        {
            Name = "";
            AmeisePath = "";
            LogPath = "";
        }

        /// <summary>
        /// Checks Name, then AmeisePath, then LogPath, and returns false at the first one that is
        /// null or empty. The key value is not checked.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(AmeisePath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(LogPath))
            {
                return false;
            }

            return true;
        }
    }
}
