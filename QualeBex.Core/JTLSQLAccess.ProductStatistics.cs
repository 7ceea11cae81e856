/*
 * Builds T-SQL statements over the German-named article, order, stock-history, goods-movement and
 * return tables, and runs each through GetAllByDataAsync. That call receives the text, an
 * anonymous object of named parameters and the connection model. The database name from
 * db.Database and the text of SQLFilter objects are spliced into the SQL, while keys, years and
 * dates travel as parameters such as @productKey, @year, @from and @to. GetProductStatistics and
 * CalcPotentialAnalysis compose their queries from the private builders PositionsQuery,
 * ProductKeysQuery and CostRowsQuery. Their text is embedded as CTE bodies or derived tables, so
 * the column names those builders emit form a contract with the outer queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess : SQLAccess
    {
        /// <summary>
        /// Lists each stock-history booking of one product with a nonzero quantity. The order line
        /// is joined through delivery-note lines and goods issues to goods receipts, so a booking
        /// whose line was issued from several receipts comes back once per issue. The gap columns
        /// look at the previous booking of the same product: when it left total (or available)
        /// stock at zero or below, the days between the two bookings count. Example: a booking on
        /// day 3 leaves total stock 0 and the next comes on day 10, so that next row gets
        /// DaysNotInStock 7. The first booking has no predecessor, LAG yields NULL and the CASE
        /// gives 0.
        /// </summary>
        public static async Task<Transact<List<ProductHistory>>> GetProductHistoryByProductKey(SQLConnectionModel db, int productKey, List<SQLFilter> filters)
        {
            StringBuilder expression = new StringBuilder();

            // CONVERT(INT, …) truncates the float stock figures to whole numbers, so 2.7 units
            // show as 2.
            expression.Append(
                $@"
                SELECT
					tArtikelHistory.kArtikel AS 'Key'
					,tArtikel.cArtNr AS 'SKU'
					,tArtikelHistory.dGebucht AS 'Date'
					,tArtikelHistory.fAnzahl AS 'Qty'
					,tArtikelHistory.kBuchungsart AS 'BookingTypeCode'
					,tBuchungsArt.cName AS 'BookingType'
					,CONVERT(INT,tArtikelHistory.fLagerBestand) AS 'Stock'
					,CONVERT(INT,tArtikelHistory.fLagerBestandGesamt) AS 'StockInc'
					,CONVERT(INT,tArtikelHistory.fVerfuegbar) AS 'StockAvailable'
					,CONVERT(INT,tArtikelHistory.fReserviert) AS 'StockReserved'
					,tBestellung.cBestellNr AS 'OrderNo'
					,tArtikelHistory.fEKNetto AS 'HistoryCostPrice'
					,tWarenLagerEingang.fEKEinzel AS 'CostPrice'
					,tbestellpos.fVKPreis AS 'SalesPrice'
					,tbestellpos.nAnzahl * tWarenLagerEingang.fEKEinzel AS 'CostOfSales'
					,Case
						WHEN (LAG(tArtikelHistory.fLagerBestandGesamt) OVER (PARTITION BY tArtikelHistory.kArtikel ORDER BY tArtikelHistory.dGebucht)) <= 0
							THEN ( DATEDIFF( DAY, LAG(tArtikelHistory.dGebucht,1) OVER (PARTITION BY tArtikelHistory.kArtikel ORDER BY tArtikelHistory.kArtikel, tArtikelHistory.dGebucht), tArtikelHistory.dGebucht ) )
						ELSE 0
					END AS 'DaysNotInStock'
					,Case
						WHEN (LAG(tArtikelHistory.fVerfuegbar) OVER (PARTITION BY tArtikelHistory.kArtikel ORDER BY tArtikelHistory.dGebucht)) <= 0
							THEN ( DATEDIFF( DAY, LAG(tArtikelHistory.dGebucht,1) OVER (PARTITION BY tArtikelHistory.kArtikel ORDER BY tArtikelHistory.kArtikel, tArtikelHistory.dGebucht), tArtikelHistory.dGebucht ) )
						ELSE 0
					END AS 'DaysNotAvailable'
				FROM
					{ db.Database }.dbo.tArtikelHistory
					LEFT JOIN { db.Database }.dbo.tArtikel ON tArtikelHistory.kArtikel = tArtikel.kArtikel
					LEFT JOIN { db.Database }.dbo.tBuchungsArt ON tArtikelHistory.kBuchungsart = tBuchungsArt.kBuchungsart
					LEFT JOIN { db.Database }.dbo.tbestellpos ON tArtikelHistory.kBestellPos = tbestellpos.kBestellPos
					LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
					LEFT JOIN { db.Database }.dbo.tLieferscheinPos ON tbestellpos.kBestellPos =  tLieferscheinPos.kBestellPos
					LEFT JOIN { db.Database }.dbo.tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
					LEFT JOIN { db.Database }.dbo.tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang
				WHERE 
					tArtikelHistory.fAnzahl != 0
					AND tArtikelHistory.kArtikel = @productKey
");
            foreach (SQLFilter f in filters)
            {
                // Filter texts land in the WHERE clause, so they also shrink the rows LAG sees: a
                // gap then runs from the previous remaining booking, not the previous booking
                // overall. Each text directly follows the productKey condition and therefore has
                // to carry its own leading connector such as AND.
                expression.Append(f.GetExpression(false));
            }

            // The query has no ORDER BY, so rows arrive in whatever order the server returns them;
            // productKey is bound to @productKey.
            return await GetAllByDataAsync<ProductHistory, object>(expression.ToString(), new { productKey = productKey }, db);
        }

        /// <summary>
        /// Aggregates one product's order lines per calendar day of the order's creation date. The
        /// SetList self-join matches a line with itself only when its kBestellStueckliste is
        /// nonzero, so SoldInSet sums the quantity of such lines and is 0 when there are none.
        /// Orders counts joined lines rather than distinct orders, and QtyPerOrder divides Sold by
        /// that count: lines of 2, 1 and 3 on one day give Sold 6, Orders 3 and QtyPerOrder 2.
        /// Orders without a creation date are dropped by the IS NOT NULL test.
        /// </summary>
        public static async Task<Transact<List<ProductSale>>> GetProductSaleStatistics(SQLConnectionModel db, int productKey, List<SQLFilter> filters)
        {
            StringBuilder expression = new StringBuilder();

            expression.Append(
                $@"
					SELECT
						CONVERT(DATE,tBestellung.dErstellt) AS 'SaleDay'
						,SUM(tbestellpos.nAnzahl) AS 'Sold'
						,ISNULL(SUM(SetList.nAnzahl),0) AS 'SoldInSet'
						,COUNT(tBestellung.kBestellung) AS 'Orders'
						,SUM(tbestellpos.nAnzahl) / COUNT(tBestellung.kBestellung) AS 'QtyPerOrder'
					FROM
						{ db.Database }.dbo.tbestellpos
						LEFT JOIN { db.Database }.dbo.tbestellpos SetList ON tbestellpos.kBestellPos = SetList.kBestellPos AND SetList.kBestellStueckliste != 0 
						LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
					WHERE 
						tbestellpos.tArtikel_kArtikel = @productKey 
						AND tBestellung.dErstellt IS NOT NULL ");
            foreach (SQLFilter f in filters)
            {
                // Each filter text is appended before the GROUP BY added below, so it acts as a
                // row condition on the lines before they are grouped.
                expression.Append(f.GetExpression(false));
            }

            // GROUP BY has to come after every filter text; the day rows are returned without
            // ORDER BY.
            expression.Append(@"
					GROUP BY
						CONVERT(DATE,tBestellung.dErstellt)");

            return await GetAllByDataAsync<ProductSale, object>(expression.ToString(), new { productKey = productKey }, db);
        }

        /// <summary>
        /// Produces twelve rows, one per month, comparing the product's sales in the calendar year
        /// of to with the year before. The VALUES list guarantees every month even without sales.
        /// Each derived table aggregates lines as GetProductSaleStatistics does, but grouped by
        /// month (the column is still named SaleDay) and restricted by YEAR. Only the year of to is
        /// used: for a to anywhere in year Y, LastYear spans all of Y-1 and ThisYear all of Y,
        /// including months after to. The Sold columns turn a missing month into 0 through ISNULL;
        /// the other LastYear/ThisYear columns stay NULL for such months.
        /// </summary>
        public static async Task<Transact<List<ProductYearSale>>> GetProductSaleStatisticsPerYear(SQLConnectionModel db, int productKey, DateTime to)
        {
            StringBuilder expression = new StringBuilder();

            expression.Append(
                $@"
					SELECT 
						SalesMonth
						,CONVERT(INT, ISNULL(LastYear.Sold,0)) AS 'SalesLastYear'
						,CONVERT(INT, LastYear.SoldInSet) AS 'SalesInSetLastYear'
						,CONVERT(INT, ISNULL(LastYear.Sold,0)-LastYear.SoldInSet) AS 'SalesNotInSetLastYear'

						,CONVERT(INT, ISNULL(ThisYear.Sold,0)) AS 'SalesThisYear'
						,CONVERT(INT, ThisYear.SoldInSet) AS 'SalesInSetThisYear'
						,CONVERT(INT, ISNULL(ThisYear.Sold,0)-ThisYear.SoldInSet) AS 'SalesNotInSetThisYear'

						,CONVERT(INT, LastYear.Orders) AS 'OrdersLastYear'
						,LastYear.QtyPerOrder AS 'QtyPerOrderLastYear'
						,CONVERT(INT, ThisYear.Orders) AS 'OrdersThisYear'
						,ThisYear.QtyPerOrder AS 'QtyPerOrderThisYear'
					

					FROM 
						(VALUES (1),(2),(3),(4),(5),(6),(7),(8),(9),(10),(11),(12)) v(SalesMonth)
						LEFT JOIN
							(
								SELECT
									DATEPART(MONTH,tBestellung.dErstellt) AS 'SaleDay'
									,SUM(tbestellpos.nAnzahl) AS 'Sold'
									,ISNULL(SUM(SetList.nAnzahl),0) AS 'SoldInSet'
									,COUNT(tBestellung.kBestellung) AS 'Orders'
									,SUM(tbestellpos.nAnzahl) / COUNT(tBestellung.kBestellung) AS 'QtyPerOrder'
								FROM
									{ db.Database }.dbo.tbestellpos
									LEFT JOIN { db.Database }.dbo.tbestellpos SetList ON tbestellpos.kBestellPos = SetList.kBestellPos AND SetList.kBestellStueckliste != 0 
									LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
								WHERE 
									tbestellpos.tArtikel_kArtikel = @productKey
									AND tBestellung.dErstellt IS NOT NULL
									AND YEAR(tBestellung.dErstellt) = DATEPART(YEAR,DATEADD(YEAR,-1,@to))
								GROUP BY
									DATEPART(MONTH,tBestellung.dErstellt)
							)[LastYear] ON SalesMonth = LastYear.SaleDay
						LEFT JOIN
							(
								SELECT
									DATEPART(MONTH,tBestellung.dErstellt) AS 'SaleDay'
									,SUM(tbestellpos.nAnzahl) AS 'Sold'
									,ISNULL(SUM(SetList.nAnzahl),0) AS 'SoldInSet'
									,COUNT(tBestellung.kBestellung) AS 'Orders'
									,SUM(tbestellpos.nAnzahl) / COUNT(tBestellung.kBestellung) AS 'QtyPerOrder'
								FROM
									{ db.Database }.dbo.tbestellpos
									LEFT JOIN { db.Database }.dbo.tbestellpos SetList ON tbestellpos.kBestellPos = SetList.kBestellPos AND SetList.kBestellStueckliste != 0 
									LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung

								WHERE 
	
									tbestellpos.tArtikel_kArtikel = @productKey
									AND tBestellung.dErstellt IS NOT NULL
									AND YEAR(tBestellung.dErstellt) = DATEPART(YEAR,@to)
								GROUP BY
									DATEPART(MONTH,tBestellung.dErstellt)
							)[ThisYear] ON SalesMonth = ThisYear.SaleDay
					ORDER BY SalesMonth");
            // No SQLFilter applies here; only productKey and to are bound as parameters.
            return await GetAllByDataAsync<ProductYearSale, object>(expression.ToString(), new { productKey = productKey, to = to }, db);
        }

        public static async Task<Transact<List<MonthSalesStatistics>>> GetMonthlySalesStatisticsByYear(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {
            StringBuilder expression = new StringBuilder();

            // USE switches the batch to db.Database so the CTEs can name tBestellung and
            // tbestellpos unqualified. The recursive Months CTE yields MonthNum 1 to 12 and stops
            // at the MonthNum < 12 test, well under the default recursion limit.
            expression.Append(
                $@"
				USE {db.Database};

				--DECLARE @year INT;


				--SET @year = {year};



				WITH Months AS
				(
					SELECT 
						1 AS MonthNum

					UNION ALL

					SELECT 
						MonthNum + 1 as MonthNum
					FROM 
						Months 
					WHERE
						MonthNum < 12
				)
				,Orders AS
				(
					SELECT
						*
						,MONTH(tBestellung.dErstellt) AS 'OrderMonth'
					FROM
						tBestellung
					WHERE
						YEAR(tBestellung.dErstellt) = @year
						AND tBestellung.cType = 'B'
				)
				,OrdersPos AS
				(
					SELECT
						Orders.OrderMonth
						,Orders.nStorno
						,tbestellpos.*
					FROM
						Orders
						LEFT JOIN tbestellpos ON Orders.kBestellung = tbestellpos.tBestellung_kBestellung
");

            // Adds the join only when an active filter names a tArtikel column; without it such a
            // filter's expression would reference a table absent from OrdersPos. Filters with
            // SQLFILTERCONDITIONS.NULL are ignored here, just as in the append loop below.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                // The join is appended before the WHERE written below, so the joined table is in
                // scope for the filter texts that follow it.
                expression.Append(" \r\n" +
$@"						LEFT JOIN { db.Database }.dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            // Like the tArtikel check, this join is added only for an active filter naming
            // tliefartikel, so a skipped filter does not repeat each position per supplier.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                expression.Append(@"
						LEFT JOIN " + db.Database + ".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
            }

            // WHERE 1 = 1 gives the appended filter texts, which begin with their own connector, a
            // condition to follow, so the clause stays valid when no filter is active.
            expression.Append(@"
					WHERE
						1 = 1 ");

            // Filters with SQLFILTERCONDITIONS.NULL are skipped so they add no condition, matching the
            // check that decides on the tArtikel join.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                    expression.Append(f.GetExpression(false));
                
            }

            // The leading parenthesis closes OrdersPos, so every filter text above sits inside
            // that CTE. Rev is the net line value after discount and RevBrutto adds tax: 2 units
            // at 50 net with 10 % discount and 19 % tax give Rev 2 × 50 × 0.9 = 90 and RevBrutto
            // 90 × 1.19 = 107.1. MaxOrder counts cancelled orders as 0. MinOrder replaces
            // cancelled or zero-value orders by 100000000000, so a month whose orders are all
            // cancelled or worth nothing reports that number as MinOrderValue. CancelRate converts
            // to FLOAT before dividing so the ratio is not cut to a whole number.
            expression.Append(
$@"

				)
				,OrdersCount AS
				(
					SELECT
						COUNT(kBestellung) AS 'OrdersCount'
						,MONTH(dErstellt) AS 'OrdersMonth'
					FROM
						Orders
	
					GROUP BY MONTH(dErstellt)
				),
				CanceledOrdersCount AS
				(
					SELECT
						COUNT(kBestellung) AS 'OrdersCount'
						,MONTH(dErstellt) AS 'OrdersMonth'
					FROM
						Orders
					WHERE
						Orders.nStorno = 1
					GROUP BY MONTH(dErstellt)
				),
				OrderValue AS
				(
					SELECT
						CORE.OrderMonth
						,MAX
							(
								CASE
									WHEN CORE.nStorno = 0
										THEN CORE.Rev
									ELSE 0
								END
							) AS 'MaxOrder'
						,MIN
							(
								CASE
									WHEN CORE.nStorno = 0 AND CORE.Rev > 0
										THEN CORE.Rev
									ELSE 100000000000
								END
							) AS 'MinOrder'
						,SUM(CORE.Rev) AS 'Rev'
						,SUM(CORE.RevBrutto) AS 'RevBrutto'
						,SUM(CORE.RevCanceled) AS 'RevCanceled'
						,SUM(CORE.RevCanceledBrutto) AS 'RevCanceledBrutto'
					FROM
						(
							SELECT
								OrdersPos.OrderMonth
								,OrdersPos.tBestellung_kBestellung
								,OrdersPos.nStorno
					
								,SUM(OrdersPos.nAnzahl * OrdersPos.fVKNetto * ((100 - OrdersPos.fRabatt) / 100)) AS 'Rev'
								,SUM(OrdersPos.nAnzahl * OrdersPos.fVKNetto * ((OrdersPos.fMwSt + 100) / 100) * ((100 - OrdersPos.fRabatt) / 100)) AS 'RevBrutto'
								,SUM
								(
									CASE
										WHEN OrdersPos.nStorno != 0
											THEN OrdersPos.nAnzahl * OrdersPos.fVKNetto * ((100 - OrdersPos.fRabatt) / 100)
										ELSE 0
									END
								) AS 'RevCanceled'
								,SUM
								(
									CASE
										WHEN OrdersPos.nStorno != 0
											THEN OrdersPos.nAnzahl * OrdersPos.fVKNetto * ((OrdersPos.fMwSt + 100) / 100) * ((100 - OrdersPos.fRabatt) / 100)
										ELSE 0
									END
								) AS 'RevCanceledBrutto'
							FROM
								OrdersPos
							GROUP BY
								OrdersPos.tBestellung_kBestellung
								,OrdersPos.OrderMonth
								,OrdersPos.nStorno
						)CORE
					GROUP BY
						CORE.OrderMonth

				)

				SELECT
					Months.MonthNum AS 'Month'
					,OrdersCount.OrdersCount AS 'Orders'
					,CanceledOrdersCount.OrdersCount AS 'CanceledOrders'
					,OrdersCount.OrdersCount - ISNULL(CanceledOrdersCount.OrdersCount, 0) AS 'NotCanceledOrders'
					,CAST(CONVERT(FLOAT,CanceledOrdersCount.OrdersCount) / CONVERT(FLOAT,OrdersCount.OrdersCount) * 100 as decimal(34,2)) AS 'CancelRate'
					,OrderValue.Rev AS 'NetOrdersValue'
					,OrderValue.RevBrutto AS 'GrossOrdersValue'
					,OrderValue.RevCanceled AS 'NetCanceledOrdersValue'
					,OrderValue.RevCanceledBrutto AS 'GrossCanceledOrdersValue'
					,(OrderValue.Rev - OrderValue.RevCanceled) / NULLIF(OrdersCount.OrdersCount - ISNULL(CanceledOrdersCount.OrdersCount, 0), 0) AS 'AvgBasket'
					--,OrderValue.tBestellung_kBestellung
					,OrderValue.MaxOrder AS 'MaxOrderValue'
					,OrderValue.MinOrder AS 'MinOrderValue'
				FROM
					Months
					LEFT JOIN OrdersCount ON Months.MonthNum = OrdersCount.OrdersMonth
					LEFT JOIN CanceledOrdersCount ON Months.MonthNum = CanceledOrdersCount.OrdersMonth
					LEFT JOIN OrderValue ON Months.MonthNum = OrderValue.OrderMonth
				ORDER BY 
					Months.MonthNum
			"
            );
            // Months without orders yield NULL for the counts and values, and a month with orders
            // but no cancellations also gives NULL CanceledOrders and CancelRate because the LEFT
            // JOIN supplies NULL.
            return await GetAllByDataAsync<MonthSalesStatistics, object>(expression.ToString(), new {year = year }, db);
        }

        /// <summary>
        /// Returns one row per product with the raw figures of the product statistics for orders
        /// of type 'B' that are not cancelled and were created between from and to; the analyser
        /// ranks the rows into ABC classes. Prices, revenue and cost are net, after the line
        /// discount where the name does not say otherwise; the Avg/Min/Max sold, price and
        /// discount columns are taken over order lines, AvgSalesPrice, AvgNetPriceWithoutDiscount
        /// and AvgCost per unit. Cost takes, per stock issue, the first purchase price that lies
        /// strictly between LWR and UPR, in the order of GetMonthlyRevenueStatisticsByYear (goods
        /// receipt, its supplier, default supplier, last price, average, order line, list price /
        /// ekFactor), where LWR is the list price × lower and UPR the list price / ekFactor ×
        /// upper; useUvp makes the UVP the list price instead of the article's net price.
        /// Returned counts the returns of the lines sold in the period, ReturnedInTime those of
        /// them booked by 'to'; both rates are percentages of SoldSum. With
        /// showOnlySoldInTimeProducts only products sold in the period are listed, otherwise every
        /// product that the filters on tArtikel/tliefartikel columns leave; the other filters
        /// narrow the orders only. vargroupFilters[0..2] pick the variation, by its name in
        /// tEigenschaftSprache.cName, whose value of a child product fills VarGroup1..3. Products
        /// matching nullableProductGroups (e.g. voucher product groups on tArtikel.kWarengruppe)
        /// carry no cost.
        /// </summary>
        public static async Task<Transact<List<ProductStatistic>>> GetProductStatistics(SQLConnectionModel db, DateTime from, DateTime to, double ekFactor, double lower, double upper, bool useUvp, bool showOnlySoldInTimeProducts, List<SQLFilter> filters, List<SQLFilter> vargroupFilters, SQLFilter nullableProductGroups)
        {
            // The columns and OUTER APPLY blocks for the three variation slots are built before
            // the main query so both can be spliced into it. The loop always emits VarGroup1 to
            // VarGroup3, with NULL in a slot that has no filter, which keeps the result shape
            // fixed for the ProductStatistic mapping.
            StringBuilder varGroupColumns = new StringBuilder();
            StringBuilder varGroupJoins = new StringBuilder();

            for (int i = 0; i < 3; i++)
            {
                // A null list, or one with fewer than three entries, leaves the remaining slots
                // empty; entries past the third are never read.
                SQLFilter varGroup = vargroupFilters != null && i < vargroupFilters.Count ? vargroupFilters[i] : null;
                varGroupColumns.Append($@"
					,{ (varGroup == null ? "NULL" : $"VarGroup{ i + 1 }.cName") } AS 'VarGroup{ i + 1 }'");
                if (varGroup != null)
                {
                    // OUTER APPLY keeps products whose combination has no matching value and gives
                    // them NULL. TOP 1 has no ORDER BY, so when several values of the product's
                    // kEigenschaftKombi satisfy the condition, the server decides which one is
                    // returned. Names and values are read for kSprache 1 only, and the alias
                    // VarGroupN matches the column text emitted above.
                    varGroupJoins.Append($@"
					OUTER APPLY
						(
							SELECT TOP 1
								tEigenschaftWertSprache.cName
							FROM
								{ db.Database }.dbo.tEigenschaftKombiWert
								LEFT JOIN { db.Database }.dbo.tEigenschaftWert ON tEigenschaftKombiWert.kEigenschaftWert = tEigenschaftWert.kEigenschaftWert
								LEFT JOIN { db.Database }.dbo.tEigenschaftSprache ON tEigenschaftWert.kEigenschaft = tEigenschaftSprache.kEigenschaft AND tEigenschaftSprache.kSprache = 1
								LEFT JOIN { db.Database }.dbo.tEigenschaftWertSprache ON tEigenschaftWert.kEigenschaftWert = tEigenschaftWertSprache.kEigenschaftWert AND tEigenschaftWertSprache.kSprache = 1
							WHERE
								tEigenschaftKombiWert.kEigenschaftKombi = tArtikel.kEigenschaftKombi
								AND ({ varGroup.StandAloneCondition() })
						)[VarGroup{ i + 1 }]");
                }
            }

            // Pos lists the period's lines, with BETWEEN including both from and to. Products
            // gives the driving keys, so its rows decide which products appear. Sales aggregates
            // Pos per product, including the per-line cost from CostRowsQuery. Returns keeps
            // return lines whose order and article occur in Pos. Cost example: one line issued
            // twice, 3 units at EK 10 and 1 unit at EK 14, gives Cost 44, Qty 4 and AvgCost 11.
            // With SoldSum 40 and Returned 2, ReturnRate is 2 × 100 / 40 = 5. A product without
            // sales gets SoldSum 0, and NULLIF leaves its rates NULL.
            string query = $@"
				WITH Pos AS
				({ PositionsQuery(db, filters, "tBestellung.dErstellt BETWEEN @from AND @to") })
				,Products AS
				({ ProductKeysQuery(db, filters, showOnlySoldInTimeProducts) })
				,Sales AS
				(
					SELECT
						Pos.kArtikel
						,SUM(Pos.nAnzahl) AS 'SoldSum'
						,AVG(Pos.nAnzahl) AS 'AvgSold'
						,MIN(Pos.nAnzahl) AS 'MinSold'
						,MAX(Pos.nAnzahl) AS 'MaxSold'
						,SUM(Pos.nAnzahl * Pos.fVKNetto * ((100 - Pos.fRabatt) / 100)) AS 'Revenue'
						,MIN(Pos.fVKNetto * ((100 - Pos.fRabatt) / 100)) AS 'MinSalesPrice'
						,MAX(Pos.fVKNetto * ((100 - Pos.fRabatt) / 100)) AS 'MaxSalesPrice'
						,AVG(Pos.fRabatt) AS 'AvgDiscount'
						,MIN(Pos.fRabatt) AS 'MinDiscount'
						,MAX(Pos.fRabatt) AS 'MaxDiscount'
						,SUM(Pos.nAnzahl * Pos.fVKNetto) AS 'NetRevenueWithoutDiscount'
						,MIN(Pos.fVKNetto) AS 'MinNetPriceWithoutDiscount'
						,MAX(Pos.fVKNetto) AS 'MaxNetPriceWithoutDiscount'
						,SUM(PosCost.Cost) AS 'Cost'
						,SUM(PosCost.Cost) / NULLIF(SUM(PosCost.Qty),0) AS 'AvgCost'
						,MIN(PosCost.MinCost) AS 'MinCost'
						,MAX(PosCost.MaxCost) AS 'MaxCost'
					FROM
						Pos
						LEFT JOIN
							(
								SELECT
									CostRows.kBestellPos
									,SUM(CostRows.Qty) AS 'Qty'
									,SUM(CostRows.Qty * CostRows.EK) AS 'Cost'
									,MIN(CostRows.EK) AS 'MinCost'
									,MAX(CostRows.EK) AS 'MaxCost'
								FROM
									({ CostRowsQuery(db, "Pos", useUvp, "/ @ekfactor", nullableProductGroups) })[CostRows]
								GROUP BY CostRows.kBestellPos
							)[PosCost] ON Pos.kBestellPos = PosCost.kBestellPos
					GROUP BY Pos.kArtikel
				)
				,Returns AS
				(
					SELECT
						tRMRetourePos.kArtikel
						,SUM(tRMRetourePos.fAnzahl) AS 'Returned'
						,SUM(CASE WHEN tRMRetoure.dErstellt <= @to THEN tRMRetourePos.fAnzahl ELSE 0 END) AS 'ReturnedInTime'
					FROM
						{ db.Database }.dbo.tRMRetourePos
						LEFT JOIN { db.Database }.dbo.tRMRetoure ON tRMRetourePos.kRMRetoure = tRMRetoure.kRMRetoure
					WHERE
						EXISTS (SELECT 1 FROM Pos WHERE Pos.kBestellung = tRMRetoure.kBestellung AND Pos.kArtikel = tRMRetourePos.kArtikel)
					GROUP BY tRMRetourePos.kArtikel
				)
				SELECT
					Products.kArtikel AS 'Key'
					,tArtikel.cArtNr AS 'SKU'
					,tArtikelBeschreibung.cName AS 'ProductTitle'{ varGroupColumns }
					,tHersteller.cName AS 'Manufacturer'
					,tlieferant.cFirma AS 'Vendor'
					,tWarengruppe.cName AS 'ProductGroup'
					,tArtikel.cBarcode AS 'EAN'
					,tArtikel.dErscheinungsdatum AS 'ReleaseDate'
					,ISNULL(Sales.SoldSum,0) AS 'SoldSum'
					,Sales.AvgSold
					,Sales.MinSold
					,Sales.MaxSold
					,Sales.Revenue / NULLIF(Sales.SoldSum,0) AS 'AvgSalesPrice'
					,Sales.MinSalesPrice
					,Sales.MaxSalesPrice
					,ISNULL(Sales.Revenue,0) AS 'Revenue'
					,Sales.AvgDiscount
					,Sales.MinDiscount
					,Sales.MaxDiscount
					,ISNULL(Sales.NetRevenueWithoutDiscount,0) AS 'NetRevenueWithoutDiscount'
					,Sales.NetRevenueWithoutDiscount / NULLIF(Sales.SoldSum,0) AS 'AvgNetPriceWithoutDiscount'
					,Sales.MinNetPriceWithoutDiscount
					,Sales.MaxNetPriceWithoutDiscount
					,ISNULL(Sales.Cost,0) AS 'Cost'
					,Sales.AvgCost
					,Sales.MinCost
					,Sales.MaxCost
					,ISNULL(Sales.Revenue,0) - ISNULL(Sales.Cost,0) AS 'Profit'
					,ISNULL(Returns.Returned,0) AS 'Returned'
					,Returns.Returned * 100 / NULLIF(Sales.SoldSum,0) AS 'ReturnRate'
					,ISNULL(Returns.ReturnedInTime,0) AS 'ReturnedInTime'
					,Returns.ReturnedInTime * 100 / NULLIF(Sales.SoldSum,0) AS 'ReturnRateInTime'
					,ISNULL(tlagerbestand.fLagerbestandEigen,0) AS 'OwnStock'
					,ISNULL(tlagerbestand.fLagerbestand,0) AS 'Stock'
					,ISNULL(tlagerbestand.fZulauf,0) AS 'Inflow'
				FROM
					Products
					LEFT JOIN Sales ON Products.kArtikel = Sales.kArtikel
					LEFT JOIN Returns ON Products.kArtikel = Returns.kArtikel
					LEFT JOIN { db.Database }.dbo.tArtikel ON Products.kArtikel = tArtikel.kArtikel
					LEFT JOIN { db.Database }.dbo.tArtikelBeschreibung ON Products.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1
						AND tArtikelBeschreibung.kShop = 0
						AND tArtikelBeschreibung.kPlattform = 1
					LEFT JOIN { db.Database }.dbo.tHersteller ON tArtikel.kHersteller = tHersteller.kHersteller
					LEFT JOIN { db.Database }.dbo.tWarengruppe ON tArtikel.kWarengruppe = tWarengruppe.kWarengruppe
					LEFT JOIN { db.Database }.dbo.tliefartikel tstandardliefartikel ON Products.kArtikel = tstandardliefartikel.tArtikel_kArtikel AND tstandardliefartikel.nStandard = 1
					LEFT JOIN { db.Database }.dbo.tlieferant ON tstandardliefartikel.tLieferant_kLieferant = tlieferant.kLieferant
					LEFT JOIN { db.Database }.dbo.tlagerbestand ON Products.kArtikel = tlagerbestand.kArtikel{ varGroupJoins }";

            // Only the database name, column names and filter texts are spliced in; every value
            // is a parameter.
            return await GetAllByDataAsync<ProductStatistic, object>(query, new { from, to, ekfactor = ekFactor, lower, upper }, db);
        }

        /// <summary>
        /// Returns one row per product with the raw figures of the potential analysis; the
        /// analyser derives cost price, turnover, reach, potential and order quantities from
        /// them. Sales are order lines of type 'B' orders that are not cancelled: SoldSum and
        /// ReturnedQty count those created from since to 'to', SoldInReviewPeriod, the average
        /// prices, TaxRate, TotalEK and AvgCostPrice those from 'from' to 'to'. The review period
        /// of a product starts at 'from' or at its CommonReleaseDate when that is later, and
        /// DaysNotInStock / DaysNotAvailable count its days in which the stock history left total
        /// or available stock at zero or below (days before the first booking count as such).
        /// TotalEK is the cost per unit sold chosen as in GetProductStatistics, with the list
        /// price × fallbackCost as fallback and lowerThreshold / upperThreshold as lower / upper;
        /// AvgCostPrice the goods-receipt cost per unit. Supplier figures are the default
        /// supplier's; FallbackDeliveryTime is its delivery time for the product, else the mean
        /// of that supplier's delivery times. Without includeAllProducts only products sold from
        /// since (or from) to 'to' are listed, otherwise every product that the filters on
        /// tArtikel/tliefartikel columns leave; the other filters narrow the orders only. demand
        /// and plausibilityFactor are used by the analyser only.
        /// </summary>
        public static async Task<Transact<List<PotentialanalysisModel>>> CalcPotentialAnalysis(SQLConnectionModel db, int demand, double fallbackCost, double lowerThreshold, double upperThreshold, bool useUvp, double plausibilityFactor, DateTime from, DateTime to, DateTime since, List<SQLFilter> filter, bool includeAllProducts)
        {
            // ProductSalesPrice uses the UVP only when it is positive, otherwise the net list
            // price; with useUvp false it is always fVKNetto. This string feeds only that column,
            // while CostRowsQuery makes its own choice of list price.
            string salesPrice = useUvp ? "CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tArtikel.fVKNetto END" : "tArtikel.fVKNetto";
            // DaysNotInStock sums, for each booking that left total stock at zero or below, the
            // days from the later of that booking and ReviewStart up to the next booking (dNext,
            // or to for the last one). This gap term adds the days from ReviewStart to the first
            // booking when that comes later. Example with ReviewStart day 0 and to day 30: a first
            // booking on day 5 with positive stock adds 5; a zero-stock booking on day 10 followed
            // by one on day 18 adds 8; a last zero-stock booking on day 25 adds 5, for 18 in all.
            // DaysNotAvailable does the same on fVerfuegbar.
            string notInStockGap = "CASE WHEN MIN(Hist.dGebucht) > Period.ReviewStart THEN DATEDIFF(DAY,Period.ReviewStart,MIN(Hist.dGebucht)) ELSE 0 END";

            // Pos reaches back to the earlier of since and from, so the since-based and the
            // from-based sums both come from one CTE. Returns keeps only lines created from since
            // on. Period picks a common release date from the release date RD, the first delivery
            // goods issue FB and the first positive receipt PS: when PS lies before RD it takes
            // the earlier of RD and FB, otherwise PS. Example: PS day 3, RD day 10, FB day 7 gives
            // day 7; PS day 12, RD day 10 gives day 12. A NULL FB fails the RD > FB test and
            // leaves RD.
            string query = $@"
				WITH Pos AS
				({ PositionsQuery(db, filter, "tBestellung.dErstellt BETWEEN CASE WHEN @since < @from THEN @since ELSE @from END AND @to") })
				,Products AS
				({ ProductKeysQuery(db, filter, !includeAllProducts) })
				,Sales AS
				(
					SELECT
						Pos.kArtikel
						,SUM(CASE WHEN Pos.dErstellt >= @since THEN Pos.nAnzahl ELSE 0 END) AS 'SoldSum'
						,SUM(CASE WHEN Pos.dErstellt >= @from THEN Pos.nAnzahl ELSE 0 END) AS 'SoldInReviewPeriod'
						,SUM(CASE WHEN Pos.dErstellt >= @from THEN Pos.nAnzahl * Pos.fVKNetto * ((100 - Pos.fRabatt) / 100) END)
							/ NULLIF(SUM(CASE WHEN Pos.dErstellt >= @from THEN Pos.nAnzahl END),0) AS 'RealAvgNetSalesPrice'
						,SUM(CASE WHEN Pos.dErstellt >= @from THEN Pos.nAnzahl * Pos.fVKNetto END)
							/ NULLIF(SUM(CASE WHEN Pos.dErstellt >= @from THEN Pos.nAnzahl END),0) AS 'AvgNetSalesPrice'
						,AVG(Pos.fMwSt) AS 'TaxRate'
					FROM
						Pos
					GROUP BY Pos.kArtikel
				)
				,Cost AS
				(
					SELECT
						CostRows.kArtikel
						,SUM(CostRows.Qty * CostRows.EK) / NULLIF(SUM(CostRows.Qty),0) AS 'TotalEK'
						,SUM(CASE WHEN CostRows.EKWE > 0 THEN CostRows.Qty * CostRows.EKWE END)
							/ NULLIF(SUM(CASE WHEN CostRows.EKWE > 0 THEN CostRows.Qty END),0) AS 'AvgCostPrice'
					FROM
						({ CostRowsQuery(db, "(SELECT * FROM Pos WHERE Pos.dErstellt >= @from) Pos", useUvp, "* @fallbackCost", null) })[CostRows]
					GROUP BY CostRows.kArtikel
				)
				,Returns AS
				(
					SELECT
						tRMRetourePos.kArtikel
						,SUM(tRMRetourePos.fAnzahl) AS 'ReturnedQty'
					FROM
						{ db.Database }.dbo.tRMRetourePos
						LEFT JOIN { db.Database }.dbo.tRMRetoure ON tRMRetourePos.kRMRetoure = tRMRetoure.kRMRetoure
					WHERE
						EXISTS (SELECT 1 FROM Pos WHERE Pos.kBestellung = tRMRetoure.kBestellung AND Pos.kArtikel = tRMRetourePos.kArtikel AND Pos.dErstellt >= @since)
					GROUP BY tRMRetourePos.kArtikel
				)
				,Period AS
				(
					SELECT
						Release.kArtikel
						,Release.CommonReleaseDate
						,CASE WHEN Release.CommonReleaseDate > @from THEN Release.CommonReleaseDate ELSE @from END AS 'ReviewStart'
					FROM
						(
							SELECT
								Core.kArtikel
								,CASE
									WHEN PS IS NOT NULL
										THEN CASE WHEN PS < RD THEN CASE WHEN RD > FB THEN FB ELSE RD END ELSE PS END
									ELSE CASE WHEN RD > FB THEN FB ELSE RD END
								END AS 'CommonReleaseDate'
							FROM
								(
									SELECT
										Products.kArtikel
										,tArtikel.dErscheinungsdatum AS 'RD'
										,(SELECT MIN(tWarenLagerAusgang.dErstellt) FROM { db.Database }.dbo.tWarenLagerAusgang WHERE tWarenLagerAusgang.kArtikel = Products.kArtikel AND tWarenLagerAusgang.kLieferscheinPos != 0) AS 'FB'
										,(SELECT MIN(tWarenLagerEingang.dErstellt) FROM { db.Database }.dbo.tWarenLagerEingang WHERE tWarenLagerEingang.kArtikel = Products.kArtikel AND tWarenLagerEingang.fAnzahl > 0) AS 'PS'
									FROM
										Products
										LEFT JOIN { db.Database }.dbo.tArtikel ON Products.kArtikel = tArtikel.kArtikel
								)[Core]
						)[Release]
				)
				,Hist AS
				(
					SELECT
						tArtikelHistory.kArtikel
						,tArtikelHistory.dGebucht
						,tArtikelHistory.fLagerBestandGesamt
						,tArtikelHistory.fVerfuegbar
						,ISNULL(LEAD(tArtikelHistory.dGebucht) OVER (PARTITION BY tArtikelHistory.kArtikel ORDER BY tArtikelHistory.dGebucht),@to) AS 'dNext'
					FROM
						{ db.Database }.dbo.tArtikelHistory
						INNER JOIN Products ON tArtikelHistory.kArtikel = Products.kArtikel
					WHERE
						tArtikelHistory.fAnzahl != 0
						AND tArtikelHistory.dGebucht <= @to
				)
				,History AS
				(
					SELECT
						Hist.kArtikel
						,MAX(Hist.dGebucht) AS 'MaxDate'
						,MIN(Hist.dGebucht) AS 'FirstBookingDate'
						,MIN(CASE WHEN Hist.fLagerBestandGesamt > 0 THEN Hist.dGebucht END) AS 'FirstPositiveStockEverDate'
						,MIN(CASE WHEN Hist.fLagerBestandGesamt > 0 AND Hist.dGebucht >= Period.ReviewStart THEN Hist.dGebucht END) AS 'FirstPositiveStockDate'
						,MAX(CASE WHEN Hist.fLagerBestandGesamt <= 0 THEN Hist.dGebucht END) AS 'LastNullStockDate'
						,MAX(CASE WHEN Hist.fLagerBestandGesamt > 0 THEN Hist.dGebucht END) AS 'LastPositiveStockDate'
						,MAX(CASE WHEN Hist.dGebucht >= @from THEN 1 ELSE 0 END) AS 'BookedInReviewPeriod'
						,SUM(CASE WHEN Hist.fLagerBestandGesamt <= 0 AND Hist.dNext > Period.ReviewStart
							THEN DATEDIFF(DAY,CASE WHEN Hist.dGebucht > Period.ReviewStart THEN Hist.dGebucht ELSE Period.ReviewStart END,Hist.dNext) ELSE 0 END) + { notInStockGap } AS 'DaysNotInStock'
						,SUM(CASE WHEN Hist.fVerfuegbar <= 0 AND Hist.dNext > Period.ReviewStart
							THEN DATEDIFF(DAY,CASE WHEN Hist.dGebucht > Period.ReviewStart THEN Hist.dGebucht ELSE Period.ReviewStart END,Hist.dNext) ELSE 0 END) + { notInStockGap } AS 'DaysNotAvailable'
					FROM
						Hist
						INNER JOIN Period ON Hist.kArtikel = Period.kArtikel
					GROUP BY Hist.kArtikel, Period.ReviewStart
				)
				SELECT
					Products.kArtikel AS 'Key'
					,History.MaxDate
					,tArtikel.cArtNr AS 'SKU'
					,tArtikel.cBarcode AS 'EAN'
					,tArtikel.cHAN AS 'HAN'
					,tArtikelBeschreibung.cName AS 'ProductTitle'
					,tArtikel.dErscheinungsdatum AS 'ReleaseDate'
					,Period.CommonReleaseDate
					,tArtikel.dErstelldatum AS 'DateCreated'
					,History.FirstPositiveStockEverDate
					,History.FirstPositiveStockDate
					,History.LastNullStockDate
					,History.LastPositiveStockDate
					,History.FirstBookingDate
					,(SELECT MIN(tBestellung.dErstellt) FROM { db.Database }.dbo.tbestellpos
						LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
						WHERE tbestellpos.tArtikel_kArtikel = Products.kArtikel AND tBestellung.cType = 'B') AS 'FirstSaleDate'
					,CONVERT(INT,ISNULL(tlagerbestand.fLagerbestand,0)) AS 'Stock'
					,CONVERT(INT,ISNULL(tlagerbestand.fLagerbestandEigen,0)) AS 'OwnStock'
					,CONVERT(INT,ISNULL(tlagerbestand.fVerfuegbar,0)) AS 'AvailableStock'
					,CONVERT(INT,ISNULL(tlagerbestand.fInAuftraegen,0)) AS 'InOrders'
					,CONVERT(INT,ISNULL(tlagerbestand.fZulauf,0)) AS 'InFlow'
					,ISNULL(Sales.RealAvgNetSalesPrice,0) AS 'RealAvgNetSalesPrice'
					,ISNULL(Sales.AvgNetSalesPrice,0) AS 'AvgNetSalesPrice'
					,ISNULL(Sales.TaxRate,0) AS 'TaxRate'
					,ISNULL(tliefartikel.fEKNetto,0) AS 'VendorCostPrice'
					,ISNULL(tArtikel.fEKNetto,0) AS 'ProductCostPrice'
					,ISNULL({ salesPrice },0) AS 'ProductSalesPrice'
					,CONVERT(INT,ISNULL(History.DaysNotInStock,0)) AS 'DaysNotInStock'
					,CONVERT(INT,ISNULL(History.DaysNotAvailable,0)) AS 'DaysNotAvailable'
					,ISNULL(Sales.SoldSum,0) AS 'SoldSum'
					,ISNULL(Returns.ReturnedQty,0) AS 'ReturnedQty'
					,ISNULL(Sales.SoldInReviewPeriod,0) AS 'SoldInReviewPeriod'
					,tlieferant.cFirma AS 'StandardSupplier'
					,ISNULL(CASE WHEN tliefartikel.fEKNetto > 0 THEN tliefartikel.fEKNetto ELSE tArtikel.fLetzterEK END,0) AS 'ExpectedPurchasePrice'
					,CONVERT(INT,ISNULL(tliefartikel.nMindestAbnahme,0)) AS 'MinimumOrder'
					,CONVERT(INT,ISNULL(tliefartikel.nAbnahmeIntervall,0)) AS 'PickupInterval'
					,ISNULL(tArtikel.kWarengruppe,0) AS 'ProductGroupKey'
					,tWarengruppe.cName AS 'ProductGroup'
					,CASE
						WHEN tArtikel.kStueckliste != 0 THEN 'Stückliste'
						WHEN tArtikel.nIstVater = 1 THEN 'Vaterartikel'
						WHEN tArtikel.kVaterArtikel != 0 THEN 'Kindartikel'
						ELSE 'Standardartikel'
					END AS 'ProductType'
					,CONVERT(BIT,ISNULL(History.BookedInReviewPeriod,0)) AS 'BookedInReviewPeriod'
					,ISNULL(Cost.TotalEK,0) AS 'TotalEK'
					,CONVERT(INT,ISNULL(Delivery.Days,0)) AS 'DefaultDeliveryTime'
					,CONVERT(INT,ISNULL(tliefartikel.nLieferzeit,0)) AS 'ProductDeliveryTime'
					,CONVERT(INT,CASE WHEN tliefartikel.nLieferzeit > 0 THEN tliefartikel.nLieferzeit ELSE ISNULL(Delivery.Days,0) END) AS 'FallbackDeliveryTime'
					,ISNULL(Cost.AvgCostPrice,0) AS 'AvgCostPrice'
					,CASE WHEN Period.ReviewStart < @to THEN DATEDIFF(DAY,Period.ReviewStart,@to) ELSE 0 END AS 'ReviewPeriodDays'
				FROM
					Products
					LEFT JOIN Period ON Products.kArtikel = Period.kArtikel
					LEFT JOIN History ON Products.kArtikel = History.kArtikel
					LEFT JOIN Sales ON Products.kArtikel = Sales.kArtikel
					LEFT JOIN Cost ON Products.kArtikel = Cost.kArtikel
					LEFT JOIN Returns ON Products.kArtikel = Returns.kArtikel
					LEFT JOIN { db.Database }.dbo.tArtikel ON Products.kArtikel = tArtikel.kArtikel
					LEFT JOIN { db.Database }.dbo.tArtikelBeschreibung ON Products.kArtikel = tArtikelBeschreibung.kArtikel
						AND tArtikelBeschreibung.kSprache = 1
						AND tArtikelBeschreibung.kShop = 0
						AND tArtikelBeschreibung.kPlattform = 1
					LEFT JOIN { db.Database }.dbo.tWarengruppe ON tArtikel.kWarengruppe = tWarengruppe.kWarengruppe
					LEFT JOIN { db.Database }.dbo.tlagerbestand ON Products.kArtikel = tlagerbestand.kArtikel
					LEFT JOIN { db.Database }.dbo.tliefartikel ON Products.kArtikel = tliefartikel.tArtikel_kArtikel AND tliefartikel.nStandard = 1
					LEFT JOIN { db.Database }.dbo.tlieferant ON tliefartikel.tLieferant_kLieferant = tlieferant.kLieferant
					OUTER APPLY
						(
							SELECT AVG(SupplierItems.nLieferzeit) AS 'Days'
							FROM { db.Database }.dbo.tliefartikel SupplierItems
							WHERE SupplierItems.tLieferant_kLieferant = tliefartikel.tLieferant_kLieferant AND SupplierItems.nLieferzeit > 0
						)[Delivery]";

            // CostRowsQuery refers to @lower and @upper, so the thresholds are bound under those
            // names, and fallbackCost keeps its own name because the fallback text is "*
            // @fallbackCost". ReviewPeriodDays in the result is the days from ReviewStart to to,
            // or 0 when ReviewStart is not before to.
            return await GetAllByDataAsync<PotentialanalysisModel, object>(query, new { from, to, since, fallbackCost, lower = lowerThreshold, upper = upperThreshold }, db);
        }

        /// <summary>
        /// Body of the Pos CTE shared by the product statistics and the potential analysis: the
        /// article lines of type 'B' orders that are not cancelled and were created in the given
        /// period, narrowed by every active filter. DISTINCT undoes the repetition that the
        /// tliefartikel join for supplier filters brings.
        /// </summary>
        private static string PositionsQuery(SQLConnectionModel db, List<SQLFilter> filters, string period)
        {
            // The tArtikel join is always present so filters on tArtikel columns resolve. Pos
            // exposes tArtikel_kArtikel as kArtikel, the name on which the outer queries and
            // CostRowsQuery join.
            StringBuilder query = new StringBuilder($@"
					SELECT DISTINCT
						tbestellpos.kBestellPos
						,tBestellung.kBestellung
						,tBestellung.dErstellt
						,tbestellpos.tArtikel_kArtikel AS 'kArtikel'
						,tbestellpos.nAnzahl
						,tbestellpos.fVKNetto
						,tbestellpos.fRabatt
						,tbestellpos.fMwSt
						,tbestellpos.fEKNetto
					FROM
						{ db.Database }.dbo.tbestellpos
						LEFT JOIN { db.Database }.dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
						LEFT JOIN { db.Database }.dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");

            // The join follows the same active-filter rule as the append loop below, so a
            // NULL-condition filter naming tliefartikel adds neither the join nor a condition.
            if (filters.Exists(f => f.Condition != SQLFILTERCONDITIONS.NULL && f.Names("tliefartikel")))
            {
                query.Append($@"
						LEFT JOIN { db.Database }.dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

            // The period text is spliced as written and must be a complete condition on
            // tBestellung and parameters, such as the BETWEEN tests the two callers pass. Lines
            // without an article (tArtikel_kArtikel 0) are left out.
            query.Append($@"
					WHERE
						tbestellpos.tArtikel_kArtikel != 0
						AND tBestellung.cType = 'B'
						AND tBestellung.nStorno = 0
						AND { period } ");

            // Filter texts follow the period condition and therefore need their own leading
            // connector; NULL-condition filters are skipped, as in the join test.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                    query.Append(f.GetExpression(false));
            }

            return query.ToString();
        }

        /// <summary>
        /// One row per stock issue of a line of source (rows shaped like Pos) with its quantity
        /// (the line quantity when nothing was issued), its goods-receipt cost EKWE and the
        /// purchase price EK chosen as in GetMonthlyRevenueStatisticsByYear. fallback turns the
        /// list price into the fallback cost (e.g. "/ @ekfactor"); @lower and @upper bound the
        /// window. Products matching noCostFilter get EK 0.
        /// </summary>
        private static string CostRowsQuery(SQLConnectionModel db, string source, bool useUvp, string fallback, SQLFilter noCostFilter)
        {
            // listPrice is the basis for the plausibility window and for EKFB, and otherPrice
            // feeds the last resort EKFFB. When either is zero, below zero or NULL, the line's own
            // net price fVKNetto stands in.
            string listPrice = useUvp ? "tArtikel.fUVP" : "tArtikel.fVKNetto";
            string otherPrice = useUvp ? "tArtikel.fVKNetto" : "tArtikel.fUVP";

            // EK takes the first candidate lying strictly inside (LWR, UPR). Example with useUvp
            // false, fVKNetto 20, fallback "/ @ekfactor" with ekfactor 2, lower 0.2 and upper 1.5:
            // LWR = 20 × 0.2 = 4, EKFB = 20 / 2 = 10, UPR = 10 × 1.5 = 15. A receipt cost EKWE of
            // 12 wins. With EKWE 0 and EKSU 16, the test moves on to EKDFSU. Candidates that
            // ISNULL set to 0 fail whenever LWR is 0 or more. Each stock issue of a line is its
            // own row; a line without an issue keeps one row with its line quantity and EKWE 0.
            return $@"
						SELECT
							CORE.kBestellPos
							,CORE.kArtikel
							,CORE.Qty
							,CORE.EKWE
							,CASE
								WHEN CORE.NoCost = 1 THEN 0
								WHEN CORE.EKWE > CORE.LWR AND CORE.EKWE < CORE.UPR THEN CORE.EKWE
								WHEN CORE.EKSU > CORE.LWR AND CORE.EKSU < CORE.UPR THEN CORE.EKSU
								WHEN CORE.EKDFSU > CORE.LWR AND CORE.EKDFSU < CORE.UPR THEN CORE.EKDFSU
								WHEN CORE.EKLAST > CORE.LWR AND CORE.EKLAST < CORE.UPR THEN CORE.EKLAST
								WHEN CORE.EKAVG > CORE.LWR AND CORE.EKAVG < CORE.UPR THEN CORE.EKAVG
								WHEN CORE.EKVK > CORE.LWR AND CORE.EKVK < CORE.UPR THEN CORE.EKVK
								WHEN CORE.EKFB > CORE.LWR AND CORE.EKFB < CORE.UPR THEN CORE.EKFB
								ELSE CORE.EKFFB
							END AS 'EK'
						FROM
							(
								SELECT
									Pos.kBestellPos
									,Pos.kArtikel
									,ISNULL(tWarenLagerAusgang.fAnzahl,Pos.nAnzahl) AS 'Qty'
									,ISNULL(tWarenLagerEingang.fEKEinzel,0) AS 'EKWE'
									,ISNULL(tliefartikel.fEKNetto,0) AS 'EKSU'
									,ISNULL(tstandardliefartikel.fEKNetto,0) AS 'EKDFSU'
									,ISNULL(tArtikel.fEKNetto,0) AS 'EKAVG'
									,ISNULL(tArtikel.fLetzterEK,0) AS 'EKLAST'
									,ISNULL(Pos.fEKNetto,0) AS 'EKVK'
									,ISNULL(CASE WHEN { listPrice } > 0 THEN { listPrice } ELSE Pos.fVKNetto END { fallback },0) AS 'EKFB'
									,ISNULL(CASE WHEN { otherPrice } > 0 THEN { otherPrice } ELSE Pos.fVKNetto END { fallback },0) AS 'EKFFB'
									,ISNULL(CASE WHEN { listPrice } > 0 THEN { listPrice } ELSE Pos.fVKNetto END * @lower,0) AS 'LWR'
									,ISNULL((CASE WHEN { listPrice } > 0 THEN { listPrice } ELSE Pos.fVKNetto END { fallback }) * @upper,0) AS 'UPR'
									,{ (noCostFilter == null ? "0" : $"CASE WHEN { noCostFilter.StandAloneCondition() } THEN 1 ELSE 0 END") } AS 'NoCost'
								FROM
									{ source }
									LEFT JOIN { db.Database }.dbo.tLieferscheinPos ON tLieferscheinPos.kBestellPos = Pos.kBestellPos
									LEFT JOIN { db.Database }.dbo.tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
									LEFT JOIN { db.Database }.dbo.tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang
									LEFT JOIN { db.Database }.dbo.tLieferantenBestellungPos ON tWarenLagerEingang.kLieferantenBestellungPos = tLieferantenBestellungPos.kLieferantenBestellungPos
									LEFT JOIN { db.Database }.dbo.tLieferantenBestellung ON tLieferantenBestellungPos.kLieferantenBestellung = tLieferantenBestellung.kLieferantenBestellung
									LEFT JOIN { db.Database }.dbo.tliefartikel ON Pos.kArtikel = tliefartikel.tArtikel_kArtikel AND tLieferantenBestellung.kLieferant = tliefartikel.tLieferant_kLieferant
									LEFT JOIN { db.Database }.dbo.tliefartikel tstandardliefartikel ON Pos.kArtikel = tstandardliefartikel.tArtikel_kArtikel AND tstandardliefartikel.nStandard = 1
									LEFT JOIN { db.Database }.dbo.tArtikel ON Pos.kArtikel = tArtikel.kArtikel
							)CORE ";
        }
    }
}
