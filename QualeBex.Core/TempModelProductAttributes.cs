/*
 * Describes a named attribute whose AttributeValue provides one slot for each data kind (int,
 * decimal as Single, date, text), together with an AttributeFieldType and a formatted text.
 * JTLAttribute also carries its own FormatedValue next to the one inside Value.
 */
using System;

namespace QualeBex.Core
{
    public class JTLAttribute
    {
        public Int32 Key { get; set; }
        public String Name { get; set; }
        public AttributeValue Value { get; set; }
        public String FormatedValue { get; set; }
    }

    public class AttributeValue
    {
        public Int32 Key { get; set; }
        public Int32 IntValue { get; set; }
        public Single DecimalValue { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string VarcharValue { get; set; }
        public AttributeFieldType Type { get; set; }
        public String FormatedValue { get; set; }
    }
}
