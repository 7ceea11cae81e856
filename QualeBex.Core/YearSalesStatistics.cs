/*
 * Pads a year of monthly sales figures so that no month between 1 and the last given month is
 * missing; the copy constructor duplicates a row field by field.
 */
using System.Collections.Generic;

namespace QualeBex.Core
{
    public class YearSalesStatistics
    {
        public int Month { get; set; }
        public int OrdersCount { get; set; }
        public int OrdersCountCumulative { get; set; }
        public int OrdersCountDiff { get; set; }
        public float AvgBasket { get; set; }
        public float AvgCumulativeBasket { get; set; }

        public YearSalesStatistics() { }

        /// <summary>
        /// A null origin leaves all counts and averages at zero.
        /// </summary>
        public YearSalesStatistics(YearSalesStatistics origin)
        {
            if (origin != null)
            {
                Month = origin.Month;
                OrdersCount = origin.OrdersCount;
                OrdersCountCumulative = origin.OrdersCountCumulative;
                OrdersCountDiff = origin.OrdersCountDiff;
                AvgBasket = origin.AvgBasket;
                AvgCumulativeBasket = origin.AvgCumulativeBasket;
            }
        }

        /// <summary>
        /// Returns copies of the entries, with rows inserted for months missing before each one
        /// (no orders, the running figures carried on from the row before); trailing months are
        /// not added. origin must be sorted by Month, 1-based and without duplicates, or the
        /// padding loop never reaches its month.
        /// </summary>
        public static List<YearSalesStatistics> FillEmptyMonths(List<YearSalesStatistics> origin)
        {
            List<YearSalesStatistics> result = new List<YearSalesStatistics>();
            int monthIndex = 0;

            foreach (YearSalesStatistics month in origin)
            {
                while (month.Month != monthIndex + 1)
                {
                    // Padding rows keep the previous row's cumulative count and cumulative average
                    // basket, since a month without orders changes neither. Example: with months 2
                    // and 4 given, month 1 is built from a blank row with zeros and month 3
                    // carries month 2's totals.
                    YearSalesStatistics carried = result.Count == 0 ? new YearSalesStatistics() : result[result.Count - 1];
                    result.Add(new YearSalesStatistics
                    {
                        Month = monthIndex + 1,
                        OrdersCount = 0,
                        OrdersCountCumulative = carried.OrdersCountCumulative,
                        OrdersCountDiff = 0,
                        AvgBasket = 0f,
                        AvgCumulativeBasket = carried.AvgCumulativeBasket
                    });
                    monthIndex++;
                }

                // Given rows are copied as they are and no figure is recomputed, so
                // OrdersCountDiff after a gap keeps whatever the input held rather than being
                // taken against the padding row.
                result.Add(new YearSalesStatistics
                {
                    Month = month.Month,
                    OrdersCount = month.OrdersCount,
                    OrdersCountCumulative = month.OrdersCountCumulative,
                    OrdersCountDiff = month.OrdersCountDiff,
                    AvgBasket = month.AvgBasket,
                    AvgCumulativeBasket = month.AvgCumulativeBasket
                });
                // Counts the given month as placed, so the next gap starts after it.
                monthIndex++;
            }
            return result;
        }
    }
}
