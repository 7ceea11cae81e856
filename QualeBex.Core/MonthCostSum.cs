/*
 * Plain record of one month's summed cost as a float.
 */
namespace QualeBex.Core
{
	public class MonthCostSum
	{
		public int Month { get; set; }
		public float Cost { get; set; }
	}
}
