/*
 * Plain record for one log entry: key, timestamp, heading, content and level.
 */
using System;

namespace QualeBex.Core
{
    public class Log
    {
        public int kLog { get; set; }
        public DateTime dDate { get; set; }
        public string cHead { get; set; }
        public string cContent { get; set; }
        public string cLevel { get; set; }
    }
}
