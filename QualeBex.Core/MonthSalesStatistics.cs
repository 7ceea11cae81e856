/*
 * Plain record of one month's order counts, cancellation figures and order value statistics; no
 * field is computed here, so CancelRate and NotCanceledOrders are only as consistent as the code
 * that fills them.
 */
namespace QualeBex.Core
{
	/// <summary>
	/// Represents SalesStatistics of a month
	/// </summary>
	public class MonthSalesStatistics
	{
		public int Month { get; set; }
		public int Orders { get; set; }
		public int CanceledOrders { get; set; }
		public int NotCanceledOrders { get; set; }
		public double CancelRate { get; set; }
		public double NetOrdersValue { get; set; }
		public double GrossOrdersValue { get; set; }
		public double NetCanceledOrdersValue { get; set; }
		public double GrossCanceledOrdersValue { get; set; }
		public double AvgBasket { get; set; }
		public double MaxOrderValue { get; set; }
		public double MinOrderValue { get; set; }
	}
}
