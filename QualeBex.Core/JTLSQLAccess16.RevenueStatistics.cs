/*
 * Builds and runs a single T-SQL batch that reports, for each of the 12 months of one year,
 * invoiced net and gross revenue with VAT, prepayments, estimated cost of goods and gross profit,
 * and credit-note totals. The batch is a chain of CTEs appended piece by piece to one
 * StringBuilder. Each piece is closed by the next Append, so the order of the Append calls must
 * stay as it is. The caller's filters are spliced into four separate WHERE clauses, and extra
 * joins are added only when a filter needs them. The finished text and the numeric inputs then go
 * to GetAllByDataAsync as a parameterised query.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using System.Text;
using System.Collections.Generic;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess16 : SQLAccess
    {
        public static async Task<Transact<List<MonthRevenueStatistics>>> GetMonthlyRevenueStatisticsByYear(SQLConnectionModel db, int year, double ekfactor, double lower, double upper, bool useUvp, List<SQLFilter> filters)
        {
            // Turns the database name into a bracket-quoted identifier and doubles any closing
            // bracket so it cannot end the quote early. For example, my]db becomes [my]]db], and a
            // null name becomes an empty [] identifier.
            string database = "[" + (db.Database ?? string.Empty).Replace("]", "]]") + "]";

            StringBuilder strbQuery = new StringBuilder();
            // Months is a recursive CTE that counts from 1 to 12. The final SELECT starts from it,
            // so every month gets a row even when it has no data. In the EK column, each candidate
            // cost (goods receipt, delivering supplier, default supplier, last, average, order
            // line) is tried in turn, and the first one strictly between LWR and UPR wins. If none
            // qualifies, EKFFB is used.
            strbQuery.Append($@"
				USE {database};
--DECLARE @ekfactor FLOAT;
--DECLARE @lower FLOAT;
--DECLARE @upper FLOAT;
--DECLARE @year INT;

--SET @ekfactor = {ekfactor};
--SET @lower = {lower};
--SET @upper = {upper};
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
												tRechnung.kRechnung
												,MONTH(tRechnung.dErstellt) AS 'OrderMonth'
												,ISNULL(tWarenLagerAusgang.fAnzahl,tAuftragPosition.fAnzahl) AS 'fAnzahl'
												,ISNULL( tWarenLagerEingang.fEKEinzel,0) AS 'EKWE'
												,ISNULL(tliefartikel.fEKNetto,0) AS 'EKSU'
												,ISNULL(tstandardliefartikel.fEKNetto,0) AS 'EKDFSU'
												,ISNULL(tArtikel.fEKNetto,0) AS 'EKAVG'
												,ISNULL(tArtikel.fLetzterEK,0) AS 'EKLAST'
												,ISNULL(tAuftragPosition.fEkNetto,0) AS 'EKVK' 
					");
            // useUvp decides which price drives EKFB, LWR and UPR; the other price becomes the
            // last-resort EKFFB. Both fall back to the order line's net price when the article
            // price is not positive. Example without UVP: with fVKNetto 100, ekfactor 2, lower 0.1
            // and upper 1.5, EKFB is 50, LWR is 100*0.1=10 and UPR is (100/2)*1.5=75. An EKWE of 0
            // fails the test and an EKSU of 40 is chosen.
            if (useUvp)
            {
                strbQuery.Append(@"
													
												,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tAuftragPosition.fVKNetto END / @ekfactor,0) AS 'EKFB'
												,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tAuftragPosition.fVKNetto END / @ekfactor,0) AS 'EKFFB'
												,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tAuftragPosition.fVKNetto END * @lower,0) AS 'LWR'
												,ISNULL((CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tAuftragPosition.fVKNetto END / @ekfactor) * @upper,0) AS 'UPR'
");
            }
            else
            {
                strbQuery.Append(@"
												,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tAuftragPosition.fVKNetto END / @ekfactor,0) AS 'EKFB'
												,ISNULL(CASE WHEN tArtikel.fUVP > 0 THEN tArtikel.fUVP ELSE tAuftragPosition.fVKNetto END / @ekfactor,0) AS 'EKFFB'
												,ISNULL(CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tAuftragPosition.fVKNetto END * @lower,0) AS 'LWR'
												,ISNULL((CASE WHEN tArtikel.fVKNetto > 0 THEN tArtikel.fVKNetto ELSE tAuftragPosition.fVKNetto END / @ekfactor) * @upper,0) AS 'UPR'
");
            }

            // The join chain runs from the invoice to the order lines, then the delivery-note
            // line, stock issue, stock receipt and supplier order. This lets tliefartikel match
            // the supplier that actually delivered, while a second alias, tstandardliefartikel,
            // picks the supplier row flagged nStandard = 1. The WHERE tests on tAuftrag columns
            // reject rows where no order was joined, because NULL fails the comparisons, so
            // invoices without an order drop out.
            strbQuery.Append(@"			
											FROM
												tRechnung
												LEFT JOIN Verkauf.tAuftragRechnung ON tRechnung.kRechnung = tAuftragRechnung.kRechnung
												LEFT JOIN Verkauf.tAuftrag ON tAuftragRechnung.kAuftrag = tAuftrag.kAuftrag
												LEFT JOIN Verkauf.tAuftragPosition ON tAuftragRechnung.kAuftrag = tAuftragPosition.kAuftrag
												LEFT JOIN tLieferscheinPos ON tLieferscheinPos.kBestellPos = tAuftragPosition.kAuftragPosition
												LEFT JOIN tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
												LEFT JOIN tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang
												LEFT JOIN tLieferantenBestellungPos ON tWarenLagerEingang.kLieferantenBestellungPos = tLieferantenBestellungPos.kLieferantenBestellungPos
												LEFT JOIN tLieferantenBestellung ON tlieferantenBestellungPos.kLieferantenBestellung = tLieferantenBestellung.kLieferantenBestellung
												LEFT JOIN tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel AND tLieferantenBestellung.kLieferant = tliefartikel.tLieferant_kLieferant
												LEFT JOIN tliefartikel tstandardliefartikel ON tAuftragPosition.kArtikel = tstandardliefartikel.tArtikel_kArtikel AND tstandardliefartikel.nStandard = 1
												LEFT JOIN tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel
												WHERE
													YEAR(tRechnung.dErstellt) = @year
													AND tAuftrag.nType = 1
													AND tAuftrag.nStorno = 0  ");

            // Filters with Condition NULL are skipped. Every other filter's GetExpression(false)
            // text is pasted directly after the base conditions, so it has to continue this WHERE
            // clause. Every table in the chain above is joined here, so filters on tArtikel or
            // tliefartikel columns resolve.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    strbQuery.Append(f.GetExpression(false));

                }
            }

            // TotalEK clamps a negative chosen price to 0 and treats a missing issue quantity as
            // the order line's quantity (1 without a line), then sums quantity times price per
            // invoice month.
            strbQuery.Append(@"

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
										tRechnung.kRechnung
										,MONTH(tRechnung.dErstellt) AS 'OrderMonth'
										,tAuftragPosition.fAnzahl AS 'Qty'
			
										,tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto * ((100 - tAuftragPosition.fRabatt) / 100) AS 'Revenue'
										,tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto * ((tAuftragPosition.fMwSt + 100) / 100) * ((100 - tAuftragPosition.fRabatt) / 100 ) AS 'RevenueBrutto'
										,(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto * ((tAuftragPosition.fMwSt + 100) / 100) * ((100 - tAuftragPosition.fRabatt) / 100 )) - tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto * ((100 - tAuftragPosition.fRabatt) / 100) AS 'USt'


			
									FROM
										tRechnung
										LEFT JOIN Verkauf.tAuftragRechnung ON tRechnung.kRechnung = tAuftragRechnung.kRechnung
										LEFT JOIN Verkauf.tAuftrag ON tAuftragRechnung.kAuftrag = tAuftrag.kAuftrag
										LEFT JOIN Verkauf.tAuftragPosition ON tAuftragRechnung.kAuftrag = tAuftragPosition.kAuftrag ");

            // The Sales part joins only invoice, order and order line. tArtikel is added,
            // qualified with the quoted database and dbo, only when an active filter's Column
            // contains "tArtikel", so that filter's column can be found. The Contains check is
            // case-sensitive, so a tliefartikel filter does not trigger this join.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@" 
										LEFT JOIN " + database + @".dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");
            }

            // Same rule for tliefartikel. It is joined on the article only, not the supplier, so
            // an article with several supplier rows yields one Sales row per supplier row.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@"
										LEFT JOIN " + database + @".dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            // Each order line's Revenue is quantity times net price times the share left after the
            // discount, and RevenueBrutto also multiplies by (100+fMwSt)/100. Example: quantity 2,
            // price 50, fRabatt 10 and fMwSt 7 give Revenue 2*50*0.9=90, RevenueBrutto 96.3 and
            // USt 6.3.
            strbQuery.Append(@"




										WHERE
											YEAR(tRechnung.dErstellt) = @year
											AND tAuftrag.nType = 1
											AND tAuftrag.nStorno = 0 ");

            // The same active filters are appended again, now against the smaller Sales join set.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    strbQuery.Append(f.GetExpression(false));

                }
            }



            // InvoicedRevenue gives each invoice the sum of its order's payments dated in an
            // earlier month of the same year or in any earlier year. A payment in the invoice's
            // own month is not counted, because the month test is strict. Grouping by all Sales
            // columns keeps one row per invoice, so that invoice's totals are not multiplied by
            // its payments. Net prepayments divide the gross sum by the fixed 1.19. Anzahlungen
            // sums the year's payments by payment month, but only for orders that either have no
            // invoice yet or were invoiced in a later month of the same year.
            strbQuery.Append(@"
										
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
								LEFT JOIN Verkauf.tAuftragRechnung ON tAuftragRechnung.kRechnung = Sales.kRechnung
								LEFT JOIN Verkauf.tAuftrag ON tAuftrag.kAuftrag = tAuftragRechnung.kAuftrag
								LEFT JOIN tZahlung ON tAuftrag.kAuftrag = tZahlung.kBestellung  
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
							LEFT JOIN Verkauf.tAuftrag ON tZahlung.kBestellung = tAuftrag.kAuftrag
							LEFT JOIN Verkauf.tAuftragRechnung ON tAuftragRechnung.kAuftrag = tAuftrag.kAuftrag
							LEFT JOIN Rechnung.tRechnung ON tAuftragRechnung.kRechnung = tRechnung.kRechnung
						WHERE
							YEAR(tZahlung.dDatum) = @year
							AND tAuftrag.nType = 1
							AND tAuftrag.nStorno = 0
							AND (tRechnung.kRechnung IS NULL OR ((MONTH(tRechnung.dErstellt) > MONTH(tZahlung.dDatum) AND YEAR(tRechnung.dErstellt) = @year)))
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
									LEFT JOIN Rechnung.tRechnung ON tgutschrift.kRechnung = tRechnung.kRechnung
									LEFT JOIN Verkauf.tAuftragRechnung ON tAuftragRechnung.kRechnung = tRechnung.kRechnung
									LEFT JOIN Verkauf.tAuftrag ON tAuftragRechnung.kAuftrag = tAuftrag.kAuftrag  ");
            // The credit-note CTE gets the same conditional joins, this time keyed on the credit
            // line's article.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@" 
									LEFT JOIN " + database + @".dbo.tArtikel ON tGutschriftPos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@"
									LEFT JOIN " + database + @".dbo.tliefartikel ON tGutschriftPos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            // Credit notes are limited only by the year they were created. No order type or
            // cancellation test applies here.
            strbQuery.Append(@"
								WHERE
									YEAR(tgutschrift.dErstellt) = @year ");

            // Filters are applied a third time, so any column a filter names must also exist in
            // the credit-note join set or the batch will not compile. ISNULL above makes a credit
            // note without lines count as 0.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    strbQuery.Append(f.GetExpression(false));

                }


            }

            // GutschriftenOhneBezug repeats the credit-note calculation. Its WHERE clause,
            // appended further below, narrows it to notes without a linked order.
            strbQuery.Append(@"
						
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
									LEFT JOIN Rechnung.tRechnung ON tgutschrift.kRechnung = tRechnung.kRechnung
									LEFT JOIN Verkauf.tAuftragRechnung ON tAuftragRechnung.kRechnung = tRechnung.kRechnung
									LEFT JOIN Verkauf.tAuftrag ON tAuftragRechnung.kAuftrag = tAuftrag.kAuftrag ");
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@" 
									LEFT JOIN " + database + @".dbo.tArtikel ON tGutschriftPos.tArtikel_kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                strbQuery.Append(@"
									LEFT JOIN " + database + @".dbo.tliefartikel ON tGutschriftPos.tArtikel_kArtikel = tliefartikel.tArtikel_kArtikel 
				");
            }

            // nType IS NULL keeps only credit notes for which no order row was joined. That means
            // either no invoice, or an invoice that is not linked to an order.
            strbQuery.Append(@"
								WHERE
									YEAR(tgutschrift.dErstellt) = @year
									AND tAuftrag.nType IS NULL ");

            // Fourth splice of the active filters, this time for credit notes without a linked
            // order.
            foreach (SQLFilter f in filters)
            {
                if (f.Condition != SQLFILTERCONDITIONS.NULL)
                {
                    strbQuery.Append(f.GetExpression(false));

                }


            }

            // Every CTE is left-joined to Months, so a month with no data in a CTE gets NULL in
            // those columns, not 0, and so do GrossProfit and RemainingInvoiceNetValue when an
            // input is missing. RemainingInvoiceNetValue is (gross - received gross) - (VAT -
            // received VAT). For example, 119 gross with 19 VAT and no prepayments gives 100. All
            // amounts are cast to DECIMAL(38,4).
            strbQuery.Append(@"
						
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

            // The property names of the anonymous object must match the @ names used in the SQL.
            // The query orders rows by month number, 1 to 12.
            return await GetAllByDataAsync<MonthRevenueStatistics, object>(strbQuery.ToString(), new
            {
                year = year,
                ekfactor = ekfactor,
                lower = lower,
                upper = upper
            }, db);
        }

    }
}
