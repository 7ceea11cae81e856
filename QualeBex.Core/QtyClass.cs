namespace QualeBex.Core
{
	/// <summary>
	/// Represents a qty class for aggregation purposes
	/// </summary>
	public class QtyClass
	{
		/// <summary>
		/// Aggregation holder. Count and Qty are filled by the caller.
		/// </summary>
		public string Class { get; set; }
		public int Count { get; set; }
		public double Qty { get; set; }
	}
}
