/*
 * Plain record of one month's summed revenue as a float.
 */
namespace QualeBex.Core
{
	public class MonthRevenueSum
	{
		public int Month { get; set; }
		public float Revenue { get; set; }
	}
}
