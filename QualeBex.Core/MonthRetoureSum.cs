/*
 * Plain record of one month's summed returned value as a float.
 */
namespace QualeBex.Core
{
	public class MonthRetoureSum
	{
		public int Month { get; set; }
		public float RetouredValue { get; set; }
	}
}
