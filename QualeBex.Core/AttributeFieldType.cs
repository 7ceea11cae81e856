/*
 * Gives each attribute field type a fixed integer code, 0 through 3.
 */
using MaterialDesignThemes.Wpf;
using System;

namespace QualeBex.Core
{
    public enum AttributeFieldType : int
    {
        Int = 0,
        Decimal = 1,
        String = 2,
        DateTime = 3
    }
}
