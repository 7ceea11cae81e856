namespace QualeBex.Core
{
    public static class FIREBASE
    {
        /// <summary>
        /// Static field, not const, so other assemblies read the value at runtime rather than a
        /// copy compiled into them.
        /// </summary>
        public static string PROJECTID = "<FIREBASE_PROJECT_ID>";
    }
}
