/*
 * Data holder for a product's release information: Newtonsoft.Json maps the JSON names cProductId,
 * cVersion and cDownloadUrl onto ProductId, Version and DownloadUrl.
 */
using System;

namespace QualeBex.Core
{
    public class AppVersion
    {
        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft.Json reads and writes it under its own
        /// name, kAppVersion.
        /// </summary>
        public int kAppVersion { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("cProductId")]
        public string ProductId { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("cVersion")]
        public string Version { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("cDownloadUrl")]
        public string DownloadUrl { get; set; }
    }
}
