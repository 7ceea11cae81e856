namespace QualeBex.Core
{
	/// <summary>
	/// Represents a revenue class for aggregation purposes
	/// </summary>
	public class RevenueClass
	{
		/// <summary>
		/// Aggregation holder. Count and Revenue are filled by the caller.
		/// </summary>
		public string Class { get; set; }
		public int Count { get; set; }
		public double Revenue { get; set; }
	}
}
