/*
 * Per-connection settings whose constructor sets the defaults: class thresholds 75 and 90 for
 * revenue and sold quantity, FallbackFactor 0.5, PlausibilityFactor 2, EKFactor 1.8, Lower 0.5,
 * Upper 3, and both flags off.
 */
namespace QualeBex.Core
{
	/// <summary>
	/// Defines the settings for ABC-Analyses calculation for each connection
	/// </summary>
	public class ProductStatisticsSettings
	{
		public ProductStatisticsSettings()
		{
			RevClassThreshold1 = 75;
			RevClassThreshold2 = 90;
			SoldClassThreshold1 = 75;
			SoldClassThreshold2 = 90;
			FallbackFactor = 0.5;
			PlausibilityFactor = 2;
			// The variation group names start as empty strings rather than null, so they can be
			// read before being set.
			VarGroup1 = "";
			VarGroup2 = "";
			VarGroup3 = "";
			EKFactor = 1.8;
			Lower = 0.5;
			Upper = 3;
			UseUVP = false;
			ShowOnlySoldInTimeProducts = false;
		}
		public int Key { get; set; }
		public int kConnectionType { get; set; }
		public int kConnection { get; set; }
		public string VarGroup1 { get; set; }
		public string VarGroup2 { get; set; }
		public string VarGroup3 { get; set; }
		public double RevClassThreshold1 { get; set; }
		public double RevClassThreshold2 { get; set; }
		public double SoldClassThreshold1 { get; set; }
		public double SoldClassThreshold2 { get; set; }
		public double FallbackFactor { get; set; }
		public double PlausibilityFactor { get; set; }
		public double EKFactor { get; set; }
		public double Lower { get; set; }
		public double Upper { get; set; }
		public bool UseUVP { get; set; }
		public bool ShowOnlySoldInTimeProducts { get; set; }
	}
}
