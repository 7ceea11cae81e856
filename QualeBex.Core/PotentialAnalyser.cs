/*
 * Turns per-product sales, stock and availability figures into restocking figures for a potential
 * analysis. AnalyseJTL fetches the raw rows through the data access class that matches the
 * database version; when that query reports failure it shows an alert and returns an empty list.
 * Otherwise it copies each row and fills in derived values block by block: cost price, return
 * rate, availability and plausibility, daily turnover, stock reach, lost potential, demand and
 * order quantities, latest order date with priority, and a second demand and order set over the
 * delivery-time horizon. Later blocks read values set by earlier ones, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    /// <summary>
    /// Has no state; all work happens in the static AnalyseJTL.
    /// </summary>
    public class PotentialAnalyser
    {
        //Calculates PotentialAnalysis
        public static async Task<List<PotentialanalysisModel>> AnalyseJTL(ECSetting setting, SQLConnectionModel db, int demand, DateTime cFrom, DateTime cTo, DateTime since,
            double fallbackCost, double LowerThreshold, double UpperThreshold, bool UseUvp, double plausibilityFactor, double influenceFactor,
            double availabilityThreshold, double potentialPlausibilityThreshold, bool showOnlyPlausible, List<SQLFilter> filter, List<int> voucherProductGroups, bool includeAllProducts,
            int bufferTime, bool requiredFromArrival)
        {
            // As used below, demand is a horizon in days multiplied by daily turnover and compared
            // with FallbackDeliveryTime. fallbackCost is a fraction of the sales price used as a
            // cost estimate. plausibilityFactor widens that estimate into a ceiling for believable
            // cost prices. availabilityThreshold is a percentage applied to demand, and
            // potentialPlausibilityThreshold is the minimum availability percentage for a
            // plausible row.
            Transact<List<PotentialanalysisModel>> unfiltered = new Transact<List<PotentialanalysisModel>>();
            switch (db.Version)
            {
                case JTLVERSION.v14xx:
                    unfiltered = await JTLSQLAccess.CalcPotentialAnalysis(db, demand, fallbackCost, LowerThreshold, UpperThreshold, UseUvp,
                        plausibilityFactor, cFrom, cTo, since, filter, includeAllProducts);
                    break;

                case JTLVERSION.v16xx:
                    unfiltered = await JTLSQLAccess16.CalcPotentialAnalysis(db, demand, fallbackCost, LowerThreshold, UpperThreshold, UseUvp,
                        plausibilityFactor, cFrom, cTo, since, filter, includeAllProducts);
                    break;
            }

            // A failed query ends in an alert and an empty list, not an exception, so callers must
            // handle an empty result.
            if (!unfiltered.Info.Successfull)
            {
                ShowError(unfiltered.Info);
                return new List<PotentialanalysisModel>();
            }

            List<PotentialanalysisModel> lPotentialRows = unfiltered.Data;
            List<PotentialanalysisModel> pRows = new List<PotentialanalysisModel>();
            foreach (PotentialanalysisModel pRow in lPotentialRows)
            {
                // Calculation of common cost price
                PotentialanalysisModel row = new PotentialanalysisModel(pRow);
                // Cost price chain: voucher groups get 0; otherwise the vendor cost is used if it
                // is positive and not above sales price × fallbackCost × plausibilityFactor, then
                // the product cost under the same test, else the estimate sales price ×
                // fallbackCost. Example: sales 20, fallbackCost 0.6, factor 1.5 gives a ceiling of
                // 18. Vendor cost 0 fails, product cost 25 exceeds 18, so the result is 12.
                if (voucherProductGroups.Contains(row.ProductGroupKey))
                {
                    row.CommonAvgCostPrice = 0.0;
                }
                else if (row.VendorCostPrice <= 0.0 || row.VendorCostPrice > row.ProductSalesPrice * fallbackCost * plausibilityFactor)
                {
                    if (row.ProductCostPrice <= 0.0 || row.ProductCostPrice > row.ProductSalesPrice * fallbackCost * plausibilityFactor)
                    {
                        row.CommonAvgCostPrice = row.ProductSalesPrice * fallbackCost;
                    }
                    else
                    {
                        row.CommonAvgCostPrice = row.ProductCostPrice;
                    }
                }
                else
                {
                    row.CommonAvgCostPrice = row.VendorCostPrice;
                }

                if (row.SoldSum <= 0.0)
                {
                    row.ReturnRate = 0.0;
                }
                else
                {
                    // Percentage of sold units returned, e.g. 3 returned of 60 sold gives 5; rows
                    // with nothing sold get 0 to avoid dividing by zero.
                    row.ReturnRate = row.ReturnedQty * 100.0 / row.SoldSum;
                }

                // Calculation of TurnOverRate
                row.DaysAvailable = row.ReviewPeriodDays - row.DaysNotAvailable;
                if (row.ReviewPeriodDays != 0)
                {
                    // Example: a 90-day period with 18 days out of stock gives 72 available days
                    // and availability 80.
                    row.Availability = 100 * row.DaysAvailable / row.ReviewPeriodDays;
                }
                else
                {
                    row.Availability = 0.0;
                }

                // With potentialPlausibilityThreshold 75, the row above (80) is plausible, while
                // one with 60 is not.
                if (row.Availability < potentialPlausibilityThreshold)
                {
                    row.PlausiblePotential = false;
                }
                else
                {
                    row.PlausiblePotential = true;
                }

                // Daily turnover uses only the days the product could be sold; with no available
                // days the rate is 0, which later also zeroes reach and potential.
                if (row.DaysAvailable != 0)
                {
                    if (showOnlyPlausible && !row.PlausiblePotential)
                    {
                        // Under showOnlyPlausible an implausible row divides by the whole period
                        // instead, giving the same value as CommonTurnOverRate. Example: 10 sold
                        // in 90 days with 5 available days gives about 0.11 rather than 2.
                        row.TurnOverRate = row.SoldInReviewPeriod / row.ReviewPeriodDays;
                    }
                    else
                    {
                        row.TurnOverRate = row.SoldInReviewPeriod / row.DaysAvailable;
                    }
                }
                else
                {
                    row.TurnOverRate = 0.0;
                }

                if (row.ReviewPeriodDays != 0)
                {
                    row.CommonTurnOverRate = row.SoldInReviewPeriod / row.ReviewPeriodDays;
                }
                else
                {
                    row.CommonTurnOverRate = 0.0;
                }

                // Rows without a positive average cost price take the common cost price chosen
                // above.
                if (row.AvgCostPrice <= 0.0)
                {
                    row.AvgCostPrice = row.CommonAvgCostPrice;
                }

                // Adjust net price to gross
                row.RealAvgSalesPrice = row.RealAvgNetSalesPrice * ((100.0 + row.TaxRate) / 100.0);
                // Example: TaxRate 19 turns a net 10.00 into 11.90; the net prices, not these
                // gross ones, feed the cover amount and potential below.
                row.AvgSalesPrice = row.AvgNetSalesPrice * ((100.0 + row.TaxRate) / 100.0);
                //End

                row.AvgStdSalesPriceDiff = row.RealAvgNetSalesPrice - row.ProductSalesPrice;

                // Calculation of CoverAmount
                if (row.RealAvgNetSalesPrice <= 0.0)
                {
                    // Rows without a positive real net price get no cover amount, which also makes
                    // PotentialCoverAmount 0 below.
                    row.CoverAmount = 0.0;
                }
                else
                {
                    row.CoverAmount = row.RealAvgNetSalesPrice - row.TotalEK;
                }

                // Calculation of RWA - time in days
                if (row.TurnOverRate != 0.0)
                {
                    // Reach in days at the current rate, e.g. 40 units at 2 per day last 20 days;
                    // the inflow variant adds incoming stock to own stock.
                    row.RWA = row.AvailableStock / row.TurnOverRate;
                    row.RWAWithInflow = (row.OwnStock + row.InFlow) / row.TurnOverRate;
                }
                else
                {
                    row.RWA = 0.0;
                    row.RWAWithInflow = 0.0;
                }

                if (row.CommonTurnOverRate != 0.0)
                {
                    row.CommonRWA = row.AvailableStock / row.CommonTurnOverRate;
                    row.CommonRWAWithInflow = (row.OwnStock + row.InFlow) / row.CommonTurnOverRate;
                }
                else
                {
                    row.CommonRWA = 0.0;
                    row.CommonRWAWithInflow = 0.0;
                }

                // Calculation of Potential
                if (showOnlyPlausible)
                {
                    // Potential is the quantity that could have been sold on the out-of-stock
                    // days, e.g. 18 days × 2 per day = 36 units, valued at the net price and at
                    // the cover amount.
                    if (row.PlausiblePotential)
                    {
                        row.QtyIfAvailable = row.DaysNotAvailable * row.TurnOverRate;
                        row.PotentialGrossTurnOver = row.QtyIfAvailable * row.RealAvgNetSalesPrice;
                        row.PotentialCoverAmount = row.QtyIfAvailable * row.CoverAmount;
                        // Example: TurnOverRate 2, influenceFactor 1, demand 30 and
                        // availabilityThreshold 90 give ceil(2 × 30 × 0.9) = 54. CommonDemand with
                        // a CommonTurnOverRate of 1.6 is ceil(48) = 48.
                        row.ExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * demand * availabilityThreshold / 100);
                        row.CommonDemand = (int)Math.Ceiling(row.CommonTurnOverRate * influenceFactor * demand);
                    }
                    else
                    {
                        // Implausible rows get no potential and use the period-wide demand as
                        // their expected demand.
                        row.QtyIfAvailable = 0.0;
                        row.PotentialGrossTurnOver = 0.0;
                        row.PotentialCoverAmount = 0.0;
                        row.CommonDemand = (int)Math.Ceiling(row.CommonTurnOverRate * influenceFactor * demand);
                        row.ExpectedDemand = row.CommonDemand;
                    }
                }
                else
                {
                    // Without the plausibility filter, every row uses the availability-based
                    // figures, whatever its plausibility.
                    row.QtyIfAvailable = row.DaysNotAvailable * row.TurnOverRate;
                    row.PotentialGrossTurnOver = row.QtyIfAvailable * row.RealAvgNetSalesPrice;
                    row.PotentialCoverAmount = row.QtyIfAvailable * row.CoverAmount;
                    row.ExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * demand * availabilityThreshold / 100);
                    row.CommonDemand = (int)Math.Ceiling(row.CommonTurnOverRate * influenceFactor * demand);
                }

                // Calculate Orders
                row.AvailableOwnStock = row.OwnStock - row.InOrders;
                // Own stock net of InOrders is compared with demand, and InFlow is subtracted only
                // afterwards. Example: OwnStock 40 and InOrders 10 leave 30, so a demand of 54
                // needs 24 more; with an InFlow of 5 the difference is 19.
                if (row.ExpectedDemand > row.AvailableOwnStock)
                {
                    row.ExpectedAdditionalDemand = row.ExpectedDemand - row.AvailableOwnStock;
                }
                else
                {
                    row.ExpectedAdditionalDemand = 0;
                }

                if (row.ExpectedAdditionalDemand > row.InFlow)
                {
                    row.DemandStockDifference = row.ExpectedAdditionalDemand - row.InFlow;
                }
                else
                {
                    row.DemandStockDifference = 0;
                }

                if (row.CommonDemand > row.AvailableOwnStock)
                {
                    row.CommonAdditionalDemand = row.CommonDemand - row.AvailableOwnStock;
                }
                else
                {
                    row.CommonAdditionalDemand = 0;
                }

                if (row.CommonAdditionalDemand > row.InFlow)
                {
                    row.CommonDemandStockDifference = row.CommonAdditionalDemand - row.InFlow;
                }
                else
                {
                    row.CommonDemandStockDifference = 0;
                }

                // Example: difference 19, MinimumOrder 10, PickupInterval 12. The difference is
                // not below the minimum and 19 is not a multiple of 12, so the order is
                // floor(19/12) × 12 + 12 = 24. A difference of 7 would give 10 with no interval
                // rounding, and 0 stays 0.
                if (row.DemandStockDifference > 0 && row.DemandStockDifference < row.MinimumOrder)
                {
                    row.SupplierOrderQty = row.MinimumOrder;
                }
                else if (row.PickupInterval > 0 && row.DemandStockDifference % row.PickupInterval != 0)
                {
                    row.SupplierOrderQty = (int)Math.Floor((decimal)(row.DemandStockDifference / row.PickupInterval)) * row.PickupInterval + row.PickupInterval;
                }
                else
                {
                    row.SupplierOrderQty = row.DemandStockDifference;
                }
                row.ExpectedPurchasePriceTotal = row.SupplierOrderQty * row.ExpectedPurchasePrice;

                DateTime currentDate = DateTime.Now;
                // When LastOrderDate is null or inactive, the date is default(DateTime).
                // DaysToLatestOrderDate is then far below zero, so such rows are marked urgent.
                if (setting.PotentialAnalysis.LastOrderDate != null && setting.PotentialAnalysis.LastOrderDate.Active)
                {
                    // Example: reach including inflow of 25 days and a delivery time of 10 give a
                    // latest order date 15 days from now.
                    row.LatestOrderDate = currentDate.AddDays(row.RWAWithInflow - row.FallbackDeliveryTime);
                }
                else
                {
                    row.LatestOrderDate = default(DateTime);
                }

                DateTime toDate = DateTime.Now;
                // TimeSpan.Days truncates toward zero and toDate is read after currentDate, so a
                // date 15 days out usually yields 14; anything less than a day ahead yields 0.
                row.DaysToLatestOrderDate = (row.LatestOrderDate - toDate).Days;
                // Bands: 0 or less is urgent, 1 to 7 high, 8 to 30 medium, above 30 low; the four
                // integer ranges do not overlap, so exactly one assignment applies.
                if (row.DaysToLatestOrderDate <= 0)
                {
                    row.OrderPriority = "urgent";
                }
                if (row.DaysToLatestOrderDate <= 7 && row.DaysToLatestOrderDate > 0)
                {
                    row.OrderPriority = "high";
                }
                if (row.DaysToLatestOrderDate <= 30 && row.DaysToLatestOrderDate > 7)
                {
                    row.OrderPriority = "medium";
                }
                if (row.DaysToLatestOrderDate > 30)
                {
                    row.OrderPriority = "low";
                }

                // Calculation of orders
                if (demand >= row.FallbackDeliveryTime)
                {
                    // The horizon is the longer of demand and FallbackDeliveryTime, plus
                    // bufferTime. Example: demand 30, delivery 45 and buffer 5 give 50 days;
                    // plausibility selects the rate and availability factor as in the demand block
                    // above.
                    if (showOnlyPlausible)
                    {
                        if (row.PlausiblePotential)
                        {
                            row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * (demand + bufferTime) * availabilityThreshold / 100);
                        }
                        else
                        {
                            row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.CommonTurnOverRate * influenceFactor * (demand + bufferTime));
                        }
                    }
                    else
                    {
                        row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * (demand + bufferTime) * availabilityThreshold / 100);
                    }
                }
                else
                {

                    if (showOnlyPlausible)
                    {
                        if (row.PlausiblePotential)
                        {
                            row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * (row.FallbackDeliveryTime + bufferTime) * availabilityThreshold / 100);
                        }
                        else
                        {
                            row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.CommonTurnOverRate * influenceFactor * (row.FallbackDeliveryTime + bufferTime));
                        }
                    }
                    else
                    {
                        row.DeliveryTimeExpectedDemand = (int)Math.Ceiling(row.TurnOverRate * influenceFactor * (row.FallbackDeliveryTime + bufferTime) * availabilityThreshold / 100);
                    }
                }

                // Order Quantity based on Delivery time
                if (requiredFromArrival)
                {
                    // Stock used up before arrival, FallbackDeliveryTime × TurnOverRate, is
                    // deducted first. Example: available own stock 30, delivery 10 days at 2 per
                    // day leaves 10, so a delivery-time demand of 50 needs 40 more. The comparison
                    // uses the unrounded usage, the subtraction its ceiling.
                    if (row.DeliveryTimeExpectedDemand > row.AvailableOwnStock - row.FallbackDeliveryTime * row.TurnOverRate)
                    {
                        row.DeliveryTimeExpectedAdditionalDemand = row.DeliveryTimeExpectedDemand - (row.AvailableOwnStock - (int)Math.Ceiling(row.FallbackDeliveryTime * row.TurnOverRate));
                    }
                    else
                    {
                        row.DeliveryTimeExpectedAdditionalDemand = 0;
                    }
                }
                else
                {
                    if (row.DeliveryTimeExpectedDemand > row.AvailableOwnStock)
                    {
                        row.DeliveryTimeExpectedAdditionalDemand = row.DeliveryTimeExpectedDemand - row.AvailableOwnStock;
                    }
                    else
                    {
                        row.DeliveryTimeExpectedAdditionalDemand = 0;
                    }
                }

                // Same InFlow deduction and minimum-order and pickup-interval rounding as the
                // supplier order above, applied to the delivery-time figures.
                if (row.DeliveryTimeExpectedAdditionalDemand > row.InFlow)
                {
                    row.DeliveryTimeDemandStockDifference = row.DeliveryTimeExpectedAdditionalDemand - row.InFlow;
                }
                else
                {
                    row.DeliveryTimeDemandStockDifference = 0;
                }

                if (row.DeliveryTimeDemandStockDifference > 0 && row.DeliveryTimeDemandStockDifference < row.MinimumOrder)
                {
                    row.DeliveryTimeOrderQty = row.MinimumOrder;
                }
                else if (row.PickupInterval > 0 && row.DeliveryTimeDemandStockDifference % row.PickupInterval != 0)
                {
                    row.DeliveryTimeOrderQty = (int)Math.Floor((decimal)(row.DeliveryTimeDemandStockDifference / row.PickupInterval)) * row.PickupInterval + row.PickupInterval;
                }
                else
                {
                    row.DeliveryTimeOrderQty = row.DeliveryTimeDemandStockDifference;
                }

                pRows.Add(row);
            }

            return pRows;

        }

        /// <summary>
        /// A method of its own, so that AnalyseJTL does not name the WPF TextBlock and still loads
        /// where WPF is missing (tests under Mono).
        /// </summary>
        private static void ShowError(Info info)
        {
            RadWindow.Alert(new DialogParameters()
            {
                Header = "Ein Fehler ist aufgetreten",
                Content = info.GetErrorTextBlock(400)
            });
        }

    }
}
