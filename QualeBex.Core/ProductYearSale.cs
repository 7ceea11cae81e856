/*
 * Per-month comparison of one product's sales this year against last year, split into units in and
 * not in sets, with orders and units per order.
 */
namespace QualeBex.Core
{
	public class ProductYearSale
	{
		public int SalesMonth { get; set; }

		public int SalesLastYear { get; set; }

		public int SalesThisYear { get; set; }

		public int SalesInSetLastYear { get; set; }
		
		public int SalesNotInSetLastYear { get; set; }
		
		public int SalesInSetThisYear { get; set; }
		
		public int SalesNotInSetThisYear { get; set; }

		public int OrdersLastYear { get; set; }
		public float QtyPerOrderLastYear { get; set; }
		public int OrdersThisYear { get; set; }
		public float QtyPerOrderThisYear { get; set; }
		
		public ProductYearSale()
		{

		}
	}
}
