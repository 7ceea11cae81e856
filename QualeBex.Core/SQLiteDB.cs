/*
 * Wraps Dapper queries on SQLite so callers get results or a fallback value instead of exceptions.
 * Every method opens a short-lived SQLiteConnection built from Helper's connection string for the
 * chosen SQLITEDB and disposes it when done. Each catches any exception, passes it to
 * Logger.LogError and returns false, default(T), null or 0. Logger itself writes through Execute,
 * so log entries pass through this class too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Dapper;

namespace QualeBex.Core
{

    public class SQLiteDB
    {

        public static bool TryToConnect(SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Opens explicitly, since no Dapper call here would open it; an open that
                    // throws is logged and reported as false.
                    conn.Open();
                    if (conn.State != ConnectionState.Open)
                        return false;
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::TryToConnect", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Check if a record exists
        /// </summary>
        /// <returns>bool</returns>
        public static bool EntryExists(string query, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Dapper opens the closed connection itself. Any returned row counts, even one
                    // whose columns are all null, e.g. "SELECT 1 FROM t WHERE id = 5" gives true
                    // when that row exists.
                    if (conn.Query(query).FirstOrDefault() != null) return true;
                    else return false;
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::EntryExists", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Get a single result
        /// </summary>
        public static T GetSingle<T>(string query, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // The empty parameter object means the query must carry its values in its own
                    // text. Zero rows give default(T), e.g. null for a class or 0 for int.
                    List<T> resultList = conn.Query<T>(query, new { }).ToList();
                    if (resultList.Count == 1)
                        return resultList.First<T>();
                    else if (resultList.Count > 1)
                    {
                        // More than one row still returns the first, and the whole list is logged
                        // as JSON with the warning.
                        Logger.Log("SQLiteDB::GetSingle - Found more than one Entry", resultList, LogLevel.Warning);
                        return resultList.First<T>();
                    }
                    else
                    {
                        Logger.Log("SQLiteDB::GetSingle - No entry found", resultList, LogLevel.Warning);
                        return default(T);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::GetSingle", e);
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Get a single result by data specified by 'where'-clause
        /// </summary>
        public static T GetSingleByData<T, R>(string query, R data, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Properties of data bind by name, e.g. new { id = 5 } fills @id in the query.
                    List<T> resultList = conn.Query<T>(query, data).ToList();
                    if (resultList.Count == 1)
                        return resultList.First<T>();
                    else if (resultList.Count > 1)
                    {
                        Logger.Log("SQLiteDB::GetSingleByData - Found more than one Entry", resultList, LogLevel.Warning);
                        return resultList.First<T>();
                    }
                    else
                    {
                        // With no rows the query and data are logged instead of the empty list, so
                        // the failed lookup can be traced.
                        Logger.Log("SQLiteDB::GetSingleByData - No entry found", new { query = query, data = data }, LogLevel.Warning);
                        return default(T);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::GetSingleByData", e);
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Get all matching records
        /// </summary>
        public static List<T> GetAll<T>(string query, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // An empty result gives an empty list, while an error gives null, so callers
                    // must handle both.
                    return conn.Query<T>(query, new { }).ToList();
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::GetAll", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Get all matching records
        /// </summary>
        public static List<T> GetAllByData<T,R>(string query, R data, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Same contract as GetAll, with parameters bound from data.
                    return conn.Query<T>(query,data).ToList();
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLiteDB::GetAll", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Execute a sql statement that does not return any results
        /// </summary>
        public static int Execute<R>(string query, R data, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Returns the affected row count, so 0 can mean nothing matched or that the
                    // statement failed.
                    return conn.Execute(query, data);
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLDB::Execute", e);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Execute a sql statement that does not return any results
        /// </summary>
        public static int Execute(string query, SQLITEDB db)
        {
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Parameterless form of Execute for statements with no placeholders, such as
                    // Logger's DELETE calls.
                    return conn.Execute(query, new { });
                }
                catch (Exception e)
                {
                    Logger.LogError("Error on SQLDB::Execute", e);
                    return 0;
                }
            }
        }
    }
}
