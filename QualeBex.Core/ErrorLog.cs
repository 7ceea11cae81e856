/*
 * Plain record for one logged error: key, timestamp, heading, message, stack trace, exception
 * JSON, level and extra data.
 */
using System;

namespace QualeBex.Core
{
    public class ErrorLog
    {
        public int kErrorLog { get; set; }
        public DateTime dDate { get; set; }
        public string cHead { get; set; }
        public string cMessage { get; set; }
        public string cStackTrace { get; set; }
        public string cExceptionJson { get; set; }
        public string cLevel { get; set; }
        public string cData { get; set; }
    }
}
