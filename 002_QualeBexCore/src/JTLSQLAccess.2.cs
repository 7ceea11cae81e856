using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess : SQLAccess
    {
        /// <summary>
        /// Returns the stock movement history of one product. Each row's DaysNotInStock and
        /// DaysNotAvailable count the days since the previous booking when the stock after that
        /// previous booking was zero or below, e.g. previous booking on the 3rd left total stock 0
        /// and this booking is on the 10th, giving 7. The first row of a product has no previous
        /// booking, so LAG yields NULL and the CASE returns 0.
        /// </summary>
        public static async Task<Transact<List<ProductHistory>>> GetProductHistoryByProductKey(SQLConnectionModel db, int productKey, List<SQLFilter> filters)
        {
            StringBuilder expression = new StringBuilder();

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
            // Filter expressions are appended after the WHERE clause, so each must start with its
            // own connector to extend the existing conditions on fAnzahl and kArtikel.
            foreach (SQLFilter f in filters)
            {
                expression.Append(f.GetExpression(false));
            }

            return await GetAllByDataAsync<ProductHistory, object>(expression.ToString(), new { productKey = productKey }, db);
        }

        /// <summary>
        /// Returns one row per calendar day on which the product was ordered. QtyPerOrder is a SQL
        /// division of the summed quantity by the order count, so it takes the integer or decimal
        /// behaviour of nAnzahl's column type.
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
            // Filters must be appended before the GROUP BY below; placed after it they would
            // produce invalid SQL.
            foreach (SQLFilter f in filters)
            {
                expression.Append(f.GetExpression(false));
            }

            expression.Append(@"
					GROUP BY
						CONVERT(DATE,tBestellung.dErstellt)");

            return await GetAllByDataAsync<ProductSale, object>(expression.ToString(), new { productKey = productKey }, db);
        }

        /// <summary>
        /// Builds a twelve-row comparison of the product's monthly sales in the calendar year of
        /// 'to' and the year before. The VALUES list guarantees a row for every month even when
        /// neither year has sales; months without sales keep NULL in the set and order columns,
        /// while the Sold totals are turned into 0 by ISNULL.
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
            // 'to' is used only for its year, e.g. any date in 2024 compares 2024 with 2023
            // whatever the day or month.
            return await GetAllByDataAsync<ProductYearSale, object>(expression.ToString(), new { productKey = productKey, to = to }, db);
        }

        /// <summary>
        /// Returns one row per month of the given year with order counts, cancellations and net and
        /// gross order values, taking only orders whose cType is 'B'. The recursive Months CTE
        /// produces 1 to 12, so every month appears even without orders.
        /// </summary>
        public static async Task<Transact<List<MonthSalesStatistics>>> GetMonthlySalesStatisticsByYear(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {
            StringBuilder expression = new StringBuilder();

            // The USE switches the connection's database so the CTEs below can name tables without
            // the database prefix; @year arrives as a Dapper parameter, not via the commented
            // DECLARE.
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
                expression.Append(" \r\n" +
$@"						LEFT JOIN { db.Database }.dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            // Unlike the tArtikel check, this join is added for any filter naming tliefartikel,
            // regardless of its condition.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel")) != -1)
            {
                expression.Append(@"
						LEFT JOIN " + db.Database + ".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
            }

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

            // OrdersCount and CanceledOrdersCount read Orders, not OrdersPos, so the product
            // filters appended above narrow only the order values, never the order counts or the
            // cancel rate.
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
					,OrdersCount.OrdersCount - CanceledOrdersCount.OrdersCount AS 'NotCanceledOrders'
					,CAST(CONVERT(FLOAT,CanceledOrdersCount.OrdersCount) / CONVERT(FLOAT,OrdersCount.OrdersCount) * 100 as decimal(34,2)) AS 'CancelRate'
					,OrderValue.Rev AS 'NetOrdersValue'
					,OrderValue.RevBrutto AS 'GrossOrdersValue'
					,OrderValue.RevCanceled AS 'NetCanceledOrdersValue'
					,OrderValue.RevCanceledBrutto AS 'GrossCanceledOrdersValue'
					,(OrderValue.Rev - OrderValue.RevCanceled) / (OrdersCount.OrdersCount - CanceledOrdersCount.OrdersCount) AS 'AvgBasket'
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
            // but no cancellations also gives NULL CanceledOrders, NotCanceledOrders and
            // CancelRate because the LEFT JOIN supplies NULL.
            return await GetAllByDataAsync<MonthSalesStatistics, object>(expression.ToString(), new {year = year }, db);
        }
    }
}
