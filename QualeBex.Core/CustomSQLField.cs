/*
 * Holds one named value for a custom SQL field: a SQLFieldTypes tag plus one slot per value kind,
 * with DateValue starting at local now.
 */
using System;

namespace QualeBex.Core
{
    public class CustomSQLField
    {
        public SQLFieldTypes Type { get; set; }
        public string Name { get; set; }
        public DateTime DateValue { get; set; }
        public string TextValue { get; set; }
        public bool BoolValue { get; set; }
        public int IntValue { get; set; }
        public double DoubleValue { get; set; }

        public CustomSQLField()
        {
            DateValue = DateTime.Now;
        }
    }
}
