/*
 * Declares a protected static HTTP client and connection fields that all instances and subclasses
 * share.
 */
using System.Net.Http;

namespace QualeBex.Core
{
    public class RESTAccess
    {
        protected static HttpClient client;
        protected static string baseUrl;
        protected static string token;
        protected static string version;
    }
}
