namespace QualeBex.Core
{
	/// <summary>
	/// Represents the complete product-wise data set for the range of product in one ore more classifications
	/// </summary>
	public class Sortiment
	{
		/// <summary>
		/// Key is a string, unlike the int keys elsewhere. It is filled by the caller.
		/// </summary>
		public string Key { get; set; }
		public double Revenue { get; set; }
		public double Sold { get; set; }
		public double CostPercentage { get; set; }

	}
}
