using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;

namespace QualeBex.Core
{
	public partial class JTLSQLAccess16 : SQLAccess
	{
		/// <summary>
		/// Returns the booking history of one product, one row per history entry with a non-zero
		/// quantity. DaysNotInStock and DaysNotAvailable count the days since the previous booking
		/// when that previous booking left total or available stock at zero or below. For example,
		/// a booking on the 10th that leaves total stock at 0, followed by one on the 14th, gives 4
		/// on the row of the 14th. The first row of a product has no predecessor, so LAG yields
		/// NULL, the comparison fails and the value is 0.
		/// </summary>
		public async static Task<Transact<List<ProductHistory>>> GetProductHistoryByProductKey(
			SQLConnectionModel db
		,	int productKey
		,	List<SQLFilter> filters
		)
		{

			var query = new StringBuilder();

			query.Append(
				@"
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
					,tAuftrag.cAuftragsNr AS 'OrderNo'
					,tArtikelHistory.fEKNetto AS 'HistoryCostPrice'
					,tWarenLagerEingang.fEKEinzel AS 'CostPrice'
					,((100 + tAuftragPosition.fMwSt)/100) * tAuftragPosition.fVKNetto AS 'SalesPrice'
					,tAuftragPosition.fAnzahl * tWarenLagerEingang.fEKEinzel AS 'CostOfSales'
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
					" + db.Database + @".dbo.tArtikelHistory
					LEFT JOIN " + db.Database + @".dbo.tArtikel ON tArtikelHistory.kArtikel = tArtikel.kArtikel
					LEFT JOIN " + db.Database + @".dbo.tBuchungsArt ON tArtikelHistory.kBuchungsart = tBuchungsArt.kBuchungsart
					LEFT JOIN " + db.Database + @".Verkauf.tAuftragPosition ON tArtikelHistory.kBestellPos = tAuftragPosition.kAuftragPosition
					LEFT JOIN " + db.Database + @".Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
					LEFT JOIN " + db.Database + @".dbo.tLieferscheinPos ON tAuftragPosition.kAuftragPosition =  tLieferscheinPos.kBestellPos
					LEFT JOIN " + db.Database + @".dbo.tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
					LEFT JOIN " + db.Database + @".dbo.tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang
				WHERE
					tArtikelHistory.fAnzahl != 0
					AND tArtikelHistory.kArtikel = @productKey
"
			);

			// Each filter expression is appended straight after the WHERE clause, so it has to
			// start with its own connector such as AND. An empty list leaves the query filtering
			// only on product key and non-zero quantity.
			foreach(SQLFilter filter in filters)
			{
				query.Append(
					filter.GetExpression(false)
				);
			}
			
			// Only productKey is passed as a parameter. The database name and the filter text are
			// concatenated into the SQL itself.
			return await JTLSQLAccess16.GetAllByDataAsync<ProductHistory,object>(query.ToString(), new { productKey = productKey }, db);
		}

		/// <summary>
		/// Returns daily sales of one product, grouped by the calendar date of order creation.
		/// QtyPerOrder divides total quantity by the order count per day. Each group holds at least
		/// one row, so the divisor is never zero here.
		/// </summary>
		public async static Task<Transact<List<ProductSale>>> GetProductSaleStatistics
		(
			SQLConnectionModel db
		,	int productKey
		,	List<SQLFilter> filters
		)
		{
			var query = new StringBuilder();

			// The self join with SetList matches the same position row only when
			// kAuftragStueckliste is non-zero. SoldInSet therefore sums the quantity of the
			// positions that belong to a set, and is 0 when none do.
			query.Append(
				@"
					SELECT
						CONVERT(DATE,tAuftrag.dErstellt) AS 'SaleDay'
						,SUM(tAuftragPosition.fAnzahl) AS 'Sold'
						,ISNULL(SUM(SetList.fAnzahl),0) AS 'SoldInSet'
						,COUNT(tAuftrag.kAuftrag) AS 'Orders'
						,SUM(tAuftragPosition.fAnzahl) / COUNT(tAuftrag.kAuftrag) AS 'QtyPerOrder'
					FROM
						" + db.Database + @".Verkauf.tAuftragPosition
						LEFT JOIN " + db.Database + @".Verkauf.tAuftragPosition SetList ON tAuftragPosition.kAuftragPosition = SetList.kAuftragPosition AND SetList.kAuftragStueckliste != 0 
						LEFT JOIN " + db.Database + @".Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
					WHERE 
						tAuftragPosition.kArtikel = @productKey 
						AND tAuftrag.dErstellt IS NOT NULL "
			);

			// Filters must come before the GROUP BY appended below. They are added to the WHERE
			// clause, so each has to carry its own leading connector.
			foreach(SQLFilter filter in filters)
			{
				query.Append(
						filter.GetExpression(false)
				);
			}

			query.Append(
					@"
					GROUP BY
						CONVERT(DATE,tAuftrag.dErstellt)"
			);

			return await JTLSQLAccess16.GetAllByDataAsync<ProductSale,object>(query.ToString(),new { productKey = productKey }, db);

		}



		/// <summary>
		/// Builds a month-by-month table of sales for the year of "to" and the year before it. The
		/// VALUES list always yields all twelve months, and a month with no sales keeps NULLs from
		/// the LEFT JOINs. Sales columns are wrapped in ISNULL, but the SoldInSet-based columns are
		/// not, so the not-in-set figures can come back NULL for such a month. For example, with to
		/// = 2024-03-01 the query compares 2023 with 2024.
		/// </summary>
		public async static Task<Transact<List<ProductYearSale>>> GetProductSaleStatisticsPerYear
		(
			SQLConnectionModel db
		,	int productKey
		,	DateTime to
		)
		{
			var query = new StringBuilder();

			query.Append(
					@"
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
									DATEPART(MONTH,tAuftrag.dErstellt) AS 'SaleDay'
									,SUM(tAuftragPosition.fAnzahl) AS 'Sold'
									,ISNULL(SUM(SetList.fAnzahl),0) AS 'SoldInSet'
									,COUNT(tAuftrag.kAuftrag) AS 'Orders'
									,SUM(tAuftragPosition.fAnzahl) / COUNT(tAuftrag.kAuftrag) AS 'QtyPerOrder'
								FROM
									" + db.Database + @".Verkauf.tAuftragPosition
									LEFT JOIN " + db.Database + @".Verkauf.tAuftragPosition SetList ON tAuftragPosition.kAuftragPosition = SetList.kAuftragPosition AND SetList.kAuftragStueckliste != 0 
									LEFT JOIN " + db.Database + @".Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
								WHERE 
									tAuftragPosition.kArtikel = @productKey
									AND tAuftrag.dErstellt IS NOT NULL
									AND YEAR(tAuftrag.dErstellt) = DATEPART(YEAR,DATEADD(YEAR,-1,@to))
								GROUP BY
									DATEPART(MONTH,tAuftrag.dErstellt)
							)[LastYear] ON SalesMonth = LastYear.SaleDay
						LEFT JOIN
							(
								SELECT
									DATEPART(MONTH,tAuftrag.dErstellt) AS 'SaleDay'
									,SUM(tAuftragPosition.fAnzahl) AS 'Sold'
									,ISNULL(SUM(SetList.fAnzahl),0) AS 'SoldInSet'
									,COUNT(tAuftrag.kAuftrag) AS 'Orders'
									,SUM(tAuftragPosition.fAnzahl) / COUNT(tAuftrag.kAuftrag) AS 'QtyPerOrder'
								FROM
									" + db.Database + @".Verkauf.tAuftragPosition
									LEFT JOIN " + db.Database + @".Verkauf.tAuftragPosition SetList ON tAuftragPosition.kAuftragPosition = SetList.kAuftragPosition AND SetList.kAuftragStueckliste != 0 
									LEFT JOIN " + db.Database + @".Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag

								WHERE 
	
									tAuftragPosition.kArtikel = @productKey
									AND tAuftrag.dErstellt IS NOT NULL
									AND YEAR(tAuftrag.dErstellt) = DATEPART(YEAR,@to)
								GROUP BY
									DATEPART(MONTH,tAuftrag.dErstellt)
							)[ThisYear] ON SalesMonth = ThisYear.SaleDay
					ORDER BY SalesMonth"
			);

			// Only the year of "to" is used. The rest of the date has no effect on the result.
			return await JTLSQLAccess16.GetAllByDataAsync<ProductYearSale,object>(query.ToString(),new { productKey = productKey, to = to }, db);

		}

		/// <summary>
		/// Returns twelve monthly rows for the given year, covering order count, cancelled orders,
		/// cancel rate, net and gross revenue, average basket and min/max order value. The Orders
		/// CTE keeps only orders with nType = 1. The SQL switches the session to the target
		/// database with USE, so the CTEs reference tables without a database prefix.
		/// </summary>
		public async static Task<Transact<List<MonthSalesStatistics>>> GetMonthlySalesStatisticsByYear
		(
			SQLConnectionModel db
		,	int year
		,	List<SQLFilter> filters
		)
		{
			var query = new StringBuilder();

			query.Append(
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
						,MONTH(tAuftrag.dErstellt) AS 'OrderMonth'
					FROM
						Verkauf.tAuftrag
					WHERE
						YEAR(tAuftrag.dErstellt) = @year
						AND tAuftrag.nType = 1
				)
				,OrdersPos AS
				(
					SELECT
						Orders.OrderMonth
						,Orders.nStorno
						,tAuftragPosition.*
					FROM
						Orders
						LEFT JOIN Verkauf.tAuftragPosition ON Orders.kAuftrag = tAuftragPosition.kAuftrag
						LEFT JOIN Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
"
			);

			// The tArtikel join is added only when an active filter references that table. Without
			// it, such a filter expression would name an unknown table.
			if(filters.FindIndex(
				filter =>
					filter.Column.Contains("tArtikel")
					&& filter.Condition != SQLFILTERCONDITIONS.NULL
					) != -1)
			{
				query.Append(
						" \r\n\t\t\t\t\t\tLEFT JOIN " + db.Database + ".dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");
			}
			// This check ignores the filter condition, so the tliefartikel join is added even for
			// filters whose condition is None.
			if(filters.FindIndex(
				filter =>
					filter.Column.Contains("tliefartikel")
					) != -1)
			{
				query.Append(
						@"
						LEFT JOIN " + db.Database + ".dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
			}

			// The "1 = 1" lets every filter expression start with its own connector. The filters
			// end up inside the OrdersPos CTE, so they narrow positions only, while order counts
			// still come from the unfiltered Orders CTE.
			query.Append(
									$@"
					WHERE
						1 = 1 ");

			foreach(SQLFilter filter in filters)
			{
				// Filters with condition None are skipped here as well, matching the tArtikel join
				// check.
				if(filter.Condition != SQLFILTERCONDITIONS.NULL)
					query.Append(
										filter.GetExpression(false)
					);
			}

			// MinOrder uses a very large sentinel for cancelled or zero-revenue orders, so a month
			// without a qualifying order reports that sentinel instead of NULL. CancelRate and
			// AvgBasket divide by the order count and the non-cancelled count, and months with no
			// orders yield NULL through the LEFT JOINs. For example, 40 orders with 4 cancelled
			// give a CancelRate of 10.00.
			query.Append(
									$@"

				)
				,OrdersCount AS
				(
					SELECT
						COUNT(kAuftrag) AS 'OrdersCount'
						,MONTH(dErstellt) AS 'OrdersMonth'
					FROM
						Orders
	
					GROUP BY MONTH(dErstellt)
				),
				CanceledOrdersCount AS
				(
					SELECT
						COUNT(kAuftrag) AS 'OrdersCount'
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
								,OrdersPos.kAuftrag
								,OrdersPos.nStorno
			
								,SUM(OrdersPos.fAnzahl * OrdersPos.fVKNetto * ((100 - OrdersPos.fRabatt) / 100)) AS 'Rev'
								,SUM(OrdersPos.fAnzahl * OrdersPos.fVKNetto * ((OrdersPos.fMwSt + 100) / 100) * ((100 - OrdersPos.fRabatt) / 100)) AS 'RevBrutto'
								,SUM
								(
									CASE
										WHEN OrdersPos.nStorno != 0
											THEN OrdersPos.fAnzahl * OrdersPos.fVKNetto * ((100 - OrdersPos.fRabatt) / 100)
										ELSE 0
									END
								) AS 'RevCanceled'
								,SUM
								(
									CASE
										WHEN OrdersPos.nStorno != 0
											THEN OrdersPos.fAnzahl * OrdersPos.fVKNetto * ((OrdersPos.fMwSt + 100) / 100) * ((100 - OrdersPos.fRabatt) / 100)
										ELSE 0
									END
								) AS 'RevCanceledBrutto'
							FROM
								OrdersPos
							GROUP BY
								OrdersPos.kAuftrag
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
					--,OrderValue.kAuftrag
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

			// The year is passed as the @year parameter. The commented-out DECLARE means the value
			// comes only from this parameter.
			return await JTLSQLAccess16.GetAllByDataAsync<MonthSalesStatistics,object>(query.ToString(),new { year = year }, db);
		}
	}
}
