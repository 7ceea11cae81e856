/*
 * Declares shared enums and one generic interface for the core namespace. The enums cover
 * connection and database kinds, version and edition tags, SQL filter conditions, operators and
 * field types, layout persistence keys, local SQLite database names, log levels and application
 * pages. The types carry no state or logic and only name fixed choices. ChangeState and
 * CustomerHealthType pin explicit integer codes, while every other enum takes implicit codes from
 * declaration order starting at 0.
 */
using System;

namespace QualeBex.Core
{    
    public enum CONNECTIONTYPES
    {
        SQL,
        MySQL
    }

    public enum CUSTOMVERSION
    {
        vXXX
    }

    /// <summary>
    /// The codes are explicit, so the members stay 0, 1 and 2 even if they are reordered.
    /// </summary>
    public enum ChangeState : int
    {
        Same = 0,
        Activated = 1,
        Deactivated = 2
    }
    /// <summary>
    /// Explicit codes 0 to 7 keep each member's integer fixed regardless of declaration order.
    /// </summary>
    public enum CustomerHealthType : int
    {
        ORDERS = 0,
        REVLESCREDIT = 1,
        REV = 2,
        CREDITVAL = 3,
        CREDITCOUNT = 4,
        RET = 5,
        CANCELED = 6,
        QTY = 7
    }

    public enum TORMELINTypes
    {
        Demo,
        Evaluation,
        Fullversion,
        Subscription
    }

    public enum ECONNECTDBVERSION
    {
        v100
    }

    /// <summary>
    /// T is the type CreateDeepCopy returns, so an implementer can hand back a typed copy without a
    /// cast.
    /// </summary>
    public interface IPrototype<T> {
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        T CreateDeepCopy();
    }

    public enum PERSISTENCELOCATIONS
    {
        PotentialanalysisResultGridView,
        ProductStatisticsResultGridView,
        CustomerStatisticsResultGridView,
        CustomerStatisticsDocking,
        RevenueStatisticsDocking,
        ProductStatisticsDocking,
        PotentialAnalysisDocking,
        ProductLabelManagerDocking,
        CustomSQLExporterDocking
    }

    public enum ProductLabelType
    {
        Topseller,
        LongRunner
    }

    public enum SQLCONTYPES
    {
        JTL,
        eConnect,
        Custom
    }

    public enum SQLFILTERCONDITIONS
    {
        NULL,
        MANDATORY,
        OPTIONAL,
        /// <summary>
        /// The trailing comma after NESTED is legal C# and adds no member.
        /// </summary>
        NESTED,
    }

    public enum SQLFieldTypes
    {
        Date,
        Text,
        Integer,
        Double,
        Boolean
    }


    /// <summary>
    /// With implicit codes, GREATER is 0 and BETWEENDATE is 12, so inserting a member shifts every
    /// later value.
    /// </summary>
    public enum SQLOPERATORS
    {
        GREATER,
        GREATEREQUAL,
        EQUAL,
        NOTEQUAL,
        LOWER,
        LOWEREQUAL,
        LIKE,
        NOTLIKE,
        IN,
        NOTIN,
        ISNOTNULL,
        ISNULL,
        BETWEENDATE
    }

    public enum Variants
    {
        Basic,
        Plus,
        Business,
        Unlimited
    }

    public enum XENTRALVERSION
    {
        v301,
        v302,
        v404
    }

    /// <summary>
    /// The local SQLite databases; each is the file "{name}.db" under APPPATH.GetDbPath().
    /// </summary>
    public enum SQLITEDB
    {
        /// <summary>
        /// Member names become the file names, so renaming a member points at a different .db file.
        /// </summary>
        Base,
        Label,
        Persistence,
        Functions,
        Logs
    }

    public enum LogLevel
    {
        Warning,
        Error
    }

    /// <summary>
    /// Implicit codes run from Dashboard at 0 to Logs at 13.
    /// </summary>
    public enum ApplicationPage
    {
        Dashboard,
        MainSettings,
        SQLSettings,
        AmeiseSettings,
        PotentialAnalysis,
        Statistics,
        LabelStatisticsPage,
        ProductStatisticsPage,
        RevenueStatisticsPage,
        CustomerStatisticsPage,
        ProductLabelsPage,
        CustomSQLExporter,
        Functions,
        Logs
    }
}
