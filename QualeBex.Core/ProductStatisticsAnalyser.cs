/*
 * Loads per-product statistics for a date range from the version-specific SQL access class,
 * passing through the filters and the pricing options taken from ProductStatisticsSettings. When
 * the ABC analysis is active in ECSetting, products are sorted by revenue and classified, then
 * sorted by sold quantity and classified, each time by the cumulative share of the total. The
 * returned list is ordered by SoldSum when classified and in query order otherwise.
 */
using TORMELIN.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class ProductStatisticsAnalyser
    {
        public static async Task<List<ProductStatistic>> CalcProductStatistics(ECSetting setting, SQLConnectionModel db, ProductStatisticsSettings settings, System.DateTime from, System.DateTime to, List<SQLFilter> filters, List<SQLFilter> vargroupFilters, SQLFilter nullableProductGroups = null)
        {
            List<ProductStatistic> statistics = new List<ProductStatistic>();
            // Only the two listed versions load data; any other version returns an empty list.
            switch (db.Version)
            {
                case JTLVERSION.v14xx:
                    // nullableProductGroups defaults to null and is passed through unchanged; both
                    // versions take the same arguments in the same order.
                    statistics = (await JTLSQLAccess.GetProductStatistics(db, from, to, settings.EKFactor, settings.Lower, settings.Upper, settings.UseUVP, settings.ShowOnlySoldInTimeProducts, filters, vargroupFilters, nullableProductGroups)).Data;
                    break;
                case JTLVERSION.v16xx:
                    statistics = (await JTLSQLAccess16.GetProductStatistics(db, from, to, settings.EKFactor, settings.Lower, settings.Upper, settings.UseUVP, settings.ShowOnlySoldInTimeProducts, filters, vargroupFilters, nullableProductGroups)).Data;
                    break;
            }

            if (setting.ProductStatistics.ABCAnalysis.Active)
            {
                statistics = statistics.OrderByDescending(p => p.Revenue).ToList();
                double percent = 0;
                double revenueTotal = statistics.Sum(p => p.Revenue);
                foreach (var product in statistics)
                {
                    // Running share including this product. Example: revenues 50, 40, 10 with
                    // thresholds 60 and 90 give 50 → A, 90 → C (90 is not below 90), 100 → C. A
                    // zero total with all-zero revenues gives NaN and class "C" for everything.
                    percent += (product.Revenue * 100) / revenueTotal;

                    if (percent < settings.RevClassThreshold1)
                    {
                        product.RevenueClass = "A";
                    }
                    else if (percent < settings.RevClassThreshold2)
                    {
                        product.RevenueClass = "B";
                    }
                    else
                    {
                        product.RevenueClass = "C";
                    }
                }
                // Re-sorted by quantity and the total taken afterwards; percent is reset so this
                // pass starts again from zero.
                statistics = statistics.OrderByDescending(p => p.SoldSum).ToList();
                percent = 0;
                double soldTotal = statistics.Sum(p => p.SoldSum);
                foreach (var product in statistics)
                {
                    percent += (product.SoldSum * 100) / soldTotal;

                    if (percent < settings.SoldClassThreshold1)
                    {
                        product.QtyClass = "A";
                    }
                    else if (percent < settings.SoldClassThreshold2)
                    {
                        product.QtyClass = "B";
                    }
                    else
                    {
                        product.QtyClass = "C";
                    }
                }
            }
            else
            {
                // With the analysis off, both classes are "-" for every product.
                foreach (var product in statistics)
                {
                    product.QtyClass = "-";
                    product.RevenueClass = "-";
                }
            }
            return statistics;
        }
    }
}
