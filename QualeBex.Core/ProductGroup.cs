/*
 * Keyed product group name with an empty default constructor.
 */
namespace QualeBex.Core
{
	public class ProductGroup
	{
		public int Key { get; set; }
		public string Name { get; set; }
		
		public ProductGroup()
		{

		}
	}
}
