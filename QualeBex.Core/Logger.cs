/*
 * Writes log entries both to the console and to the tLogs or tErrorLogs table of the SQLite
 * database chosen by SQLITEDB.Logs, and reads back or clears those tables. Values are serialized
 * with Json.NET, times are local DateTime.Now, and the level is stored as the enum name text. All
 * database access goes through SQLiteDB, which swallows and logs its own errors.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QualeBex.Core
{
    public class Logger
    {
        /// <summary>
        /// The value is stored as JSON, e.g. new { id = 5 } becomes {"id":5}. A string argument
        /// resolves to the non-generic overload, so it is not stored in quotes.
        /// </summary>
        public static void Log<T>(string head, T value, LogLevel level = LogLevel.Warning)
        {
            //Log To Console
            string json = JsonConvert.SerializeObject(value);
            Console.WriteLine("{0} {1}", head, json);

            DateTime date = DateTime.Now;
            //Log To SQLite
            SQLiteDB.Execute("INSERT INTO tLogs (dDate,cHead,cContent,cLevel) VALUES (@dDate, @cHead, @cContent,@cLevel)", 
                new { dDate = date, cHead = head, cContent = json, cLevel = level.ToString() }, SQLITEDB.Logs);
        }

        /// <summary>
        /// Content is written as-is, without JSON encoding.
        /// </summary>
        public static void Log(string head, string content, LogLevel level = LogLevel.Warning)
        {
            //Log To Console
            Console.WriteLine("{0} {1}", head, content);

            DateTime date = DateTime.Now;
            //Log To SQLite
            SQLiteDB.Execute("INSERT INTO tLogs (dDate,cHead,cContent,cLevel) VALUES (@dDate, @cHead, @cContent,@cLevel)",
                new { dDate = date, cHead = head, cContent = content, cLevel = level.ToString() }, SQLITEDB.Logs);
        }

        /// <summary>
        /// Log Exceptions to SQLite
        /// </summary>
        public static void LogError(string head, Exception e, object data = null, LogLevel level = LogLevel.Error)
        {
            // The whole exception, including inner exceptions, goes into cExceptionJson. A null
            // data argument serializes to the text "null".
            string exceptionJson = JsonConvert.SerializeObject(e);
            string dataJson = JsonConvert.SerializeObject(data);

            DateTime date = DateTime.Now;

            Console.WriteLine("{0} {1} {2}", head, e.Message, e.StackTrace);
            SQLiteDB.Execute("INSERT INTO tErrorLogs (dDate,cHead,cMessage, cStackTrace, cExceptionJson, cLevel,cData) VALUES (@dDate,@cHead,@cMessage, @cStackTrace,@cExceptionJson,@cLevel,@cData)",
                new { dDate = date, cHead = head, cMessage = e.Message, cStackTrace = e.StackTrace, cExceptionJson = exceptionJson, cLevel = level.ToString(), cData = dataJson }, SQLITEDB.Logs);
        }

        /// <summary>
        /// Get all Logs
        /// </summary>
        public static List<Log> GetLogs()
        {
            // GetAll returns null on a query error, so the fallback gives callers an empty list
            // instead of null.
            return SQLiteDB.GetAll<Log>("SELECT * FROM tLogs", SQLITEDB.Logs) ?? new List<Log>();
        }

        /// <summary>
        /// Get all ErrorLogs
        /// </summary>
        public static List<ErrorLog> GetErrorLogs()
        {
            return SQLiteDB.GetAll<ErrorLog>("SELECT * FROM tErrorLogs", SQLITEDB.Logs) ?? new List<ErrorLog>();
        }

        /// <summary>
        /// Truncate table Logs
        /// </summary>
        public static void DeleteLogs()
        {
            // With no WHERE clause every row is removed; the affected-row count from Execute is
            // discarded.
            SQLiteDB.Execute("DELETE FROM tLogs", SQLITEDB.Logs);
        }

        /// <summary>
        /// Truncate table ErrorLogs
        /// </summary>
        public static void DeleteErrorLogs()
        {
            SQLiteDB.Execute("DELETE FROM tErrorLogs", SQLITEDB.Logs);
        }
    }
}
