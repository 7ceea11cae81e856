/*
 * Plain record of an order count for one month under a key.
 */
namespace QualeBex.Core
{
	public class CustomersMonthSalesStatistics
	{
		public int Key { get; set; }
		public int Month { get; set; }
		public int OrdersCount { get; set; }
	}
}
