/*
 * Reads and writes the program's local SQLite files with Dapper: Base for users, licences,
 * connections, templates and statistics settings, plus Label, Persistence, Functions and Logs. The
 * Create methods build each file, and UpdateLocalDB copies the files aside, then moves Base from
 * its tVersion value to VERSION.DBVERSION step by step. Model methods are SQL statements whose
 * @names bind to model properties, and nearly all run through the private wrappers, which open one
 * connection per call and turn exceptions into Info results. The class keeps no fields; the files
 * and the tVersion row with key 1 are the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Dapper;

namespace QualeBex.Core
{
    /// <summary>
    /// All members are static and the class holds no fields, so nothing is cached between calls.
    /// Every read returns what the file holds at that moment, and every write reaches the file
    /// before its method returns.
    /// </summary>
    public class SQLiteAccess
    {
        #region Database Creation

        /// <summary>
        /// Creates a new Base database file directly at the newest schema and records 1.3.0 in
        /// tVersion. UpdateLocalDB then applies only the steps after that. The table definitions
        /// here must stay equal to the result of running the whole update chain, or fresh and
        /// upgraded installs will differ.
        /// </summary>
        public static void CreateBaseDB(string dbPath)
        {
            // CreateFile overwrites an existing file at dbPath, so this is only for first setup.
            // Execute opens the database through Helper.GetSQLiteConnectionString(SQLITEDB.Base),
            // which must resolve to this same path.
            SQLiteConnection.CreateFile(dbPath);

            // kConnectionType is NOT NULL without a default in this definition, so each insert
            // must supply it, and AddNewSQLConnection writes the literal 1. Both cVersion and
            // Version are kept. GetAllSQLConnectionModels reads cVersion back as an enum member
            // name.
            string create1 = @"
                CREATE TABLE 'tSQLConnections' (

                    'kSQLConnection'    INTEGER NOT NULL UNIQUE,
                    'kConnectionType'   INTEGER NOT NULL,
                    'cName' TEXT,
	                'cServer'   TEXT,
	                'cDatabase' TEXT,
	                'cUser' TEXT,
	                'cPass' TEXT,
	                'cType' TEXT,
	                'cVersion'  TEXT,
	                'Version'   TEXT,
                    'nMaxTimeout'   INTEGER NOT NULL DEFAULT 60,
	                PRIMARY KEY('kSQLConnection' AUTOINCREMENT)
                ); ";

            // The foreign key names tUser, which is only created by the next statement. SQLite
            // accepts a reference to a table that does not exist yet when the CREATE runs, so this
            // order still works.
            string create2 = @"
                CREATE TABLE 'tSyncSettings' (

                    'kSyncSetting'  INTEGER NOT NULL UNIQUE,

                    'kUser' INTEGER NOT NULL,
	                'cEntryPath'    TEXT,
	                'nInterval' INTEGER,
	                PRIMARY KEY('kSyncSetting' AUTOINCREMENT),
	                FOREIGN KEY('kUser') REFERENCES 'tUser'('kUser')
                ); ";

            // GetLocalUser reads this table as a single row. Its autoincrement key kUser is the
            // value that UpdateUser matches on and that tSyncSettings.kUser refers to.
            string create3 = @"
                CREATE TABLE 'tUser' (

                    'kUser' INTEGER NOT NULL UNIQUE,

                    'cCompany'  TEXT,
	                'cFirstName'    TEXT,
	                'cLastName' TEXT,
	                'cStreet'   TEXT,
	                'cStreetNo' TEXT,
	                'cZip'  TEXT,
	                'cCity' TEXT,
	                'cVatId'    TEXT,
	                PRIMARY KEY('kUser' AUTOINCREMENT)
                ); ";
            // All three text columns are NOT NULL, so AddAmeiseSetting fails when Name, AmeisePath
            // or LogPath is null. tAmeiseTemplates rows point at these rows through
            // kAmeiseSetting.
            string create4 = @"
                CREATE TABLE 'tAmeiseSettings' (
                    'kAmeiseSetting'    INTEGER NOT NULL UNIQUE,
                    'cName' TEXT NOT NULL,
                    'cAmeisePath'   TEXT NOT NULL,
                    'cLogPath'  TEXT NOT NULL,
                    PRIMARY KEY('kAmeiseSetting' AUTOINCREMENT)
                );
            ";
            // The integer flag columns have defaults, but AddAmeiseTemplate names every column, so
            // those defaults only apply to an insert that leaves a column out. The text is the
            // same as the table updateTo121 creates.
            string create5 = @"
                CREATE TABLE 'tAmeiseTemplates' (
                    'kAmeiseTemplate'   INTEGER NOT NULL UNIQUE,
                    'cTarget'   TEXT NOT NULL,
                    'cType' TEXT NOT NULL,
                    'kAmeiseSetting' INTEGER NOT NULL,
                    'nTemplateId' INTEGER NOT NULL,
                    'cTemplateName' TEXT NOT NULL,
                    'nIsDemo' INTEGER DEFAULT 0,
                    'nIsSilent' INTEGER DEFAULT 1,
                    'nWriteLog' INTEGER DEFAULT 0,
                    'nLogErrors'    INTEGER DEFAULT 0,
                    'nLogWarnings'  INTEGER DEFAULT 0,
                    'nLogImport'  INTEGER DEFAULT 0,
                    'nLogUpdates'   INTEGER DEFAULT 0,
                    'nLogOthers'    INTEGER DEFAULT 0,
                    'nWriteErrorsCSV'   INTEGER DEFAULT 0,
                    'nWriteWarningsCSV' INTEGER DEFAULT 0,
                    'nExecuteWorkflows' INTEGER DEFAULT 1,
                    'cPrefix'   TEXT,
                    'cExportPath'   TEXT,
                    PRIMARY KEY('kAmeiseTemplate' AUTOINCREMENT),
                    FOREIGN KEY('kAmeiseSetting') REFERENCES 'tAmeiseSettings'('kAmeiseSetting')
                );
            ";

            string create6 = @"
                CREATE Table 'tVersion' (
                    'kVersion' INTEGER NOT NULL UNIQUE,
                    'cVersion' TEXT,
                    PRIMARY KEY('kVersion' AUTOINCREMENT)
                );";

            // Because this is the first insert into an autoincrement table, the row gets kVersion
            // = 1, which every updateToXxx targets.
            string insert1 = @"
                INSERT INTO tVersion
                    (cVersion)
                VALUES
                    ('1.3.0')";

            // This is the older licence table that GetOldLicense reads. In a fresh database it
            // starts empty, because new licences are written to tTORMELINLicenses by SetLicense.
            string create7 = @"
                CREATE TABLE 'tLicense' (
                    'kLicense' INTEGER NOT NULL UNIQUE                    
                    ,'cLicenseKey' TEXT NOT NULL
                    ,'cCustomerId' TEXT NOT NULL
                    ,'dCreationDate' TEXT NOT NULL
                    ,'dValidDate' TEXT NOT NULL
                    ,'dModifiedDate' TEXT NOT NULL
                    ,'dLastCheck' TEXT NOT NULL
                    ,'cHash' TEXT NOT NULL
                    ,'cVariant' TEXT
                    ,PRIMARY KEY('kLicense' AUTOINCREMENT)
                ); ";

            // The definition matches updateTo130. SetLicense fills every column except the key, so
            // the defaults of 1 for bEnabled and 0 for bForceCheckup only apply to inserts that
            // omit those columns.
            string create8 = @"
                CREATE TABLE 'tTORMELINLicenses' (
                    'kTORMELINLicense' INTEGER NOT NULL UNIQUE
                    ,'cLicenseKey' TEXT NOT NULL
                    ,'cProductId' TEXT NOT NULL
                    ,'cDomain' TEXT NOT NULL
                    ,'cType' TEXT NOT NULL
                    ,'cVariant' TEXT NOT NULL
                    ,'cVersion' TEXT NOT NULL
                    ,'bEnabled' INT NOT NULL DEFAULT 1
                    ,'bForceCheckup' INT NOT NULL DEFAULT 0
                    ,'dCreationDate' TEXT NOT NULL
                    ,'dModifiedDate' TEXT NOT NULL
                    ,'dValidDate' TEXT NOT NULL
                    ,'dLastCheckDate' TEXT NOT NULL
                    ,'cHash' TEXT NOT NULL
                    ,PRIMARY KEY('kTORMELINLicense' AUTOINCREMENT)
                ); ";

            // cType is UNIQUE, so a second 'SQL' row would be rejected. The insert that follows
            // runs exactly once, against the empty table.
            string create9 = @"
                CREATE TABLE 'tConnectionTypes' (
                    'kConnectionType'   INTEGER NOT NULL UNIQUE,
                    'cType' TEXT NOT NULL UNIQUE,
                    PRIMARY KEY('kConnectionType' AUTOINCREMENT)
                ); ";
            // Inserted into an empty table, so 'SQL' gets kConnectionType 1. AddNewSQLConnection
            // and the statistics lookups depend on that value.
            string insert3 = @"
                INSERT INTO tConnectionTypes
                    (cType)
                VALUES
                    ('SQL')";

            // The class thresholds default to 75 and 90, and the two factors to 0.5 and 2.
            // updateTo111 and updateTo112 must produce the same defaults.
            string create10 = @"
                CREATE TABLE 'tProductStatisticsSettings' (

                    'kProductStatisticsSettings'    INTEGER NOT NULL UNIQUE,

                    'kConnectionType'   INTEGER NOT NULL,
	                'kConnection'   INTEGER NOT NULL,
	                'cVarGroup1'    TEXT,
	                'cVarGroup2'    TEXT,
	                'cVarGroup3'    TEXT,
	                'fRevClassThreshold1'   NUMERIC NOT NULL DEFAULT 75,
	                'fRevClassThreshold2'   NUMERIC NOT NULL DEFAULT 90,
	                'fSoldClassThreshold1'  NUMERIC NOT NULL DEFAULT 75,
	                'fSoldClassThreshold2'  NUMERIC NOT NULL DEFAULT 90,
                    'fFallbackFactor'   NUMERIC NOT NULL DEFAULT 0.5,
                    'fPlausibilityFactor'   NUMERIC NOT NULL DEFAULT 2,
	                PRIMARY KEY('kProductStatisticsSettings' AUTOINCREMENT)
                ); ";


            // The definition matches updateTo113: four class thresholds with defaults of 75 and
            // 90, and none of the group or factor columns that the product table has.
            string create11 = @"
                CREATE TABLE 'tCustomerStatisticsSettings' (

                    'kCustomerStatisticsSettings'    INTEGER NOT NULL UNIQUE,

                    'kConnectionType'   INTEGER NOT NULL,
	                'kConnection'   INTEGER NOT NULL,
	                'fRevClassThreshold1'   NUMERIC NOT NULL DEFAULT 75,
	                'fRevClassThreshold2'   NUMERIC NOT NULL DEFAULT 90,
	                'fSoldClassThreshold1'  NUMERIC NOT NULL DEFAULT 75,
	                'fSoldClassThreshold2'  NUMERIC NOT NULL DEFAULT 90,
	                PRIMARY KEY('kCustomerStatisticsSettings' AUTOINCREMENT)
                ); ";




            // tVersion and its row are written early, and tAmeiseSettings is created before
            // tAmeiseTemplates, which refers to it.
            Execute(create1, new { }, SQLITEDB.Base);
            Execute(create2, new { }, SQLITEDB.Base);
            Execute(create3, new { }, SQLITEDB.Base);
            // tVersion has to exist before insert1 writes the 1.3.0 row into it.
            Execute(create6, new { }, SQLITEDB.Base);
            Execute(insert1, new { }, SQLITEDB.Base);
            Execute(create7, new { }, SQLITEDB.Base);
            Execute(create8, new { }, SQLITEDB.Base);
            Execute(create9, new { }, SQLITEDB.Base);
            Execute(insert3, new { }, SQLITEDB.Base);
            // Neither statistics table declares a foreign key. Each refers to connections only by
            // number, so where they sit in this sequence makes no difference.
            Execute(create10, new { }, SQLITEDB.Base);
            Execute(create11, new { }, SQLITEDB.Base);
            Execute(create4, new { }, SQLITEDB.Base);
            Execute(create5, new { }, SQLITEDB.Base);
        }
        /// <summary>
        /// Label settings live in a database of their own. CreateFile replaces any existing file at
        /// dbPath.
        /// </summary>
        public static void CreateLabelDB(string dbPath)
        {
            // The Label connection string that Execute uses below must resolve to this same
            // dbPath, or the table is created in a different file.
            SQLiteConnection.CreateFile(dbPath);

            // The flags cUseRelativeThresholds and cCalcLoosersToo are stored as text. The
            // defaults are lowercase 'true' and 'false', while writes from AddTopSellerLabel store
            // bool.ToString(), which is 'True' or 'False'. Readers must accept either case.
            string create = @"
                CREATE TABLE 'tTopsellerLabels' (

                    'kTopsellerLabel'   INTEGER NOT NULL UNIQUE,

                    'kConnectionType'   INTEGER NOT NULL,
	                'kConnection'   INTEGER NOT NULL,
	                'cLabelName'    TEXT NOT NULL DEFAULT 'Top Seller',
	                'fTargetScore'  NUMERIC NOT NULL DEFAULT 3,
	                'fMaxScore' NUMERIC NOT NULL DEFAULT 11,
	                'nReviewPeriod' INTEGER NOT NULL DEFAULT 28,
	                'fInitVolumeSum'    NUMERIC NOT NULL DEFAULT 60000,
	                'fInitRevenueSum'   NUMERIC NOT NULL,
	                'nInitProductCount' INTEGER NOT NULL DEFAULT 5000,
	                'cUseRelativeThresholds'    TEXT NOT NULL DEFAULT 'true',
	                'fVolumeThreshold1' NUMERIC NOT NULL DEFAULT 0.3,
	                'fVolumeThreshold2' NUMERIC NOT NULL DEFAULT 0.14,
	                'fVolumeThreshold3' NUMERIC NOT NULL DEFAULT 0.1,
	                'fVolumeThresholdScore1'    NUMERIC NOT NULL DEFAULT 4,
	                'fVolumeThresholdScore2'    NUMERIC NOT NULL DEFAULT 3,
	                'fVolumeThresholdScore3'    NUMERIC NOT NULL DEFAULT 1,
	                'fRevenueThreshold1'    NUMERIC NOT NULL DEFAULT 0.5,
	                'fRevenueThreshold2'    NUMERIC NOT NULL DEFAULT 0.2,
	                'fRevenueThreshold3'    NUMERIC NOT NULL DEFAULT 0.1,
	                'fRevenueThresholdScore1'   NUMERIC NOT NULL DEFAULT 7,
	                'fRevenueThresholdScore2'   NUMERIC NOT NULL DEFAULT 4,
	                'fRevenueThresholdScore3'   NUMERIC NOT NULL DEFAULT 2,
                    'fLongRunnerThreshold'  NUMERIC NOT NULL DEFAULT 50,
                    'nLongRunnerReviewPeriod' INTEGER NOT NULL DEFAULT 6,
                    'cLongRunnerLabelName'  TEXT NOT NULL DEFAULT 'Dauerbrenner',
                    'cCalcLoosersToo'   TEXT NOT NULL DEFAULT 'false',
	                PRIMARY KEY('kTopsellerLabel' AUTOINCREMENT)
                
                ); ";

            // A row inserted without the optional columns gets the defaults above, for example a
            // target score of 3, a maximum score of 11 and a review period of 28. fInitRevenueSum
            // has no default, so every insert must supply it.
            Execute(create, new { }, SQLITEDB.Label);
        }
        /// <summary>
        /// Saved layouts are stored as a BLOB keyed by location text. Several rows may share a
        /// location.
        /// </summary>
        public static void CreatePersistenceDB(string dbPath)
        {
            // Replaces any existing Persistence file, so every saved layout is lost.
            SQLiteConnection.CreateFile(dbPath);

            // bSettingsStream is NOT NULL, so AddNewPersistenceSetting fails when SettingsStream
            // is null. cLocation holds the PERSISTENCELOCATIONS value that was bound on insert, so
            // reads and deletes must pass the same enum value.
            string create = @"
                CREATE TABLE 'tPersistenceSettings' (
                    'kPersistenceSetting'   INTEGER NOT NULL UNIQUE,
                    'cLocation' TEXT NOT NULL,
                    'cName' TEXT,
                    'bSettingsStream' BLOB NOT NULL,
                    PRIMARY KEY('kPersistenceSetting' AUTOINCREMENT)
                ); ";

            Execute(create, new { }, SQLITEDB.Persistence);
        }
        /// <summary>
        /// Holds at most one settings row together with its hash. SetFunctions clears the table
        /// before each insert.
        /// </summary>
        public static void CreateFunctionsDB(string dbPath)
        {
            SQLiteConnection.CreateFile(dbPath);

            // Both columns are required. GetFunctions passes the row to DBFunction.CheckHash
            // before it uses cSettings.
            string create = @"
                CREATE TABLE 'tFunctions' (
                    'kFunction' INTEGER NOT NULL UNIQUE,
                    'cSettings' TEXT NOT NULL,
                    'cHash' TEXT NOT NULL,
                    PRIMARY KEY('kFunction' AUTOINCREMENT)
                )";

            Execute(create, new { }, SQLITEDB.Functions);
        }
        /// <summary>
        /// CREATE TABLE IF NOT EXISTS keeps these statements harmless if they run again on an
        /// existing Logs database.
        /// </summary>
        public static void CreateLogsDB(string dbPath)
        {
            // CreateFile runs before the IF NOT EXISTS statements, so on this path both tables are
            // created in an empty file.
            SQLiteConnection.CreateFile(dbPath);

            string createLogs = @"
                CREATE TABLE IF NOT EXISTS 'tLogs' (
                    'kLog'      INTEGER NOT NULL UNIQUE,
                    'dDate'     TEXT,
	                'cHead'     TEXT,
	                'cContent'  TEXT,
                    'cLevel'    TEXT,
	                PRIMARY KEY('kLog' AUTOINCREMENT)
                ); 
            ";

            // Every column except the key is nullable. The exception's message, stack trace and a
            // JSON form are stored apart from the free-form cData.
            string createErrLogs = @"
                CREATE TABLE IF NOT EXISTS 'tErrorLogs' (
                    'kErrorLog'         INTEGER NOT NULL UNIQUE,
                    'dDate'             TEXT,
	                'cHead'             TEXT,
	                'cMessage'          TEXT,
	                'cStackTrace'       TEXT,
	                'cExceptionJson'    TEXT,
                    'cData'             TEXT,
                    'cLevel'            TEXT,
	                PRIMARY KEY('kErrorLog' AUTOINCREMENT)
                ); 
            ";

            // Both Logs statements go through SQLiteDB.Execute rather than through this class's
            // Execute wrapper.
            SQLiteDB.Execute(createLogs, new { }, SQLITEDB.Logs);
            SQLiteDB.Execute(createErrLogs, new { }, SQLITEDB.Logs);
        }

        #endregion


        #region Database Update

        /// <summary>
        /// Reads the first row of tVersion. Only one row is expected.
        /// </summary>
        public static Transact<string> GetVersion()
        {
            string query = @"SELECT cVersion FROM tVersion";

            return GetSingleString(query, SQLITEDB.Base);
        }
        /// <summary>
        /// Brings the Base database up to VERSION.DBVERSION one step at a time. Each updateToXxx
        /// returns the version it has just written, and that value picks the next case.
        /// </summary>
        public static Transact<string> UpdateLocalDB()
        {
            // If reading tVersion fails or tVersion holds no row, this is empty or null. That
            // value falls to the default case, which starts the chain at 1.0.0.
            var version = GetVersion().Data;

            // Returns early without making a backup when the versions already match.
            if (VERSION.DBVERSION == version)
                return new Transact<string>(version, new Info("Database is up to date", true));

            // The files are copied from this folder, so it must be the same folder the connection
            // strings point at.
            var path = APPPATH.GetDbPath();

            // Every database in SQLITEDB is copied before any step runs, not only Base, because
            // updateTo131 also writes to Persistence. The Backup subfolder must already exist,
            // since File.Copy does not create folders. A timestamp with one-second resolution such
            // as 240105-093012_Base.db keeps earlier backups from being overwritten.
            foreach (SQLITEDB db in Enum.GetValues(typeof(SQLITEDB)))
            {
                // File.Copy without overwrite throws when a source file is missing or a backup
                // with the same name already exists, for example after two update runs within the
                // same second. The exception is not caught here, so UpdateLocalDB throws before
                // any step runs.
                System.IO.File.Copy(
                    System.IO.Path.Combine(path, $@"{db}.db"),
                    System.IO.Path.Combine(path,
                        "Backup",
                            $@"{DateTime.Now:yyMMdd-HHmmss}_{db}.db"));
            }

            // The order of the cases matters. Each version string must map to the step that
            // produces the next one. A new schema step needs a new case keyed on the current
            // latest version, and VERSION.DBVERSION must be raised to match.
            Transact<string> step;
            // Example: if tVersion reads 1.2.0 and the target is 1.3.1, the loop runs updateTo121,
            // updateTo130 and updateTo131. It leaves on the third pass, once version becomes
            // 1.3.1.
            while (version != VERSION.DBVERSION)
            {
                switch (version)
                {
                    // updateTo100 records 1.0.0, so a database without tVersion goes through the
                    // default case first and then continues here.
                    case "1.0.0":
                        step = updateTo101();
                        break;
                    case "1.0.1":
                        step = updateTo102();
                        break;
                    case "1.0.2":
                        step = updateTo110();
                        break;
                    case "1.1.0":
                        step = updateTo111();
                        break;
                    case "1.1.1":
                        step = updateTo112();
                        break;
                    case "1.1.2":
                        step = updateTo113();
                        break;
                    case "1.1.3":
                        step = updateTo114();
                        break;
                    case "1.1.4":
                        step = updateTo120();
                        break;
                    case "1.2.0":
                        step = updateTo121();
                        break;
                    // This step creates tTORMELINLicenses and also calls
                    // LicenseHelper.UpdateToTORMELINLicense.
                    case "1.2.1":
                        step = updateTo130();
                        break;
                    // CreateBaseDB records 1.3.0, so a fresh database starts the chain here.
                    // updateTo131 is the only step that writes to the Persistence file as well as
                    // to Base.
                    case "1.3.0":
                        step = updateTo131();
                        break;
                    // Reached for a database with no readable version. updateTo100 creates
                    // tVersion and tLicense and records 1.0.0.
                    default:
                        // An unrecognised version string also lands here. The CREATE TABLE
                        // tVersion in updateTo100 then fails because the table already exists, and
                        // the check below returns with the version unchanged.
                        step = updateTo100();
                        break;
                }
                // A failed step stops the update at the version it started from.
                if (!step.Info.Successfull)
                    return new Transact<string>(version, step.Info);
                // step.Data is the version literal the step returned, not a fresh read of
                // tVersion, and the next pass picks its case from that literal.
                version = step.Data;
            }

            // Reached only once version equals VERSION.DBVERSION. Every failed step has already
            // returned inside the loop.
            return new Transact<string>(version, new Info("Database-Update successfull - Current Version: " + version, true));



        }
        /// <summary>
        /// This is the first step for a database that predates version tracking. The tLicense it
        /// creates has only the early columns. updateTo101 and updateTo102 add the rest.
        /// </summary>
        private static Transact<string> updateTo100()
        {
            // The 1.0.0 row is inserted only after both tables exist. Later steps rewrite that row
            // by key 1.
            string create1 = @"
                CREATE TABLE 'tVersion'(
                    'kVersion'  INTEGER NOT NULL UNIQUE,
                    'cVersion'    TEXT NOT NULL,
                    PRIMARY KEY('kVersion' AUTOINCREMENT));";

            string insert1 = @"
                INSERT INTO tVersion
                    (cVersion)
                VALUES
                    ('1.0.0')";

            string create2 = @"
                CREATE TABLE 'tLicense' (
                    'kLicense' INTEGER NOT NULL UNIQUE                    
                    ,'cLicenseKey' TEXT NOT NULL
                    ,'dCreationDate' TEXT NOT NULL
                    ,'dValidDate' TEXT NOT NULL
                    ,'dModifiedDate' TEXT NOT NULL
                    ,PRIMARY KEY('kLicense' AUTOINCREMENT)
                ); ";

            // Each statement runs only when the one before it reported Successfull, so info holds
            // either the first failure or the last success.
            Info info = Execute(create1, new { }, SQLITEDB.Base);
            if (info.Successfull) info = Execute(create2, new { }, SQLITEDB.Base);

            // The first failed statement is passed back, else the result of the insert.
            return new Transact<string>("1.0.0", info.Successfull ? Execute(insert1, new { }, SQLITEDB.Base) : info);

        }
        /// <summary>
        /// The three ALTERs run as one batch inside BEGIN/COMMIT, so the columns are added
        /// together. The columns are nullable here, while CreateBaseDB declares them NOT NULL,
        /// because existing rows have no values for them.
        /// </summary>
        private static Transact<string> updateTo101()
        {
            // Because the three ALTERs sit in one command text, Execute sends them in a single
            // call, and one Info covers the whole batch.
            string update1 = @"
                BEGIN TRANSACTION;
                    ALTER TABLE tLicense ADD dLastCheck TEXT;
                    ALTER TABLE tLicense ADD cHash TEXT;
                    ALTER TABLE tLicense ADD cCustomerId TEXT;
                COMMIT";

            // Every step rewrites the row with kVersion = 1. This relies on tVersion holding
            // exactly one row, the one inserted first with autoincrement key 1.
            string update2 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.0.1'
                WHERE 
                    kVersion = 1";

            Info info = Execute(update1, new { }, SQLITEDB.Base);
            // tVersion is rewritten only when the ALTER batch succeeded. On failure the batch's
            // Info is returned, tVersion still reads 1.0.0, and UpdateLocalDB stops.
            return new Transact<string>("1.0.1", info.Successfull ? Execute(update2, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// Adds the nullable cVariant column to tLicense, the last column GetOldLicense selects. It
        /// records 1.0.2 the same way updateTo101 records 1.0.1.
        /// </summary>
        private static Transact<string> updateTo102()
        {
            string update1 = @"
                BEGIN TRANSACTION;
                    ALTER TABLE tLicense ADD cVariant TEXT;
                COMMIT";

            string update2 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.0.2'
                WHERE 
                    kVersion = 1";

            Info info = Execute(update1, new { }, SQLITEDB.Base);
            // As in updateTo101, the version is only bumped after the ALTER has succeeded.
            return new Transact<string>("1.0.2", info.Successfull ? Execute(update2, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// Adds the connection-type lookup. The single 'SQL' row is inserted into a fresh
        /// autoincrement table, so it gets key 1. That is the key every connection is tied to
        /// below.
        /// </summary>
        private static Transact<string> updateTo110()
        {
            // If tConnectionTypes already exists, this CREATE fails and the chain stops at 1.0.2
            // without running the other statements.
            string create1 = @"
                CREATE TABLE 'tConnectionTypes' (
                    'kConnectionType'   INTEGER NOT NULL UNIQUE,
                    'cType' TEXT NOT NULL UNIQUE,
                    PRIMARY KEY('kConnectionType' AUTOINCREMENT)
                ); ";
            string insert1 = @"
                INSERT INTO tConnectionTypes
                    (cType)
                VALUES
                    ('SQL')";

            // The NOT NULL column needs a DEFAULT so that SQLite can add it to a table that
            // already has rows.
            string update1 = @"
                BEGIN TRANSACTION;
                    ALTER TABLE tSQLConnections ADD kConnectionType INTEGER NOT NULL DEFAULT 1;
                COMMIT";

            // There is no WHERE clause, so every row in tSQLConnections gets type 1.
            string update2 = @"
                UPDATE tSQLConnections
                SET
                    kConnectionType = 1";

            string update3 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.1.0'
                WHERE 
                    kVersion = 1";

            // create1, insert1, update1 and update2 run in that order, each only after the
            // previous one succeeded. The version UPDATE runs last.
            Info info = Execute(create1, new { }, SQLITEDB.Base);
            if (info.Successfull) info = Execute(insert1, new { }, SQLITEDB.Base);

            if (info.Successfull) info = Execute(update1, new { }, SQLITEDB.Base);
            // Sets every existing connection to type 1 explicitly, in addition to the column
            // default.
            if (info.Successfull) info = Execute(update2, new { }, SQLITEDB.Base);

            return new Transact<string>("1.1.0", info.Successfull ? Execute(update3, new { }, SQLITEDB.Base) : info);

        }
        /// <summary>
        /// Creates tProductStatisticsSettings with the group and threshold columns only.
        /// updateTo112 adds the two factor columns, so after both steps the table matches create10
        /// in CreateBaseDB.
        /// </summary>
        private static Transact<string> updateTo111()
        {
            string create1 = @"
                CREATE TABLE 'tProductStatisticsSettings' (

                    'kProductStatisticsSettings'    INTEGER NOT NULL UNIQUE,

                    'kConnectionType'   INTEGER NOT NULL,
	                'kConnection'   INTEGER NOT NULL,
	                'cVarGroup1'    TEXT,
	                'cVarGroup2'    TEXT,
	                'cVarGroup3'    TEXT,
	                'fRevClassThreshold1'   NUMERIC NOT NULL DEFAULT 75,
	                'fRevClassThreshold2'   NUMERIC NOT NULL DEFAULT 90,
	                'fSoldClassThreshold1'  NUMERIC NOT NULL DEFAULT 75,
	                'fSoldClassThreshold2'  NUMERIC NOT NULL DEFAULT 90,
	                PRIMARY KEY('kProductStatisticsSettings' AUTOINCREMENT)
                ); ";

            string update1 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.1.1'
                WHERE 
                    kVersion = 1";

            Info info = Execute(create1, new { }, SQLITEDB.Base);

            // tVersion is rewritten to 1.1.1 only when the CREATE succeeded.
            return new Transact<string>("1.1.1", info.Successfull ? Execute(update1, new { }, SQLITEDB.Base) : info);

        }
        /// <summary>
        /// The new factor columns get the same defaults as in CreateBaseDB (0.5 and 2), so upgraded
        /// and fresh databases start out alike.
        /// </summary>
        private static Transact<string> updateTo112()
        {
            // NOT NULL with a DEFAULT lets SQLite add these columns to a table that already has
            // rows, and those rows then read 0.5 and 2.
            string update1 = @"
                BEGIN TRANSACTION;
                    ALTER TABLE tProductStatisticsSettings ADD fFallbackFactor NUMERIC NOT NULL DEFAULT 0.5;
                    ALTER TABLE tProductStatisticsSettings ADD fPlausibilityFactor NUMERIC NOT NULL DEFAULT 2;
                COMMIT";

            string update2 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.1.2'
                WHERE 
                    kVersion = 1";

            Info info = Execute(update1, new { }, SQLITEDB.Base);
            return new Transact<string>("1.1.2", info.Successfull ? Execute(update2, new { }, SQLITEDB.Base) : info);

        }
        /// <summary>
        /// Creates tCustomerStatisticsSettings with the same text as create11 in CreateBaseDB, then
        /// records 1.1.3 once the CREATE has succeeded.
        /// </summary>
        private static Transact<string> updateTo113()
        {
            string create1 = @"
                CREATE TABLE 'tCustomerStatisticsSettings' (

                    'kCustomerStatisticsSettings'    INTEGER NOT NULL UNIQUE,

                    'kConnectionType'   INTEGER NOT NULL,
	                'kConnection'   INTEGER NOT NULL,
	                'fRevClassThreshold1'   NUMERIC NOT NULL DEFAULT 75,
	                'fRevClassThreshold2'   NUMERIC NOT NULL DEFAULT 90,
	                'fSoldClassThreshold1'  NUMERIC NOT NULL DEFAULT 75,
	                'fSoldClassThreshold2'  NUMERIC NOT NULL DEFAULT 90,
	                PRIMARY KEY('kCustomerStatisticsSettings' AUTOINCREMENT)
                ); ";

            string update1 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.1.3'
                WHERE 
                    kVersion = 1";

            Info info = Execute(create1, new { }, SQLITEDB.Base);

            return new Transact<string>("1.1.3", info.Successfull ? Execute(update1, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// Adds nMaxTimeout to tSQLConnections. Through the DEFAULT, every existing connection
        /// reads 60, the same value a fresh database starts with.
        /// </summary>
        private static Transact<string> updateTo114()
        {
            string update1 = @"
                BEGIN TRANSACTION;
                    ALTER TABLE tSQLConnections ADD nMaxTimeout INTEGER NOT NULL DEFAULT 60;
                COMMIT";

            string update2 = @"
                UPDATE tVersion
                SET
                    cVersion = '1.1.4'
                WHERE 
                    kVersion = 1";

            Info info = Execute(update1, new { }, SQLITEDB.Base);
            return new Transact<string>("1.1.4", info.Successfull ? Execute(update2, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// This step only bumps the recorded version. The schema is unchanged between 1.1.4 and
        /// 1.2.0.
        /// </summary>
        private static Transact<string> updateTo120()
        {
            string update = @"
                UPDATE tVersion
                SET
                    cVersion = '1.2.0'
                WHERE 
                    kVersion = 1";

            // The Info of this single UPDATE decides whether UpdateLocalDB continues from 1.2.0.
            return new Transact<string>("1.2.0", Execute(update, new { }, SQLITEDB.Base));
        }
        /// <summary>
        /// tAmeiseSettings is created before tAmeiseTemplates, which holds a foreign key to it.
        /// </summary>
        private static Transact<string> updateTo121()
        {
            string create1 = @"
                CREATE TABLE 'tAmeiseSettings' (
                    'kAmeiseSetting'    INTEGER NOT NULL UNIQUE,
                    'cName' TEXT NOT NULL,
                    'cAmeisePath'   TEXT NOT NULL,
                    'cLogPath'  TEXT NOT NULL,
                    PRIMARY KEY('kAmeiseSetting' AUTOINCREMENT)
                );
            ";
            string create2 = @"
                CREATE TABLE 'tAmeiseTemplates' (
                    'kAmeiseTemplate'   INTEGER NOT NULL UNIQUE,
                    'cTarget'   TEXT NOT NULL,
                    'cType' TEXT NOT NULL,
                    'kAmeiseSetting' INTEGER NOT NULL,
                    'nTemplateId' INTEGER NOT NULL,
                    'cTemplateName' TEXT NOT NULL,
                    'nIsDemo' INTEGER DEFAULT 0,
                    'nIsSilent' INTEGER DEFAULT 1,
                    'nWriteLog' INTEGER DEFAULT 0,
                    'nLogErrors'    INTEGER DEFAULT 0,
                    'nLogWarnings'  INTEGER DEFAULT 0,
                    'nLogImport'  INTEGER DEFAULT 0,
                    'nLogUpdates'   INTEGER DEFAULT 0,
                    'nLogOthers'    INTEGER DEFAULT 0,
                    'nWriteErrorsCSV'   INTEGER DEFAULT 0,
                    'nWriteWarningsCSV' INTEGER DEFAULT 0,
                    'nExecuteWorkflows' INTEGER DEFAULT 1,
                    'cPrefix'   TEXT,
                    'cExportPath'   TEXT,
                    PRIMARY KEY('kAmeiseTemplate' AUTOINCREMENT),
                    FOREIGN KEY('kAmeiseSetting') REFERENCES 'tAmeiseSettings'('kAmeiseSetting')
                );
            ";

            string update = @"
                UPDATE tVersion
                SET
                    cVersion = '1.2.1'
                WHERE 
                    kVersion = 1";

            Info info = Execute(create1, new { }, SQLITEDB.Base);
            if (info.Successfull) info = Execute(create2, new { }, SQLITEDB.Base);

            // The version moves to 1.2.1 only when both tables were created.
            return new Transact<string>("1.2.1", info.Successfull ? Execute(update, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// The new licence table must exist before LicenseHelper.UpdateToTORMELINLicense runs, and the
        /// version is bumped only after that call.
        /// </summary>
        private static Transact<string> updateTo130()
        {
            // The definition matches create8 in CreateBaseDB.
            string create8 = @"
                CREATE TABLE 'tTORMELINLicenses' (
                    'kTORMELINLicense' INTEGER NOT NULL UNIQUE
                    ,'cLicenseKey' TEXT NOT NULL
                    ,'cProductId' TEXT NOT NULL
                    ,'cDomain' TEXT NOT NULL
                    ,'cType' TEXT NOT NULL
                    ,'cVariant' TEXT NOT NULL
                    ,'cVersion' TEXT NOT NULL
                    ,'bEnabled' INT NOT NULL DEFAULT 1
                    ,'bForceCheckup' INT NOT NULL DEFAULT 0
                    ,'dCreationDate' TEXT NOT NULL
                    ,'dModifiedDate' TEXT NOT NULL
                    ,'dValidDate' TEXT NOT NULL
                    ,'dLastCheckDate' TEXT NOT NULL
                    ,'cHash' TEXT NOT NULL
                    ,PRIMARY KEY('kTORMELINLicense' AUTOINCREMENT)
                ); ";

            string update = @"
                UPDATE tVersion
                SET
                    cVersion = '1.3.0'
                WHERE 
                    kVersion = 1";

            Info info = Execute(create8, new { }, SQLITEDB.Base);

            LicenseHelper.UpdateToTORMELINLicense();

            // Databases built by CreateBaseDB start at 1.3.0, so they never run this step or the
            // licence call above.
            return new Transact<string>("1.3.0", info.Successfull ? Execute(update, new { }, SQLITEDB.Base) : info);
        }
        /// <summary>
        /// Removes the stored docking layouts for three views from the Persistence database. Those
        /// views then start with their default layout. Only the version number changes in Base.
        /// </summary>
        private static Transact<string> updateTo131()
        {
            string update = @"
                UPDATE tVersion
                SET
                    cVersion = '1.3.1'
                WHERE 
                    kVersion = 1";

            // DeletePersistenceSettingByLocation returns void, so the Info returned below is that
            // of the Base UPDATE.
            DeletePersistenceSettingByLocation(PERSISTENCELOCATIONS.RevenueStatisticsDocking);
            DeletePersistenceSettingByLocation(PERSISTENCELOCATIONS.ProductStatisticsDocking);
            DeletePersistenceSettingByLocation(PERSISTENCELOCATIONS.PotentialAnalysisDocking);

            return new Transact<string>("1.3.1", Execute(update, new { }, SQLITEDB.Base));

        }

        #endregion


        #region Base-Models

        #region LocalUser
        /// <summary>
        /// True as soon as tUser holds any row. This is also false when the table cannot be read.
        /// </summary>
        public static bool UserExists()
        {
            string query = @"SELECT * FROM tUser";

            return EntryExists(query, SQLITEDB.Base);
        }
        /// <summary>
        /// The first row is taken as the local user. If no row exists, Data is null.
        /// </summary>
        public static Transact<LocalUser> GetLocalUser()
        {
            // kUser is selected without an alias, so LocalUser needs a property named kUser, which
            // UpdateUser binds as @kUser. The other columns drop their c prefix to match
            // LocalUser's property names.
            string query = @"
                SELECT 
                    kUser,
                    cCompany AS Company,
                    cFirstName AS FirstName,
                    cLastName AS LastName,
                    cStreet AS Street,
                    cStreetNo AS StreetNo,
                    cZip AS Zip,
                    cCity AS City,
                    cVatId AS VatId
                FROM tUser";

            return GetSingle<LocalUser>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// Matches on kUser, so the user must have come from GetLocalUser with its key set.
        /// </summary>
        public static Info UpdateUser(LocalUser user)
        {
            string query = @"
                UPDATE tUser
                SET
                    cCompany = @Company,
                    cFirstName = @FirstName,
                    cLastName = @LastName,
                    cStreet = @Street,
                    cStreetNo = @StreetNo,
                    cZip = @Zip,
                    cCity = @City,
                    cVatId = @VatId
                WHERE
                    kUser = @kUser";

            // Dapper's affected-row count is not read. A kUser that matches no row changes
            // nothing, and Execute still returns its plain new Info().
            return Execute(query, user, SQLITEDB.Base);
        }
        /// <summary>
        /// Adds a new row without checking for an existing one. Use UserExists first to keep a
        /// single user.
        /// </summary>
        public static Info SetLocalUser(LocalUser user)
        {
            // kUser is left out, so SQLite assigns the next autoincrement key. That key is not
            // read back into user, so the object keeps whatever kUser it had.
            string query = @"
                INSERT INTO tUser
                    (
                        cCompany,
                        cFirstName,
                        cLastName,
                        cStreet,
                        cStreetNo,
                        cZip,
                        cCity,
                        cVatId
                    )
                VALUES
                    (
                        @Company,
                        @FirstName,
                        @LastName,
                        @Street,
                        @StreetNo,
                        @Zip,
                        @City,
                        @VatId
                    )";

            return Execute(query, user, SQLITEDB.Base);
        }
        #endregion

        #region LocalSyncSettings
        /// <summary>
        /// The same test as UserExists, run on tSyncSettings: true once any row exists, and false
        /// for an empty or unreadable table.
        /// </summary>
        public static bool SyncSettingsExists()
        {
            string query = @"SELECT * FROM tSyncSettings";

            return EntryExists(query, SQLITEDB.Base);
        }
        /// <summary>
        /// The first row is taken. If none exists, Data is null.
        /// </summary>
        public static Transact<LocalSyncSettings> GetLocalSyncSettings()
        {
            // kUser and kSyncSetting keep their column names, so LocalSyncSettings needs
            // properties with those names. UpdateSyncSettings matches on kSyncSetting.
            string query = @"
                SELECT 
                    kUser,
                    kSyncSetting,
                    nInterval AS Interval,
                    cEntryPath AS EntryPath
                FROM tSyncSettings";

            return GetSingle<LocalSyncSettings>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// Rewrites the row whose kSyncSetting equals the model's, including its kUser, so the key
        /// must be the one GetLocalSyncSettings read.
        /// </summary>
        public static Info UpdateSyncSettings(LocalSyncSettings settings)
        {
            string query = @"
                UPDATE tSyncSettings
                SET
                    kUser = @kUser,
                    nInterval = @Interval,
                    cEntryPath = @EntryPath
                WHERE
                    kSyncSetting = @kSyncSetting";

            return Execute(query, settings, SQLITEDB.Base);
        }
        /// <summary>
        /// Inserts without checking for an existing row. Use SyncSettingsExists first to keep a
        /// single row.
        /// </summary>
        public static Info SetLocalSyncSettings(LocalSyncSettings settings)
        {
            // kSyncSetting is assigned by SQLite. kUser is written as given and refers to
            // tUser.kUser through the foreign key.
            string query = @"
                INSERT INTO tSyncSettings
                    (
                        kUser,
                        nInterval,
                        cEntryPath
                    )
                VALUES
                    (
                        @kUser,
                        @Interval,
                        @EntryPath
                    )";

            return Execute(query, settings, SQLITEDB.Base);
        }
        #endregion

        #region License
        /// <summary>
        /// Writes to tTORMELINLicenses. The parameter names match the column names, so TORMELINLicense
        /// properties bind one to one.
        /// </summary>
        public static Info SetLicense(TORMELINLicense license)
        {
            // kTORMELINLicense is not listed, so the row gets a new autoincrement key. GetLicense
            // returns only the first row, so a caller that wants the new licence read back needs
            // the table emptied first, which DeleteLicense does.
            string query = @"
                INSERT INTO
                    tTORMELINLicenses
                    (
                        cLicenseKey
                        ,cProductId
                        ,cDomain
                        ,cVariant
                        ,cVersion
                        ,bEnabled
                        ,bForceCheckup
                        ,dCreationDate
                        ,dModifiedDate
                        ,dValidDate
                        ,dLastCheckDate
                        ,cType
                        ,cHash
                    )
                VALUES
                    (
                        @cLicenseKey
                        ,@cProductId
                        ,@cDomain
                        ,@cVariant
                        ,@cVersion
                        ,@bEnabled
                        ,@bForceCheckup
                        ,@dCreationDate
                        ,@dModifiedDate
                        ,@dValidDate
                        ,@dLastCheckDate
                        ,@cType
                        ,@cHash
                    )";

            return Execute(query, license, SQLITEDB.Base);
        }
        /// <summary>
        /// Matches on kTORMELINLicense, so the license must carry the key GetLicense read. Every
        /// other column is overwritten from the model, the creation date included.
        /// </summary>
        public static Info UpdateLicense(TORMELINLicense license)
        {
            string query = @"
                UPDATE
                    tTORMELINLicenses
                SET
                    cLicenseKey = @cLicenseKey
                    ,cProductId = @cProductId
                    ,cDomain = @cDomain
                    ,cVariant = @cVariant
                    ,cVersion = @cVersion
                    ,bEnabled = @bEnabled
                    ,bForceCheckup = @bForceCheckup
                    ,dCreationDate = @dCreationDate
                    ,dModifiedDate = @dModifiedDate
                    ,dValidDate = @dValidDate
                    ,dLastCheckDate = @dLastCheckDate
                    ,cType = @cType
                    ,cHash = @cHash
                WHERE
                    kTORMELINLicense = @kTORMELINLicense";

            return Execute(query, license, SQLITEDB.Base);
        }
        /// <summary>
        /// Reads the pre-1.3.0 tLicense table, whose columns are aliased to License property names.
        /// </summary>
        public static Transact<License> GetOldLicense()
        {
            // This SELECT names the columns that updateTo101 and updateTo102 add, so on a database
            // older than 1.0.2 it fails, and GetSingle returns an empty License.
            string query = @"
                SELECT
                    kLicense
                    ,cLicenseKey AS 'LicenseKey'
                    ,dCreationDate AS 'CreationDate'
                    ,dValidDate AS 'ValidDate'
                    ,dModifiedDate AS 'ModifiedDate'
                    ,dLastCheck AS 'LastCheck'
                    ,cHash AS 'Hash'
                    ,cVariant AS 'Variant'
                    ,cCustomerId AS 'CustomerId'
                FROM
                    tLicense";

            return GetSingle<License>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// SELECT * maps columns straight onto TORMELINLicense properties, so those properties must keep
        /// the column names.
        /// </summary>
        public static Transact<TORMELINLicense> GetLicense()
        {
            // Dapper matches column names to property names without regard to case. Any column
            // without a TORMELINLicense property of the same name is left unmapped.
            string query = @"
                SELECT
                    *
                FROM
                    tTORMELINLicenses";

            return GetSingle<TORMELINLicense>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// Removes all licence rows, not only one.
        /// </summary>
        public static void DeleteLicense()
        {
            string query = @"DELETE FROM tTORMELINLicenses";
            Execute(query, new { }, SQLITEDB.Base);
        }
        #endregion

        #region Functions
        /// <summary>
        /// If there is no row, or the stored hash does not match the stored settings, an empty
        /// ECSetting is returned instead of the stored one.
        /// </summary>
        public static Transact<ECSetting> GetFunctions()
        {
            // On a failed read GetSingle hands back a new DBFunction rather than null, so that
            // object reaches CheckHash on the next check.
            var dbFunction = GetSingle<DBFunction>("SELECT * FROM tFunctions", SQLITEDB.Functions).Data;

            // A missing row and a hash mismatch both give a new ECSetting with a plain new Info(),
            // so the Info does not tell the caller which of the two happened.
            if (dbFunction == null || !dbFunction.CheckHash())
                return new Transact<ECSetting>(new ECSetting(), new Info());

            return new Transact<ECSetting>(dbFunction.ToECSetting(), new Info());
        }
        /// <summary>
        /// Clearing the table first keeps at most one row, which GetFunctions reads as the single
        /// row. The hash is computed when the DBFunction is built from the settings.
        /// </summary>
        public static void SetFunctions(ECSetting functions)
        {
            // The table is cleared before the insert. If the insert then fails, tFunctions stays
            // empty, and GetFunctions returns a new ECSetting.
            ResetFunctions();

            string query = @"
                INSERT INTO
                    tFunctions
                    (
                        cSettings
                        ,cHash
                    )
                VALUES
                    (
                        @cSettings
                        ,@cHash
                    )";

            // The DBFunction supplies the @cSettings and @cHash values bound by the statement
            // above.
            var data = new DBFunction(functions);

            Execute(query, data, SQLITEDB.Functions);
        }
        /// <summary>
        /// Deletes every row of tFunctions. After this call GetFunctions finds no row and returns a
        /// new ECSetting.
        /// </summary>
        public static void ResetFunctions()
        {
            string query = @"DELETE FROM tFunctions";


            Execute(query, new { }, SQLITEDB.Functions);
        }
        #endregion

        #region SQLConnections
        /// <summary>
        /// cVersion holds the enum name as text. It is parsed back into the enum that matches the
        /// connection Type.
        /// </summary>
        public static Transact<List<SQLConnectionModel>> GetAllSQLConnectionModels()
        {
            // cVersion is selected under its own name so the model holds the raw text. Version is
            // mapped from the Version column first, then replaced below for the three known
            // connection types.
            string query = @"
                SELECT 
                    kSQLConnection,
                    cName AS Name,
                    cServer AS Server,
                    cDatabase AS Database,
                    cUser AS User,
                    cPass AS Pass,
                    cType AS Type,
                    cVersion,
                    Version,
                    nMaxTimeout AS MaxTimeout
                FROM tSQLConnections";

            var tran = GetAll<SQLConnectionModel>(query, SQLITEDB.Base);


            // If the query failed, Data is an empty list and nothing is parsed.
            tran.Data.ForEach(model => {
                // Only JTL, Custom and eConnect get Version replaced. Any other Type keeps the
                // value Dapper read from the Version column.
                switch (model.Type)
                {
                    // Enum.Parse without ignoreCase matches member names case-sensitively, so
                    // cVersion must hold the exact member name that AddNewSQLConnection or
                    // UpdateSQLConnection wrote.
                    case SQLCONTYPES.JTL:
                        // Enum.Parse throws on a null or unknown name. That exception is not
                        // caught here and reaches the caller.
                        model.Version =
                            (JTLVERSION)Enum.Parse(typeof(JTLVERSION), model.cVersion);
                        break;
                    case SQLCONTYPES.Custom:
                        model.Version =
                            (CUSTOMVERSION)Enum.Parse(typeof(CUSTOMVERSION), model.cVersion);
                        break;
                    case SQLCONTYPES.eConnect:
                        model.Version =
                            (ECONNECTDBVERSION)Enum.Parse(typeof(ECONNECTDBVERSION), model.cVersion);
                        break;
                    default:
                        break;
                }
            });

            // The list returned is the one from GetAll, with Version now set on every model that
            // was parsed.
            return tran;

        }
        /// <summary>
        /// kConnectionType is fixed at 1, the key of the single 'SQL' row in tConnectionTypes.
        /// </summary>
        public static Info AddNewSQLConnection(SQLConnectionModel model)
        {
            // kSQLConnection is left to autoincrement. cVersion is written as the model holds it,
            // and GetAllSQLConnectionModels later parses it as an enum member name.
            var query = @"
                INSERT INTO tSQLConnections
                    (
                        kConnectionType,
                        cName,
                        cServer,
                        cDatabase,
                        cUser,
                        cPass,
                        cType,
                        cVersion,
                        Version,
                        nMaxTimeout
                    )
                VALUES
                    (
                        1,
                        @Name,
                        @Server,
                        @Database,
                        @User,
                        @Pass,
                        @Type,
                        @cVersion,
                        @Version,
                        @MaxTimeout
                    )";

            return Execute(query, model, SQLITEDB.Base);
        }
        /// <summary>
        /// Matches on kSQLConnection, so the model must come from GetAllSQLConnectionModels.
        /// kConnectionType is left as it is.
        /// </summary>
        public static Info UpdateSQLConnection(SQLConnectionModel model)
        {
            // Every stored field except the key and kConnectionType is rewritten from the model.
            var query = @"
                Update 
                    tSQLConnections
                SET
                    
                        cName = @Name,
                        cServer = @Server,
                        cDatabase = @Database,
                        cUser = @User,
                        cPass = @Pass,
                        cType = @Type,
                        cVersion = @cVersion,
                        Version = @Version,
                        nMaxTimeout = @MaxTimeout
                    
                WHERE
                    kSQLConnection = @kSQLConnection
            ";

            return Execute(query, model, SQLITEDB.Base);
        }
        public static Info DeleteSelectedSQLConnection(SQLConnectionModel model)
        {
            // Only kSQLConnection is read from the model. Label and statistics rows that carry the
            // same kConnection are not touched, since no foreign key links them.
            var query = @"
                DELETE FROM 
                    tSQLConnections
                WHERE
                    kSQLConnection = @kSQLConnection
            ";

            return Execute(query, model, SQLITEDB.Base);
        }
        #endregion

        #region Ameise
        /// <summary>
        /// The first row is taken as the single setting. If none exists, Data is null.
        /// </summary>
        public static Transact<AmeiseSetting> GetAmeiseSetting()
        {
            // kAmeiseSetting keeps its column name, and UpdateAmeiseSetting and AddAmeiseTemplate
            // bind @kAmeiseSetting from that property.
            string query = @"
                SELECT
                    kAmeiseSetting
                    ,cName AS 'Name'
                    ,cAmeisePath AS 'AmeisePath'
                    ,cLogPath AS 'LogPath'
                FROM
                    tAmeiseSettings
            ";

            return GetSingle<AmeiseSetting>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// Each call adds a row with a new key, which is not copied back into setting.
        /// GetAmeiseSetting reads only the first row.
        /// </summary>
        public static Info AddAmeiseSetting(AmeiseSetting setting)
        {
            var query = @"
                INSERT INTO tAmeiseSettings
                    (
                        cName,
                        cAmeisePath,
                        cLogPath
                    )
                VALUES
                    (
                        @Name,
                        @AmeisePath,
                        @LogPath
                    )";

            return Execute(query, setting, SQLITEDB.Base);
        }
        /// <summary>
        /// Matches on kAmeiseSetting, so setting must carry the key it was read with. A key that
        /// matches nothing changes no row.
        /// </summary>
        public static Info UpdateAmeiseSetting(AmeiseSetting setting)
        {
            var query = @"
                Update 
                    tAmeiseSettings
                SET
                    
                        cName = @Name,
                        cAmeisePath = @AmeisePath,
                        cLogPath = @LogPath
                    
                WHERE
                    kAmeiseSetting = @kAmeiseSetting
            ";

            return Execute(query, setting, SQLITEDB.Base);
        }
        /// <summary>
        /// Returns all templates in the order SQLite yields them, since the query has no ORDER BY,
        /// and an empty list when the read fails.
        /// </summary>
        public static Transact<List<AmeiseTemplate>> GetAllAmeiseTemplates()
        {
            string query = @"
                SELECT
                    kAmeiseTemplate
                    ,cTarget AS 'Target'
                    ,cType AS 'Type'
                    ,kAmeiseSetting
                    ,nTemplateId AS 'TemplateId'
                    ,cTemplateName AS 'TemplateName'
                    ,nIsDemo As 'IsDemo'
                    ,nIsSilent AS 'IsSilent'
                    ,nWriteLog AS 'WriteLog'
                    ,nLogErrors AS 'LogErrors'
                    ,nLogWarnings AS 'LogWarnings'
                    ,nLogImport AS 'LogImport'
                    ,nLogUpdates AS 'LogUpdates'
                    ,nLogOthers AS 'LogOthers'
                    ,nWriteErrorsCSV AS 'WriteErrorsCSV'
                    ,nWriteWarningsCSV AS 'WriteWarningsCSV'
                    ,nExecuteWorkflows AS 'ExecuteWorkflows'
                    ,cPrefix AS 'Prefix'
                    ,cExportPath AS 'ExportPath'
                FROM
                    tAmeiseTemplates
            ";

            return GetAll<AmeiseTemplate>(query, SQLITEDB.Base);
        }
        /// <summary>
        /// The enum type is passed as a parameter and compared against the stored cType text, so it
        /// must be written the same way in AddAmeiseTemplate.
        /// </summary>
        public static Transact<List<AmeiseTemplate>> GetAllAmeiseTemplatesByType(AmeiseTemplateType type)
        {
            // These column aliases repeat those of GetAllAmeiseTemplates. A change to a template
            // column has to be made in all four template SELECTs and in the insert and update.
            string query = @"
                SELECT
                    kAmeiseTemplate
                    ,cTarget AS 'Target'
                    ,cType AS 'Type'
                    ,kAmeiseSetting
                    ,nTemplateId AS 'TemplateId'
                    ,cTemplateName AS 'TemplateName'
                    ,nIsDemo As 'IsDemo'
                    ,nIsSilent AS 'IsSilent'
                    ,nWriteLog AS 'WriteLog'
                    ,nLogErrors AS 'LogErrors'
                    ,nLogWarnings AS 'LogWarnings'
                    ,nLogImport AS 'LogImport'
                    ,nLogUpdates AS 'LogUpdates'
                    ,nLogOthers AS 'LogOthers'
                    ,nWriteErrorsCSV AS 'WriteErrorsCSV'
                    ,nWriteWarningsCSV AS 'WriteWarningsCSV'
                    ,nExecuteWorkflows AS 'ExecuteWorkflows'
                    ,cPrefix AS 'Prefix'
                    ,cExportPath AS 'ExportPath'
                FROM
                    tAmeiseTemplates
                WHERE
                    cType = @Type
    
                ";

            return GetAll<AmeiseTemplate>(query, SQLITEDB.Base, new { Type = type });
        }
        /// <summary>
        /// Both filters compare stored text with the bound enum values, so type and target must
        /// have been written through the same binding, by AddAmeiseTemplate or
        /// UpdateAmeiseTemplate.
        /// </summary>
        public static Transact<List<AmeiseTemplate>> GetAllAmeiseTemplatesByTypeAndTarget(AmeiseTemplateType type, AmeiseTarget target)
        {
            string query = @"
                SELECT
                    kAmeiseTemplate
                    ,cTarget AS 'Target'
                    ,cType AS 'Type'
                    ,kAmeiseSetting
                    ,nTemplateId AS 'TemplateId'
                    ,cTemplateName AS 'TemplateName'
                    ,nIsDemo As 'IsDemo'
                    ,nIsSilent AS 'IsSilent'
                    ,nWriteLog AS 'WriteLog'
                    ,nLogErrors AS 'LogErrors'
                    ,nLogWarnings AS 'LogWarnings'
                    ,nLogImport AS 'LogImport'
                    ,nLogUpdates AS 'LogUpdates'
                    ,nLogOthers AS 'LogOthers'
                    ,nWriteErrorsCSV AS 'WriteErrorsCSV'
                    ,nWriteWarningsCSV AS 'WriteWarningsCSV'
                    ,nExecuteWorkflows AS 'ExecuteWorkflows'
                    ,cPrefix AS 'Prefix'
                    ,cExportPath AS 'ExportPath'
                FROM
                    tAmeiseTemplates
                WHERE
                    cType = @Type
                    AND cTarget = @Target
    
                ";

            return GetAll<AmeiseTemplate>(query, SQLITEDB.Base, new { Type = type, Target = target });
        }
        /// <summary>
        /// Reads one template by its autoincrement key. kAmeiseTemplate is UNIQUE, so at most one
        /// row can match despite the plural name.
        /// </summary>
        public static Transact<AmeiseTemplate> GetAmeiseTemplatesById(int kAmeiseTemplate)
        {
            string query = @"
                SELECT
                    kAmeiseTemplate
                    ,cTarget AS 'Target'
                    ,cType AS 'Type'
                    ,kAmeiseSetting
                    ,nTemplateId AS 'TemplateId'
                    ,cTemplateName AS 'TemplateName'
                    ,nIsDemo As 'IsDemo'
                    ,nIsSilent AS 'IsSilent'
                    ,nWriteLog AS 'WriteLog'
                    ,nLogErrors AS 'LogErrors'
                    ,nLogWarnings AS 'LogWarnings'
                    ,nLogImport AS 'LogImport'
                    ,nLogUpdates AS 'LogUpdates'
                    ,nLogOthers AS 'LogOthers'
                    ,nWriteErrorsCSV AS 'WriteErrorsCSV'
                    ,nWriteWarningsCSV AS 'WriteWarningsCSV'
                    ,nExecuteWorkflows AS 'ExecuteWorkflows'
                    ,cPrefix AS 'Prefix'
                    ,cExportPath AS 'ExportPath'
                FROM
                    tAmeiseTemplates
                WHERE
                    kAmeiseTemplate = @kAmeiseTemplate
    
                ";

            // If no template has this key, Data is null.
            return GetSingle<AmeiseTemplate>(query, SQLITEDB.Base, new { kAmeiseTemplate  });
        }

        /// <summary>
        /// Only kAmeiseTemplate is read from the template. The tAmeiseSettings row it points to
        /// stays in place.
        /// </summary>
        public static Info DeleteSelectedAmeiseTemplate(AmeiseTemplate template)
        {
            var query = @"
                DELETE FROM 
                    tAmeiseTemplates
                WHERE
                    kAmeiseTemplate = @kAmeiseTemplate
            ";

            return Execute(query, template, SQLITEDB.Base);
        }
        /// <summary>
        /// kAmeiseSetting must name an existing tAmeiseSettings row under the foreign key.
        /// </summary>
        public static Info AddAmeiseTemplate(AmeiseTemplate template)
        {
            // kAmeiseTemplate is assigned by SQLite. Every other column, the flags and the
            // optional paths included, comes from the template, so the table defaults do not apply
            // here.
            string query = @"
                INSERT INTO tAmeiseTemplates
                    (
                        cTarget 
                        ,cType 
                        ,kAmeiseSetting
                        ,nTemplateId
                        ,cTemplateName
                        ,nIsDemo 
                        ,nIsSilent 
                        ,nWriteLog 
                        ,nLogErrors 
                        ,nLogWarnings
                        ,nLogImport
                        ,nLogUpdates 
                        ,nLogOthers 
                        ,nWriteErrorsCSV 
                        ,nWriteWarningsCSV 
                        ,nExecuteWorkflows 
                        ,cPrefix 
                        ,cExportPath 
                    )
                VALUES
                    (
                        @Target 
                        ,@Type 
                        ,@kAmeiseSetting
                        ,@TemplateId
                        ,@TemplateName
                        ,@IsDemo 
                        ,@IsSilent 
                        ,@WriteLog 
                        ,@LogErrors 
                        ,@LogWarnings 
                        ,@LogImport
                        ,@LogUpdates 
                        ,@LogOthers 
                        ,@WriteErrorsCSV 
                        ,@WriteWarningsCSV 
                        ,@ExecuteWorkflows 
                        ,@Prefix 
                        ,@ExportPath 
                    )";

            return Execute(query, template, SQLITEDB.Base);
        }
        /// <summary>
        /// Rewrites every column of the row matched by kAmeiseTemplate, including the setting it
        /// points at, which must still name an existing tAmeiseSettings row.
        /// </summary>
        public static Info UpdateAmeiseTemplate(AmeiseTemplate template)
        {
            var query = @"
                Update 
                    tAmeiseTemplates
                SET
                    
                    cTarget = @Target
                    ,cType = @Type
                    ,kAmeiseSetting = @kAmeiseSetting
                    ,nTemplateId = @TemplateId
                    ,cTemplateName = @TemplateName
                    ,nIsDemo = @IsDemo
                    ,nIsSilent = @IsSilent
                    ,nWriteLog = @WriteLog
                    ,nLogErrors = @LogErrors
                    ,nLogWarnings = @LogWarnings
                    ,nLogImport = @LogImport
                    ,nLogUpdates = @LogUpdates
                    ,nLogOthers = @LogOthers
                    ,nWriteErrorsCSV = @WriteErrorsCSV
                    ,nWriteWarningsCSV = @WriteWarningsCSV
                    ,nExecuteWorkflows = @ExecuteWorkflows
                    ,cPrefix = @Prefix
                    ,cExportPath = @ExportPath
                    
                WHERE
                    kAmeiseTemplate = @kAmeiseTemplate
            ";

            return Execute(query, template, SQLITEDB.Base);
        }
        #endregion

        #region Persistence
        /// <summary>
        /// The new key is not read back, so setting.Key keeps its old value. Reading by location
        /// returns the stored row together with its key.
        /// </summary>
        public static Info AddNewPersistenceSetting(PersistenceSetting setting)
        {
            string query = @"
                INSERT INTO tPersistenceSettings
                    (
                        cLocation,
                        cName,
                        bSettingsStream
                    )
                VALUES
                    (
                        @Location,
                        @Name,
                        @SettingsStream
                    )";

            return Execute(query, setting, SQLITEDB.Persistence);
        }
        /// <summary>
        /// Matches on Key, which both location reads fill from kPersistenceSetting. Because
        /// cLocation is rewritten too, a row can be moved to another location.
        /// </summary>
        public static Info UpdatePersistenceSetting(PersistenceSetting setting)
        {
            string query = @"
                UPDATE tPersistenceSettings
                SET
                    cLocation = @Location,
                    cName = @Name,
                    bSettingsStream = @SettingsStream
                WHERE
                    kPersistenceSetting = @Key
                    ";

            return Execute(query, setting, SQLITEDB.Persistence);
        }
        /// <summary>
        /// A key that matches no row deletes nothing and still returns a success Info.
        /// </summary>
        public static Info DeletePersistenceSetting(int key)
        {
            // Removes only the row with this key. Other rows under the same location stay.
            string query = @"
                DELETE FROM tPersistenceSettings
                WHERE
                    kPersistenceSetting = @Key
                ";

            return Execute(query, new { Key = key }, SQLITEDB.Persistence);
        }
        /// <summary>
        /// Returns every row stored under location in the order SQLite yields them, and an empty
        /// list when the read fails.
        /// </summary>
        public static Transact<List<PersistenceSetting>> GetPersistenceSettingsByLocation(PERSISTENCELOCATIONS location)
        {
            string query = @"
                SELECT
                    kPersistenceSetting AS 'Key',
                    cLocation AS 'Location',
                    cName AS 'Name',
                    bSettingsStream AS 'SettingsStream'
                FROM
                    tPersistenceSettings
                WHERE
                    cLocation = @Location
            ";

            return GetAll<PersistenceSetting>(query, SQLITEDB.Persistence, new { Location = location });
        }
        /// <summary>
        /// The first match is taken when a location holds several rows. If there are none, Data is
        /// null.
        /// </summary>
        public static Transact<PersistenceSetting> GetSinglePersistenceSettingByLocation(PERSISTENCELOCATIONS location)
        {
            string query = @"
                SELECT
                    kPersistenceSetting AS 'Key',
                    cLocation AS 'Location',
                    cName AS 'Name',
                    bSettingsStream AS 'SettingsStream'
                FROM
                    tPersistenceSettings
                WHERE
                    cLocation = @Location
            ";

            return GetSingle<PersistenceSetting>(query, SQLITEDB.Persistence, new { Location = location });
        }
        /// <summary>
        /// Deletes every saved layout stored under the given location. Rows with Key 0 are skipped,
        /// since 0 is never an autoincrement key.
        /// </summary>
        public static void DeletePersistenceSettingByLocation(PERSISTENCELOCATIONS location)
        {
            // A failed read gives an empty list, so the method then returns without deleting.
            var settings = new ObservableCollection<PersistenceSetting>(GetPersistenceSettingsByLocation(location).Data);

            if (settings.Count <= 0)
                return;

            // Each row is removed by its own DeletePersistenceSetting call on its own connection,
            // one statement per row.
            foreach (var setting in settings)
            {
                if (setting.Key == 0)
                    continue;

                DeletePersistenceSetting(setting.Key);
            }
        }
        #endregion

        #endregion

        #region Label-Models
        /// <summary>
        /// Returns the label for a connection. If none is stored, Data is null.
        /// </summary>
        public static Transact<TopsellerLabel> GetTopSellerLabelByConnection(CONNECTIONTYPES type, int kConnection)
        {
            // The WHERE clause is assembled in three pieces. Only kConnection is bound as a
            // parameter, while the connection type is written into the SQL text.
            var query = new StringBuilder();
            query.Append(@"
                SELECT
                    kTopsellerLabel AS 'LabelKey'
                    ,kConnectionType
                    ,kConnection
                    ,cLabelName AS 'LabelName'
                    ,fTargetScore AS 'TargetScore'
                    ,fMaxScore AS 'MaxScore'
                    ,nReviewPeriod AS 'ReviewPeriod'
                    ,fInitVolumeSum AS 'InitVolumeSum'
                    ,fInitRevenueSum AS 'InitRevenueSum'
                    ,nInitProductCount AS 'InitProductCount'
                    ,cUseRelativeThresholds AS 'cUseRelativeThresholds'

                    ,fVolumeThreshold1 AS 'VolumeThreshold1'
                    ,fVolumeThreshold2 AS 'VolumeThreshold2'
                    ,fVolumeThreshold3 AS 'VolumeThreshold3'
                    ,fVolumeThresholdScore1 AS 'VolumeThresholdScore1'
                    ,fVolumeThresholdScore2 AS 'VolumeThresholdScore2'
                    ,fVolumeThresholdScore3 AS 'VolumeThresholdScore3'

                    ,fRevenueThreshold1 AS 'RevenueThreshold1'
                    ,fRevenueThreshold2 AS 'RevenueThreshold2'
                    ,fRevenueThreshold3 AS 'RevenueThreshold3'
                    ,fRevenueThresholdScore1 AS 'RevenueThresholdScore1'
                    ,fRevenueThresholdScore2 AS 'RevenueThresholdScore2'
                    ,fRevenueThresholdScore3 AS 'RevenueThresholdScore3'

                    ,fLongRunnerThreshold AS 'LongRunnerThreshold'
                    ,nLongRunnerReviewPeriod AS 'LongRunnerReviewPeriod'
                    ,cLongRunnerLabelName AS 'LongRunnerLabelName'
                    ,cCalcLoosersToo        
                FROM
                    tTopsellerLabels
                WHERE
                    ");

            if (type == CONNECTIONTYPES.SQL)
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }
            else
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }

            query.Append(@"
                    AND kConnection = @kConnection
                    ");


            // Labels are read from the Label file, not from Base. When several rows exist for the
            // connection, the first one SQLite returns is used.
            Transact<TopsellerLabel> label = GetSingle<TopsellerLabel>(query.ToString(), SQLITEDB.Label, new { kConnection });
            // Data is null only when no row matched. A failed read gives a new TopsellerLabel
            // instead, and that object also enters this block.
            if (label.Data != null)
            {
                // The flags are stored as text in either case; LabelManager reads the bools.
                label.Data.UseRelativeThresholds = bool.Parse(label.Data.cUseRelativeThresholds);
                // bool.Parse ignores case, so 'true' from the column default and 'True' written by
                // AddTopSellerLabel both parse. Any other text throws a FormatException that is
                // not caught here.
                label.Data.CalcLoosersToo = bool.Parse(label.Data.cCalcLoosersToo);
            }
            return label;
        }
        /// <summary>
        /// The bool properties are copied into their text columns before binding, which overwrites
        /// the label's cUseRelativeThresholds and cCalcLoosersToo.
        /// </summary>
        public static Info AddTopSellerLabel(TopsellerLabel label)
        {
            // The caller's label is changed in place. For example, UseRelativeThresholds false
            // leaves cUseRelativeThresholds as 'False', and that text is what
            // @cUseRelativeThresholds binds.
            label.cUseRelativeThresholds = label.UseRelativeThresholds.ToString();
            label.cCalcLoosersToo = label.CalcLoosersToo.ToString();

            // kTopsellerLabel is assigned by SQLite and every other column is bound, so the
            // defaults in CreateLabelDB do not apply to rows added here. The new key is not read
            // back into LabelKey.
            string query = @"
                INSERT INTO tTopsellerLabels
                    (
                        kConnectionType
                        ,kConnection
                        ,cLabelName 
                        ,fTargetScore
                        ,fMaxScore 
                        ,nReviewPeriod 
                        ,fInitVolumeSum 
                        ,fInitRevenueSum 
                        ,nInitProductCount 
                        ,cUseRelativeThresholds 

                        ,fVolumeThreshold1 
                        ,fVolumeThreshold2
                        ,fVolumeThreshold3
                        ,fVolumeThresholdScore1
                        ,fVolumeThresholdScore2 
                        ,fVolumeThresholdScore3 

                        ,fRevenueThreshold1 
                        ,fRevenueThreshold2 
                        ,fRevenueThreshold3 
                        ,fRevenueThresholdScore1 
                        ,fRevenueThresholdScore2 
                        ,fRevenueThresholdScore3 

                        ,fLongRunnerThreshold 
                        ,nLongRunnerReviewPeriod 
                        ,cLongRunnerLabelName 
                        ,cCalcLoosersToo 
                    )
                VALUES
                    (
                        @kConnectionType
                        ,@kConnection
                        ,@LabelName
                        ,@TargetScore
                        ,@MaxScore
                        ,@ReviewPeriod
                        ,@InitVolumeSum
                        ,@InitRevenueSum
                        ,@InitProductCount
                        ,@cUseRelativeThresholds

                        ,@VolumeThreshold1
                        ,@VolumeThreshold2
                        ,@VolumeThreshold3
                        ,@VolumeThresholdScore1
                        ,@VolumeThresholdScore2
                        ,@VolumeThresholdScore3

                        ,@RevenueThreshold1
                        ,@RevenueThreshold2
                        ,@RevenueThreshold3
                        ,@RevenueThresholdScore1
                        ,@RevenueThresholdScore2
                        ,@RevenueThresholdScore3

                        ,@LongRunnerThreshold 
                        ,@LongRunnerReviewPeriod 
                        ,@LongRunnerLabelName 
                        ,@cCalcLoosersToo 
                    )";

            return Execute(query, label, SQLITEDB.Label);
        }
        /// <summary>
        /// The bool text columns are refreshed as in AddTopSellerLabel. The row is matched on
        /// LabelKey.
        /// </summary>
        public static Info UpdateTopSellerLabel(TopsellerLabel label)
        {

            label.cUseRelativeThresholds = label.UseRelativeThresholds.ToString();
            label.cCalcLoosersToo = label.CalcLoosersToo.ToString();

            // Matches on LabelKey and rewrites every column, kConnectionType and kConnection
            // included, so an update can move a label to another connection.
            string query = @"
                UPDATE tTopsellerLabels
                SET
                    
                    kConnectionType = @kConnectionType
                    ,kConnection = @kConnection
                    ,cLabelName = @LabelName
                    ,fTargetScore = @TargetScore
                    ,fMaxScore = @MaxScore
                    ,nReviewPeriod = @ReviewPeriod
                    ,fInitVolumeSum = @InitVolumeSum
                    ,fInitRevenueSum = @InitRevenueSum
                    ,nInitProductCount = @InitProductCount
                    ,cUseRelativeThresholds = @cUseRelativeThresholds

                    ,fVolumeThreshold1 = @VolumeThreshold1
                    ,fVolumeThreshold2 = @VolumeThreshold2
                    ,fVolumeThreshold3 = @VolumeThreshold3
                    ,fVolumeThresholdScore1 = @VolumeThresholdScore1
                    ,fVolumeThresholdScore2 = @VolumeThresholdScore2
                    ,fVolumeThresholdScore3 = @VolumeThresholdScore3

                    ,fRevenueThreshold1 = @RevenueThreshold1
                    ,fRevenueThreshold2 = @RevenueThreshold2
                    ,fRevenueThreshold3 = @RevenueThreshold3
                    ,fRevenueThresholdScore1 = @RevenueThresholdScore1
                    ,fRevenueThresholdScore2 = @RevenueThresholdScore2
                    ,fRevenueThresholdScore3 = @RevenueThresholdScore3

                    ,fLongRunnerThreshold = @LongRunnerThreshold
                    ,nLongRunnerReviewPeriod = @LongRunnerReviewPeriod
                    ,cLongRunnerLabelName = @LongRunnerLabelName
                    ,cCalcLoosersToo = @cCalcLoosersToo
                    
                WHERE
                    kTopsellerLabel = @LabelKey";

            return Execute(query, label, SQLITEDB.Label);
        }
        #endregion

        #region Product-Statistics
        /// <summary>
        /// The first row for the connection is taken. If none exists, Data is null.
        /// </summary>
        public static Transact<ProductStatisticsSettings> GetProductStatisticsSettings(CONNECTIONTYPES type, int kConnection)
        {
            var query = new StringBuilder();
            query.Append(@"
                SELECT
                    kProductStatisticsSettings AS 'Key'
                    ,kConnectionType
                    ,kConnection
                    ,cVarGroup1 AS 'VarGroup1'
                    ,cVarGroup2 AS 'VarGroup2'
                    ,cVarGroup3 AS 'VarGroup3'
                    ,fRevClassThreshold1 AS 'RevClassThreshold1'
                    ,fRevClassThreshold2 AS 'RevClassThreshold2'
                    ,fSoldClassThreshold1 AS 'SoldClassThreshold1'
                    ,fSoldClassThreshold2 AS 'SoldClassThreshold2'  
                    ,fFallbackFactor AS 'FallbackFactor'
                    ,fPlausibilityFactor AS 'PlausibilityFactor'
                        
                FROM
                    tProductStatisticsSettings
                WHERE
                    ");

            if (type == CONNECTIONTYPES.SQL)
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }
            else
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }

            query.Append(@"
                    AND kConnection = @kConnection
                    ");


            // Unlike labels, statistics settings are read from the Base file.
            return GetSingle<ProductStatisticsSettings>(query.ToString(), SQLITEDB.Base, new { kConnection });
        }
        /// <summary>
        /// kProductStatisticsSettings is assigned by SQLite and not copied back into Settings.Key.
        /// Reading the row again through GetProductStatisticsSettings returns the key that
        /// UpdateProductStatisticsSettings matches on.
        /// </summary>
        public static Info AddProductStatisticsSettings(ProductStatisticsSettings Settings)
        {
            // The thresholds and factors come from Settings, not from the table defaults of 75,
            // 90, 0.5 and 2.
            string query = @"
                INSERT INTO tProductStatisticsSettings
                    (
                        kConnectionType
                        ,kConnection
                        ,cVarGroup1 
                        ,cVarGroup2
                        ,cVarGroup3 
                        ,fRevClassThreshold1
                        ,fRevClassThreshold2
                        ,fSoldClassThreshold1
                        ,fSoldClassThreshold2 
                        ,fFallbackFactor
                        ,fPlausibilityFactor
                    )
                VALUES
                    (
                        @kConnectionType
                        ,@kConnection
                        ,@VarGroup1 
                        ,@VarGroup2
                        ,@VarGroup3 
                        ,@RevClassThreshold1 
                        ,@RevClassThreshold2 
                        ,@SoldClassThreshold1
                        ,@SoldClassThreshold2 
                        ,@FallbackFactor
                        ,@PlausibilityFactor
                    )

            ";

            return Execute(query, Settings, SQLITEDB.Base);
        }
        /// <summary>
        /// The connection columns are not changed. Only the group names, thresholds and factors of
        /// the row with Key are rewritten.
        /// </summary>
        public static Info UpdateProductStatisticsSettings(ProductStatisticsSettings Settings)
        {
            string query = @"
                UPDATE tProductStatisticsSettings
                SET
                    

                        cVarGroup1 = @VarGroup1
                        ,cVarGroup2 = @VarGroup2
                        ,cVarGroup3 = @VarGroup3
                        ,fRevClassThreshold1 = @RevClassThreshold1
                        ,fRevClassThreshold2 = @RevClassThreshold2
                        ,fSoldClassThreshold1 = @SoldClassThreshold1
                        ,fSoldClassThreshold2 = @SoldClassThreshold2    
                        ,fFallbackFactor = @FallbackFactor
                        ,fPlausibilityFactor = @PlausibilityFactor
                    
                    WHERE
                        kProductStatisticsSettings = @Key
            ";

            return Execute(query, Settings, SQLITEDB.Base);
        }
        #endregion

        #region Customer-Statistics
        /// <summary>
        /// The first row for the connection is taken. If none exists, Data is null.
        /// </summary>
        public static Transact<CustomerStatisticsSettings> GetCustomerStatisticsSettings(CONNECTIONTYPES type, int kConnection)
        {
            var query = new StringBuilder();
            query.Append(@"
                SELECT
                    kCustomerStatisticsSettings AS 'Key'
                    ,kConnectionType
                    ,kConnection
                    
                    ,fRevClassThreshold1 AS 'RevClassThreshold1'
                    ,fRevClassThreshold2 AS 'RevClassThreshold2'
                    ,fSoldClassThreshold1 AS 'SoldClassThreshold1'
                    ,fSoldClassThreshold2 AS 'SoldClassThreshold2'  
                        
                FROM
                    tCustomerStatisticsSettings
                WHERE
                    ");

            if (type == CONNECTIONTYPES.SQL)
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }
            else
            {
                query.Append(@"
                    kConnectionType = 1
                    ");
            }

            query.Append(@"
                    AND kConnection = @kConnection
                    ");


            // As with product settings, the first matching row is returned from Base, and Data is
            // null when there is none.
            return GetSingle<CustomerStatisticsSettings>(query.ToString(), SQLITEDB.Base, new { kConnection });
        }
        /// <summary>
        /// The new key is not read back into Settings.Key, and UpdateCustomerStatisticsSettings
        /// matches on that key, so the row has to be read again before it can be updated.
        /// </summary>
        public static Info AddCustomerStatisticsSettings(CustomerStatisticsSettings Settings)
        {
            // Every threshold comes from Settings, so the column defaults of 75 and 90 are not
            // used here.
            string query = @"
                INSERT INTO tCustomerStatisticsSettings
                    (
                        kConnectionType
                        ,kConnection
                        ,fRevClassThreshold1
                        ,fRevClassThreshold2
                        ,fSoldClassThreshold1
                        ,fSoldClassThreshold2 
                    )
                VALUES
                    (
                        @kConnectionType
                        ,@kConnection
                        ,@RevClassThreshold1 
                        ,@RevClassThreshold2 
                        ,@SoldClassThreshold1
                        ,@SoldClassThreshold2 
                    )

            ";

            return Execute(query, Settings, SQLITEDB.Base);
        }
        /// <summary>
        /// Only the four thresholds of the row with Key are rewritten. The connection columns stay
        /// as they are.
        /// </summary>
        public static Info UpdateCustomerStatisticsSettings(CustomerStatisticsSettings Settings)
        {
            string query = @"
                UPDATE tCustomerStatisticsSettings
                SET
                        fRevClassThreshold1 = @RevClassThreshold1
                        ,fRevClassThreshold2 = @RevClassThreshold2
                        ,fSoldClassThreshold1 = @SoldClassThreshold1
                        ,fSoldClassThreshold2 = @SoldClassThreshold2    
                    
                    WHERE
                        kCustomerStatisticsSettings = @Key
            ";

            return Execute(query, Settings, SQLITEDB.Base);
        }
        #endregion

        #region Dapper-DB-Wrapper
        /// <summary>
        /// Reports whether the query returns at least one row. A failed query also yields false, so
        /// a missing table reads the same as an empty one.
        /// </summary>
        private static bool EntryExists(string query, SQLITEDB db)
        {

            // Each call makes a new connection, and the using block disposes it. Dapper opens a
            // closed connection for the query and closes it again afterwards.
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Query<object> buffers every returned row before FirstOrDefault looks at the
                    // first one, so a SELECT * reads the whole table just to answer yes or no.
                    if (conn.Query<object>(query).FirstOrDefault() != null)
                        return true;

                    return false;
                }
                catch (Exception ex)
                {
                    // The error goes only to the console. The caller sees nothing but false.
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return false;
                }
            }
        }
        /// <summary>
        /// Every write goes through here. Exceptions are caught and logged to the console, then
        /// returned as an Info, so nothing is thrown to the caller. Callers that ignore the
        /// returned Info will not notice a failed statement.
        /// </summary>
        private static Info Execute<T>(string query, T data, SQLITEDB db)
        {

            // Like the other wrappers, this uses a new connection per call, so each statement or
            // batch commits on its own, and two calls never share a transaction.
            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Dapper binds each @name in the query to the property of data with the same
                    // name. For DDL statements, the anonymous new { } supplies no values.
                    conn.Execute(query, data);
                    // Dapper's affected-row count is discarded, so an UPDATE or DELETE that
                    // matches no row returns this same new Info().
                    return new Info();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    // new Info(ex) carries the exception back. This is the Info whose Successfull
                    // flag the update steps test before running their next statement.
                    return new Info(ex);
                }
            }
        }
        /// <summary>
        /// Returns null data when no row matches, because FirstOrDefault yields the default for T.
        /// On an exception it returns a fresh new T() instead. Callers must therefore handle both
        /// null and an empty object.
        /// </summary>
        private static Transact<T> GetSingle<T>(string query, SQLITEDB db, object para = null) where T : new()
        {
            // When the query takes no parameters, Dapper gets an empty anonymous object instead of
            // null.
            if (para == null)
                para = new { };

            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // FirstOrDefault after a buffered Query reads every matching row and keeps the
                    // first. When T is a class and no row matches, the result is null.
                    return new Transact<T>(conn.Query<T>(query, para).FirstOrDefault(), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<T>(new T(), new Info(ex));
                }
            }
        }
        /// <summary>
        /// Returns null when the table has no row and an empty string when the query fails.
        /// GetVersion passes either one on, and UpdateLocalDB routes both to the default case of
        /// its switch.
        /// </summary>
        private static Transact<string> GetSingleString(string query, SQLITEDB db)
        {

            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // Query<string> maps the first column of each row, cVersion for GetVersion, to
                    // a string.
                    return new Transact<string>(conn.Query<string>(query).FirstOrDefault(), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    return new Transact<string>("", new Info(ex));
                }
            }
        }
        /// <summary>
        /// On failure this returns an empty list rather than null, so callers can iterate the
        /// result without a null check.
        /// </summary>
        private static Transact<List<T>> GetAll<T>(string query, SQLITEDB db, object para = null) where T : new()
        {
            if (para == null)
                para = new { };

            using (IDbConnection conn = new SQLiteConnection(Helper.GetSQLiteConnectionString(db)))
            {
                try
                {
                    // ToList copies the buffered rows into a new list, which is empty when no row
                    // matches.
                    return new Transact<List<T>>(conn.Query<T>(query, para).ToList(), new Info());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
                    // The empty list is what lets GetAllSQLConnectionModels and
                    // DeletePersistenceSettingByLocation loop over the result without first
                    // checking for null.
                    return new Transact<List<T>>(new List<T>(), new Info(ex));
                }
            }
        }
        #endregion

    }
}
