/*
 * Builds and runs SQL Server reports over the customer, order, article and stock tables of the
 * database named in the connection model. Results come back as typed rows through the shared
 * GetAllByDataAsync, GetSingleByDataAsync and GetAllAsync helpers. Most queries put db.Database
 * into three-part table names and pass dates and counts as Dapper parameters from anonymous
 * objects. Revenue and quantity figures count only positions with a non-zero article key, in
 * non-cancelled orders of type 'B', inside a window given as from/to or as lastDays back from
 * labelDate. A last check tells whether the topseller history table exists in that database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Text;

namespace QualeBex.Core
{
	public partial class JTLSQLAccess : SQLAccess
	{
		/// <summary>
		/// Returns one row for each customer in tkunde. Each row holds order, quantity, return,
		/// credit and cancellation figures for orders created between from and to, and BETWEEN
		/// includes both ends. It also carries the customer's default address (nStandard = 1) and
		/// the category and group names. Customers with no qualifying orders keep NULL totals
		/// unless buyingCustomersOnly drops them.
		/// </summary>
		public static async Task<Transact<List<CustomerStatistic>>> GetAllCustomerStatistics(SQLConnectionModel db,SQLFilter customerFilter,DateTime from, DateTime to, bool buyingCustomersOnly)
		{
			
			// OrderPos puts the summed returns and credits on each order position, and OrderSum
			// rolls these up per order and then per customer. CanceledOrders counts all 'B' orders
			// and the cancelled ones. LastOrder takes each customer's newest order over all time
			// and types, not limited to the range. The quotes are percentages: 6 returned of 40
			// bought gives 15, and with integer COUNTs 1 cancelled of 3 orders gives 33.
			StringBuilder sb = new StringBuilder();
			// Returns and credits are summed per order and article, with the credit price weighted
			// by quantity, before they are joined, so an article with several return or credit
			// lines in one order keeps one row per position.
			sb.Append(
				@"
				WITH 
					RetPos AS
						(
							SELECT
								tRMRetoure.kBestellung
								,tRMRetourePos.kArtikel
								,SUM(tRMRetourePos.fAnzahl) AS 'fAnzahl'
							FROM
								"+db.Database+@".dbo.tRMRetourePos
								LEFT JOIN "+db.Database+@".dbo.tRMRetoure ON tRMRetourePos.kRMRetoure = tRMRetoure.kRMRetoure
								LEFT JOIN "+db.Database+@".dbo.tBestellung ON tRMRetoure.kBestellung = tBestellung.kBestellung
							WHERE tBestellung.dErstellt BETWEEN @from AND @to
							GROUP BY tRMRetoure.kBestellung, tRMRetourePos.kArtikel
						)
					,CreditPos AS
						(
							SELECT
								tBestellung.kBestellung
								,tGutschriftPos.tArtikel_kArtikel AS 'kArtikel'
								,SUM(tGutschriftPos.nAnzahl) AS 'nAnzahl'
								,SUM(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto) / NULLIF(SUM(tGutschriftPos.nAnzahl), 0) AS 'fVKNetto'
							FROM
								"+db.Database+@".dbo.tGutschriftPos
								LEFT JOIN "+db.Database+@".dbo.tgutschrift ON tGutschriftPos.tGutschrift_kGutschrift = tgutschrift.kGutschrift
								LEFT JOIN "+db.Database+@".dbo.tbestellpos ON tGutschriftPos.kBestellPos = tbestellpos.kBestellPos
								LEFT JOIN "+db.Database+@".dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
								WHERE tBestellung.dErstellt BETWEEN @from AND @to
								GROUP BY tBestellung.kBestellung, tGutschriftPos.tArtikel_kArtikel
						)
					,OrderPos AS
						(
							SELECT
								tBestellung.kBestellung
								,tbestellpos.fVKNetto
								,tBestellung.tKunde_kKunde
								,tbestellung.cBestellNr
								,tBestellung.dErstellt
								,tbestellpos.tArtikel_kArtikel
								,tbestellpos.nAnzahl
								,ISNULL(RetPos.fAnzahl,0) AS 'fAnzahl'
								,ISNULL(CreditPos.nAnzahl,0) AS 'CreditCount'
								,ISNULL(CreditPos.fVKNetto,0) AS 'CreditNetto'
							FROM
								"+db.Database+@".dbo.tbestellpos
								LEFT JOIN "+db.Database+@".dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
								LEFT JOIN RetPos ON tbestellpos.tArtikel_kArtikel = RetPos.kArtikel AND tBestellung.kBestellung = RetPos.kBestellung
								LEFT JOIN CreditPos ON tbestellpos.tArtikel_kArtikel = CreditPos.kArtikel AND tBestellung.kBestellung = CreditPos.kBestellung
							WHERE
								tbestellpos.tArtikel_kArtikel != 0
								AND tBestellung.nStorno = 0
								AND tBestellung.cType = 'B'
								AND tBestellung.dErstellt BETWEEN @from AND @to
						)
					,CanceledOrders AS
						(
							SELECT
								AllOrders.tKunde_kKunde AS 'kKunde'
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
										tBestellung.tKunde_kKunde
										,COUNT(tBestellung.kBestellung) AS 'AllOrdersCount'
									FROM
										"+db.Database+@".dbo.tBestellung
									WHERE
										tBestellung.cType = 'B'
										AND tBestellung.dErstellt BETWEEN @from AND @to
									GROUP BY tBestellung.tKunde_kKunde
								)[AllOrders]
								LEFT JOIN
									(
										SELECT
											tBestellung.tKunde_kKunde
											,COUNT(tBestellung.kBestellung) AS 'CanceledOrdersCount'
										FROM
											"+db.Database+@".dbo.tBestellung 
										WHERE
											tBestellung.nStorno = 1
											AND tBestellung.cType = 'B'
											AND tBestellung.dErstellt BETWEEN @from AND @to
										GROUP BY tBestellung.tKunde_kKunde
									)[CanceledOrders] ON AllOrders.tKunde_kKunde = CanceledOrders.tKunde_kKunde
						)
					,OrderSum AS
						(
							SELECT
								Core.kKunde
								,COUNT(Core.kBestellung) AS 'OrdersCount'
								,SUM(Core.Revenue) AS 'RevenueSum'
								,SUM(Core.QtySum) AS 'QtySum'
								,SUM(Core.RetQtySum) AS 'RetQtySum'
								,SUM(Core.CreditCount) AS 'CreditCount'
								,SUM(Core.CreditValue) AS 'CreditValue'
							FROM
								(
									SELECT
										OrderPos.tKunde_kKunde AS 'kKunde'
										,OrderPos.kbestellung
										,SUM(OrderPos.nAnzahl * OrderPos.fVKNetto) AS 'Revenue'
										,SUM(OrderPos.nAnzahl) AS 'QtySum'
										,SUM(OrderPos.fAnzahl) AS 'RetQtySum'
										,SUM(OrderPos.CreditCount) AS 'CreditCount'
										,SUM(OrderPos.CreditCount * OrderPos.CreditNetto) AS 'CreditValue'
					
									FROM
										OrderPos
					 
									GROUP BY OrderPos.tKunde_kKunde, OrderPos.kBestellung
								)[Core]
							GROUP BY Core.kKunde
						)
					,LastOrder AS
						(
							SELECT
								tkunde.kKunde
								,MAX(tBestellung.dErstellt) AS 'LastOrderDate'
							FROM
								"+db.Database+@".dbo.tKunde
								LEFT JOIN "+db.Database+@".dbo.tBestellung ON tKunde.kKunde = tBestellung.tKunde_kKunde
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
						"+db.Database+@".dbo.tkunde
						LEFT JOIN OrderSum ON tkunde.kKunde = OrderSum.kKunde
						LEFT JOIN CanceledOrders ON tkunde.kKunde = CanceledOrders.kKunde
						LEFT JOIN "+db.Database+@".dbo.tAdresse ON tkunde.kKunde = tAdresse.kKunde AND tAdresse.nStandard = 1
						LEFT JOIN "+db.Database+@".dbo.tKundenKategorie ON tkunde.kKundenKategorie = tKundenKategorie.kKundenKategorie
						LEFT JOIN "+db.Database+@".dbo.tKundenGruppe On tkunde.kKundenGruppe = tKundenGruppe.kKundenGruppe
						LEFT JOIN LastOrder ON tkunde.kKunde = LastOrder.kKunde
				"
			);
			// This WHERE must follow the whole joined query and come before any filter text.
			// Customers with no orders in range have a NULL OrdersCount, which fails the > 0 test,
			// so they are removed.
			if(buyingCustomersOnly)
			{
				sb.AppendLine(@" WHERE OrderSum.OrdersCount > 0 ");
			}
			// A null filter adds nothing. Otherwise the flag passed to GetExpression is true
			// exactly when no WHERE clause has been written yet.
			if(customerFilter != null)
			{
				if(!buyingCustomersOnly)
				{
					sb.AppendLine(customerFilter.GetExpression(true));
				}
				else
				{
					sb.AppendLine(customerFilter.GetExpression(false));
				}
			}
			
			
			// ORDER BY has to be appended last, after any WHERE and filter text. In descending
			// order, NULL revenue sums sort after all others.
			sb.Append(
				@"
				ORDER BY OrderSum.RevenueSum DESC
				");

			// from and to bind to @from and @to, which every date-limited CTE uses, so all figures
			// share one range. Dapper maps columns to CustomerStatistic by their aliases, so
			// renaming an alias changes the mapping.
			return await GetAllByDataAsync<CustomerStatistic, dynamic>(sb.ToString(), new { from = from, to = to },db);
		}

		/// <summary>
		/// Returns exactly twelve rows, months 1 to 12 in order, with the number of orders customer
		/// kKunde created in each month of year. Months without orders come only from the VALUES
		/// list and report 0. Key is the kKunde parameter echoed back, and orders of every type and
		/// cancellation state are counted.
		/// </summary>
		public static async Task<Transact<List<CustomersMonthSalesStatistics>>> GetCustomersYearSalesStatistics(SQLConnectionModel db, int kKunde, int year)
		{
			StringBuilder sb = new StringBuilder();
			// Unlike the other queries, these table names have no db.Database prefix, so they
			// resolve against the connection's current database.
			sb.Append(@"
				SELECT
					@kKunde AS 'Key'
					,SalesMonth AS 'Month'
					,ISNULL(Orders,0) AS 'OrdersCount'
				FROM
					(VALUES (1),(2),(3),(4),(5),(6),(7),(8),(9),(10),(11),(12)) v(SalesMonth)
					LEFT JOIN
						(
							SELECT 
								tkunde.kKunde
								,MONTH(tBestellung.dErstellt) AS 'Month'
								,COUNT(tBestellung.kbestellung) AS 'Orders'
							FROM
								tKunde
								LEFT JOIN tBestellung ON tkunde.kKunde = tBestellung.tKunde_kKunde
							WHERE
								YEAR(tBestellung.dErstellt) = @year 
								AND kKunde = @kKunde
							GROUP BY 
								tKunde.kkunde
								,MONTH(tBestellung.dErstellt)
						)[Core] ON SalesMonth = Core.Month
				ORDER BY 
					SalesMonth
			");

			return await GetAllByDataAsync<CustomersMonthSalesStatistics, dynamic>(sb.ToString(), new { kKunde = kKunde,year = year },db);
		}

		/// <summary>
		/// Computes totals for the window from lastDays days before labelDate up to labelDate, both
		/// ends included. The totals are the number of distinct articles sold, their net revenue
		/// and their quantity, taken from non-cancelled 'B' orders.
		/// </summary>
		public static async Task<Transact<TopsellerInitialValues>> GetTopsellerInitialValues(SQLConnectionModel db, DateTime labelDate, int lastDays)
		{
			StringBuilder sb = new StringBuilder();
			// Products yields a single row holding the distinct article count. Cross joining it
			// with the positions and grouping by that count lets the count appear beside the sums.
			// If no position falls in the window, the grouping produces no row at all.
			sb.Append(@"
				WITH Products AS 
					(
						SELECT
							COUNT(Core.tArtikel_kArtikel) AS 'InitProductCount'
						FROM
							(
								SELECT DISTINCT
									tbestellpos.tArtikel_kArtikel
								FROM
									"+db.Database+@".dbo.tbestellpos
									LEFT JOIN "+db.Database+@".dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
								WHERE
									tBestellung.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
									AND tBestellung.nStorno = 0
									AND tBestellung.cType = 'B'
									AND tbestellpos.tArtikel_kArtikel != 0
							)[Core]
					)

				SELECT
					Products.InitProductCount
					,SUM(tbestellpos.nAnzahl * tbestellpos.fVKNetto) AS 'InitRevenueSum'
					,SUM(tbestellpos.nAnzahl) AS 'InitVolumeSum'
				FROM
					Products
					,"+ db.Database+@".dbo.tbestellpos
					LEFT JOIN "+ db.Database+@".dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
				WHERE
					tBestellung.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
					AND tBestellung.nStorno = 0
					AND tBestellung.cType = 'B'
					AND tbestellpos.tArtikel_kArtikel != 0
				GROUP BY Products.InitProductCount");

			// labelDate and lastDays feed both DATEADD bounds, so the distinct count and the sums
			// cover the same positions.
			return await GetSingleByDataAsync<TopsellerInitialValues, dynamic>(sb.ToString(), new {labelDate = labelDate,lastDays = lastDays},db);
		}

		/// <summary>
		/// Returns, for each article sold in the window ending at labelDate, its average price and
		/// its percent share of the window's total quantity and net revenue, with SKU, list price
		/// and title. Rows are sorted by revenue share, highest first. An article is included only
		/// when its derived release date lies before the window start, so articles first released
		/// inside the window are left out.
		/// </summary>
		public static async Task<Transact<List<ProductShares>>> GetProductLabels(SQLConnectionModel db, DateTime labelDate, int lastDays)
		{
			// VolumeShare and RevenueShare sum each position's percentage of the Totals figures.
			// For example, 20 units out of a window total of 400 give 5. AvgPrice divides the
			// article's net revenue by its quantity in the window.
			StringBuilder sb = new StringBuilder();
			// The release date is derived from three values. RD is the earliest tArtikel release
			// date, FB is the earliest outgoing stock movement tied to a delivery note position,
			// and PS is the earliest incoming stock with positive quantity. When PS is earlier
			// than RD, the query uses RD, or FB if FB is earlier; otherwise it uses PS. For
			// example, PS day 5, RD day 10 and FB day 8 give day 8. A NULL comparison takes the
			// ELSE branch, so PS without RD gives PS. With neither PS nor RD the result is NULL
			// and the article is dropped.
			sb.Append(
				@"
				WITH Totals AS (
					SELECT
						SUM(tbestellpos.nAnzahl) AS 'VolumeSum'
						,SUM(tbestellpos.nAnzahl * tbestellpos.fVKNetto) AS 'RevenueSum'
					FROM
						"+db.Database+@".dbo.tBestellung
						LEFT JOIN "+db.Database+@".dbo.tbestellpos ON tBestellung.kBestellung = tbestellpos.tBestellung_kBestellung
					WHERE
						tbestellpos.tArtikel_kArtikel != 0
						AND tBestellung.cType = 'B'
						AND tBestellung.nStorno = 0
						AND tBestellung.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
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
					,SUM(tbestellpos.nAnzahl * tbestellpos.fVKNetto) / SUM(tbestellpos.nanzahl) AS 'AvgPrice'
					,SUM(tbestellpos.nAnzahl * 100 / Totals.VolumeSum) AS 'VolumeShare'
					,SUM(tbestellpos.nAnzahl * tbestellpos.fVKNetto * 100 / Totals.RevenueSum) AS 'RevenueShare'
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
													"+db.Database+@".dbo.tArtikel
													LEFT JOIN "+db.Database+@".dbo.tWarenLagerAusgang ON tArtikel.kArtikel = tWarenLagerAusgang.kArtikel AND tWarenLagerAusgang.kLieferscheinPos != 0
												GROUP BY tArtikel.kArtikel
											)[FirstSales]
											LEFT JOIN "+db.Database+@".dbo.tWarenLagerEingang ON FirstSales.kArtikel = tWarenLagerEingang.kArtikel AND tWarenLagerEingang.fAnzahl > 0
										GROUP BY FirstSales.kArtikel,FirstSales.FB,FirstSales.RD
									)[Core]
							)[ReleaseCore]
						WHERE 
							ReleaseCore.ReleaseDate IS NOT NULL 
							AND ReleaseCore.ReleaseDate < DATEADD(DAY,-@lastDays,@labelDate)
					)[DateCore]
					LEFT JOIN "+db.Database+@".dbo.tbestellpos ON DateCore.kArtikel = tbestellpos.tArtikel_kArtikel
					LEFT JOIN "+db.Database+@".dbo.tBestellung ON tbestellpos.tBestellung_kBestellung = tBestellung.kBestellung
					
					
				WHERE 
					tbestellpos.tArtikel_kArtikel != 0
					AND tBestellung.cType = 'B'
					AND tBestellung.nStorno = 0
					AND tBestellung.dErstellt BETWEEN DATEADD(DAY,-@lastDays,@labelDate) AND @labelDate
				GROUP BY
					DateCore.kArtikel
					,Totals.VolumeSum
					,Totals.RevenueSum
			)[ProductShares]
					LEFT JOIN "+db.Database+@".dbo.tArtikel ON ProductShares.kArtikel = tArtikel.kArtikel
					LEFT JOIN "+db.Database+@".dbo.tArtikelBeschreibung ON ProductShares.kArtikel = tArtikelBeschreibung.kArtikel 
						AND tArtikelBeschreibung.kSprache = 1 
						AND tArtikelBeschreibung.kShop = 0 
						AND tArtikelBeschreibung.kPlattform = 1
				ORDER BY 
					ProductShares.RevenueShare DESC
	
			");

			// Both parameters drive the Totals window and the per-article window, so the shares
			// divide sums taken over the same set of positions.
			return await GetAllByDataAsync<ProductShares,dynamic>(sb.ToString(),new { labelDate = labelDate,lastDays = lastDays },db);
		}

		/// <summary>
		/// Returns true when INFORMATION_SCHEMA lists the topseller history table in the dbo schema
		/// of db.Database, and false otherwise.
		/// </summary>
		public static async Task<bool> CheckTopsellerHistoryExists(SQLConnectionModel db)
		{
			// USE first switches the batch to db.Database, because INFORMATION_SCHEMA.TABLES lists
			// only tables of the current database.
			var trans = await GetAllAsync<dynamic>(@"
				USE " + db.Database+@"
				SELECT * 
				FROM INFORMATION_SCHEMA.TABLES 
				WHERE TABLE_SCHEMA = 'dbo' 
				AND  TABLE_NAME = 'tTORMELINTopsellerHistory'",db);

			// A single matching row is enough to show the table exists.
			if(trans.Data.Count > 0)
			{
				return true;
			}

			return false;
		}
	}
}
