/*
 * Builds SQL Server SELECT queries for customer and product statistics and runs them against the
 * catalog named in db.Database. The result sets cover per-customer order, return, credit and
 * cancellation figures, monthly order counts for one customer in one year, and start values and
 * per-article shares for a topseller period. Each method assembles T-SQL in a StringBuilder,
 * writes db.Database into the text as the catalog name where it is used, and passes dates, keys
 * and day counts as named parameters to GetAllByDataAsync or GetSingleByDataAsync. The methods
 * share no state. Most queries count only sales from orders with nType = 1, nStorno = 0 and a
 * non-zero kArtikel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using System.Data.SqlClient;
using Dapper;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess16 : SQLAccess
    {
        /// <summary>
        /// gets from the database all customers statistics ordered by the net total of all orders.
        /// </summary>
        /// <param name="from">order lower date limit</param>
        /// <param name="to">order upper date limit</param>
        /// <param name="buyingCustomersOnly">quickfiltering of customers with at least one order</param>
        public static async Task<Transact<List<CustomerStatistic>>> GetAllCustomerStatistics(SQLConnectionModel db,SQLFilter customerFilter,DateTime from,DateTime to,bool buyingCustomersOnly)
        {
            // The text is built in three parts that must keep this order: the CTE query ending in
            // the final FROM, then the optional WHERE and filter, then ORDER BY. The WHERE and
            // filter attach to the final SELECT, and ORDER BY has to come last. Placeholders {1}
            // and {2} land only in commented-out SQL lines, so the dates that filter rows reach
            // the query through the @from and @to parameters.
            StringBuilder sb = new StringBuilder();

            // Every {n} placeholder except 1 and 2 is the same db.Database name, so all tables are
            // read from one catalog. RetPos and CreditPos are summed per order and article, with
            // the credit price weighted by quantity, before they are joined to order lines on
            // article and order, so several return or credit lines do not repeat an order line.
            // CancelQuote uses integer division, so 1 cancelled of 3 orders gives 100/3 = 33.
            // RetQuote is computed on whatever types fAnzahl has, and its zero guard only avoids
            // dividing by a zero QtySum. LastOrder looks at all order types and all dates, not
            // just the range.
            sb.Append(String.Format(@"
USE {0};
				--DECLARE @from AS DATETIME
				--DECLARE @to AS DATETIME
			--SET @from = '{1}'
			--SET @to = '{2}';
				WITH 
					RetPos AS
						(
							SELECT
								tRMRetoure.kBestellung
								,tRMRetourePos.kArtikel
								,SUM(tRMRetourePos.fAnzahl) AS 'fAnzahl'
							FROM
								{3}.dbo.tRMRetourePos
								LEFT JOIN {4}.dbo.tRMRetoure ON tRMRetourePos.kRMRetoure = tRMRetoure.kRMRetoure
								LEFT JOIN {5}.Verkauf.tAuftrag ON tRMRetoure.kBestellung = tAuftrag.kAuftrag
							WHERE tAuftrag.dErstellt BETWEEN @from AND @to
							GROUP BY tRMRetoure.kBestellung, tRMRetourePos.kArtikel
						)
					,CreditPos AS
						(
							SELECT
								tAuftrag.kAuftrag
								,tGutschriftPos.tArtikel_kArtikel AS 'kArtikel'
								,SUM(tGutschriftPos.nAnzahl) AS 'nAnzahl'
								,SUM(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto) / NULLIF(SUM(tGutschriftPos.nAnzahl), 0) AS 'fVKNetto'
							FROM
								{6}.dbo.tGutschriftPos
								LEFT JOIN {7}.dbo.tgutschrift ON tGutschriftPos.tGutschrift_kGutschrift = tgutschrift.kGutschrift
								LEFT JOIN {8}.Verkauf.tAuftragPosition ON tGutschriftPos.kBestellPos = tAuftragPosition.kAuftragPosition
								LEFT JOIN {9}.Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
								WHERE tAuftrag.dErstellt BETWEEN @from AND @to
								GROUP BY tAuftrag.kAuftrag, tGutschriftPos.tArtikel_kArtikel
						)
					,OrderPos AS
						(
							SELECT
								tAuftrag.kAuftrag
								,tAuftragPosition.fVKNetto
								,tAuftrag.kKunde
								,tAuftrag.cAuftragsNr
								,tAuftrag.dErstellt
								,tAuftragPosition.kArtikel
								,tAuftragPosition.fAnzahl
								,ISNULL(RetPos.fAnzahl,0) AS 'ffAnzahl'
								,ISNULL(CreditPos.nAnzahl,0) AS 'CreditCount'
								,ISNULL(CreditPos.fVKNetto,0) AS 'CreditNetto'
							FROM
								{10}.Verkauf.tAuftragPosition
								LEFT JOIN {11}.Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
								LEFT JOIN RetPos ON tAuftragPosition.kArtikel = RetPos.kArtikel AND tAuftrag.kAuftrag = RetPos.kBestellung
								LEFT JOIN CreditPos ON tAuftragPosition.kArtikel = CreditPos.kArtikel AND tAuftrag.kAuftrag = CreditPos.kAuftrag
							WHERE
								tAuftragPosition.kArtikel != 0
								AND tAuftrag.nStorno = 0
								AND tAuftrag.nType = 1
								AND tAuftrag.dErstellt BETWEEN @from AND @to
						)
					,CanceledOrders AS
						(
							SELECT
								AllOrders.kKunde AS 'kKunde'
								,AllOrdersCount
								,ISNULL(CanceledOrdersCount,0) AS 'CanceledOrdersCount'
								,CASE WHEN AllOrdersCount = 0 THEN
										0
									ELSE
										ISNULL(CanceledOrdersCount * 100 / AllOrdersCount,0)
									END AS 'CancelQuote'
							FROM
								(
									SELECT
										tAuftrag.kKunde
										,COUNT(tAuftrag.kAuftrag) AS 'AllOrdersCount'
									FROM
										{12}.Verkauf.tAuftrag
									WHERE
										tAuftrag.nType = 1
										AND tAuftrag.dErstellt BETWEEN @from AND @to
									GROUP BY tAuftrag.kKunde
								)[AllOrders]
								LEFT JOIN
									(
										SELECT
											tAuftrag.kKunde
											,COUNT(tAuftrag.kAuftrag) AS 'CanceledOrdersCount'
										FROM
											{13}.Verkauf.tAuftrag 
										WHERE
											tAuftrag.nStorno = 1
											AND tAuftrag.nType = 1
											AND tAuftrag.dErstellt BETWEEN @from AND @to
										GROUP BY tAuftrag.kKunde
									)[CanceledOrders] ON AllOrders.kKunde = CanceledOrders.kKunde
						)
					,OrderSum AS
						(
							SELECT
								Core.kKunde
								,COUNT(Core.kAuftrag) AS 'OrdersCount'
								,SUM(Core.Revenue) AS 'RevenueSum'
								,SUM(Core.QtySum) AS 'QtySum'
								,SUM(Core.RetQtySum) AS 'RetQtySum'
								,SUM(Core.CreditCount) AS 'CreditCount'
								,SUM(Core.CreditValue) AS 'CreditValue'
							FROM
								(
									SELECT
										OrderPos.kKunde AS 'kKunde'
										,OrderPos.kAuftrag
										,SUM(OrderPos.fAnzahl * OrderPos.fVKNetto) AS 'Revenue'
										,SUM(OrderPos.fAnzahl) AS 'QtySum'
										,SUM(OrderPos.ffAnzahl) AS 'RetQtySum'
										,SUM(OrderPos.CreditCount) AS 'CreditCount'
										,SUM(OrderPos.CreditCount * OrderPos.CreditNetto) AS 'CreditValue'
						
									FROM
										OrderPos
						 
									GROUP BY OrderPos.kKunde, OrderPos.kAuftrag
								)[Core]
							GROUP BY Core.kKunde
						)
					,LastOrder AS
						(
							SELECT
								tkunde.kKunde
								,MAX(tAuftrag.dErstellt) AS 'LastOrderDate'
							FROM
								{14}.dbo.tKunde
								LEFT JOIN {15}.Verkauf.tAuftrag ON tKunde.kKunde = tAuftrag.kKunde
							GROUP BY tkunde.kKunde
						)
					SELECT 
						tkunde.kKunde AS 'Key'
						,tKunde.cKundenNr AS 'CustomerNr'
						,tAdresse.cVorname AS 'FirstName'
						,tAdresse.cName AS 'LastName'
						,tAdresse.cFirma AS 'Company'
						,tAdresse.cMail AS 'Mail'
						,tkunde.cHerkunft AS 'Origin'
						,tkunde.cGeburtstag AS 'Birthday'
						,CASE 
							WHEN tkunde.cNewsletter = 'Y'
								THEN 1
							ELSE 0
						END AS 'NewsletterSubscriber'
						,tKundenKategorie.cName AS 'CustomerCategory'
						,tKundenGruppe.cName AS 'CustomerGroup'
						,tAdresse.cLand AS 'Country'
						,tAdresse.cISO AS 'CountryIso'
						,OrderSum.OrdersCount 
						,OrderSum.QtySum
						,OrderSum.RetQtySum
						,CASE WHEN OrderSum.QtySum = 0 THEN
								0
							ELSE
								OrderSum.RetQtySum * 100 / OrderSum.QtySum 
							END AS 'RetQuote'
						,OrderSum.RevenueSum
						,OrderSum.CreditCount
						,OrderSum.CreditValue
						,OrderSum.RevenueSum - OrderSum.CreditValue AS 'RevenueLessCredit'
						,CanceledOrders.CanceledOrdersCount
						,CanceledOrders.AllOrdersCount
						,CanceledOrders.CancelQuote
						,tkunde.dErstellt AS 'Created'
						,LastOrder.LastOrderDate
	
					FROM
						{16}.dbo.tkunde
						LEFT JOIN OrderSum ON tkunde.kKunde = OrderSum.kKunde
						LEFT JOIN CanceledOrders ON tkunde.kKunde = CanceledOrders.kKunde
						LEFT JOIN {17}.dbo.tAdresse ON tkunde.kKunde = tAdresse.kKunde AND tAdresse.nStandard = 1
						LEFT JOIN {18}.dbo.tKundenKategorie ON tkunde.kKundenKategorie = tKundenKategorie.kKundenKategorie
						LEFT JOIN {19}.dbo.tKundenGruppe On tkunde.kKundenGruppe = tKundenGruppe.kKundenGruppe
						LEFT JOIN LastOrder ON tkunde.kKunde = LastOrder.kKunde
				"
            ,db.Database
            ,from
            ,to
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ,db.Database
            ));

            // OrderSum is left-joined, so a customer with no qualifying order lines in the range
            // has a NULL OrdersCount, and NULL > 0 is not true. Customers whose orders in the
            // range were all cancelled or had no article lines are therefore dropped too.
            if (buyingCustomersOnly)
            {
                sb.AppendLine(" WHERE OrderSum.OrdersCount > 0 ");
            }

            // A null filter adds nothing, and every customer row (or every buying customer) is
            // returned.
            if (customerFilter != null)
            {
                // The flag passed to GetExpression is true exactly when no WHERE clause has been
                // appended before it.
                if (!buyingCustomersOnly)
                {
                    sb.AppendLine(customerFilter.GetExpression(true));
                }
                else
                {
                    sb.AppendLine(customerFilter.GetExpression(false));
                }
            }


            // RevenueSum is NULL for customers without orders in the range, and SQL Server sorts
            // NULL as the lowest value, so those customers come after all buying customers.
            sb.Append(@"
				ORDER BY OrderSum.RevenueSum DESC
				");

            // The property names from and to of the anonymous object match the @from and @to names
            // used throughout the SQL. The column aliases in the final SELECT, such as Key and
            // CustomerNr, are the names each result row carries.
            return await GetAllByDataAsync<CustomerStatistic, dynamic>(
                 sb.ToString()
                 , new { from, to }
                 , db);
        }

        /// <summary>
        /// Returns order counts per calendar month of year for the customer kKunde, one row for
        /// each month 1 to 12 in month order. Unlike the customer statistics, these counts include
        /// cancelled orders and every nType.
        /// </summary>
        public async static Task<Transact<List<CustomersMonthSalesStatistics>>> GetCustomersYearSalesStatistics(SQLConnectionModel db, int kKunde, int year)
        {
            // The SQL is fixed text, and kKunde and year are passed only as parameters.
            StringBuilder sb = new StringBuilder();

            // Table names here carry no database prefix, so they resolve in the database the
            // connection opens. The VALUES list keeps all twelve months: a month with no orders
            // gets OrdersCount 0 through ISNULL, but its Key is NULL, because Core.kKunde comes
            // from the unmatched side of the join. For example, orders in months 2 and 5 only give
            // ten rows with Key NULL and two rows carrying the customer key.
            sb.Append(@"
				SELECT
					Core.kKunde AS 'Key'
					,SalesMonth AS 'Month'
					,ISNULL(Orders,0) AS 'OrdersCount'
				FROM
					(VALUES (1),(2),(3),(4),(5),(6),(7),(8),(9),(10),(11),(12)) v(SalesMonth)
					LEFT JOIN
						(
							SELECT 
								tkunde.kKunde
								,MONTH(tAuftrag.dErstellt) AS 'Month'
								,COUNT(tAuftrag.kAuftrag) AS 'Orders'
							FROM
								tKunde
								LEFT JOIN Verkauf.tAuftrag ON tkunde.kKunde = tAuftrag.kKunde
							WHERE
								YEAR(tAuftrag.dErstellt) = @year 
								AND tKunde.kKunde = @kKunde
							GROUP BY 
								tKunde.kkunde
								,MONTH(tAuftrag.dErstellt)
						)[Core] ON SalesMonth = Core.Month
				ORDER BY 
					SalesMonth
			");

            // The property names kKunde and year match @kKunde and @year in the SQL.
            return await GetAllByDataAsync<CustomersMonthSalesStatistics, dynamic>(
                sb.ToString()
                , new { kKunde, year }
                , db);
        }


        /// <summary>
        /// generates a measurable start value for a time period.
        /// </summary>
        /// <param name="labelDate">the topseller report due date</param>
        /// <param name="lastDays">amount of days from the past.</param>
        /// <returns>TopsellerInitialValues object containing total revenue,product count and sales count of the addressed period</returns>
        public async static Task<Transact<TopsellerInitialValues>> GetTopsellerInitialValues(SQLConnectionModel db, DateTime labelDate, int lastDays)
        {
            // The window runs from lastDays days before labelDate up to labelDate, and BETWEEN
            // includes both ends. DATEADD keeps the time of day, so with lastDays 30 it spans
            // exactly 30 days back from the labelDate timestamp.
            StringBuilder sb = new StringBuilder();

            // Products yields one row holding the number of distinct articles sold in the window.
            // The comma join puts that single row beside every qualifying order line, and GROUP BY
            // on it folds all lines into one row of revenue (quantity times net price) and unit
            // sums. If no line qualifies, the grouped query returns no row at all, not a row of
            // NULL sums.
            sb.Append($@"
				WITH Products AS 
					(
						SELECT
							COUNT(Core.kArtikel) AS 'InitProductCount'
						FROM
							(
								SELECT DISTINCT
									tAuftragPosition.kArtikel
								FROM
									{db.Database}.Verkauf.tAuftragPosition
									LEFT JOIN {db.Database}.Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
								WHERE
									tAuftrag.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND tAuftragPosition.kArtikel != 0
							)[Core]
					)

				SELECT
					Products.InitProductCount
					,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto) AS 'InitRevenueSum'
					,SUM(tAuftragPosition.fAnzahl) AS 'InitVolumeSum'
				FROM
					Products
					,{db.Database}.Verkauf.tAuftragPosition
					LEFT JOIN {db.Database}.Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
				WHERE
					tAuftrag.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
					AND tAuftrag.nStorno = 0
					AND tAuftrag.nType = 1
					AND tAuftragPosition.kArtikel != 0
				GROUP BY Products.InitProductCount");

            // labelDate and lastDays are passed as parameters, while only the catalog name is
            // written into the SQL text.
            return await GetSingleByDataAsync<TopsellerInitialValues, dynamic>(
                sb.ToString()
                , new { labelDate, lastDays }
                , db);
        }




        /// <summary>
        /// Returns one row per article that sold in the window and counted as released before the
        /// window began, ordered by RevenueShare, highest first. Each row carries the window
        /// totals, the article's average price and its percentage shares, with SKU, list price and
        /// title added.
        /// </summary>
        public static async Task<Transact<List<ProductShares>>> GetProductLabels(SQLConnectionModel db, DateTime labelDate, int lastDays)
        {
            // The SQL uses the same window and the same order filters as
            // GetTopsellerInitialValues, so the totals here match that method's revenue and unit
            // sums.
            StringBuilder sb = new StringBuilder();

            sb.Append($@"
				WITH Totals AS (
					SELECT
						SUM(tAuftragPosition.fAnzahl) AS 'VolumeSum'
						,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto) AS 'RevenueSum'
					FROM
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nType = 1
						AND tAuftrag.nStorno = 0
						AND tAuftrag.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
				)
				SELECT
					ProductShares.kArtikel AS 'Key'
					,ProductShares.TotalOrders
					,ProductShares.TotalRevenue
					,ProductShares.Date
					,ProductShares.AvgPrice
					,ProductShares.VolumeShare
					,ProductShares.RevenueShare
					,tArtikel.cArtNr AS 'SKU'
					,tArtikel.fVKNetto AS 'StdPrice'
					,tArtikelBeschreibung.cName AS 'ProductTitle'
				FROM
					(

				SELECT
					DateCore.kArtikel 
					
					,Totals.VolumeSum AS 'TotalOrders'
					,Totals.RevenueSum AS 'TotalRevenue'
					,CONVERT(Date,@labelDate) AS 'Date'
					,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto) / SUM(tAuftragPosition.fAnzahl) AS 'AvgPrice'
					,SUM(tAuftragPosition.fAnzahl * 100 / Totals.VolumeSum) AS 'VolumeShare'
					,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto * 100 / Totals.RevenueSum) AS 'RevenueShare'
				FROM
					Totals
					,(
						SELECT
							*
						FROM
							(
								SELECT
									Core.kArtikel
									,CASE
										WHEN PS IS NOT NULL
											THEN
												CASE
													WHEN PS < RD
														THEN
															CASE
																WHEN RD > FB
																	THEN FB
																ELSE RD
															END
													ELSE PS
												END
										ELSE
											CASE
												WHEN RD > FB
													THEN FB
												ELSE RD
											END
									END AS 'ReleaseDate'
	
								FROM
									(
										SELECT
											FirstSales.*
											,MIN(tWarenLagerEingang.dErstellt) AS 'PS'
										FROM
											(
												SELECT
													tArtikel.kArtikel
													,MIN(tArtikel.dErscheinungsdatum) AS 'RD'
													,MIN(tWarenLagerAusgang.dErstellt) AS 'FB'
												FROM
													{db.Database}.dbo.tArtikel
													LEFT JOIN {db.Database}.dbo.tWarenLagerAusgang ON tArtikel.kArtikel = tWarenLagerAusgang.kArtikel AND tWarenLagerAusgang.kLieferscheinPos != 0
												GROUP BY tArtikel.kArtikel
											)[FirstSales]
											LEFT JOIN {db.Database}.dbo.tWarenLagerEingang ON FirstSales.kArtikel = tWarenLagerEingang.kArtikel AND tWarenLagerEingang.fAnzahl > 0
										GROUP BY FirstSales.kArtikel,FirstSales.FB,FirstSales.RD
									)[Core]
							)[ReleaseCore]
						WHERE 
							ReleaseCore.ReleaseDate IS NOT NULL 
							AND ReleaseCore.ReleaseDate < DATEADD(DAY,-@lastDays,@labelDate)
					)[DateCore]
					LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON DateCore.kArtikel = tAuftragPosition.kArtikel
					LEFT JOIN {db.Database}.Verkauf.tAuftrag ON tAuftragPosition.kAuftrag = tAuftrag.kAuftrag
					
					
				WHERE 
					tAuftragPosition.kArtikel != 0
					AND tAuftrag.nType = 1
					AND tAuftrag.nStorno = 0
					AND tAuftrag.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
				GROUP BY
					DateCore.kArtikel
					,Totals.VolumeSum
					,Totals.RevenueSum
			)[ProductShares]
					LEFT JOIN {db.Database}.dbo.tArtikel ON ProductShares.kArtikel = tArtikel.kArtikel
					LEFT JOIN {db.Database}.dbo.tArtikelBeschreibung ON ProductShares.kArtikel = tArtikelBeschreibung.kArtikel 
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				ORDER BY 
					ProductShares.RevenueShare DESC
	
			");

            // The property names labelDate and lastDays match @labelDate and @lastDays in the SQL.
            return await GetAllByDataAsync<ProductShares, dynamic>(
                sb.ToString()
                , new { labelDate, lastDays }
                , db);
        }
    }
}
