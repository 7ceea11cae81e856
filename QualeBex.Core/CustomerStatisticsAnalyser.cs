/*
 * Builds per-customer statistics for a date range and optionally assigns ABC classes. Raw rows
 * come from the SQL access class that matches the connection's JTL version. When the ABC analysis
 * is switched on in the global ECSetting, the list is sorted and classified three times, by
 * revenue, by quantity and by revenue less credit. Each pass uses the running cumulative share of
 * the total, with thresholds taken from the separate CustomerStatisticsSettings argument. The list
 * is returned in the order of the last sort, or in query order when the analysis is off.
 */
using TORMELIN.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class CustomerStatisticsAnalyser
    {
        public static async Task<List<CustomerStatistic>> CalcCustomerStatistics(ECSetting setting, SQLConnectionModel db, CustomerStatisticsSettings settings, SQLFilter customerFilter, DateTime from, DateTime to, bool buyinCustomersOnly)
        {
            List<CustomerStatistic> customerStatistics = new List<CustomerStatistic>();
            // A version other than the two handled leaves the list empty, so the method returns an
            // empty list.
            switch (db.Version)
            {
                case JTLVERSION.v14xx:
                    customerStatistics = (await JTLSQLAccess.GetAllCustomerStatistics(db, customerFilter, from, to, buyinCustomersOnly)).Data;
                    break;
                case JTLVERSION.v16xx:
                    customerStatistics = (await JTLSQLAccess16.GetAllCustomerStatistics(db, customerFilter, from, to, buyinCustomersOnly)).Data;
                    break;
            }
            // Totals are taken before any sorting. If a total is zero and every entry is zero,
            // each share is 0/0 = NaN, so every comparison fails and all customers get class "C".
            double sumRevenue = customerStatistics.Sum(c => c.RevenueSum);
            double sumLessCredit = customerStatistics.Sum(c => c.RevenueLessCredit);
            double sumQty = customerStatistics.Sum(c => c.QtySum);
            double p = 0;
            if (setting.CustomerStatistics.ABCAnalysis.Active)
            {
                customerStatistics = customerStatistics.OrderByDescending(c => c.RevenueSum).ToList();
                foreach (var stat in customerStatistics)
                {
                    // The share includes the current customer. Example: revenues 60, 30, 10 with
                    // thresholds 80 and 95 give 60 → A, 90 → B, 100 → C; a customer whose own
                    // share reaches threshold 1 is never an A.
                    p += (stat.RevenueSum * 100) / sumRevenue;

                    if (p < settings.RevClassThreshold1)
                    {
                        stat.RevenueClass = "A";
                    }
                    else if (p < settings.RevClassThreshold2)
                    {
                        stat.RevenueClass = "B";
                    }
                    else
                    {
                        stat.RevenueClass = "C";
                    }
                }

                p = 0;
                // Quantity uses its own sort and SoldClass thresholds; p was reset above so the
                // shares start again from zero.
                customerStatistics = customerStatistics.OrderByDescending(c => c.QtySum).ToList();
                foreach (var stat in customerStatistics)
                {
                    p += (stat.QtySum * 100) / sumQty;

                    if (p < settings.SoldClassThreshold1)
                    {
                        stat.SoldClass = "A";
                    }
                    else if (p < settings.SoldClassThreshold2)
                    {
                        stat.SoldClass = "B";
                    }
                    else
                    {
                        stat.SoldClass = "C";
                    }
                }

                p = 0;
                // This last sort sets the order of the returned list when the analysis is active.
                customerStatistics = customerStatistics.OrderByDescending(c => c.RevenueLessCredit).ToList();
                foreach (var stat in customerStatistics)
                {
                    p += (stat.RevenueLessCredit * 100) / sumLessCredit;

                    // Revenue less credit reuses the revenue thresholds rather than separate ones.
                    if (p < settings.RevClassThreshold1)
                    {
                        stat.RevenueLessCreditClass = "A";
                    }
                    else if (p < settings.RevClassThreshold2)
                    {
                        stat.RevenueLessCreditClass = "B";
                    }
                    else
                    {
                        stat.RevenueLessCreditClass = "C";
                    }
                }
            }
            else
            {
                // With the analysis off, every class is "-", and the list keeps the order the
                // query returned.
                foreach (var stat in customerStatistics)
                {
                    stat.RevenueLessCreditClass = "-";
                    stat.RevenueClass = "-";
                    stat.SoldClass = "-";
                }
            }
            return customerStatistics;
        }
    }
}
