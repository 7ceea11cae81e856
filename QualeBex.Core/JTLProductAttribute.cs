/*
 * Flat data holder for one product attribute: a product key and SKU, plus the attribute's name,
 * value and data type, all as strings.
 */
namespace QualeBex.Core
{
    public class JTLProductAttribute
    {
        public int ProductKey { get; set; }
        public string SKU { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
        public string DataType { get; set; }
    }
}
