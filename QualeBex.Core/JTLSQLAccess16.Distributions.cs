/*
 * Builds and runs SQL Server queries that report yearly sales figures: a month-by-month orders and
 * revenue summary, and four quantity-share breakdowns by product group, company, platform and
 * shop. Each method builds its query text in a StringBuilder. It adds the tArtikel and
 * tliefartikel joins only when an active filter names one of those tables, then appends each
 * active filter's expression after the fixed WHERE conditions. The database name is written into
 * the text, while year and level are passed as parameters to GetAllByDataAsync. Every subquery
 * gets the same filters, so parts and totals are taken from the same rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Dynamic;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess16 : SQLAccess
    {
        #region Yearly Statistics
        /// <summary>
        /// Returns one row per month of the year that has at least one matching order, sorted by
        /// month. A month with no orders gets no row, because OrdersCore groups only the months it
        /// finds. The window functions therefore step from one present month to the next, not from
        /// one calendar month to the next.
        /// </summary>
        public static async Task<Transact<List<YearSalesStatistics>>> GetRevenuesAndOrdersStatisticsByYear(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {
            var sb = new StringBuilder();
            // Example for months 1, 2 and 3 with 10, 15 and 12 orders. LAG returns its default 0
            // for month 1, so OrdersCountDiff is 0, 5, -3 and OrdersCountCumulative is 10, 25, 37.
            // With revenue of 500, 600 and 480, AvgBasket is 50, 40, 40. AvgCumulativeBasket
            // divides running revenue by running orders: 500/10, 1100/25, 1580/37.
            sb.Append($@"
				SELECT
					OrdersCore.Month
					,OrdersCore.OrdersCount
					,CASE
						WHEN LAG(OrdersCore.OrdersCount,1,0) OVER (ORDER BY OrdersCore.Month) = 0 THEN 0
						ELSE OrdersCore.OrdersCount - LAG(OrdersCore.OrdersCount,1,0) OVER (ORDER BY OrdersCore.Month) 
					END AS 'OrdersCountDiff' 
					,SUM(OrdersCore.OrdersCount) OVER(ORDER BY OrdersCore.Month ROWS BETWEEN UNBOUNDED PRECEDING AND CURRENT ROW) AS 'OrdersCountCumulative'
					,RevenueCore.Revenue / OrdersCore.OrdersCount AS 'AvgBasket'
					,SUM(RevenueCore.Revenue) OVER(ORDER BY RevenueCore.Month ROWS BETWEEN UNBOUNDED PRECEDING AND CURRENT ROW) / SUM(OrdersCore.OrdersCount) OVER(ORDER BY OrdersCore.Month ROWS BETWEEN UNBOUNDED PRECEDING AND CURRENT ROW) 'AvgCumulativeBasket'
				FROM
					(
						SELECT
							MONTH(dErstellt) AS 'Month'
							,COUNT(DISTINCT tAuftrag.kAuftrag) AS 'OrdersCount'
						FROM
							{ db.Database}.Verkauf.tAuftrag ");
			// Join Optional Tables on Filter parameters
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1 || filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			// Both tArtikel and tliefartikel are reached through tAuftragPosition, so the position
			// join above is added when either kind of filter is active. string.Contains is
			// case-sensitive, so a filter column must contain exactly "tArtikel" or "tliefartikel"
			// to trigger these joins.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
						LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			// The fixed conditions come first and filter expressions are appended right after
			// them. COUNT(DISTINCT kAuftrag) keeps the order count unchanged when the optional
			// position join yields several rows per order.
			sb.Append($@"

						WHERE
							YEAR(dErstellt) = @year
							AND tAuftrag.nStorno = 0
							AND tAuftrag.nType = 1 ");

			// Filters whose Condition is NULL are skipped here, matching the checks that decide
			// the optional joins. An active filter therefore always has its table joined.
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The revenue subquery always joins tAuftragPosition, because revenue is the sum of
			// fAnzahl times fVKNetto per position. It is LEFT JOINed to OrdersCore, so an order
			// month without a RevenueCore row still appears, with NULL Revenue and NULL AvgBasket.
			sb.Append($@"

						GROUP BY MONTH(dErstellt)
					)[OrdersCore]
					LEFT JOIN
						(
							SELECT
								MONTH(tAuftrag.dErstellt) AS 'Month'
								,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto) AS 'Revenue'
							FROM
								{db.Database}.Verkauf.tAuftrag
								LEFT JOIN { db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
								LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
								LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			// Positions with kArtikel 0 are left out of revenue, while OrdersCore counts orders
			// without this condition.
			sb.Append($@"
							WHERE 
								tAuftragPosition.kArtikel != 0
								AND tAuftrag.nStorno = 0
								AND tAuftrag.nType = 1
								AND YEAR(tAuftrag.dErstellt) = @year ");

			// The same filters are repeated here so that revenue covers the same set of rows as
			// the order counts.
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The two monthly subqueries are matched on month number alone. This is sound because
			// both subqueries are limited to the same @year.
			sb.Append($@"
							GROUP BY MONTH(tAuftrag.dErstellt)
						)[RevenueCore] ON OrdersCore.Month = RevenueCore.Month
				ORDER BY OrdersCore.Month
				");

			// The anonymous object supplies the value for @year. Only the database name is written
			// into the text.
			return await GetAllByDataAsync<YearSalesStatistics, dynamic>(sb.ToString(), new { year = year }, db);
		}
		#endregion


		#region GroupDistribution
		/// <summary>
		/// Splits the year's item quantity by product group. Any group whose share is below level
		/// percent is merged into one 'Sonstige' row, and positions whose article has no group are
		/// labelled 'Ohne Warengruppe'. The query sets no row order.
		/// </summary>
		public static async Task<Transact<List<GroupedDistribution>>> GetProductGroupDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
		{
			var sb = new StringBuilder();
			// The Total CTE holds the year's total quantity under the same conditions and filters
			// as Core, so each group's percentage is measured against the filtered total. A SUM
			// with no GROUP BY gives exactly one row.
			sb.Append($@"
				WITH Total as
					( SELECT 
						SUM(tAuftragPosition.fAnzahl) AS 'Sum'
					FROM 
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			// Join Optional Tables on Filter parameters
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			// The tliefartikel join depends only on tAuftragPosition, so it can be added here
			// whether or not tArtikel is joined.
			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
						LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nStorno = 0
						AND tAuftrag.nType = 1
						AND YEAR(tAuftrag.dErstellt) = @year ");

			// Filters are applied in the Total CTE and again in Core. If a filter is applied in
			// only one place, the percentages no longer add up against TotalSum.
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The CASE takes the first WHEN that matches, so a group below @level becomes
			// 'Sonstige' even when its name is NULL. Example: total 200 with groups A 150, B 30
			// and C 20 gives 75, 15 and 10 percent. With @level 12, only C becomes 'Sonstige'.
			sb.Append($@"

				)
				SELECT
					Result.ProductGroup AS 'DistributionName'
					,SUM(Result.Qty) AS 'Qty'
					,Result.TotalSum 
					,SUM(Result.Percentage) AS 'Percentage'
				FROM
					(
						SELECT
							Case
								
								WHEN Core.Qty * 100 / Total.Sum < @level THEN 'Sonstige'
								WHEN Core.ProductGroup IS NULL THEN 'Ohne Warengruppe'
								ELSE Core.ProductGroup
							END AS 'ProductGroup'
							,Core.Qty 
							,CONVERT(INT,Total.Sum) AS 'TotalSum'
							,Core.Qty * 100 / Total.Sum AS 'Percentage'
						FROM
							(
								SELECT
									tWarengruppe.cName AS 'ProductGroup'
									,CONVERT(INT,SUM(tAuftragPosition.fAnzahl)) AS 'Qty'
			
								FROM
									{db.Database}.Verkauf.tAuftrag
									LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
									LEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel
									LEFT JOIN {db.Database}.dbo.tWarengruppe ON tArtikel.kWarengruppe = tWarengruppe.kWarengruppe");

			// In Core, tArtikel is always joined because the group comes from
			// tArtikel.kWarengruppe. Only tliefartikel stays optional here.
			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
									LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			// These conditions repeat those in Total. Changing one set without the other makes the
			// shares no longer add up against TotalSum.
			sb.Append($@"
								WHERE
									tAuftragPosition.kArtikel != 0
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// Total is joined by comma. Because it has a single row, each Core row gets the same
			// total. The outer GROUP BY then sums Qty and Percentage per label, so all groups
			// below the threshold collapse into one 'Sonstige' row.
			sb.Append($@"
								GROUP BY tWarengruppe.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.ProductGroup,Result.TotalSum
				
				");
			// level is passed as a parameter and compared with each group's percentage, so values
			// are on a 0 to 100 scale. A level of 0 merges nothing unless a group's percentage is
			// negative.
			return await GetAllByDataAsync<GroupedDistribution, dynamic>(sb.ToString(), new { year = year, level = level }, db);
		}
		/// <summary>
		/// Same query shape as the product-group breakdown, but grouped by tfirma.cName. The firm
		/// is joined through tAuftrag.kFirmaHistory, and positions without a matching firm are
		/// labelled 'Ohne Firma'.
		/// </summary>
		public static async Task<Transact<List<GroupedDistribution>>> GetCompanyDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
		{
			var sb = new StringBuilder();
			sb.Append($@"
				WITH Total as
					( SELECT 
						SUM(tAuftragPosition.fAnzahl) AS 'Sum'
					FROM 
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			// Join Optional Tables on Filter parameters
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
						LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nStorno = 0
						AND tAuftrag.nType = 1
						AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			sb.Append($@"

				)
				SELECT
					Result.Company AS 'DistributionName'
					,SUM(Result.Qty) AS 'Qty'
					,Result.TotalSum 
					,SUM(Result.Percentage) AS 'Percentage'
				FROM
					(
						SELECT
							Case
								
								WHEN Core.Qty * 100 / Total.Sum < @level THEN 'Sonstige'
								WHEN Core.Company IS NULL THEN 'Ohne Firma'
								ELSE Core.Company
							END AS 'Company'
							,Core.Qty 
							,CONVERT(INT,Total.Sum) AS 'TotalSum'
							,Core.Qty * 100 / Total.Sum AS 'Percentage'
						FROM
							(
								SELECT
									tfirma.cName AS 'Company'
									,CONVERT(INT,SUM(tAuftragPosition.fAnzahl)) AS 'Qty'
			
								FROM
									{db.Database}.Verkauf.tAuftrag
									LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
									LEFT JOIN {db.Database}.dbo.tfirma ON tAuftrag.kFirmaHistory = tfirma.kFirma");

			// The firm label needs no article data here, so tArtikel is joined in Core only when a
			// tArtikel filter is active, unlike the product-group query.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
									LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
									LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			// These conditions must stay identical to those in Total, or the percentages are taken
			// against a different row set.
			sb.Append($@"
								WHERE
									tAuftragPosition.kArtikel != 0
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The grouping is by firm name, not by key, so two firms with the same cName end up in
			// one row.
			sb.Append($@"
								GROUP BY tfirma.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Company,Result.TotalSum
				
				");
			return await GetAllByDataAsync<GroupedDistribution, dynamic>(sb.ToString(), new { year = year, level = level }, db);
		}
		/// <summary>
		/// Same query shape again, grouped by tPlattform.cName. The platform is joined by
		/// tAuftrag.kPlattform against tPlattform.nPlattform, and unmatched rows are labelled 'Ohne
		/// Plattform'.
		/// </summary>
		public static async Task<Transact<List<GroupedDistribution>>> GetPlatformDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
		{
			var sb = new StringBuilder();
			sb.Append($@"
				WITH Total as
					( SELECT 
						SUM(tAuftragPosition.fAnzahl) AS 'Sum'
					FROM 
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			// Join Optional Tables on Filter parameters
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
						LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nStorno = 0
						AND tAuftrag.nType = 1
						AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			sb.Append($@"

				)
				SELECT
					Result.Platform AS 'DistributionName'
					,SUM(Result.Qty) AS 'Qty'
					,Result.TotalSum 
					,SUM(Result.Percentage) AS 'Percentage'
				FROM
					(
						SELECT
							Case
								
								WHEN Core.Qty * 100 / Total.Sum < @level THEN 'Sonstige'
								WHEN Core.Platform IS NULL THEN 'Ohne Plattform'
								ELSE Core.Platform
							END AS 'Platform'
							,Core.Qty 
							,CONVERT(INT,Total.Sum) AS 'TotalSum'
							,Core.Qty * 100 / Total.Sum AS 'Percentage'
						FROM
							(
								SELECT
									tPlattform.cName AS 'Platform'
									,CONVERT(INT,SUM(tAuftragPosition.fAnzahl)) AS 'Qty'
			
								FROM
									{db.Database}.Verkauf.tAuftrag
									LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
									LEFT JOIN {db.Database}.dbo.tPlattform ON tAuftrag.kPlattform = tPlattform.nPlattform");

			// Core joins tArtikel only for an active tArtikel filter, as in the company query.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
									LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
									LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
								WHERE
									tAuftragPosition.kArtikel != 0
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The grouping is by platform name, so platforms that share a cName are merged into
			// one row.
			sb.Append($@"
								GROUP BY tPlattform.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Platform,Result.TotalSum
				
				");
			return await GetAllByDataAsync<GroupedDistribution, dynamic>(sb.ToString(), new { year = year, level = level }, db);
		}
		/// <summary>
		/// Same query shape again, grouped by tShop.cName through tAuftrag.kShop. Positions of
		/// orders with no matching shop are labelled 'Ohne Shop'.
		/// </summary>
		public static async Task<Transact<List<GroupedDistribution>>> GetShopDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
		{
			var sb = new StringBuilder();
			sb.Append($@"
				WITH Total as
					( SELECT 
						SUM(tAuftragPosition.fAnzahl) AS 'Sum'
					FROM 
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

			// Join Optional Tables on Filter parameters
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
						LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
						LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nStorno = 0
						AND tAuftrag.nType = 1
						AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			sb.Append($@"

				)
				SELECT
					Result.Shop AS 'DistributionName'
					,SUM(Result.Qty) AS 'Qty'
					,Result.TotalSum 
					,SUM(Result.Percentage) AS 'Percentage'
				FROM
					(
						SELECT
							Case
								
								WHEN Core.Qty * 100 / Total.Sum < @level THEN 'Sonstige'
								WHEN Core.Shop IS NULL THEN 'Ohne Shop'
								ELSE Core.Shop
							END AS 'Shop'
							,Core.Qty 
							,CONVERT(INT,Total.Sum) AS 'TotalSum'
							,Core.Qty * 100 / Total.Sum AS 'Percentage'
						FROM
							(
								SELECT
									tShop.cName AS 'Shop'
									,CONVERT(INT,SUM(tAuftragPosition.fAnzahl)) AS 'Qty'
			
								FROM
									{db.Database}.Verkauf.tAuftrag
									LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
									LEFT JOIN {db.Database}.dbo.tShop ON tAuftrag.kShop = tShop.kShop");

			// tArtikel and tliefartikel are joined only when an active filter names them, as in
			// the Total CTE above.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@" 
									LEFT JOIN { db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
				sb.Append($@"
									LEFT JOIN { db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");

			sb.Append($@"
								WHERE
									tAuftragPosition.kArtikel != 0
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND YEAR(tAuftrag.dErstellt) = @year ");

			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					sb.Append(filter.GetExpression(false));
				}
			}

			// The grouping is by shop name, so shops that share a cName are merged into one row.
			sb.Append($@"
								GROUP BY tShop.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Shop,Result.TotalSum
				
				");
			// The result holds one GroupedDistribution per label. Qty and Percentage are sums over
			// the merged groups, and TotalSum is the same on every row.
			return await GetAllByDataAsync<GroupedDistribution, dynamic>(sb.ToString(), new { year = year, level = level }, db);
		}
		#endregion
	}
}
