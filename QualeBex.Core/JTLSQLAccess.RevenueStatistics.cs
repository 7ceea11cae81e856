/*
 * Builds and runs one T-SQL batch that returns twelve rows of revenue figures for one calendar
 * year, one row per month. A StringBuilder collects a chain of CTEs in a fixed order: Months,
 * TotalEK, Sales, InvoicedRevenue, Anzahlungen, Gutschriften and GutschriftenOhneBezug. The
 * caller's filters are spliced into four of them between fixed text fragments. The fragments must
 * be appended in exactly this order, because each one closes parentheses or subqueries opened by
 * an earlier one. The year, cost factor and band limits are passed with the connection model to
 * GetAllByDataAsync as an anonymous parameter object.
 */
using TORMELIN.Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess : SQLAccess
    {

		/// <summary>
		/// Per month, returns net and gross revenue, VAT, deposits, estimated cost, gross profit
		/// and credit notes. Only invoices created in year whose order has cType 'B' and nStorno 0
		/// are counted. ekfactor turns a sale price into a fallback cost, and lower and upper set
		/// the band a recorded cost must fall inside to be used. Every filter whose Condition is
		/// not NULL is appended to the WHERE clause of four CTEs.
		/// </summary>
		public static async Task<Transact<List<MonthRevenueStatistics>>> GetMonthlyRevenueStatisticsByYear(SQLConnectionModel db, int year, double ekfactor, double lower, double upper, bool useUvp, List<SQLFilter> filters)
		{
			// One builder holds the whole batch, so the pieces below must be appended in order.
			StringBuilder query = new StringBuilder();
			// Quotes the database name with T-SQL bracket rules by doubling any closing bracket,
			// so a name like a]b becomes [a]]b]. This lets it go into USE and the dbo-qualified
			// joins.
			string database = "[" + (db.Database ?? string.Empty).Replace("]", "]]") + "]";

			// The format arguments after the database fill only the commented-out DECLARE/SET
			// lines. The live SQL reads @year, @ekfactor, @lower and @upper, which match the names
			// in the parameter object at the end. TotalEK picks, for each delivered unit, the
			// first recorded cost that lies strictly between LWR and UPR, in the order EKWE, EKSU,
			// EKDFSU, EKLAST, EKAVG, EKVK, EKFB, and falls back to EKFFB. A missing fAnzahl counts
			// as 1, and a negative cost is clamped to 0.
			query.Append(string.Format(@"
				USE {0};
--DECLARE @ekfactor FLOAT;
--DECLARE @lower FLOAT;
--DECLARE @upper FLOAT;
--DECLARE @year INT;

--SET @ekfactor = {1};
--SET @lower = {2};
--SET @upper = {3};
--SET @year = {4};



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
				,TotalEK AS (

					SELECT
						MAINCORE.OrderMonth
						,SUM(MAINCORE.fAnzahl * MAINCORE.FINEK) AS 'TOTALEK'

					FROM
						(

							SELECT
								*
								,CASE 
									WHEN MAIN.EK < 0
									THEN 0
									ELSE MAIN.EK
								END AS 'FINEK'
							FROM

								(	
									SELECT
										CORE.kRechnung
										,CORE.OrderMonth
										,ISNULL(CORE.fAnzahl,1) AS 'fAnzahl'

	
										,CASE
											WHEN CORE.EKWE > CORE.LWR AND CORE.EKWE < CORE.UPR 
												THEN CORE.EKWE
											WHEN CORE.EKSU > CORE.LWR AND CORE.EKSU < CORE.UPR 
												THEN CORE.EKSU
											WHEN CORE.EKDFSU > CORE.LWR AND CORE.EKDFSU < CORE.UPR 
												THEN CORE.EKDFSU
											WHEN CORE.EKLAST > CORE.LWR AND CORE.EKLAST < CORE.UPR 
												THEN CORE.EKLAST
											WHEN CORE.EKAVG > CORE.LWR AND CORE.EKAVG < CORE.UPR 
												THEN CORE.EKAVG
											WHEN CORE.EKVK > CORE.LWR AND CORE.EKVK < CORE.UPR 
												THEN CORE.EKVK
											WHEN CORE.EKFB > CORE.LWR AND CORE.EKFB < CORE.UPR 
												THEN CORE.EKFB
											ELSE CORE.EKFFB
										END AS 'EK'
										,CASE
											WHEN CORE.EKWE > 0
												THEN 'EKWE'
											WHEN CORE.EKSU > 0
												THEN 'EKSU'
											WHEN CORE.EKDFSU > 0
												THEN 'EKDFSU'
											WHEN CORE.EKLAST > 0
												THEN 'EKLAST'
											WHEN CORE.EKAVG > 0
												THEN 'EKAVG'
											WHEN CORE.EKFB > 0
												THEN 'EKFB'
											ELSE 'EKFFB'
										END AS 'SOURCE'
									FROM
										(
											SELECT
												trechnung.kRechnung
												,MONTH(trechnung.dErstellt) AS 'OrderMonth'
												,tWarenLagerAusgang.fAnzahl
												,ISNULL( tWarenLagerEingang.fEKEinzel,0) AS 'EKWE'
												,ISNULL(tliefartikel.fEKNetto,0) AS 'EKSU'
												,ISNULL(tstandardliefartikel.fEKNetto,0) AS 'EKDFSU'
												,ISNULL(tArtikel.fEKNetto,0) AS 'EKAVG'
												,ISNULL(tArtikel.fLetzterEK,0) AS 'EKLAST'
												,ISNULL(tbestellpos.fEKNetto,0) AS 'EKVK' 
					", database, ekfactor, lower, upper, year));



			// These four columns continue the innermost SELECT list, so each starts with a comma
			// and must come before the FROM fragment. useUvp picks whether the recommended price
			// (fUVP) or the article's net price forms the base for EKFB and both band limits.
			// EKFFB uses the other one. Either base falls back to the position's fVKNetto when it
			// is not positive.
			if (useUvp)
            {
				// Example: base price 100, ekfactor 2, lower 0.1 and upper 1.5 give LWR 10, UPR
				// (100 / 2) × 1.5 = 75 and EKFB 50. With EKWE 0 and EKSU 40, EKSU is chosen as the
				// unit cost. LWR scales the base price itself, while UPR scales the base divided
				// by ekfactor.
				query.Append(@"
													
													,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tbestellpos.fVKNetto END / @ekfactor,0) AS 'EKFB'
													,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tbestellpos.fVKNetto END / @ekfactor,0) AS 'EKFFB'
													,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tbestellpos.fVKNetto END * @lower,0) AS 'LWR'
													,ISNULL((CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tbestellpos.fVKNetto END / @ekfactor) * @upper,0) AS 'UPR'
");
            }
            else
            {
				// Same four columns as the UVP branch, with the roles of fVKNetto and fUVP
				// swapped.
				query.Append(@"
													,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tbestellpos.fVKNetto END / @ekfactor,0) AS 'EKFB'
													,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tbestellpos.fVKNetto END / @ekfactor,0) AS 'EKFFB'
													,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tbestellpos.fVKNetto END * @lower,0) AS 'LWR'
													,ISNULL((CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tbestellpos.fVKNetto END / @ekfactor) * @upper,0) AS 'UPR'
");
			}


			// This FROM already joins tArtikel and the unaliased tliefartikel, so filters on those
			// columns resolve in TotalEK without the conditional joins used further down. The
			// WHERE tests on tBestellung drop every invoice whose order join found no row, even
			// though the joins are LEFT JOINs.
			query.Append(@"
											
												FROM
													trechnung
													LEFT JOIN tBestellung ON trechnung.tBestellung_kBestellung = tBestellung.kBestellung
													LEFT JOIN tbestellpos ON trechnung.tBestellung_kBestellung = tbestellpos.tBestellung_kBestellung
													LEFT JOIN tLieferscheinPos ON tLieferscheinPos.kBestellPos = tbestellpos.kBestellPos
													LEFT JOIN tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
													LEFT JOIN tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang
													LEFT JOIN tLieferantenBestellungPos ON tWarenLagerEingang.kLieferantenBestellungPos = tLieferantenBestellungPos.kLieferantenBestellungPos
													LEFT JOIN tLieferantenBestellung ON tlieferantenBestellungPos.kLieferantenBestellung = tLieferantenBestellung.kLieferantenBestellung
													LEFT JOIN tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel AND tLieferantenBestellung.kLieferant = tliefartikel.tLieferant_kLieferant
													LEFT JOIN tliefartikel tstandardliefartikel ON tbestellpos.tArtikel_kArtikel = tstandardliefartikel.tArtikel_kArtikel AND tstandardliefartikel.nStandard = 1
													LEFT JOIN tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel
												WHERE
													YEAR(trechnung.dErstellt) = @year
													AND tBestellung.cType = 'B'
													AND tBestellung.nStorno = 0  ");

			// Each active filter expression is appended directly after the fixed conditions, with
			// no separator added here. Filters whose Condition is NULL are skipped in this loop
			// and in the three loops below.
			foreach (SQLFilter filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					query.Append(filter.GetExpression(false));
				}
			}


			// Sales sums each invoice's position revenue. Example: 2 × 50 net with a 10% discount
			// gives 90 net. At 19% VAT that is 107.10 gross. The USt column subtracts the
			// discounted net amount (90), so it comes to 17.10 here.
			query.Append(@"

											)CORE
								)MAIN

						)MAINCORE
						GROUP BY MAINCORE.OrderMonth
					)
				,Sales AS
				(
					SELECT 
						MAIN.kRechnung
						,MAIN.OrderMonth
						,SUM(MAIN.Revenue) AS 'TOTAL'
						,SUM(MAIN.RevenueBrutto) AS 'TOTALBrutto'
						,SUM(MAIN.Ust) AS 'TOTALUSt'
					FROM
						(
							SELECT
								CORE.kRechnung
								,CORE.OrderMonth
								,CORE.Qty
	
								,CORE.Revenue
								,CORE.RevenueBrutto
								,CORE.USt
								--,CORE.Returned
								--,CORE.RevOver
	
							FROM
								(
									SELECT
										trechnung.kRechnung
										,MONTH(trechnung.dErstellt) AS 'OrderMonth'
										,tbestellpos.nAnzahl AS 'Qty'
			
										,tbestellpos.nAnzahl * tbestellpos.fVKNetto * ((100 - tbestellpos.fRabatt) / 100) AS 'Revenue'
										,tbestellpos.nAnzahl * tbestellpos.fVKNetto * ((tbestellpos.fMwSt + 100) / 100) * ((100 - tbestellpos.fRabatt) / 100 ) AS 'RevenueBrutto'
										,(tbestellpos.nAnzahl * tbestellpos.fVKNetto * ((tbestellpos.fMwSt + 100) / 100) * ((100 - tbestellpos.fRabatt) / 100 )) - tbestellpos.nAnzahl * tbestellpos.fVKNetto * ((100 - tbestellpos.fRabatt) / 100) AS 'USt'


			
									FROM
										trechnung
										LEFT JOIN tBestellung ON trechnung.tBestellung_kBestellung = tBestellung.kBestellung
										LEFT JOIN tbestellpos ON trechnung.tBestellung_kBestellung = tbestellpos.tBestellung_kBestellung ");



			// The Sales CTE joins tArtikel and tliefartikel only when a filter mentions them.
			// Otherwise a filter expression on those columns would reference a table missing from
			// the FROM clause. Both joins require an active condition, so a skipped filter does
			// not repeat each position per supplier.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
				// The join is qualified with the bracketed database and dbo so that it names the
				// same table that the filter expressions reference.
				query.Append(" \r\n\t\t\t\t\t\t\t\t\t\tLEFT JOIN " + database + ".dbo.tArtikel ON tbestellpos.tArtikel_kArtikel = tArtikel.kArtikel ");
			}

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
			{
				query.Append(@"
										LEFT JOIN " + database + ".dbo.tliefartikel ON tbestellpos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
			}


			// These are the same invoice conditions as in TotalEK, so the revenue and cost sums
			// cover the same set of invoices.
			query.Append(@"



									WHERE
										YEAR(trechnung.dErstellt) = @year
										AND tBestellung.cType = 'B'
										AND tBestellung.nStorno = 0 ");

			// Same filter splice as in TotalEK, now applied to the revenue rows.
			foreach (SQLFilter filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					query.Append(filter.GetExpression(false));
				}
			}

			// Sales closes with one row per invoice and month. InvoicedRevenue first groups each
			// invoice with its payments, so an invoice's totals count once no matter how many
			// payments it has. It then sums per month. A payment counts for an invoice in month 5
			// if it is dated before May of @year or in any earlier year, so a payment in the
			// previous December counts and one in May does not. Payments are split into net and
			// VAT with the fixed divisor 1.19, not with each position's fMwSt. Anzahlungen sums
			// the year's payments by payment month, for orders that have no invoice or whose
			// invoice falls in a later month of the same year. No caller filters apply to
			// Anzahlungen.
			query.Append(@"
										
								)CORE
						)MAIN
					GROUP BY MAIN.kRechnung,MAIN.OrderMonth
					)

				,InvoicedRevenue AS
				(
					SELECT
						CORE.OrderMonth
						,SUM(CORE.TOTAL) AS 'InvoicedRevNetto'
						,SUM(CORE.TOTALBrutto) AS 'InvoicedRevBrutto'
						,SUM(CORE.TOTALUSt) AS 'InvoicedUSt'
						,SUM(CORE.AnzahlungenBrutto) AS 'ReceivedPaymentsBrutto'
						,SUM(CORE.AnzahlungenBrutto) / 1.19 AS 'ReceivedPaymentsNetto'
						,SUM(CORE.AnzahlungenBrutto) - SUM(CORE.AnzahlungenBrutto) / 1.19 AS 'ReceivedUSt'
					FROM
						(
							SELECT
								Sales.*
								,SUM(ISNULL(tZahlung.fBetrag,0)) AS 'AnzahlungenBrutto'
							FROM 
								Sales
								LEFT JOIN tBestellung ON Sales.kRechnung = tBestellung.tRechnung_kRechnung
								LEFT JOIN tZahlung ON tBestellung.kBestellung = tZahlung.kBestellung  
									AND (
											(
												MONTH(tZahlung.dDatum) < Sales.OrderMonth 
												AND YEAR(tZahlung.dDatum) = @year
											)
											OR
											(
 
												YEAR(tZahlung.dDatum) < @year
											)
										)
							GROUP BY 
								Sales.kRechnung
								,Sales.OrderMonth
								,Sales.TOTAL
								,Sales.TOTALBrutto
								,Sales.TOTALUSt
						)CORE
					GROUP BY 
						CORE.OrderMonth



				)
				,Anzahlungen AS
					(
						SELECT
							MONTH(tZahlung.dDatum) AS 'PaymentMonth'
							,SUM (fBetrag) AS 'Anzahlungen'
							,SUM(fBetrag / 1.19) AS 'Anzahlungen Netto'
						FROM 
							tZahlung
							LEFT JOIN tBestellung ON tZahlung.kBestellung = tBestellung.kBestellung
							LEFT JOIN trechnung ON tBestellung.kBestellung = trechnung.tBestellung_kBestellung
						WHERE
							YEAR(tZahlung.dDatum) = @year
							AND tBestellung.cType = 'B'
							AND tBestellung.nStorno = 0
							AND (trechnung.kRechnung IS NULL OR ((MONTH(trechnung.dErstellt) > MONTH(tZahlung.dDatum) AND YEAR(trechnung.dErstellt) = @year)))
						GROUP BY 
							MONTH(tZahlung.dDatum)

					)

				,Gutschriften AS
					(
						SELECT 
							CORE.CreditMonth
							,SUM (Returned) AS 'Gutschriften'
							,SUM(ReturnedBrutto) AS 'Gutschriften Brutto'
						FROM
							(
								SELECT
									tgutschrift.kGutschrift
									,MONTH(tgutschrift.dErstellt) AS 'CreditMonth'
			
									,ISNULL(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto * ((100 - tGutschriftPos.fRabatt) / 100),0) AS 'Returned'
									,ISNULL(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto * ((tGutschriftPos.fMwSt + 100) / 100) * ((100 - tGutschriftPos.fRabatt) / 100),0) AS 'ReturnedBrutto'
								FROM
									tgutschrift
									LEFT JOIN tGutschriftPos ON tgutschrift.kGutschrift = tGutschriftPos.tGutschrift_kGutschrift
									LEFT JOIN trechnung ON tgutschrift.kRechnung = trechnung.kRechnung
									LEFT JOIN tBestellung ON trechnung.tBestellung_kBestellung = tBestellung.kBestellung  ");

			// The credit-note CTEs join on tGutschriftPos for article and supplier filters.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
			{
				// Joins on the credit position's article, because a credit note may have no
				// invoice or order to reach the article through.
				query.Append(" \r\n\t\t\t\t\t\t\t\t\tLEFT JOIN " + database + ".dbo.tArtikel ON tGutschriftPos.tArtikel_kArtikel = tArtikel.kArtikel ");
			}

			// Same as the tArtikel case, for filters on supplier-article columns.
			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
			{
				query.Append(@"
									LEFT JOIN " + database + ".dbo.tliefartikel ON tGutschriftPos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
			}


			// Gutschriften covers every credit note created in @year, whether or not it links to
			// an invoice or order.
			query.Append(@"
								WHERE
									YEAR(tgutschrift.dErstellt) = @year ");

			foreach (SQLFilter filter in filters)
            {
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
                {
					// Same filter splice, applied to credit positions.
					query.Append(filter.GetExpression(false));			
                }
            }


			// GutschriftenOhneBezug repeats the Gutschriften query with the extra condition
			// tBestellung.cType IS NULL. So its rows are a subset of those counted in
			// Gutschriften.
			query.Append(@"
					
							)CORE
						GROUP BY 
							CORE.CreditMonth
					)
				,GutschriftenOhneBezug AS
					(
						SELECT 
							CORE.CreditMonth
							,SUM (Returned) AS 'Gutschriften'
							,SUM(ReturnedBrutto) AS 'Gutschriften Brutto'
						FROM
							(
								SELECT
									tgutschrift.kGutschrift
									,MONTH(tgutschrift.dErstellt) AS 'CreditMonth'
			
									,ISNULL(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto * ((100 - tGutschriftPos.fRabatt) / 100),0) AS 'Returned'
									,ISNULL(tGutschriftPos.nAnzahl * tGutschriftPos.fVKNetto * ((tGutschriftPos.fMwSt + 100) / 100) * ((100 - tGutschriftPos.fRabatt) / 100),0) AS 'ReturnedBrutto'
								FROM
									tgutschrift
									LEFT JOIN tGutschriftPos ON tgutschrift.kGutschrift = tGutschriftPos.tGutschrift_kGutschrift
									LEFT JOIN trechnung ON tgutschrift.kRechnung = trechnung.kRechnung
									LEFT JOIN tBestellung ON trechnung.tBestellung_kBestellung = tBestellung.kBestellung ");

			// These joins repeat the Gutschriften ones, so the same filter expressions resolve
			// here as well.
			if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
			{
				query.Append(" \r\n\t\t\t\t\t\t\t\t\tLEFT JOIN " + database + ".dbo.tArtikel ON tGutschriftPos.tArtikel_kArtikel = tArtikel.kArtikel ");
			}

			if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
			{
				query.Append(@"
									LEFT JOIN " + database + ".dbo.tliefartikel ON tGutschriftPos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel \r\n\t\t\t\t");
			}



			// cType is NULL when the credit note's invoice or order join found no row, or when the
			// order has no cType.
			query.Append(@"
								WHERE
									YEAR(tgutschrift.dErstellt) = @year
									AND tBestellung.cType IS NULL ");

			// The fourth and last filter splice.
			foreach (SQLFilter filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					query.Append(filter.GetExpression(false));
				}
			}


			// The recursive Months CTE yields 1 through 12, far below the default recursion limit,
			// and LEFT JOINs keep a row for every month. A month with no matching data returns
			// NULL rather than 0, and GrossProfit is NULL if either side is missing.
			// RemainingInvoiceNetValue equals invoiced net minus received net. Example: gross 119,
			// VAT 19 and payments of 59.5 gross (9.5 VAT) give (119 − 59.5) − (19 − 9.5) = 50. The
			// casts to DECIMAL(38,4) fix the scale of every money column.
			query.Append(@"
					
							)CORE
						GROUP BY 
							CORE.CreditMonth
					)

				SELECT
					Months.MonthNum AS 'Month'
					,CAST(InvoicedRevenue.InvoicedRevNetto AS DECIMAL(38,4)) AS 'NetRevenue'
					,CAST(InvoicedRevenue.InvoicedRevBrutto AS DECIMAL(38,4)) AS 'GrossRevenue'
					,CAST(InvoicedRevenue.InvoicedUSt AS DECIMAL(38,4)) AS 'Vat'
					,CAST(InvoicedRevenue.ReceivedPaymentsBrutto AS DECIMAL(38,4)) AS 'GrossDeposit'
					,CAST(InvoicedRevenue.ReceivedPaymentsNetto AS DECIMAL(38,4)) AS 'NetDeposit'
					,CAST(InvoicedRevenue.ReceivedUSt AS DECIMAL(38,4)) AS 'DepositsVat'

					,CAST((InvoicedRevenue.InvoicedRevBrutto - InvoicedRevenue.ReceivedPaymentsBrutto) - (InvoicedRevenue.InvoicedUSt - InvoicedRevenue.ReceivedUSt) AS DECIMAL(38,4)) AS 'RemainingInvoiceNetValue'

					,CAST((InvoicedRevenue.InvoicedRevNetto - TotalEK.TOTALEK) AS DECIMAL(38,4)) AS 'GrossProfit'
					,CAST(TotalEK.TOTALEK AS DECIMAL(38,4)) AS 'NetCostPrice'
					,CAST(Anzahlungen.Anzahlungen AS DECIMAL(38,4)) AS 'TotalDeposits'
					,CAST(Gutschriften.Gutschriften AS DECIMAL(38,4)) AS 'NetCredits'
					,CAST(Gutschriften.[Gutschriften Brutto] AS DECIMAL(38,4)) AS 'GrossCredits'

					,CAST(GutschriftenOhneBezug.Gutschriften AS DECIMAL(38,4)) AS 'NetCreditsWithoutRef'
					,CAST(GutschriftenOhneBezug.[Gutschriften Brutto] AS DECIMAL(38,4)) AS 'GrossCreditsWithoutRef'

	
				FROM
					Months
					LEFT JOIN TotalEK ON Months.MonthNum = TotalEK.OrderMonth
					LEFT JOIN InvoicedRevenue ON Months.MonthNum = InvoicedRevenue.OrderMonth
					LEFT JOIN Anzahlungen ON Months.MonthNum = Anzahlungen.PaymentMonth
					LEFT JOIN Gutschriften ON Months.MonthNum = Gutschriften.CreditMonth
					LEFT JOIN GutschriftenOhneBezug ON Months.MonthNum = GutschriftenOhneBezug.CreditMonth
				ORDER BY 
					Months.MonthNum
				");

			// The anonymous object's members year, ekfactor, lower and upper supply the @
			// parameters the batch reads. The result comes back wrapped in a Transact.
			return await GetAllByDataAsync<MonthRevenueStatistics, object>(query.ToString(), new
			{
				year,
				ekfactor,
				lower,
				upper
			}, db);
		}
	}
}
