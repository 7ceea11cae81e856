/*
 * Runs Dapper and SqlClient calls against a SQL Server database described by a SQLConnectionModel.
 * Each data-access helper builds a fresh SqlConnection from Helper.GetSQLString, runs one query,
 * command or bulk copy, and disposes the connection. Where the code does not open the connection
 * itself, Dapper opens and closes it. Failures while opening or querying are caught, not rethrown.
 * They come back inside an Info, or inside a Transact that pairs a fallback value with that Info,
 * and most helpers also print them to the console. ProductKeysQuery only returns SQL text for a
 * CTE body.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    /// <summary>
    /// Only the connection tests are public; the query helpers are protected, for use by derived
    /// classes.
    /// </summary>
    public class SQLAccess
    {
        // SQL Access

        public static Info TrySqlConnect(SQLConnectionModel db)
        {
            // Open throws when the server cannot be reached or login fails, so that path ends in
            // "Connection failed"; the "denied" branch is taken only if Open returns without
            // reaching the Open state.
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    dBConnection.Open();

                    if (dBConnection.State != ConnectionState.Open)
                    {
                        return new Info("Connection denied", false);
                    }
                    else
                    {
                        return new Info("Connection accepted", true);
                    }
                }
                catch (Exception ex)
                {
                    return new Info(ex, "Connection failed");
                }
            }
        }

        public static async Task<Info> TrySqlConnectAsync(SQLConnectionModel db)
        {
            // Task.Run moves the blocking Open onto a thread-pool thread so the awaiting caller is
            // not held up.
            return await Task.Run(() =>
            {
                using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
                {
                    try
                    {
                        dBConnection.Open();

                        if (dBConnection.State != ConnectionState.Open)
                        {
                            return new Info("Connection denied", false);
                        }
                        else
                        {
                            return new Info("Connection accepted", true);
                        }
                    }
                    catch (Exception ex)
                    {
                        return new Info(ex, "Connection failed");
                    }
                }
            });
        }

        /// <summary>
        /// Returns true when the query yields at least one row. No rows and any exception both give
        /// false, so a failed query reads as a missing entry. The empty anonymous object passes no
        /// parameters, so the query text must be complete.
        /// </summary>
        protected static bool EntryExists(string query, SQLConnectionModel db)
        {
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    // The command timeout reuses the connection timeout from the connection
                    // string, in seconds.
                    if (dBConnection.Query<dynamic>(query, new { },
                              commandTimeout: dBConnection.ConnectionTimeout).FirstOrDefault() != null)
                    { return true; }
                    else
                    { return false; }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return false;
                }
            }
        }

        /// <summary>
        /// The public properties of data supply the values for the query's parameters with matching
        /// names; success is an Info built without arguments.
        /// </summary>
        protected static Info SetSingle<T>(string query, T data, SQLConnectionModel db)
        {
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    dBConnection.Execute(query, data, commandTimeout: dBConnection.ConnectionTimeout);

                    return new Info();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Info(ex);
                }
            }
        }

        /// <summary>
        /// No matching row yields default(T), null for reference types, with a plain Info. An
        /// exception yields new T() with Info(ex), which is why T needs a parameterless
        /// constructor. Callers must check the Info to tell a real result from the fallback.
        /// </summary>
        protected static Transact<T> GetSingle<T>(string query, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    T returnObject = dBConnection.Query<T>(query, new { },
                        commandTimeout: dBConnection.ConnectionTimeout)
                        .FirstOrDefault();

                    return new Transact<T>(returnObject, new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<T>(new T(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// Same as GetSingle, but awaited and with parameters taken from data's properties.
        /// </summary>
        protected static async Task<Transact<T>> GetSingleByDataAsync<T, R>(string query, R data, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    T result = (await dbconnection.QueryAsync<T>(query, data,
                        commandTimeout: dbconnection.ConnectionTimeout))
                        .FirstOrDefault();

                    return new Transact<T>(result, new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<T>(new T(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// Both an empty result and a failure produce an empty list; only the Info tells them
        /// apart.
        /// </summary>
        protected static Transact<List<T>> GetAll<T>(string query, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    return new Transact<List<T>>(dBConnection.Query<T>(query, new { },
                    commandTimeout: dBConnection.ConnectionTimeout)
                    .ToList(), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<List<T>>(new List<T>(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// The awaited sequence is copied into a List so the Transact holds a materialised result.
        /// </summary>
        protected static async Task<Transact<List<T>>> GetAllAsync<T>(string query, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    return new Transact<List<T>>(new List<T>((await dbconnection.QueryAsync<T>(query, new { },
                              commandTimeout: dbconnection.ConnectionTimeout))), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<List<T>>(new List<T>(), new Info(ex));
                }
            }
        }
        // Get by string-format
        protected static async Task<Transact<List<string>>> GetAllAsync(string query, SQLConnectionModel db)
        {
            // Each row's first column is read as a string, giving one string per row.
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    return new Transact<List<string>>(new List<string>((await dbconnection.QueryAsync<string>(query, new { },
                              commandTimeout: dbconnection.ConnectionTimeout))), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<List<string>>(new List<string>(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// Synchronous variant of GetAll whose query parameters come from data's properties.
        /// </summary>
        protected static Transact<List<T>> GetAllByData<T, R>(string query, R data, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dBConnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    return new Transact<List<T>>(dBConnection.Query<T>(query, data,
                           commandTimeout: dBConnection.ConnectionTimeout)
                    .ToList(), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<List<T>>(new List<T>(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// Awaited form of GetAllByData; failures likewise give an empty list with Info(ex).
        /// </summary>
        protected static async Task<Transact<List<T>>> GetAllByDataAsync<T, R>(string query, R data, SQLConnectionModel db) where T : new()
        {
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    return new Transact<List<T>>(new List<T>((await dbconnection.QueryAsync<T>(query, data,
                        commandTimeout: dbconnection.ConnectionTimeout))), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<List<T>>(new List<T>(), new Info(ex));
                }
            }
        }

        /// <summary>
        /// Runs a command with null parameters, so the text must not reference any.
        /// </summary>
        protected static async Task<Info> ExecuteAsync(string query, SQLConnectionModel db)
        {
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    await dbconnection.ExecuteAsync(query, null, commandTimeout: dbconnection.ConnectionTimeout);
                    return new Info();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Info(ex);
                }
            }
        }

        /// <summary>
        /// Like ExecuteAsync, but data's properties fill the command's named parameters.
        /// </summary>
        protected static async Task<Info> ExecuteAsync<T>(string query, T data, SQLConnectionModel db)
        {
            using (IDbConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    await dbconnection.ExecuteAsync(query, data,
                        commandTimeout: dbconnection.ConnectionTimeout);
                    return new Info();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Info(ex);
                }
            }
        }

        // Helper Functions

        protected static async Task<Info> BulkInsert<T>(string table, List<T> data, Dictionary<string, string> colMapping, SQLConnectionModel db) where T : new()
        {
            // Copies data into a DataTable whose columns are T's property names, then streams it
            // into table with SqlBulkCopy. A failure at any step, including an empty list, comes
            // back as Info(ex) and sends nothing.
            using (SqlConnection dbconnection = new SqlConnection(Helper.GetSQLString(db)))
            {
                try
                {
                    SqlBulkCopy bulkCopy = new SqlBulkCopy(dbconnection);

                    // Set Column mapping in bulkCopy via Dict (CSV-Header : ObjectName)
                    foreach (KeyValuePair<string, string> kv in colMapping)
                    {
                        // Each key names a source column in the DataTable, so it must equal a
                        // property name; each value names the destination column. With an empty
                        // dictionary, SqlBulkCopy matches columns by position instead.
                        bulkCopy.ColumnMappings.Add(kv.Key, kv.Value);
                    }

                    // Set Table Name
                    bulkCopy.DestinationTableName = table;

                    // Prepare DataTable
                    DataTable dataTable = new DataTable();

                    // Properties come from the first record's runtime type and are applied to
                    // every record.
                    T firstData = data.First();
                    PropertyInfo[] props = firstData.GetType().GetProperties();

                    // Create Col
                    List<DataColumn> columns = new List<DataColumn>();
                    foreach (PropertyInfo prop in props)
                    {
                        // A nullable property type such as int? cannot be a DataColumn type, so
                        // its column takes the underlying type.
                        DataColumn col = new DataColumn(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                        columns.Add(col);
                    }
                    dataTable.Columns.AddRange(columns.ToArray());

                    // Add Data to Col's
                    // Create DataRow.NewRow()
                    foreach (T dataRecord in data)
                    {
                        // One row per record; null property values become DBNull.Value so the
                        // DataRow accepts them.
                        DataRow dataRow = dataTable.NewRow();

                        // Set Row-Data for every col.
                        foreach (PropertyInfo prop in props)
                        { dataRow[prop.Name] = prop.GetValue(dataRecord) ?? DBNull.Value; }
                        // Add dataRow to dataTable
                        dataTable.Rows.Add(dataRow);
                    }
                    // SqlBulkCopy built on an SqlConnection needs it open. The table is filled
                    // first, so the connection is open only for the transfer, and the using block
                    // disposes it if the copy throws.
                    dbconnection.Open();
                    await bulkCopy.WriteToServerAsync(dataTable);
                    dbconnection.Close();
                    return new Info();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Info(ex);
                }
            }
        }

        /// <summary>
        /// Body of the Products CTE: with soldOnly the products sold in Pos, otherwise every
        /// product left by the active filters that name only tArtikel or tliefartikel columns.
        /// </summary>
        protected static string ProductKeysQuery(SQLConnectionModel db, List<SQLFilter> filters, bool soldOnly)
        {
            // With soldOnly the filters are ignored and the keys are the distinct kArtikel values
            // of Pos.
            if (soldOnly)
            {
                return @"
					SELECT DISTINCT Pos.kArtikel FROM Pos ";
            }

            // Filters with condition NULL count as inactive; of the rest, only those
            // IsProductFilter accepts are applied here.
            List<SQLFilter> productFilters = filters.FindAll(f => f.Condition != SQLFILTERCONDITIONS.NULL && f.IsProductFilter());
            StringBuilder query = new StringBuilder($@"
					SELECT DISTINCT
						tArtikel.kArtikel
					FROM
						{ db.Database }.dbo.tArtikel ");

            // The supplier table is joined only when some kept filter names it. LEFT JOIN keeps
            // articles without a tliefartikel row, and DISTINCT folds the repeats that an article
            // with several supplier rows would produce.
            if (productFilters.Exists(f => f.Names("tliefartikel")))
            {
                query.Append($@"
						LEFT JOIN { db.Database }.dbo.tliefartikel ON tArtikel.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

            // 1 = 1 keeps the WHERE clause valid when no product filter remains. For example,
            // filters [one on tArtikel, one with condition NULL] yield no join and just WHERE 1 =
            // 1 plus the first filter's expression.
            query.Append(@"
					WHERE
						1 = 1 ");
            productFilters.ForEach(f => query.Append(f.GetExpression(false)));

            return query.ToString();
        }
}
}
