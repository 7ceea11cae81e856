/*
 * Plain data holder pairing two class labels with one integer and three numeric measures.
 */
namespace QualeBex.Core
{
	public class CustomerClassesBubble
	{
		public string ClassX { get; set; }
		public string ClassY { get; set; }
		public int Class2 { get; set; }
		public double SoldShare { get; set; }
		public double Revenue { get; set; }
		public double CountShare { get; set; }
	}
}
