/*
 * Builds and runs SQL Server reporting queries over order data for one calendar year: a
 * month-by-month series of order counts and revenue, and three breakdowns of sold quantity by
 * product group, company and platform. Each method writes T-SQL into a StringBuilder and puts the
 * database name from the connection model in front of every table. It adds joins only for the
 * tables that active filters refer to, and appends each active filter's expression to every WHERE
 * clause. It then passes the text, with year (and level) as named parameters, to
 * SQLAccess.GetAllByDataAsync. Only orders with nStorno = 0 and cType 'B' are counted, filters
 * whose Condition is NULL are ignored everywhere, and the methods share no state.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess : SQLAccess
    {


        /// <summary>
        /// Returns one row per month of the given year that has matching orders. An orders subquery
        /// (OrdersCore) and a revenue subquery (RevenueCore) are joined on the month number, and
        /// window functions then derive the month-over-month change, running totals and average
        /// basket values.
        /// </summary>
        public static async Task<Transact<List<YearSalesStatistics>>> GetRevenuesAndOrdersStatisticsByYear(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {


            var builder = new StringBuilder();

            // LAG defaults to 0, so the first row always gets OrdersCountDiff 0. Example with
            // counts 10, 14, 9 for months 1 to 3: diffs are 0, 4, -5 and OrdersCountCumulative is
            // 10, 24, 33. With revenue 1000, 1400, 900, AvgBasket is 100, 100, 100 and
            // AvgCumulativeBasket is 1000/10, 2400/24, 3300/33. LAG reads the previous row, not
            // the previous calendar month, so a missing month is skipped over.
            builder.Append(@"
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
							,COUNT(DISTINCT tBestellung.kBestellung) AS 'OrdersCount'
						FROM
							" + db.Database + @".dbo.tBestellung ");

            // The order-positions table is joined only when an active filter needs tArtikel or
            // tliefartikel, because both of those joins link through tbestellpos. Contains is
            // case-sensitive, so "tArtikel" does not match a "tliefartikel" column and the two
            // checks stay separate.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1 ||
                filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"						LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung ");
            }

            // tArtikel is joined only when an active filter's column names it. Without the join,
            // such a filter expression would refer to an unknown table.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"						LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            // tliefartikel is joined on the article key of the position, so it relies on the
            // tbestellpos join added above.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
						LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }


            // These fixed conditions come before the filter expressions. Anything appended
            // afterwards is added straight after them, with no connector inserted between.
            builder.Append(@"

						WHERE
							YEAR(dErstellt) = @year
							AND tBestellung.nStorno = 0
							AND tbestellung.cType = 'B' ");
            // Every filter whose Condition is not NULL has its expression appended in list order.
            // Filters with a NULL Condition add neither a join nor a condition.
            foreach (var filter in filters)
			{
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
                    builder.Append(filter.GetExpression(false));
                }
			}

            // RevenueCore always joins tbestellpos because revenue is quantity times net unit
            // price per position. It is LEFT JOINed from OrdersCore, so a month with orders but no
            // qualifying positions gives NULL Revenue and NULL averages.
            builder.Append(@"

						GROUP BY MONTH(dErstellt)
					)[OrdersCore]
					LEFT JOIN
						(
							SELECT
								MONTH(tBestellung.dErstellt) AS 'Month'
								,SUM(tbestellpos.nAnzahl * tbestellpos.fVKNetto) AS 'Revenue'
							FROM
								" + db.Database + @".dbo.tBestellung
								LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung ");

            // tbestellpos is already joined unconditionally in this subquery, so only the article
            // and supplier-article joins depend on the filters.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                   @"								LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
								LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            // Positions with article key 0 are left out of revenue here, while OrdersCore counts
            // the order itself regardless of its positions.
            builder.Append(@"
							WHERE 
								tbestellpos.tArtikel_kArtikel != 0
								AND tBestellung.nStorno = 0
								AND tbestellung.cType = 'B'
								AND YEAR(tBestellung.dErstellt) = @year ");

            // The same active filters are applied again, so the order counts and the revenue are
            // restricted by the same conditions.
            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }


            // The final ORDER BY on month is what gives the LAG and running-sum columns their
            // chronological order in the output.
            builder.Append(@"
							GROUP BY MONTH(tBestellung.dErstellt)
						)[RevenueCore] ON OrdersCore.Month = RevenueCore.Month
				ORDER BY OrdersCore.Month
				");

            // Only year is passed as a parameter; @year is used in both subqueries.
            return await SQLAccess.GetAllByDataAsync<YearSalesStatistics, object>(builder.ToString(), new { year }, db);
        }


        /// <summary>
        /// Splits the year's sold quantity by product group name. Groups whose share is below level
        /// percent are merged into one "Sonstige" row, and positions whose article has no group are
        /// labelled "Ohne Warengruppe".
        /// </summary>
        public static async Task<Transact<List<GroupedDistribution>>> GetProductGroupDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
        {


            var builder = new StringBuilder();

            // The Total CTE computes the overall quantity under the same fixed conditions and
            // filters as the per-group query. It is the denominator for every percentage.
            builder.Append(@"
				WITH Total as
					( SELECT 
						SUM(tbestellpos.nAnzahl) AS 'Sum'
					FROM 
						" + db.Database + @".dbo.tBestellung
						LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung ");

            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"						LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
						LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }


            builder.Append(@"
					WHERE
						tbestellpos.tArtikel_kArtikel != 0
						AND tBestellung.nStorno = 0
						AND tbestellung.cType = 'B'
						AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // CASE tests the share first, so a group with no name whose share is below @level also
            // goes to "Sonstige". Example: total 200 with groups A 150, B 30, C 20 and level 12
            // gives A 75%, B 15%, and C at 10% becomes "Sonstige". The outer GROUP BY then sums
            // Qty and Percentage over all rows that share a label.
            builder.Append(@"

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
									,CONVERT(INT,SUM(tbestellpos.nAnzahl)) AS 'Qty'
			
								FROM
									" + db.Database + @".dbo.tBestellung
									LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung
									LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel
									LEFT JOIN " + db.Database + @".dbo.tWarengruppe ON tArtikel.kWarengruppe = tWarengruppe.kWarengruppe");

            // tArtikel is always joined in this subquery because the product group is reached
            // through the article. Only the supplier-article join depends on the filters.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
									LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            builder.Append(@"
								WHERE
									tbestellpos.tArtikel_kArtikel != 0
									AND tBestellung.nStorno = 0
									AND tbestellung.cType = 'B'
									AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // The comma join with Total attaches its single row to every group row. TotalSum is
            // the same on every row, so grouping by it does not split labels. The query has no
            // ORDER BY, so the row order is not fixed.
            builder.Append(@"
								GROUP BY tWarengruppe.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.ProductGroup,Result.TotalSum
				
				");

            // level and year are bound by name to @level and @year. level is compared against the
            // computed percentage.
            return await SQLAccess.GetAllByDataAsync<GroupedDistribution, object>(builder.ToString(), new { level, year }, db);
        }

        /// <summary>
        /// Same query shape as the product group breakdown, but quantities are grouped by the
        /// company name from tfirma, linked through the order's kFirma.
        /// </summary>
        public static async Task<Transact<List<GroupedDistribution>>> GetCompanyDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
        {


            var builder = new StringBuilder();

            builder.Append(@"
				WITH Total as
					( SELECT 
						SUM(tbestellpos.nAnzahl) AS 'Sum'
					FROM 
						" + db.Database + @".dbo.tBestellung
						LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung ");

            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"						LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
						LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }


            builder.Append(@"
					WHERE
						tbestellpos.tArtikel_kArtikel != 0
						AND tBestellung.nStorno = 0
						AND tbestellung.cType = 'B'
						AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // Orders whose company join finds no row have a NULL name and are labelled "Ohne
            // Firma", unless their share falls below @level, in which case they go to "Sonstige".
            builder.Append(@"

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
									,CONVERT(INT,SUM(tbestellpos.nAnzahl)) AS 'Qty'
			
								FROM
									" + db.Database + @".dbo.tBestellung
									LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung
									LEFT JOIN " + db.Database + @".dbo.tfirma ON tBestellung.kFirma = tfirma.kFirma");

            // The company comes from the order itself, so tArtikel is joined here only when an
            // active filter refers to it.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"									LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
									LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            builder.Append(@"
								WHERE
									tbestellpos.tArtikel_kArtikel != 0
									AND tBestellung.nStorno = 0
									AND tbestellung.cType = 'B'
									AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // Grouping is on tfirma.cName, so two companies with the same name are merged into one
            // row.
            builder.Append(@"
								GROUP BY tfirma.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Company,Result.TotalSum
				
				");

            // The result rows use the same GroupedDistribution shape as the other breakdowns, with
            // the company name in the DistributionName column.
            return await SQLAccess.GetAllByDataAsync<GroupedDistribution, object>(builder.ToString(), new { level, year }, db);
        }

        /// <summary>
        /// Same query shape as the other breakdowns, grouping quantity by the platform name that
        /// tPlattform gives for the order's nPlatform value.
        /// </summary>
        public static async Task<Transact<List<GroupedDistribution>>> GetPlatformDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
        {


            var builder = new StringBuilder();

            builder.Append(@"
				WITH Total as
					( SELECT 
						SUM(tbestellpos.nAnzahl) AS 'Sum'
					FROM 
						" + db.Database + @".dbo.tBestellung
						LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung ");

            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"						LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
						LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }


            builder.Append(@"
					WHERE
						tbestellpos.tArtikel_kArtikel != 0
						AND tBestellung.nStorno = 0
						AND tbestellung.cType = 'B'
						AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // Orders with no matching platform row are labelled "Ohne Plattform". Below-threshold
            // platforms are merged into "Sonstige" before that test is reached.
            builder.Append(@"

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
									,CONVERT(INT,SUM(tbestellpos.nAnzahl)) AS 'Qty'
			
								FROM
									" + db.Database + @".dbo.tBestellung
									LEFT JOIN " + db.Database + @".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung
									LEFT JOIN " + db.Database + @".dbo.tPlattform ON tBestellung.nPlatform = tPlattform.nPlattform");

            // As in the company query, the article tables are joined only when an active filter
            // refers to them.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(" \r\n" +
                    @"									LEFT JOIN " + db.Database + @".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                builder.Append(@"
									LEFT JOIN " + db.Database + @".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            builder.Append(@"
								WHERE
									tbestellpos.tArtikel_kArtikel != 0
									AND tBestellung.nStorno = 0
									AND tbestellung.cType = 'B'
									AND YEAR(tBestellung.dErstellt) = @year ");

            foreach (var filter in filters)
            {
                if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    builder.Append(filter.GetExpression(false));
                }
            }

            // Grouping is on the platform name, so rows with a NULL name are collected together
            // before the CASE labels them.
            builder.Append(@"
								GROUP BY tPlattform.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Platform,Result.TotalSum
				
				");

            // As in the other breakdowns, level and year are the only parameters, and the database
            // name is placed directly into the SQL text.
            return await SQLAccess.GetAllByDataAsync<GroupedDistribution, object>(builder.ToString(), new { level, year }, db);
        }

     
    }
}
