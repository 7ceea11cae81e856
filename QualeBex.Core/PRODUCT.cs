/*
 * Holds a fixed product identifier string in a public static field.
 */
namespace QualeBex.Core
{
    public static class PRODUCT
    {
        public static string ID = "TORMELIN_eConnect";
    }
}
