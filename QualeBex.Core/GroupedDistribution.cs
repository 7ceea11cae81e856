/*
 * Plain record of a named group's quantity, total and percentage share.
 */
namespace QualeBex.Core
{
	public class GroupedDistribution
	{
		public string DistributionName { get; set; }
		public int Qty { get; set; }
		public int TotalSum { get; set; }
		public float Percentage { get; set; }
	}
}
