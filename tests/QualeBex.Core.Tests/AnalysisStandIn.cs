using System;
using System.Linq;
using QualeBex.Core;
using SqlServerStandIn;

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// What the analysis tests share: a JTL connection to a SQL Server stand-in stored as the
    /// user stores one, and the functions a paying user has switched on.
    /// </summary>
    internal static class AnalysisStandIn
    {
        /// <summary>Stores a JTL connection to the stand-in and returns it as the program reads it back.</summary>
        public static SQLConnectionModel Connect(TdsServer server, string version = "v14xx")
        {
            string name = "Wawi " + server.Port;
            SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel
            {
                Name = name,
                Server = "127.0.0.1," + server.Port,
                Database = "eazybusiness",
                User = "sa",
                Pass = Helper.Encrypt("geheim"),
                Type = SQLCONTYPES.JTL,
                cVersion = version,
                MaxTimeout = 5
            });
            return SQLiteAccess.GetAllSQLConnectionModels().Data.Last(c => c.Name == name);
        }

        /// <summary>Stores the functions and lets the program reload them.</summary>
        public static void SetFunctions(ApplicationViewModel app, Action<ECSetting> activate)
        {
            ECSetting setting = new ECSetting();
            activate(setting);
            SQLiteAccess.SetFunctions(setting);
            app.UpdateSettings(false);
        }
    }
}
