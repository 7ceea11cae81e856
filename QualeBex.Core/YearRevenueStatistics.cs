/*
 * Turns monthly revenue, cost and return sums into one statistics row per month, with each value's
 * change against the previous row and its running total since the first row.
 * CalcYearRevenueStatistics walks the revenue list in order, fills gaps with zero rows that carry
 * the totals on, and adds the cost and return figures by month; the copy constructor duplicates a
 * row field by field.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualeBex.Core
{
    /// <summary>
    /// Fields ending in Diff hold the change from the previous row and those ending in Cumulative
    /// hold the running total; the Quote fields give the returned value as a percent of revenue.
    /// </summary>
    public class YearRevenueStatistics
    {
        public int Month { get; set; }
        public float Revenue { get; set; }
        public float RevenueDiff { get; set; }
        public float RevenueCumulative { get; set; }
        public float Cost { get; set; }
        public float CostDiff { get; set; }
        public float CostCumulative { get; set; }
        public float Profit { get; set; }
        public float ProfitDiff { get; set; }
        public float ProfitCumulative { get; set; }
        public float RetouredValue { get; set; }
        public float RetouredValueDiff { get; set; }
        public float RetouredValueCumulative { get; set; }
        public float RetoureValueQuote { get; set; }
        public float RetoureValueQuoteDiff { get; set; }
        public float RetoureValueQuoteCumulative { get; set; }

        public YearRevenueStatistics() { }

        public YearRevenueStatistics(YearRevenueStatistics origin)
        {
            // A null origin leaves every field at its default of zero.
            if (origin != null)
            {
                Month = origin.Month;
                Revenue = origin.Revenue;
                RevenueDiff = origin.RevenueDiff;
                RevenueCumulative = origin.RevenueCumulative;
                Cost = origin.Cost;
                CostDiff = origin.CostDiff;
                CostCumulative = origin.CostCumulative;
                Profit = origin.Profit;
                ProfitDiff = origin.ProfitDiff;
                ProfitCumulative = origin.ProfitCumulative;
                RetouredValue = origin.RetouredValue;
                RetouredValueDiff = origin.RetouredValueDiff;
                RetouredValueCumulative = origin.RetouredValueCumulative;
                RetoureValueQuote = origin.RetoureValueQuote;
                RetoureValueQuoteDiff = origin.RetoureValueQuoteDiff;
                RetoureValueQuoteCumulative = origin.RetoureValueQuoteCumulative;
            }
        }

        /// <summary>
        /// Builds one row per month, from month 1 up to the last month in revenues; later months
        /// are not added. revenues must be sorted by Month, 1-based and without duplicates, or the
        /// padding loop never reaches its month. costs and retoures are matched by Month, in any
        /// order; a month missing from them counts as zero.
        /// </summary>
        public static List<YearRevenueStatistics> CalcYearRevenueStatistics(List<MonthRevenueSum> revenues, List<MonthCostSum> costs, List<MonthRetoureSum> retoures)
        {
            List<YearRevenueStatistics> result = new List<YearRevenueStatistics>();
            int monthIndex = 0;

            foreach (MonthRevenueSum revenue in revenues)
            {
                // Inserts rows for the months missing before this entry: their own values and
                // diffs are zero, their running totals carry the previous row's on.
                while (revenue.Month != monthIndex + 1)
                {
                    // For a gap before the first entry there is no previous row, so a blank row
                    // supplies zero totals.
                    YearRevenueStatistics carried = result.LastOrDefault() ?? new YearRevenueStatistics();
                    result.Add(new YearRevenueStatistics
                    {
                        Month = monthIndex + 1,
                        Revenue = 0f,
                        RevenueDiff = 0f,
                        RevenueCumulative = carried.RevenueCumulative,
                        Cost = 0f,
                        CostDiff = 0f,
                        CostCumulative = carried.CostCumulative,
                        Profit = 0f,
                        ProfitDiff = 0f,
                        ProfitCumulative = carried.ProfitCumulative,
                        RetouredValue = 0f,
                        RetouredValueDiff = 0f,
                        RetouredValueCumulative = carried.RetouredValueCumulative,
                        RetoureValueQuote = 0f,
                        RetoureValueQuoteDiff = 0f,
                        RetoureValueQuoteCumulative = carried.RetoureValueQuoteCumulative
                    });
                    monthIndex++;
                }

                YearRevenueStatistics stats = new YearRevenueStatistics();
                stats.Month = revenue.Month;
                stats.Revenue = revenue.Revenue;
                // Several cost or return entries for one month are added together.
                stats.Cost = costs.Where(c => c.Month == revenue.Month).Sum(c => c.Cost);
                stats.Profit = stats.Revenue - stats.Cost;
                stats.RetouredValue = retoures.Where(r => r.Month == revenue.Month).Sum(r => r.RetouredValue);
                // Example: revenue 200 and returns 20 give 10. With revenue 0 the float division
                // yields NaN or infinity rather than throwing.
                stats.RetoureValueQuote = stats.RetouredValue * 100f / stats.Revenue;

                // The first row has nothing to compare with, so its diffs are zero and its totals
                // equal its own values.
                if (result.Count == 0)
                {
                    stats.RevenueDiff = 0f;
                    stats.RevenueCumulative = stats.Revenue;
                    stats.CostDiff = 0f;
                    stats.CostCumulative = stats.Cost;
                    stats.ProfitDiff = 0f;
                    stats.ProfitCumulative = stats.Profit;
                    stats.RetouredValueDiff = 0f;
                    stats.RetouredValueCumulative = stats.RetouredValue;
                    stats.RetoureValueQuoteDiff = 0f;
                }
                else
                {
                    // previous may be a padding row, so after a gap the diff is taken against
                    // zero: revenues of 100 in month 1 and 150 in month 3 give month 2 a diff of 0
                    // and month 3 a diff of 150, with a running total of 250.
                    YearRevenueStatistics previous = result.Last();
                    stats.RevenueDiff = stats.Revenue - previous.Revenue;
                    stats.RevenueCumulative = stats.Revenue + previous.RevenueCumulative;
                    stats.CostDiff = stats.Cost - previous.Cost;
                    stats.CostCumulative = stats.Cost + previous.CostCumulative;
                    stats.ProfitDiff = stats.Profit - previous.Profit;
                    stats.ProfitCumulative = stats.Profit + previous.ProfitCumulative;
                    stats.RetouredValueDiff = stats.RetouredValue - previous.RetouredValue;
                    stats.RetouredValueCumulative = stats.RetouredValue + previous.RetouredValueCumulative;
                    stats.RetoureValueQuoteDiff = stats.RetoureValueQuote - previous.RetoureValueQuote;
                }
                // The running quote is recomputed from the running totals instead of summing the
                // monthly quotes: revenues of 200 and 300 with returns of 20 and 60 give monthly
                // quotes of 10 and 20 but 80 * 100 / 500 = 16 overall.
                stats.RetoureValueQuoteCumulative = stats.RetouredValueCumulative * 100f / stats.RevenueCumulative;

                result.Add(stats);
                // monthIndex moves past the month just written, so the next entry's gap is
                // measured from here.
                monthIndex++;
            }
            return result;
        }
    }
}
