/*
 * Holds one license as exchanged in JSON, with a stored Hash and the local time of the last check.
 * In JSON the name Domain fills CustomerId. UpdateLicense refreshes this instance from another
 * license.
 */
using System;

namespace QualeBex.Core
{
    public class License
    {
        public int kLicense { get; set; }

        [Newtonsoft.Json.JsonProperty("LicenseKey")]
        public string LicenseKey { get; set; }

        [Newtonsoft.Json.JsonProperty("Domain")]
        public string CustomerId { get; set; }

        [Newtonsoft.Json.JsonProperty("ValidDate")]
        public DateTime ValidDate { get; set; }

        [Newtonsoft.Json.JsonProperty("CreationDate")]
        public DateTime CreationDate { get; set; }

        [Newtonsoft.Json.JsonProperty("ModifiedDate")]
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// UpdateLicense does not copy or recompute this value.
        /// </summary>
        public string Hash { get; set; }

        [Newtonsoft.Json.JsonProperty("Variant")]
        public Variants Variant { get; set; }

        public DateTime LastCheck { get; set; }

        /// <summary>
        /// Copies every JSON-mapped field from license but leaves kLicense and Hash as they were,
        /// then stamps LastCheck with the local time. license must not be null.
        /// </summary>
        public void UpdateLicense(License license)
        {
            LicenseKey = license.LicenseKey;
            CustomerId = license.CustomerId;
            ValidDate = license.ValidDate;
            CreationDate = license.CreationDate;
            ModifiedDate = license.ModifiedDate;
            Variant = license.Variant;
            LastCheck = DateTime.Now;
        }
    }
}
