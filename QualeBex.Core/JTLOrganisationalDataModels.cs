/*
 * Key-and-name records for characteristics, shops, vendors and manufacturers; a characteristic
 * nests its single value as a separate keyed record.
 */
namespace QualeBex.Core
{
	public class JTLCharacteristic
	{
		public int Key { get; set; }
		public string Name { get; set; }
		public CharacteristicValue Value { get; set; }
	}

	/// <summary>
	/// Keyed value of a characteristic, held as text.
	/// </summary>
	public class CharacteristicValue
	{
		public int Key { get; set; }
		public string Value { get; set; }
	}

	public class JTLShop
	{
		public int Key { get; set; }
		public string Name { get; set; }
	}

	public class JTLVendor
	{
		public int Key { get; set; }
		public string Name { get; set; }
	}

	public class Manufacturer
	{
		public int Key { get; set; }
		public string Name { get; set; }
	}
}
