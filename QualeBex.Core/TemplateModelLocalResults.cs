/*
 * Holds result rows of a product potential analysis, plus a generic wrapper that adds a selection
 * flag to any item. PotentialanalysisModel is a flat record of identifiers, dates, stock counts,
 * prices, demand figures and delivery times; it has no logic of its own. Its copy constructor
 * clones a row field by field. MultiSelectItem<T> lets a list of items carry a checked state
 * beside each one without changing the item type.
 */
using System;

namespace QualeBex.Core
{
    /// <summary>
    /// T must have a public parameterless constructor because of the new() constraint, even though
    /// this class only stores the item it is given.
    /// </summary>
    public class MultiSelectItem<T> where T : new()
    {
        public Boolean Selected { get; set; }
        public T Item { get; set; }

        /// <summary>
        /// Every wrapper starts unselected; the item is stored by reference, so edits to a
        /// reference-type item show through the wrapper.
        /// </summary>
        public MultiSelectItem(T item)
        {
            Selected = false;
            Item = item;
        }
    }
    /// <summary>
    /// One row per product. Callers fill the properties directly, and every property is public and
    /// settable.
    /// </summary>
    public class PotentialanalysisModel
    {
        /// <summary>
        /// Key identifies the product row, and Copy carries it unchanged, so a copy refers to the
        /// same product.
        /// </summary>
        public Int32 Key { get; set; }
        /// <summary>
        /// The date properties are plain DateTime and not nullable, so a date that was never set
        /// reads as DateTime.MinValue rather than null. Code that formats or compares dates must
        /// treat that value as absent.
        /// </summary>
        public DateTime MaxDate { get; set; }
        /// <summary>
        /// SKU, EAN, HAN and ProductTitle are strings that stay null until set.
        /// </summary>
        public String SKU { get; set; }
        public String EAN { get; set; }
        public String HAN { get; set; }
        public String ProductTitle { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime CommonReleaseDate { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime FirstPositiveStockEverDate { get; set; }
        public DateTime FirstPositiveStockDate { get; set; }
        public DateTime LastNullStockDate { get; set; }
        public DateTime LastPositiveStockDate { get; set; }
        public DateTime FirstBookingDate { get; set; }
        public DateTime FirstSaleDate { get; set; }
        /// <summary>
        /// Stock and order quantities are Int32, while prices, sums and rates below are Double. Any
        /// arithmetic that mixes them is done in double.
        /// </summary>
        public Int32 Stock { get; set; }
        public Int32 OwnStock { get; set; }
        public Int32 AvailableStock { get; set; }
        public Int32 InOrders { get; set; }
        public Int32 InFlow { get; set; }
        /// <summary>
        /// Price and cost fields are Double, so results of divisions such as averages can be NaN or
        /// infinity when a divisor is zero.
        /// </summary>
        public Double RealAvgNetSalesPrice { get; set; }
        public Double AvgNetSalesPrice { get; set; }
        public Double TaxRate { get; set; }
        public Double VendorCostPrice { get; set; }
        public Double ProductCostPrice { get; set; }
        public Double ProductSalesPrice { get; set; }
        /// <summary>
        /// Day counts are whole Int32 values.
        /// </summary>
        public Int32 DaysNotInStock { get; set; }
        public Int32 DaysNotAvailable { get; set; }
        public Double SoldSum { get; set; }
        public Double ReturnedQty { get; set; }
        public Double SoldInReviewPeriod { get; set; }
        /// <summary>
        /// StandardSupplier is a string name, not a key, and is null until set.
        /// </summary>
        public String StandardSupplier { get; set; }
        public Double ExpectedPurchasePrice { get; set; }
        public Int32 MinimumOrder { get; set; }
        public Int32 PickupInterval { get; set; }
        public Int32 SupplierOrderQty { get; set; }
        public Int32 ProductGroupKey { get; set; }
        public String ProductGroup { get; set; }
        public String ProductType { get; set; }
        /// <summary>
        /// Booleans default to false, so a row read before filling shows neither booked in the
        /// review period nor a plausible potential.
        /// </summary>
        public Boolean BookedInReviewPeriod { get; set; }
        public Double TotalEK { get; set; }
        public Int32 DefaultDeliveryTime { get; set; }
        public Int32 ProductDeliveryTime { get; set; }
        public Int32 FallbackDeliveryTime { get; set; }
        public Boolean PlausiblePotential { get; set; }
        public Double AvgSalesPrice { get; set; }
        public Double RealAvgSalesPrice { get; set; }
        public Double CoverAmount { get; set; }
        public Double CommonAvgCostPrice { get; set; }
        public Int32 DaysAvailable { get; set; }
        public Double ReturnRate { get; set; }
        /// <summary>
        /// ReviewPeriodDays is the only whole-day length stored on the row itself.
        /// </summary>
        public Int32 ReviewPeriodDays { get; set; }
        public Int32 AvailableOwnStock { get; set; }
        public Double AvgCostPrice { get; set; }
        public Double TurnOverRate { get; set; }
        public Double CommonTurnOverRate { get; set; }
        /// <summary>
        /// RWA, RWAWithInflow, CommonRWA and CommonRWAWithInflow are Double values that are only
        /// stored here and never computed.
        /// </summary>
        public Double RWA { get; set; }
        public Double RWAWithInflow { get; set; }
        public Double CommonRWA { get; set; }
        public Double CommonRWAWithInflow { get; set; }
        public Double Availability { get; set; }
        public Double QtyIfAvailable { get; set; }
        public Double PotentialGrossTurnOver { get; set; }
        public Double PotentialCoverAmount { get; set; }
        /// <summary>
        /// The demand fields are Int32, so any fractional result has to be rounded or cut before it
        /// is stored here.
        /// </summary>
        public Int32 CommonDemand { get; set; }
        public Int32 CommonAdditionalDemand { get; set; }
        public Int32 CommonDemandStockDifference { get; set; }
        public Int32 ExpectedDemand { get; set; }
        public Int32 ExpectedAdditionalDemand { get; set; }
        public Int32 DemandStockDifference { get; set; }
        public Double AvgStdSalesPriceDiff { get; set; }
        public Double ExpectedPurchasePriceTotal { get; set; }
        /// <summary>
        /// LatestOrderDate and DaysToLatestOrderDate are stored separately, and no code here keeps
        /// the two consistent.
        /// </summary>
        public DateTime LatestOrderDate { get; set; }
        public Int32 DaysToLatestOrderDate { get; set; }
        /// <summary>
        /// OrderPriority is free text, so any string, including null, is accepted.
        /// </summary>
        public string OrderPriority { get; set; }
        /// <summary>
        /// The four DeliveryTime fields are Int32 counts that sit beside the plain demand fields.
        /// </summary>
        public int DeliveryTimeOrderQty { get; set; }
        public int DeliveryTimeExpectedDemand { get; set; }
        public int DeliveryTimeExpectedAdditionalDemand { get; set; }
        public int DeliveryTimeDemandStockDifference { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings, zero numbers, false flags and
        /// DateTime.MinValue dates.
        /// </summary>
        public PotentialanalysisModel()
        {

        }

        /// <summary>
        /// Copies all 79 properties. Each is a value type or an immutable string, so the new row
        /// shares no mutable state with copy, and editing either leaves the other unchanged. A
        /// property added to the class must also be added here, or copies will silently carry its
        /// default. copy must not be null.
        /// </summary>
        public PotentialanalysisModel(PotentialanalysisModel copy)
        {
            this.Key = copy.Key;
            this.MaxDate = copy.MaxDate;
            this.SKU = copy.SKU;
            this.EAN = copy.EAN;
            this.HAN = copy.HAN;
            this.ProductTitle = copy.ProductTitle;
            this.ReleaseDate = copy.ReleaseDate;
            this.CommonReleaseDate = copy.CommonReleaseDate;
            this.DateCreated = copy.DateCreated;
            this.FirstPositiveStockEverDate = copy.FirstPositiveStockEverDate;
            this.FirstPositiveStockDate = copy.FirstPositiveStockDate;
            this.LastNullStockDate = copy.LastNullStockDate;
            this.LastPositiveStockDate = copy.LastPositiveStockDate;
            this.FirstBookingDate = copy.FirstBookingDate;
            this.FirstSaleDate = copy.FirstSaleDate;
            this.Stock = copy.Stock;
            this.OwnStock = copy.OwnStock;
            this.AvailableStock = copy.AvailableStock;
            this.InOrders = copy.InOrders;
            this.InFlow = copy.InFlow;
            this.RealAvgNetSalesPrice = copy.RealAvgNetSalesPrice;
            this.AvgNetSalesPrice = copy.AvgNetSalesPrice;
            this.TaxRate = copy.TaxRate;
            this.VendorCostPrice = copy.VendorCostPrice;
            this.ProductCostPrice = copy.ProductCostPrice;
            this.ProductSalesPrice = copy.ProductSalesPrice;
            this.DaysNotInStock = copy.DaysNotInStock;
            this.DaysNotAvailable = copy.DaysNotAvailable;
            this.SoldSum = copy.SoldSum;
            this.ReturnedQty = copy.ReturnedQty;
            this.SoldInReviewPeriod = copy.SoldInReviewPeriod;
            this.StandardSupplier = copy.StandardSupplier;
            this.ExpectedPurchasePrice = copy.ExpectedPurchasePrice;
            this.MinimumOrder = copy.MinimumOrder;
            this.PickupInterval = copy.PickupInterval;
            this.SupplierOrderQty = copy.SupplierOrderQty;
            this.ProductGroupKey = copy.ProductGroupKey;
            this.ProductGroup = copy.ProductGroup;
            this.ProductType = copy.ProductType;
            this.BookedInReviewPeriod = copy.BookedInReviewPeriod;
            this.DefaultDeliveryTime = copy.DefaultDeliveryTime;
            this.ProductDeliveryTime = copy.ProductDeliveryTime;
            this.FallbackDeliveryTime = copy.FallbackDeliveryTime;
            this.TotalEK = copy.TotalEK;
            this.PlausiblePotential = copy.PlausiblePotential;
            this.RealAvgSalesPrice = copy.RealAvgSalesPrice;
            this.AvgSalesPrice = copy.AvgSalesPrice;
            this.CoverAmount = copy.CoverAmount;
            this.CommonAvgCostPrice = copy.CommonAvgCostPrice;
            this.DaysAvailable = copy.DaysAvailable;
            this.ReturnRate = copy.ReturnRate;
            this.ReviewPeriodDays = copy.ReviewPeriodDays;
            this.AvailableOwnStock = copy.AvailableOwnStock;
            this.AvgCostPrice = copy.AvgCostPrice;
            this.TurnOverRate = copy.TurnOverRate;
            this.CommonTurnOverRate = copy.CommonTurnOverRate;
            this.RWA = copy.RWA;
            this.RWAWithInflow = copy.RWAWithInflow;
            this.CommonRWA = copy.CommonRWA;
            this.CommonRWAWithInflow = copy.CommonRWAWithInflow;
            this.Availability = copy.Availability;
            this.QtyIfAvailable = copy.QtyIfAvailable;
            this.PotentialGrossTurnOver = copy.PotentialGrossTurnOver;
            this.PotentialCoverAmount = copy.PotentialCoverAmount;
            this.CommonDemand = copy.CommonDemand;
            this.CommonAdditionalDemand = copy.CommonAdditionalDemand;
            this.CommonDemandStockDifference = copy.CommonDemandStockDifference;
            this.ExpectedDemand = copy.ExpectedDemand;
            this.ExpectedAdditionalDemand = copy.ExpectedAdditionalDemand;
            this.DemandStockDifference = copy.DemandStockDifference;
            this.ExpectedPurchasePriceTotal = copy.ExpectedPurchasePriceTotal;
            this.AvgStdSalesPriceDiff = copy.AvgStdSalesPriceDiff;
            this.LatestOrderDate = copy.LatestOrderDate;
            this.DaysToLatestOrderDate = copy.DaysToLatestOrderDate;
            this.OrderPriority = copy.OrderPriority;
            this.DeliveryTimeOrderQty = copy.DeliveryTimeOrderQty;
            this.DeliveryTimeExpectedDemand = copy.DeliveryTimeExpectedDemand;
            this.DeliveryTimeExpectedAdditionalDemand = copy.DeliveryTimeExpectedAdditionalDemand;
            this.DeliveryTimeDemandStockDifference = copy.DeliveryTimeDemandStockDifference;
        }
    }
}
