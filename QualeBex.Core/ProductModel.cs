/*
 * A product's key, SKU and title plus its history bookings, which start null.
 */
using System.Collections.Generic;

namespace QualeBex.Core
{
	public class Product
	{
		public int Key { get; set; }
		public string SKU { get; set; }
		public string ProductTitle { get; set; }
		public List<ProductHistory> History { get; set; }
		public Product()
		{

		}
	}
}
