/*
 * One day's product sales: units, SoldInSet units, orders and units per order.
 */
using System;

namespace QualeBex.Core
{
	public class ProductSale
	{
		public DateTime SaleDay { get; set; }
		public int Sold { get; set; }
		public int SoldInSet { get; set; }
		public int Orders { get; set; }
		public float QtyPerOrder { get; set; }

		public ProductSale()
		{

		}
	}
}
