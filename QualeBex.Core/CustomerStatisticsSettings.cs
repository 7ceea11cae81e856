/*
 * Holds two revenue and two sold-quantity class thresholds keyed per connection; the constructor
 * defaults each pair to 75 and 90.
 */
namespace QualeBex.Core
{
	public class CustomerStatisticsSettings
	{
		public CustomerStatisticsSettings()
		{
			RevClassThreshold1 = 75;
			RevClassThreshold2 = 90;
			SoldClassThreshold1 = 75;
			SoldClassThreshold2 = 90;
		}
		public int Key { get; set; }
		public int kConnectionType { get; set; }
		public int kConnection { get; set; }
		public double RevClassThreshold1 { get; set; }
		public double RevClassThreshold2 { get; set; }
		public double SoldClassThreshold1 { get; set; }
		public double SoldClassThreshold2 { get; set; }
	}
}
