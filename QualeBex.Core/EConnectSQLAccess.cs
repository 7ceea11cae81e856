/*
 * Creates SQL Server storage for label history: a database plus two dbo tables, one for topseller
 * and one for longrunner labels. Each check method switches to the database named in the model and
 * looks the table up in INFORMATION_SCHEMA. Each create method switches the same way and runs
 * CREATE TABLE, which fails if the table already exists, so the matching check should run first.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using System.Data.SqlClient;
using System.Windows.Interop;
using System.Windows;

namespace QualeBex.Core
{
	public class EConnectSQLAccess : SQLAccess
	{
		/// <summary>
		/// Erstellt eine neue Datenbank.
		/// </summary>
		public static async Task<Info> CreateDatabase(SQLConnectionModel db)
		{
			// The database name is fixed here; db supplies only the connection, not the new
			// database's name.
			return await ExecuteAsync($@"CREATE DATABASE eConnectDB", db);
		}

		public static async Task<bool> CheckTopsellerHistoryExists(SQLConnectionModel db)
		{
			// USE runs in the same batch, so the lookup targets db.Database rather than the
			// connection's default database.
			var currentTables = await GetAllAsync<dynamic>($@"
				USE [{QuoteName(db.Database)}]
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINTopsellerHistory'", db);

			// Any returned row means the table exists; the schema and name filter allows at most
			// one.
			if (currentTables.Data.Count > 0)
				return true;

			return false;
		}

		public static async Task<Info> CreateTopsellerHistoryDB(SQLConnectionModel db)
		{
			// decimal(25, 13) keeps 12 digits before the point and 13 after. TEXTIMAGE_ON places
			// the nvarchar(max) product title on PRIMARY too.
			return await ExecuteAsync($@"
				USE [{QuoteName(db.Database)}]
				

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

		public static async Task<bool> CheckLongrunnerHistoryExists(SQLConnectionModel db)
		{
			var currentTables = await GetAllAsync<dynamic>($@"
				USE [{QuoteName(db.Database)}]
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINLongrunnerHistory'", db);

			if (currentTables.Data.Count > 0)
				return true;

			return false;
		}

		public static async Task<Info> CreateLongrunnerHistoryDB(SQLConnectionModel db)
		{
			// Same layout as the topseller table but without TEXTIMAGE_ON, since no column here is
			// max-length.
			return await ExecuteAsync($@"
				USE [{QuoteName(db.Database)}]
				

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

		private static string QuoteName(string name)
		{
			// Doubling closing brackets turns a]b into a]]b, so the name cannot end the bracketed
			// identifier early; null stays null.
			return name?.Replace("]", "]]");
		}
	}
}
