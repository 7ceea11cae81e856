using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
	/// <summary>
	/// Every statement here prefixes its table names with the bracket-quoted database from the
	/// connection model. So one class can serve any database the connection model names, and
	/// queries reach the tables there even if the connection's default database differs.
	/// </summary>
	public partial class JTLSQLAccess : SQLAccess
	{
		#region SQL Queries

		#region Topseller

		/// <summary>
		/// Ausführung des SQL-Statements für Erstellung der Topsellerhistory durch den SQLExec Anwendung.
		/// </summary>
		/// <returns>Task<Info></returns>
		public static async Task<Info> CreateTopsellerHistoryDB(SQLConnectionModel db)
		{

			// The USE is needed because CREATE TABLE names only [dbo].[tTORMELINTopsellerHistory]
			// with no database. The statement has no existence check, so running it a second time
			// on the same database fails because the table already exists. kTopsellerHistory is an
			// identity and is not part of the bulk insert mapping.
			string stmt = @"
				USE " + QuoteDatabaseName(db.Database) + @"
				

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
				";

			return await ExecuteAsync(stmt, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer das Einfügen erstellter Topsellerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel die alle notwendigen Verbindungsinformationen enthält</param>
		/// <param name="topseller">topseller List<TopsellerLabeledProduct> Liste der neu erstellen Topseller</param>
		/// <returns>Task</returns>
		public static async Task AddTopsellers(SQLConnectionModel db,List<TopsellerLabeledProduct> topseller)
		{
			//Die Property seines Objekts werden zwei Spaltennamen aus der Datenbank [tTORMELINTopsellerHistory] zugeordnet
			var parameters = new Dictionary<string, string>() {
				{ "Key", "kArtikel" },
				{ "Labeled", "nLabeled" },
				{ "LabelDate", "dLabelDate" },
				{ "Score", "fScore" },
				{ "MaxScore", "fMaxScore" },
				{ "Label", "cLabel" },
				{ "RevenueSum", "fRevenueSum" },
				{ "RevenueShare", "fRevenueShare" },
				{ "RevenueScore", "fRevenueScore" },
				{ "VolumeSum", "fVolumeSum" },
				{ "VolumeShare", "fVolumeShare" },
				{ "VolumeScore", "fVolumeScore" },
				{ "AvgPrice", "fAvgPrice" },
				{ "StdPrice", "fStdPrice" },
				{ "SKU", "cSKU" },
				{ "ProductTitle", "cProductTitle" }
			};

			// The dictionary maps property names of TopsellerLabeledProduct to column names.
			// Columns that are not listed, such as the identity kTopsellerHistory, are filled by
			// the server or left NULL. A property that is missing from the map is not stored.
			await BulkInsert(QuoteDatabaseName(db.Database) + ".dbo.tTORMELINTopsellerHistory", topseller, parameters, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Abruf der letzten Topsellerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Transact<List<TopsellerLabeledProduct>>></returns>
		public static async Task<Transact<List<TopsellerLabeledProduct>>> GetLatestLabels(SQLConnectionModel db)
		{
			//Das SQL-Statement wird schrittweise in einen StringBuilder geladen
			var stmt = new StringBuilder();

			/// Der Inhalt des StringBuilders:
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
							" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory ON Core.kArtikel = tTORMELINTopsellerHistory.kArtikel 
						AND Core.labelDate = tTORMELINTopsellerHistory.dLabelDate");

			// Core keeps one row per kArtikel holding its newest dLabelDate, and the join brings
			// back the full row for that date. If an article has two rows with the same newest
			// date, it appears twice in the result. If all of an article's dates are NULL, MAX is
			// NULL, the join finds nothing, and the row comes back with only Key set.
			return await GetAllAsync<TopsellerLabeledProduct>(stmt.ToString(), db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Abruf der letzten Topsellerdatensätze bis zu einem bestimmten Datum
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Transact<List<TopsellerLabeledProduct>>></returns>
		public static async Task<Transact<List<TopsellerLabeledProduct>>> GetLatestLabelsTilDate(SQLConnectionModel db,DateTime toDate)
		{
			//Das SQL-Statement wird schrittweise in einen StringBuilder geladen
			var stmt = new StringBuilder();

			/// Der Inhalt des StringBuilders:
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
							" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
						WHERE dLabelDate <= @toDate
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory ON Core.kArtikel = tTORMELINTopsellerHistory.kArtikel 
						AND Core.labelDate = tTORMELINTopsellerHistory.dLabelDate");

			// The filter uses <= with a datetime, so the time part counts. Rows dated exactly at
			// toDate are included. With a toDate at midnight, labels later that same day are left
			// out.
			return await GetAllByDataAsync<TopsellerLabeledProduct,Object>(stmt.ToString(),new { toDate }, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Löschen der Topsellerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Info>></returns>
		public static async Task<Info> DeleteAllTopsellerLabels(SQLConnectionModel db)
		{
			// This removes every row and keeps the table. The identity counter is not reset.
			return await ExecuteAsync(@"DELETE FROM " + QuoteDatabaseName(db.Database) + ".dbo.tTORMELINTopsellerHistory", db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Löschen der Topsellerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Info>></returns>
		public static async Task<Info> DeleteAllTopsellerLabelsBetween(SQLConnectionModel db,DateTime from, DateTime to)
		{
			// BETWEEN includes both ends, so rows stamped exactly at from or at to are deleted
			// too.
			var stmt = @"
				DELETE FROM " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
				WHERE dLabelDate BETWEEN @from AND @to";

			return await ExecuteAsync(stmt, new { from, to }, db);
		}

		#endregion Topseller

		#region Longrunner

		/// <summary>
		/// Überprüft die Existenz der [tTORMELINLongrunnerHistory] in der spezifizierten Datenbank. Gibt true/false zurück.
		/// </summary>
		/// <param name="db">SQLConnectionModel db (Eigenschaften: server, database, user, password) von der Datenbank, in der die Tabelle existieren soll.</param>
		/// <returns>Task<bool></returns>
		public static async Task<bool> CheckLongrunnerHistoryExists(SQLConnectionModel db)
		{
			// The USE makes INFORMATION_SCHEMA refer to the target database rather than the
			// connection's default one. Any matching row means the table exists.
			var transact = await GetAllAsync<dynamic>(@"
				USE " + QuoteDatabaseName(db.Database) + @"
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINLongrunnerHistory'", db);

			// Any row counts as found; the columns that come back are not checked.
			if (transact.Data.Count > 0)
				return true;

			return false;
		}

		/// <summary>
		/// Ausführung des SQL-Statements für Erstellung der Longrunnerhistory durch den SQLExec Anwendung.
		/// </summary>
		/// <returns>Task<Info></returns>
		public static async Task<Info> CreateLongrunnerHistoryDB(SQLConnectionModel db)
		{

			// This has the same shape as the topseller table creation. It also has no existence
			// check, so CheckLongrunnerHistoryExists is the way to avoid a second CREATE failing.
			string stmt = @"
				USE " + QuoteDatabaseName(db.Database) + @"
				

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
			";

			return await ExecuteAsync(stmt, db);
		}

		/// <summary>
		/// Sammeln der Labels aus der tTORMELINTopsellerHistory zur Berechnung der Longrunner. 
		/// Die Labels ziehen die von nicht "lastHistory" im Berechnungszeitraum einfließen jedoch noch an (falls diese vorhanden sind), da immer der Status quo der Topsellerhistory vom Topsellerberechnungszeitraums "lastHistory" vor dem Labeldate × für diese Artikel gezogen wird. 
		/// </summary>
		/// <param name="db">SQLConnectionModel db (Eigenschaften: server, database, user, password)</param>
		/// <param name="labelDate">labelDate DateTime Das Datum des Labeldatems</param>
		/// <param name="months">int Anzahl der Monate, die zur Berechnung einfließen sollen</param>
		public static async Task<Transact<List<LongRunnerLabeledProduct>>> CalcLongRunners(SQLConnectionModel db, DateTime labelDate, int months)
		{
			//Das SQL-Statement wird schrittweise in einen StringBuilder geladen
			var stmt = new StringBuilder();

			/// Der Inhalt des StringBuilders:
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
									" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
									LEFT JOIN
										(
											SELECT
												tTORMELINTopsellerHistory.kArtikel
												,MAX(tTORMELINTopsellerHistory.dLabelDate) AS 'dLabelDate'
											FROM
												" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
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
									" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINTopsellerHistory
								WHERE 
									tTORMELINTopsellerHistory.dLabelDate BETWEEN DATEADD(MONTH,-@months,@labelDate) AND DATEADD(DAY,1,@labelDate)
				

							)[Core] 
					)[Topseller]
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikel ON Topseller.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikelBeschreibung ON Topseller.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				GROUP BY
					Topseller.kArtikel
					,tArtikel.cArtNr
					,tArtikelBeschreibung.cName 
			");

			return await GetAllByDataAsync<LongRunnerLabeledProduct, Object>(stmt.ToString(),new { labelDate , months }, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer das Einfügen erstellter Longrunnerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel die alle notwendigen Verbindungsinformationen enthält</param>
		/// <param name="longrunners">longrunners List<LongRunnerLabeledProduct> Liste der neu erstellen Longrunner</param>
		/// <returns>Task</returns>
		public static async Task AddLongrunners(SQLConnectionModel db, List<LongRunnerLabeledProduct> longrunners)
		{
			//Die Property seines Objekts werden zwei Spaltennamen aus der Datenbank [tTORMELINLongrunnerHistory] zugeordnet
			var parameters = new Dictionary<string, string>() {
				{ "Key", "kArtikel" },
				{ "Labeled", "nLabeled" },
				{ "LabelDate", "dLabelDate" },
				{ "LastTopsellerLabelDate", "dLastTopsellerLabelDate" },
				{ "Label", "cLabel" },
				{ "DaysLabeledAsTopseller", "nDaysLabeledAsTopseller" },
				{ "ReviewPeriod", "nReviewPeriod" },
				{ "TopsellerQuote", "fTopsellerQuote" }
			};

			// Only these eight properties are written. The SKU and ProductTitle returned by
			// CalcLongRunners are not stored in the history table, and the reads join them back in
			// from tArtikel and tArtikelBeschreibung.
			await BulkInsert(QuoteDatabaseName(db.Database) + ".dbo.tTORMELINLongrunnerHistory", longrunners, parameters, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Löschen der Longrunnerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Info>></returns>
		public static async Task<Info> DeleteAllLongrunnerLabels(SQLConnectionModel db)
		{
			return await ExecuteAsync(@"DELETE FROM " + QuoteDatabaseName(db.Database) + ".dbo.tTORMELINLongrunnerHistory", db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Löschen der Longrunnerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Info>></returns>
		public static async Task<Info> DeleteAllLongrunnerLabelsBetween(SQLConnectionModel db, DateTime from, DateTime to)
		{
			// BETWEEN includes both ends, as it does in the topseller delete.
			var stmt = @"
				DELETE FROM " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINLongrunnerHistory
				WHERE dLabelDate BETWEEN @from AND @to";

			return await ExecuteAsync(stmt ,new { from, to }, db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Abruf der letzten Longrunnerdatensätze
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Transact<List<LongRunnerLabeledProduct>>></returns>
		public static async Task<Transact<List<LongRunnerLabeledProduct>>> GetLatestLongrunnerLabels(SQLConnectionModel db)
		{
			//Das SQL-Statement wird schrittweise in einen StringBuilder geladen
			var stmt = new StringBuilder();

			/// Der Inhalt des StringBuilders:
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
							" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINLongrunnerHistory
						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINLongrunnerHistory ON Core.kArtikel = tTORMELINLongrunnerHistory.kArtikel 
						AND Core.labelDate = tTORMELINLongrunnerHistory.dLabelDate
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikel ON Core.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikelBeschreibung ON Core.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1");

			// Same latest-row-per-article pattern as GetLatestLabels, so duplicate newest dates
			// again give duplicate rows. The LEFT JOINs to the product tables keep an article even
			// if it has no matching tArtikel or description row; SKU and ProductTitle are then
			// NULL. If the description filter matches more than one row, the article is repeated.
			return await GetAllAsync<LongRunnerLabeledProduct>(stmt.ToString(), db);
		}

		/// <summary>
		/// Ausführung des SQL-Statements fuer die swawi_dzme_functions-App fuer den Abruf der letzten Longrunnerdatensätze bis zu einem bestimmten Datum
		/// </summary>
		/// <param name="db">SQLConnectionModel db die alle notwendigen Verbindungsinformationen enthält</param>
		/// <returns>Task<Transact<List<LongRunnerLabeledProduct>>></returns>
		public static async Task<Transact<List<LongRunnerLabeledProduct>>> GetLatestLongrunnerLabelsTilDate(SQLConnectionModel db,DateTime toDate)
		{
			//Das SQL-Statement wird schrittweise in einen StringBuilder geladen
			var stmt = new StringBuilder();

			/// Der Inhalt des StringBuilders:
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
							" + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINLongrunnerHistory
						WHERE dLabelDate <= @toDate

						GROUP BY kArtikel
					)[Core]
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tTORMELINLongrunnerHistory ON Core.kArtikel = tTORMELINLongrunnerHistory.kArtikel 
						AND Core.labelDate = tTORMELINLongrunnerHistory.dLabelDate
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikel ON Core.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + QuoteDatabaseName(db.Database) + @".dbo.tArtikelBeschreibung ON Core.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				");

			// The <= comparison includes the time part of toDate, as in GetLatestLabelsTilDate.
			return await GetAllByDataAsync<LongRunnerLabeledProduct, Object>(stmt.ToString(),new { toDate }, db);
		}

		#endregion Longrunner

		#region Custom

		/// <summary>
		/// Ausführung eines SQL-Statements, dass von der Anhwendung aus übergeben wird.
		/// </summary>
		/// <returns>Task<Transact<List<object>>></returns>
		public static async Task<Transact<List<Object>>> ExecuteCustomSQL(SQLConnectionModel db,string stmt, object parameters)
		{
			// The statement text is run exactly as given, with the parameters bound to its
			// @names, and the rows are returned as untyped objects.
			return await GetAllByDataAsync<Object, object>(stmt, parameters, db);
		}

		#endregion Custom

		#endregion SQL Queries

		/// <summary>
		/// Setzt den Datenbanknamen als Bezeichner in eckige Klammern, damit er sicher in SQL-Statements eingefügt werden kann.
		/// </summary>
		/// <param name="name">Name der Datenbank</param>
		/// <returns>string</returns>
		private static string QuoteDatabaseName(string name)
		{
			// A null or empty name is returned unchanged. The callers then build references such
			// as ".dbo.tTORMELINTopsellerHistory" with no database part.
			if (string.IsNullOrEmpty(name))
				return name;

			// Closing brackets are doubled inside the brackets, so for example "a]b" becomes
			// "[a]]b]". That way the name cannot end the identifier early.
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
