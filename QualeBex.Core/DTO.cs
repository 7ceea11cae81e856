/*
 * Holds a generic API response envelope whose status, message and typed data map to lowercase JSON
 * keys. It also holds the two status strings and a request body carrying a version string.
 */
using Newtonsoft.Json;
using System;

namespace QualeBex.Core
{
    /// <summary>
    /// API-Commong Response
    /// </summary>
    public class DZAPIResponse<T>
    {
        [JsonProperty("status")]
        public String status { get; set; }

        [JsonProperty("message")]
        public String message { get; set; }

        [JsonProperty("data")]
        public T data { get; set; }
    }

    public class RESULT_STATUS
    {
        public static string ERROR = "error";
        public static string SUCCESS = "success";
    }

    public class DZMAPIUpdateVersionBody
    {
        [JsonProperty("cVersion")]
        public String cVersion { get; set; }
    }
}
