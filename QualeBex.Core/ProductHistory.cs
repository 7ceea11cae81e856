/*
 * One stock booking of a product: when, how many, the booking type, the resulting stock levels,
 * the order number and price figures held as floats.
 */
using System;

namespace QualeBex.Core
{
	public class ProductHistory
	{
		public int Key { get; set; }
		public string SKU { get; set; }
		public System.DateTime Date { get; set; }
		public int Qty { get; set; }
		public int BookingTypeCode { get; set; }
		public string BookingType { get; set; }
		public int Stock { get; set; }
		public int StockInc { get; set; }
		public int StockAvailable { get; set; }
		public int StockReserved { get; set; }
		public string OrderNo { get; set; }
		
		public float HistoryCostPrice { get; set; }
		public float CostPrice { get; set; }
		public float SalesPrice { get; set; }
		public float CostOfSales { get; set; }
		/// <summary>
		/// Day counts are stored as given; nothing here derives them.
		/// </summary>
		public int DaysNotInStock { get; set; }
		public int DaysNotAvailable { get; set; }

		public ProductHistory()
		{

		}
	}
}
