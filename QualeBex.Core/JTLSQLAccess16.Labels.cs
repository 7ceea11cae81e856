/*
 * Keeps two label history tables in the SQL Server database named by the connection model: one for
 * topseller labels and one for longrunner labels. For each table there is an existence check, a
 * CREATE TABLE, a bulk insert that maps model properties to columns, queries for each article's
 * newest row (all time or up to a date), and deletes (all rows or a date range). CalcLongRunners
 * reads the topseller history over a look-back window of months and returns per-article longrunner
 * figures, which AddLongrunners can then store. SQL Server rejects CREATE TABLE for a table that
 * already exists, so the matching Check method should run before each Create method. The database
 * name is bracket-quoted and spliced into the SQL text, while dates and counts are passed as
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess16 : SQLAccess
    {
        /// <summary>
        /// Puts the name in square brackets and doubles every closing bracket, so a name such as
        /// Shop]X becomes [Shop]]X] and stays one identifier in the SQL text. A null name is
        /// handled like an empty one.
        /// </summary>
        private static string QuotedDatabase(SQLConnectionModel db)
        {
            return "[" + (db.Database ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// USE switches to the target database first, so INFORMATION_SCHEMA.TABLES lists that
        /// database's tables and not those of the connection's default database. Any returned row
        /// means the table exists.
        /// </summary>
        public static async Task<bool> CheckTopsellerHistoryExists(SQLConnectionModel db)
        {

            Transact<List<object>> result = await GetAllAsync<object>(@"
				USE " + QuotedDatabase(db) + @"
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINTopsellerHistory'", db);
            if (result.Data.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the topseller history table with an identity surrogate key as the clustered
        /// primary key. Every other column is nullable, so inserts may leave any of them empty. The
        /// Info returned by ExecuteAsync is passed through unchanged.
        /// </summary>
        public static async Task<Info> CreateTopsellerHistoryDB(SQLConnectionModel db)
        {

            return await ExecuteAsync(@"
				USE " + QuotedDatabase(db) + @"
				

				SET ANSI_NULLS ON
				

				SET QUOTED_IDENTIFIER ON
				

				CREATE TABLE [dbo].[tTORMELINTopsellerHistory](
					[kTopsellerHistory] [int] IDENTITY(1,1) NOT NULL,
					[dLabelDate] [datetime] NULL,
					[fScore] [decimal](25, 13) NULL,
					[fMaxScore] [decimal](25, 13) NULL,
					[cLabel] [nvarchar](255) NULL,
					[fRevenueSum] [decimal](25, 13) NULL,
					[fRevenueShare] [decimal](25, 13) NULL,
					[fRevenueScore] [decimal](25, 13) NULL,
					[fVolumeSum] [decimal](25, 13) NULL,
					[fVolumeShare] [decimal](25, 13) NULL,
					[fVolumeScore] [decimal](25, 13) NULL,
					[fAvgPrice] [decimal](25, 13) NULL,
					[fStdPrice] [decimal](25, 13) NULL,
					[cSKU] [nvarchar](255) NULL,
					[cProductTitle] [nvarchar](max) NULL,
					[kArtikel] [int] NULL,
					[nLabeled] [tinyint] NULL,

				 CONSTRAINT [PK_tTORMELINTopsellerHistory] PRIMARY KEY CLUSTERED 
				(
					[kTopsellerHistory] ASC
				)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
				) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
				", db);
        }

        /// <summary>
        /// Keys are TopsellerLabeledProduct property names and values are column names.
        /// kTopsellerHistory has no entry, so the table's identity fills it. The target name uses
        /// db.Database as it is, without the bracket quoting of QuotedDatabase.
        /// </summary>
        public static async Task AddTopsellers(SQLConnectionModel db, List<TopsellerLabeledProduct> topseller)
        {
            Dictionary<string, string> fieldMapping = new Dictionary<string, string>();

            fieldMapping.Add("Key", "kArtikel");
            fieldMapping.Add("Labeled", "nLabeled");
            fieldMapping.Add("LabelDate", "dLabelDate");
            fieldMapping.Add("Score", "fScore");
            fieldMapping.Add("MaxScore", "fMaxScore");
            fieldMapping.Add("Label", "cLabel");
            fieldMapping.Add("RevenueSum", "fRevenueSum");
            fieldMapping.Add("RevenueShare", "fRevenueShare");
            fieldMapping.Add("RevenueScore", "fRevenueScore");
            fieldMapping.Add("VolumeSum", "fVolumeSum");
            fieldMapping.Add("VolumeShare", "fVolumeShare");
            fieldMapping.Add("VolumeScore", "fVolumeScore");
            fieldMapping.Add("AvgPrice", "fAvgPrice");
            fieldMapping.Add("StdPrice", "fStdPrice");
            fieldMapping.Add("SKU", "cSKU");
            fieldMapping.Add("ProductTitle", "cProductTitle");

            await BulkInsert<TopsellerLabeledProduct>(db.Database + ".dbo.tTORMELINTopsellerHistory", topseller, fieldMapping, db);
        }

        /// <summary>
        /// The Core subquery finds each article's newest dLabelDate, and the join back keeps only
        /// the history rows carrying that date. For example, an article with rows on day 1 and day
        /// 8 yields only its day-8 row. Two rows with the same newest date both come back. The
        /// column aliases match the property names used as keys in AddTopsellers.
        /// </summary>
        public static async Task<Transact<List<TopsellerLabeledProduct>>> GetLatestLabels(SQLConnectionModel db)
        {

            StringBuilder stmt = new StringBuilder();
            stmt.Append(@"
				SELECT
					Core.kArtikel AS 'Key'
					,Core.labelDate AS 'labelDate'
					,tTORMELINTopsellerHistory.fScore AS 'Score'
					,tTORMELINTopsellerHistory.fMaxScore AS 'MaxScore'
					,tTORMELINTopsellerHistory.cLabel AS 'Label'
					,tTORMELINTopsellerHistory.fRevenueSum AS 'RevenueSum'
					,tTORMELINTopsellerHistory.fRevenueShare AS 'RevenueShare'
					,tTORMELINTopsellerHistory.fRevenueScore AS 'RevenueScore'
					,tTORMELINTopsellerHistory.fVolumeShare AS 'VolumeShare'
					,tTORMELINTopsellerHistory.fVolumeSum AS 'VolumeSum'
					,tTORMELINTopsellerHistory.fVolumeScore AS 'VolumeScore'
					,tTORMELINTopsellerHistory.fAvgPrice AS 'AvgPrice'
					,tTORMELINTopsellerHistory.fStdPrice AS 'StdPrice'
					,tTORMELINTopsellerHistory.cProductTitle AS 'ProductTitle'
					,tTORMELINTopsellerHistory.cSKU AS 'SKU'
					,tTORMELINTopsellerHistory.nLabeled AS 'Labeled'
	
				FROM
					(
						SELECT
							kArtikel
							,MAX(dLabelDate) AS 'labelDate'
						FROM
							" + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory ON Core.kArtikel = tTORMELINTopsellerHistory.kArtikel 
						AND Core.labelDate = tTORMELINTopsellerHistory.dLabelDate");


            return await GetAllAsync<TopsellerLabeledProduct>(stmt.ToString(), db);
        }

        /// <summary>
        /// Only rows with dLabelDate at or before toDate compete for the maximum, so the result
        /// shows each article's label as it stood at toDate. Articles first labeled after toDate
        /// are absent. Because dLabelDate is a datetime, a toDate at midnight leaves out rows from
        /// later that same day.
        /// </summary>
        public static async Task<Transact<List<TopsellerLabeledProduct>>> GetLatestLabelsTilDate(SQLConnectionModel db, DateTime toDate)
        {

            StringBuilder stmt = new StringBuilder();
            stmt.Append(@"
				SELECT
					Core.kArtikel AS 'Key'
					,Core.labelDate AS 'labelDate'
					,tTORMELINTopsellerHistory.fScore AS 'Score'
					,tTORMELINTopsellerHistory.fMaxScore AS 'MaxScore'
					,tTORMELINTopsellerHistory.cLabel AS 'Label'
					,tTORMELINTopsellerHistory.fRevenueSum AS 'RevenueSum'
					,tTORMELINTopsellerHistory.fRevenueShare AS 'RevenueShare'
					,tTORMELINTopsellerHistory.fRevenueScore AS 'RevenueScore'
					,tTORMELINTopsellerHistory.fVolumeShare AS 'VolumeShare'
					,tTORMELINTopsellerHistory.fVolumeSum AS 'VolumeSum'
					,tTORMELINTopsellerHistory.fVolumeScore AS 'VolumeScore'
					,tTORMELINTopsellerHistory.fAvgPrice AS 'AvgPrice'
					,tTORMELINTopsellerHistory.fStdPrice AS 'StdPrice'
					,tTORMELINTopsellerHistory.cProductTitle AS 'ProductTitle'
					,tTORMELINTopsellerHistory.cSKU AS 'SKU'
					,tTORMELINTopsellerHistory.nLabeled AS 'Labeled'
	
				FROM
					(
						SELECT
							kArtikel
							,MAX(dLabelDate) AS 'labelDate'
						FROM
							" + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
						WHERE dLabelDate <= @toDate
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory ON Core.kArtikel = tTORMELINTopsellerHistory.kArtikel 
						AND Core.labelDate = tTORMELINTopsellerHistory.dLabelDate");


            return await GetAllByDataAsync<TopsellerLabeledProduct, dynamic>(stmt.ToString(), new
            {
                toDate = toDate
            }, db);
        }

        /// <summary>
        /// Removes every row but keeps the table. A DELETE does not reset the identity seed, so new
        /// rows keep counting up from the old highest key.
        /// </summary>
        public static async Task<Info> DeleteAllTopsellerLabels(SQLConnectionModel db)
        {
            return await ExecuteAsync(@"DELETE FROM " + QuotedDatabase(db) + ".dbo.tTORMELINTopsellerHistory", db);
        }
        /// <summary>
        /// BETWEEN includes both ends, so rows dated exactly at from or exactly at to are deleted
        /// as well.
        /// </summary>
        public static async Task<Info> DeleteAllTopsellerLabelsBetween(SQLConnectionModel db, DateTime from, DateTime to)
        {
            return await ExecuteAsync(@"
				DELETE FROM " + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
				WHERE dLabelDate BETWEEN @from AND @to", new
            {
                from = from,
                to = to
            }, db);
        }


        #region Longrunners

        public static async Task<bool> CheckLongrunnerHistoryExists(SQLConnectionModel db)
        {

            // Same existence check as for the topseller table, against tTORMELINLongrunnerHistory.
            Transact<List<object>> result = await GetAllAsync<object>(@"
				USE " + QuotedDatabase(db) + @"
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINLongrunnerHistory'", db);
            // A count above zero means INFORMATION_SCHEMA returned the table.
            if (result.Data.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same creation pattern as the topseller table. There is no TEXTIMAGE_ON clause because
        /// this table has no max-length column.
        /// </summary>
        public static async Task<Info> CreateLongrunnerHistoryDB(SQLConnectionModel db)
        {

            return await ExecuteAsync(@"
				USE " + QuotedDatabase(db) + @"
				

				SET ANSI_NULLS ON
				

				SET QUOTED_IDENTIFIER ON
				

				CREATE TABLE [dbo].[tTORMELINLongrunnerHistory](
					[kLongrunnerHistory] [int] IDENTITY(1,1) NOT NULL,
					[kArtikel] [int] NULL,
					[dLabelDate] [datetime] NULL,
					[dLastTopsellerLabelDate] [datetime] NULL,
					[nDaysLabeledAsTopseller] [int] NULL,
					[nReviewPeriod] [int] NULL,
					[fTopsellerQuote] [decimal](25, 13) NULL,
					[nLabeled] [tinyint] NULL,
					[cLabel] [nvarchar](255) NULL,

				 CONSTRAINT [PK_tTORMELINLongrunnerHistory] PRIMARY KEY CLUSTERED 
				(
					[kLongrunnerHistory] ASC
				)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
				) ON [PRIMARY]
			", db);
        }

        /// <summary>
        /// Window start S is labelDate minus months. Core unions two sets: each article's last
        /// topseller row dated before S, which gives the labeled state on entering the window, and
        /// all rows from S through labelDate plus one day. Each row is then credited with the days
        /// since the article's previous row if that previous row had nLabeled = 1. A previous date
        /// before S is clamped to S, so time before the window never counts. The outer query sums
        /// these days per article and joins the SKU and the name for language 1, shop 0 and
        /// platform 1.
        /// </summary>
        public static async Task<Transact<List<LongRunnerLabeledProduct>>> CalcLongRunners(SQLConnectionModel db, DateTime labelDate, int months)
        {

            // Worked example with window start S. Rows: S-10 labeled, S+20 unlabeled, S+50
            // labeled, S+60 unlabeled. The S-10 row has no predecessor, so it gets 0. The S+20 row
            // follows a labeled row dated before S, giving DATEDIFF(S, S+20) = 20. The S+50 row
            // follows an unlabeled row, so it gets 0. The S+60 row gets 10. The sum is 30. Days
            // after an article's last row add nothing, because each interval is credited to the
            // row that ends it.
            StringBuilder stmt = new StringBuilder();
            // ReviewPeriod counts both end days. If the start lies 91 days before labelDate, the
            // DATEDIFF to labelDate + 1 gives 92. TopsellerQuote is SUM * 100.0 / ReviewPeriod in
            // decimals, so a fraction is kept: 46 days of 92 gives 50, and 45 of 92 gives 48.91.
            stmt.Append(@"
				SELECT
					Topseller.kArtikel AS 'Key'
					,tArtikel.cArtNr AS 'SKU'
					,tArtikelBeschreibung.cName AS 'ProductTitle'
					,CONVERT(DATETIME,@labelDate) AS 'LabelDate'
					,MAX(Topseller.dLabelDate) AS 'LastTopsellerLabelDate'
					,SUM(Topseller.DaysLabeledAsTopseller) AS 'DaysLabeledAsTopseller'
					,DATEDIFF(DAY,DATEADD(MONTH,-@months,@labelDate) , DATEADD(DAY,1,@labelDate)) AS 'ReviewPeriod'
					,SUM(Topseller.DaysLabeledAsTopseller) * 100.0 / DATEDIFF(DAY,DATEADD(MONTH,-@months,@labelDate) , DATEADD(DAY,1,@labelDate)) AS 'TopsellerQuote'
				FROM
					(
						SELECT
							Core.kArtikel
							,Core.dLabelDate AS dLabelDate
							,Case
								WHEN LAG(Core.nLabeled,1) OVER (PARTITION BY Core.kArtikel ORDER BY Core.kArtikel,Core.dLabelDate) = 1 
									THEN ISNULL(( DATEDIFF( DAY, CASE WHEN LAG(Core.dLabelDate,1) OVER (PARTITION BY Core.kArtikel ORDER BY Core.kArtikel, Core.dLabelDate) < DATEADD(MONTH,-@months,@labelDate) THEN DATEADD(MONTH,-@months,@labelDate) ELSE LAG(Core.dLabelDate,1) OVER (PARTITION BY Core.kArtikel ORDER BY Core.kArtikel, Core.dLabelDate) END, Core.dLabelDate ) ),0)
								ELSE 0
							END AS 'DaysLabeledAsTopseller'
			
						FROM 
									
							(
								SELECT
									tTORMELINTopsellerHistory.kArtikel
									,lastHistory.dLabelDate 
									,tTORMELINTopsellerHistory.nLabeled
								FROM
									" + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
									LEFT JOIN
										(
											SELECT
												tTORMELINTopsellerHistory.kArtikel
												,MAX(tTORMELINTopsellerHistory.dLabelDate) AS 'dLabelDate'
											FROM
												" + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
											WHERE 
												tTORMELINTopsellerHistory.dLabelDate < DATEADD(MONTH,-@months,@labelDate)

											GROUP BY tTORMELINTopsellerHistory.kArtikel
										)[lastHistory] ON lastHistory.kArtikel = tTORMELINTopsellerHistory.kArtikel AND lastHistory.dLabelDate = tTORMELINTopsellerHistory.dLabelDate
								WHERE 
									lastHistory.dLabelDate IS NOT NULL 
								UNION ALL

								SELECT
									tTORMELINTopsellerHistory.kArtikel
									,tTORMELINTopsellerHistory.dLabelDate
									,tTORMELINTopsellerHistory.nLabeled
								FROM
									" + QuotedDatabase(db) + @".dbo.tTORMELINTopsellerHistory
								WHERE 
									tTORMELINTopsellerHistory.dLabelDate BETWEEN DATEADD(MONTH,-@months,@labelDate) AND DATEADD(DAY,1,@labelDate)
				

							)[Core] 
					)[Topseller]
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikel ON Topseller.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikelBeschreibung ON Topseller.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				GROUP BY
					Topseller.kArtikel
					,tArtikel.cArtNr
					,tArtikelBeschreibung.cName 
			");

            // labelDate and months are bound as parameters. months is negated inside DATEADD, so
            // months = 0 puts S at labelDate and gives a ReviewPeriod of 1 day. Each article with
            // at least one row in either unioned set appears once, because of the GROUP BY.
            return await GetAllByDataAsync<LongRunnerLabeledProduct, dynamic>(stmt.ToString(), new
            {
                labelDate = labelDate,
                months = months
            }, db);
        }

        /// <summary>
        /// kLongrunnerHistory is left to the identity column. SKU and ProductTitle have no mapping
        /// and are not stored. The read queries join them again from tArtikel and
        /// tArtikelBeschreibung.
        /// </summary>
        public static async Task AddLongrunners(SQLConnectionModel db, List<LongRunnerLabeledProduct> longrunners)
        {
            Dictionary<string, string> fieldMapping = new Dictionary<string, string>();

            fieldMapping.Add("Key", "kArtikel");
            fieldMapping.Add("Labeled", "nLabeled");
            fieldMapping.Add("LabelDate", "dLabelDate");
            fieldMapping.Add("LastTopsellerLabelDate", "dLastTopsellerLabelDate");
            fieldMapping.Add("Label", "cLabel");
            fieldMapping.Add("DaysLabeledAsTopseller", "nDaysLabeledAsTopseller");
            fieldMapping.Add("ReviewPeriod", "nReviewPeriod");
            fieldMapping.Add("TopsellerQuote", "fTopsellerQuote");

            await BulkInsert<LongRunnerLabeledProduct>(db.Database + ".dbo.tTORMELINLongrunnerHistory", longrunners, fieldMapping, db);
        }

        /// <summary>
        /// Clears the longrunner table completely, in the same way as DeleteAllTopsellerLabels.
        /// </summary>
        public static async Task<Info> DeleteAllLongrunnerLabels(SQLConnectionModel db)
        {
            return await ExecuteAsync(@"DELETE FROM " + QuotedDatabase(db) + ".dbo.tTORMELINLongrunnerHistory", db);
        }
        /// <summary>
        /// Both bounds are inclusive, as in the topseller version.
        /// </summary>
        public static async Task<Info> DeleteAllLongrunnerLabelsBetween(SQLConnectionModel db, DateTime from, DateTime to)
        {
            return await ExecuteAsync(@"
				DELETE FROM " + QuotedDatabase(db) + @".dbo.tTORMELINLongrunnerHistory
				WHERE dLabelDate BETWEEN @from AND @to", new
            {
                from = from,
                to = to
            }, db);
        }
        /// <summary>
        /// Same newest-row-per-article selection as GetLatestLabels, applied to the longrunner
        /// table. SKU and title are read at query time from the article tables, so they reflect
        /// current article data rather than the values at labeling time. The LEFT JOINs keep an
        /// article even when no description matches language 1, shop 0 and platform 1, and then the
        /// title is null.
        /// </summary>
        public static async Task<Transact<List<LongRunnerLabeledProduct>>> GetLatestLongrunnerLabels(SQLConnectionModel db)
        {
            StringBuilder stmt = new StringBuilder();
            stmt.Append(@"
				SELECT
					Core.kArtikel AS 'Key'
					,tArtikel.cArtNr AS 'SKU'
					,tArtikelBeschreibung.cName AS 'ProductTitle'
					,Core.labelDate AS 'labelDate'
					,tTORMELINLongrunnerHistory.dLastTopsellerLabelDate AS 'LastTopsellerLabelDate'
					,tTORMELINLongrunnerHistory.nDaysLabeledAsTopseller AS 'DaysLabeledAsTopseller'
					,tTORMELINLongrunnerHistory.cLabel AS 'Label'
					,tTORMELINLongrunnerHistory.nReviewPeriod AS 'ReviewPeriod'
					,tTORMELINLongrunnerHistory.fTopsellerQuote AS 'TopsellerQuote'
					,tTORMELINLongrunnerHistory.nLabeled AS 'Labeled'
					

	
				FROM
					(
						SELECT
							kArtikel
							,MAX(dLabelDate) AS 'labelDate'
						FROM
							" + QuotedDatabase(db) + @".dbo.tTORMELINLongrunnerHistory
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tTORMELINLongrunnerHistory ON Core.kArtikel = tTORMELINLongrunnerHistory.kArtikel 
						AND Core.labelDate = tTORMELINLongrunnerHistory.dLabelDate
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikel ON Core.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikelBeschreibung ON Core.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1");

            return await GetAllAsync<LongRunnerLabeledProduct>(stmt.ToString(), db);
        }

        /// <summary>
        /// As-of variant of GetLatestLongrunnerLabels. Only rows with dLabelDate at or before
        /// toDate count toward each article's maximum, and the article joins are the same.
        /// </summary>
        public static async Task<Transact<List<LongRunnerLabeledProduct>>> GetLatestLongrunnerLabelsTilDate(SQLConnectionModel db, DateTime toDate)
        {
            StringBuilder stmt = new StringBuilder();
            stmt.Append(@"
				SELECT
					Core.kArtikel AS 'Key'
					,tArtikel.cArtNr AS 'SKU'
					,tArtikelBeschreibung.cName AS 'ProductTitle'
					,Core.labelDate AS 'labelDate'
					,tTORMELINLongrunnerHistory.dLastTopsellerLabelDate AS 'LastTopsellerLabelDate'
					,tTORMELINLongrunnerHistory.nDaysLabeledAsTopseller AS 'DaysLabeledAsTopseller'
					,tTORMELINLongrunnerHistory.cLabel AS 'Label'
					,tTORMELINLongrunnerHistory.nReviewPeriod AS 'ReviewPeriod'
					,tTORMELINLongrunnerHistory.fTopsellerQuote AS 'TopsellerQuote'
					,tTORMELINLongrunnerHistory.nLabeled AS 'Labeled'
				FROM
					(
						SELECT
							kArtikel
							,MAX(dLabelDate) AS 'labelDate'
						FROM
							" + QuotedDatabase(db) + @".dbo.tTORMELINLongrunnerHistory
						WHERE dLabelDate <= @toDate

						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tTORMELINLongrunnerHistory ON Core.kArtikel = tTORMELINLongrunnerHistory.kArtikel 
						AND Core.labelDate = tTORMELINLongrunnerHistory.dLabelDate
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikel ON Core.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuotedDatabase(db) + @".dbo.tArtikelBeschreibung ON Core.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				");

            return await GetAllByDataAsync<LongRunnerLabeledProduct, dynamic>(stmt.ToString(), new
            {
                toDate = toDate
            }, db);
        }

        #endregion


        /// <summary>
        /// Runs the caller's statement text unchanged, with no quoting or database switch. Values
        /// belong in parameters, whose member names must match the @ names used in stmt. Rows come
        /// back typed as object.
        /// </summary>
        public static async Task<Transact<List<object>>> ExecuteCustomSQL(SQLConnectionModel db, string stmt, object parameters)
        {
            return await GetAllByDataAsync<object, object>(stmt, parameters, db);

        }


    }
}
