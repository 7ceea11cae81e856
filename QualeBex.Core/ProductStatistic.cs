/*
 * Per-product aggregate row combining master data (SKU, title, three variation groups,
 * manufacturer, vendor, product group, EAN) with sold quantities, sales prices, discounts, costs,
 * profit, returns, stock, inflow and two class labels, most measures kept as sum or total together
 * with minimum, average and maximum.
 */
using System;

namespace QualeBex.Core
{
	/// <summary>
	/// Represents the complete product-wise data set for statistics aggregation
	/// </summary>
	public class ProductStatistic
	{
		public int Key { get; set; }
		public string SKU { get; set; }
		public string ProductTitle { get; set; }
		public string VarGroup1 { get; set; }
		public string VarGroup2 { get; set; }
		public string VarGroup3 { get; set; }
		public string Manufacturer { get; set; }
		public string Vendor { get; set; }
		public string ProductGroup { get; set; }
		public string EAN { get; set; }
		/// <summary>
		/// ReleaseDate is a non-nullable DateTime, so a missing date reads as DateTime.MinValue
		/// unless set.
		/// </summary>
		public DateTime ReleaseDate { get; set; }
		/// <summary>
		/// Quantities are doubles here, unlike the integer counts in ProductHistory and
		/// ProductSale.
		/// </summary>
		public double SoldSum { get; set; }
		public double AvgSold { get; set; }
		public double MinSold { get; set; }
		public double MaxSold { get; set; }
		public double AvgSalesPrice { get; set; }
		public double MinSalesPrice { get; set; }
		public double MaxSalesPrice { get; set; }
		public double Revenue { get; set; }
		public double AvgDiscount { get; set; }
		public double MinDiscount { get; set; }
		public double MaxDiscount { get; set; }
		public double NetRevenueWithoutDiscount { get; set; }
		public double AvgNetPriceWithoutDiscount { get; set; }
		public double MinNetPriceWithoutDiscount { get; set; }
		public double MaxNetPriceWithoutDiscount { get; set; }
		public double Cost { get; set; }
		public double AvgCost { get; set; }
		public double MinCost { get; set; }
		public double MaxCost { get; set; }
		public double Profit { get; set; }
		public double Returned { get; set; }
		public double ReturnRate { get; set; }
		public double ReturnedInTime { get; set; }
		public double ReturnRateInTime { get; set; }
		public double OwnStock { get; set; }
		public double Stock { get; set; }
		public double Inflow { get; set; }
		public string RevenueClass { get; set; }
		public string QtyClass { get; set; }

	}
}
