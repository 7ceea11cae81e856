/*
 * Supplies the API base address, taken from the "DZAPI" appSettings entry when present and
 * otherwise from the built-in value, along with a fixed token and version tag.
 */
using System;

namespace QualeBex.Core
{
    /// <summary>
    /// Api für Abrufe
    /// </summary>
    public static class DZAPI
    {
        private static String baseUrl = "https://api.vendor.example";
        private static String token = "<API_TOKEN>";
        public static string VERSION = "v3";

        public static String BASE_URL()
        {
            return System.Configuration.ConfigurationManager.AppSettings["DZAPI"] ?? baseUrl;
        }

        public static string TOKEN()
        {
            return token;
        }
    }
}
