/*
 * Builds yearly aggregate SQL queries over tAuftrag and tAuftragPosition and runs them through
 * GetAllByDataAsync, which returns typed rows per manufacturer or per month. Each method builds
 * one query in a StringBuilder from fixed text. It adds LEFT JOINs to tArtikel or tliefartikel
 * only when an active filter's Column names that table, so the filter's SQL has a table to refer
 * to. Each active filter's GetExpression(false) is then appended after the fixed WHERE conditions.
 * The year and the numeric factors are passed as named parameters in an anonymous object, not
 * written into the text. Filters whose Condition is NULL stay out of the WHERE clause;
 * GetYearCosts uses such filters on tArtikel.kWarengruppe inside the cost CASE instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public partial class JTLSQLAccess16:SQLAccess
    {
        #region SQLACCESSBYDATA
        /// <summary>
        /// Returns the year's sold quantity per tHersteller.cName with its percentage of the total.
        /// Core sums quantity per manufacturer, and the CTE Total sums it over all matching rows. A
        /// manufacturer whose share is below level is renamed 'Sonstige', and a null name becomes
        /// 'Ohne Hersteller'. The outer GROUP BY merges each renamed group into one row and adds up
        /// its Qty and Percentage. Example: Qty 10 of a Total of 1000 gives 10*100/1000 = 1, which
        /// is below a level of 2, so it goes to 'Sonstige'.
        /// </summary>
        public static async Task<Transact<List<GroupedDistribution>>> GetManufacturerDistributionsByYear(SQLConnectionModel db, int year, double level, List<SQLFilter> filters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Total supplies the denominator and repeats Core's WHERE conditions and filters, so
            // it counts the same rows. Unlike Core, it joins tArtikel only when a filter needs it.
            stringBuilder.Append($@"
				WITH Total as
					( SELECT 
						SUM(tAuftragPosition.fAnzahl) AS 'Sum'
					FROM 
						{db.Database}.Verkauf.tAuftrag
						LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");

            // FindIndex returns -1 when no active filter matches, so the join is added at most
            // once however many filters name the table. Contains is case-sensitive, so a
            // "tliefartikel" column does not match "tArtikel". A "tArtikel.kWarengruppe" column
            // does match.
            if(filters.FindIndex(filter=>filter.Column.Contains("tArtikel") && filter.Condition!=SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($" \r\n\t\t\t\t\t\tLEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($@"
						LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

			// Filter expressions are appended directly after "@year ", so each must start with its
			// own logical connector for the SQL to parse.
			stringBuilder.Append($@"
					WHERE
						tAuftragPosition.kArtikel != 0
						AND tAuftrag.nStorno = 0
						AND tAuftrag.nType = 1
						AND YEAR(tAuftrag.dErstellt) = @year ");
			foreach (var filter in filters)
			{
				if(filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					stringBuilder.Append(filter.GetExpression(false));
				}
			}
			// The CASE tests the level before the null name, so a manufacturerless group with a
			// small share is labelled 'Sonstige' rather than 'Ohne Hersteller'.
			stringBuilder.Append($@"

				)
				SELECT
					Result.Manufacturer AS 'DistributionName'
					,SUM(Result.Qty) AS 'Qty'
					,Result.TotalSum 
					,SUM(Result.Percentage) AS 'Percentage'
				FROM
					(
						SELECT
							Case
								
								WHEN Core.Qty * 100 / Total.Sum < @level THEN 'Sonstige'
								WHEN Core.Manufacturer IS NULL THEN 'Ohne Hersteller'
								ELSE Core.Manufacturer
							END AS 'Manufacturer'
							,Core.Qty 
							,CONVERT(INT,Total.Sum) AS 'TotalSum'
							,Core.Qty * 100 / Total.Sum AS 'Percentage'
						FROM
							(
								SELECT
									tHersteller.cName AS 'Manufacturer'
									,CONVERT(INT,SUM(tAuftragPosition.fAnzahl)) AS 'Qty'
			
								FROM
									{db.Database}.Verkauf.tAuftrag
									LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
									LEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel
									LEFT JOIN {db.Database}.dbo.tHersteller ON tArtikel.kHersteller = tHersteller.kHersteller");
            // Core always joins tArtikel and tHersteller to get the manufacturer name, so only the
            // tliefartikel join depends on the filters.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($@"
								LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

            stringBuilder.Append($@"
								WHERE
									tAuftragPosition.kArtikel != 0
									AND tAuftrag.nStorno = 0
									AND tAuftrag.nType = 1
									AND YEAR(tAuftrag.dErstellt) = @year ");
			// These must be the same filters as in Total; otherwise the percentages would be taken
			// against a different set of rows.
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					stringBuilder.Append(filter.GetExpression(false));
				}
			}
			// The comma cross-joins Core with the single row of Total, so every manufacturer row
			// sees the same Sum.
			stringBuilder.Append($@"
								GROUP BY tHersteller.cName
							)[Core]
							,Total
					)[Result]
				GROUP BY Result.Manufacturer,Result.TotalSum
				
				");



            // level is compared against a percentage from 0 to 100, not a fraction.
            return await GetAllByDataAsync<GroupedDistribution, object>(
                 stringBuilder.ToString(),
                 new
                 {
                     year = year,
                     level = level,
                 },
                 db);
        }
        /// <summary>
        /// Sums fAnzahl * fVKNetto per month of dErstellt and orders by month. A month with no
        /// matching rows has no row in the result rather than a zero.
        /// </summary>
        public static async Task<Transact<List<MonthRevenueSum>>> GetYearRevenues(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append($@"
				SELECT
					MONTH(tAuftrag.dErstellt) AS 'Month'
			
					,SUM(tAuftragPosition.fAnzahl * tAuftragPosition.fVKNetto) AS 'Revenue'
				FROM
					{db.Database}.Verkauf.tAuftrag
					LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag ");
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($" \r\n\t\t\t\t\tLEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($@"
						LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

            stringBuilder.Append($@"
				WHERE 
					tAuftragPosition.kArtikel != 0
					AND tAuftrag.nStorno = 0
					AND tAuftrag.nType = 1
					AND YEAR(tAuftrag.dErstellt) = @year ");
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					stringBuilder.Append(filter.GetExpression(false));
				}
			}
			stringBuilder.Append($@"
				GROUP BY MONTH(tAuftrag.dErstellt)
				ORDER BY MONTH(tAuftrag.dErstellt)
				
				");


            return await GetAllByDataAsync<MonthRevenueSum, object>(
                 stringBuilder.ToString(),
                 new
                 {
                     year = year
                 },
                 db);
        }
        /// <summary>
        /// Sums fVKNetto * tRMRetourePos.fAnzahl per month for credited returns. The path runs from
        /// position to tLieferscheinPos through kBestellPos, then to tRMRetourePos.
        /// </summary>
        public static async Task<Transact<List<MonthRetoureSum>>> GetYearRetoures(SQLConnectionModel db, int year, List<SQLFilter> filters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // nGutschreiben = 1 sits in the join condition, not in WHERE. Positions without a
            // credited return therefore keep their row with a null fAnzahl, which SUM ignores. A
            // month with no credited return yields NULL rather than 0.
            stringBuilder.Append($@"
				SELECT
					MONTH(tAuftrag.dErstellt) AS 'Month'
					,SUM(tAuftragPosition.fVKNetto * tRMRetourePos.fAnzahl) AS 'RetouredValue'
			
				FROM
					{db.Database}.Verkauf.tAuftrag
					LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
					LEFT JOIN {db.Database}.dbo.tLieferscheinPos ON tAuftragPosition.kAuftragPosition = tLieferscheinPos.kBestellPos
					LEFT JOIN {db.Database}.dbo.tRMRetourePos ON tLieferscheinPos.kLieferscheinPos = tRMRetourePos.kLieferscheinPos AND tRMRetourePos.nGutschreiben = 1 ");
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($" \r\n\t\t\t\t\tLEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel ");
            }

            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($@"
						LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }

            stringBuilder.Append($@"
				WHERE 
					tAuftragPosition.kArtikel != 0  
					AND tAuftrag.nStorno = 0
					AND tAuftrag.nType = 1
					AND YEAR(tAuftrag.dErstellt) = @year ");
			foreach (var filter in filters)
			{
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					stringBuilder.Append(filter.GetExpression(false));
				}
			}
			// There is no ORDER BY here, so callers cannot rely on month order.
			stringBuilder.Append($@"
				GROUP BY MONTH(tAuftrag.dErstellt)
				
				");


            return await GetAllByDataAsync<MonthRetoureSum, object>(
                 stringBuilder.ToString(),
                 new
                 {
                     year = year
                 },
                 db);
        }
        /// <summary>
        /// Sums Qty * Cost per month. Qty is the first non-null of tWarenLagerAusgang.fAnzahl,
        /// tLieferscheinPos.fAnzahl and tAuftragPosition.fAnzahl. Cost tries
        /// tWarenLagerEingang.fEKEinzel, then tliefartikel.fEKNetto, then tArtikel.fEKNetto, and
        /// finally falls back to fVKNetto * fallbackFactor. A candidate is skipped when it is 0,
        /// null, or above fVKNetto * fallbackFactor * plausibilityFactor. Example: fVKNetto 100,
        /// fallbackFactor 0.5 and plausibilityFactor 3 give a ceiling of 150. An fEKEinzel of 200
        /// is skipped and a tliefartikel price of 40 is used; if all three are skipped, the cost is
        /// 50.
        /// </summary>
        public static async Task<Transact<List<MonthCostSum>>> GetYearCosts(SQLConnectionModel db,int year,double fallbackFactor,double plausibilityFactor, List<SQLFilter> filters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append($@"
				SELECT
					MONTH(Core.dErstellt) AS 'Month'
					,SUM(Core.Qty * Core.Cost) AS 'Cost'
				FROM
					(

						SELECT
							tAuftrag.kAuftrag
							,tAuftrag.dErstellt
							,ISNULL(tWarenLagerAusgang.fAnzahl,ISNULL(tLieferscheinPos.fAnzahl,tAuftragPosition.fAnzahl)) AS 'Qty'
							,CASE ");
            // NULL-condition filters on tArtikel.kWarengruppe wrap the cost chain in WHEN
            // <expression> THEN ... ELSE 0. Rows that fail the expression still count but add zero
            // cost. All matching expressions are concatenated after one WHEN in list order.
            if(filters.FindIndex(filter=>filter.Column.Contains("tArtikel.kWarengruppe") && filter.Condition == SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append(@" 
								WHEN ");
                foreach(var filter in filters)
                {
                    if (filter.Column.Contains("tArtikel.kWarengruppe") && filter.Condition == SQLFILTERCONDITIONS.NULL)
                    {
                        stringBuilder.Append(filter.GetExpression(false));
                    }
                }
                stringBuilder.Append(@" 
									THEN 
										CASE ");
            }
            stringBuilder.Append($@"
											WHEN tWarenLagerEingang.fEKEinzel = 0  OR tWarenLagerEingang.fEKEinzel IS NULL OR tWarenLagerEingang.fEKEinzel > tArtikel.fVKNetto * @fallbackFactor * @plausibilityFactor
												THEN 
													CASE
														WHEN tliefartikel.fEKNetto = 0 OR tliefartikel.fEKNetto IS NULL OR tliefartikel.fEKNetto > tArtikel.fVKNetto * @fallbackFactor * @plausibilityFactor
															THEN 
																CASE
																	WHEN tArtikel.fEKNetto = 0 OR tArtikel.fEKNetto IS NULL OR tArtikel.fEKNetto > tArtikel.fVKNetto * @fallbackFactor * @plausibilityFactor
																		THEN tArtikel.fVKNetto * @fallbackFactor

																	ELSE tArtikel.fEKNetto
																END
														ELSE tliefartikel.fEKNetto
													END
											ELSE tWarenLagerEingang.fEKEinzel");
            // This repeats the test from the opening of the CASE so the closing text matches it:
            // an inner END plus ELSE 0 END when wrapped, a single END otherwise.
            if (filters.FindIndex(filter => filter.Column.Contains("tArtikel.kWarengruppe") && filter.Condition == SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append(@" 					
										END
									ELSE 0
								END AS 'Cost'");
            }
            else
            {
                stringBuilder.Append(@" 					
								END AS 'Cost'");
            }
            stringBuilder.Append($@"					
						FROM
							{db.Database}.Verkauf.tAuftrag
							LEFT JOIN {db.Database}.Verkauf.tAuftragPosition ON tAuftrag.kAuftrag = tAuftragPosition.kAuftrag
							LEFT JOIN {db.Database}.dbo.tLieferscheinPos ON tAuftragPosition.kAuftragPosition = tLieferscheinPos.kBestellPos
							LEFT JOIN {db.Database}.dbo.tWarenLagerAusgang ON tLieferscheinPos.kLieferscheinPos = tWarenLagerAusgang.kLieferscheinPos
							LEFT JOIN {db.Database}.dbo.tWarenLagerEingang ON tWarenLagerAusgang.kWarenLagerEingang = tWarenLagerEingang.kWarenLagerEingang");
            // With an active tliefartikel filter, every supplier row is joined so the filter can
            // match any of them. Otherwise only rows with nStandard = 1 are joined for the
            // fallback price.
            if (filters.FindIndex(filter => filter.Column.Contains("tliefartikel") && filter.Condition != SQLFILTERCONDITIONS.NULL) != -1)
            {
                stringBuilder.Append($@"
							LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel ");
            }
            else
            {
                stringBuilder.Append($@"
							LEFT JOIN {db.Database}.dbo.tliefartikel ON tAuftragPosition.kArtikel = tliefartikel.tArtikel_kArtikel AND tliefartikel.nStandard = 1 ");
            }
            // tArtikel is always joined because the CASE reads its prices. kStueckliste = 0 also
            // drops rows where this join found no article, since a null never equals 0.
            stringBuilder.Append($@"
							LEFT JOIN {db.Database}.dbo.tArtikel ON tAuftragPosition.kArtikel = tArtikel.kArtikel
			
						WHERE 
							tAuftragPosition.kArtikel != 0
							AND tAuftrag.nStorno = 0
							AND tAuftrag.nType = 1
							AND YEAR(tAuftrag.dErstellt) = @year
							AND tArtikel.kStueckliste = 0 ");
            // Only non-NULL filters go here, because the NULL ones were already placed in the cost
            // CASE.
            foreach(var filter in filters)
            {
				if (filter.Condition != SQLFILTERCONDITIONS.NULL)
				{
					stringBuilder.Append(filter.GetExpression(false));
				}
			}
            stringBuilder.Append($@"
						)[Core]
				GROUP BY MONTH(Core.dErstellt)
				ORDER BY MONTH(Core.dErstellt)
				
				");


            // The two factors are sent as parameters, and the SQL multiplies them into each
            // plausibility ceiling.
            return await GetAllByDataAsync<MonthCostSum, object>(
                 stringBuilder.ToString(),
                 new
                 {
                     year = year,
                     fallbackFactor = fallbackFactor,
                     plausibilityFactor = plausibilityFactor
                 },
                 db);
        }
        #endregion


    }
}
