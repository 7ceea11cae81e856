/*
 * Models a TORMELIN license whose integrity rests on a SHA256 hash over selected fields. After any
 * hashed field changes, setNewCHash must run, or checkHash will report a mismatch.
 * setToForceCheckup, setChecked and setNewCVersion already end with that call. needToCheck and
 * isValid compare stored dates with the local clock. isInstalledVersionNewer compares a three-part
 * dotted version against cVersion.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;

namespace QualeBex.Core
{
    public class TORMELINLicense
    {
        public int kTORMELINLicense { get; set; }

        #region members

        [JsonProperty("cLicenseKey")]
        public string cLicenseKey { get; set; }

        [JsonProperty("cProductId")]
        public string cProductId { get; set; }

        [JsonProperty("cDomain")]
        public string cDomain { get; set; }

        [JsonProperty("cVariant")]
        public Variants cVariant { get; set; }

        [JsonProperty("cVersion")]
        public string cVersion { get; set; }

        /// <summary>
        /// Stored as an int and not a bool; the hash covers its text, so 1 contributes "1".
        /// </summary>
        [JsonProperty("bEnabled")]
        public int bEnabled { get; set; }

        /// <summary>
        /// Set to 1 or 0 only through setToForceCheckup; while it is 1, needToCheck returns true.
        /// </summary>
        [JsonProperty("bForceCheckup")]
        public int bForceCheckup { get; set; }

        [JsonProperty("dCreationDate")]
        public DateTime dCreationDate { get; set; }

        [JsonProperty("dModifiedDate")]
        public DateTime dModifiedDate { get; set; }

        [JsonProperty("dValidDate")]
        public DateTime dValidDate { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, but Newtonsoft.Json still serializes it under its own
        /// name. It is part of the hashed data.
        /// </summary>
        public DateTime dLastCheckDate { get; set; }

        public string cHash { get; set; }

        [JsonProperty("cType")]
        public TORMELINTypes cType { get; set; }

        #endregion members

        /// <summary>
        /// Defaults describe an enabled Basic demo with every date set to now and an empty hash. A
        /// fresh instance therefore fails checkHash until setNewCHash is called.
        /// </summary>
        public TORMELINLicense()
        {
            kTORMELINLicense = 0;
            cLicenseKey = "";
            cProductId = "";
            cDomain = "";
            cVariant = Variants.Basic;
            cType = TORMELINTypes.Demo;
            cVersion = "";
            bEnabled = 1;
            bForceCheckup = 0;
            dCreationDate = DateTime.Now;
            dModifiedDate = DateTime.Now;
            dValidDate = DateTime.Now;
            dLastCheckDate = DateTime.Now;
            cHash = "";
        }

        /// <summary>
        /// Rebuilds the hash from the current fields and compares it with the stored cHash as an
        /// exact string match. Any change to a hashed field without a rehash makes this return
        /// false.
        /// </summary>
        public bool checkHash()
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                string sourceHash = cHash;
                string testHash = "";
                // The input covers domain, product id, both flags, the valid and last-check dates,
                // variant, type and version. It leaves out the license key and the modified date.
                // The "u" format keeps whole seconds only, so changes below one second do not
                // alter the hash.
                testHash = CryptHelper.GetHash(sha256Hash, cDomain + cProductId + bEnabled.ToString() + bForceCheckup.ToString() + dValidDate.ToString("u") + dLastCheckDate.ToString("u") + cVariant.ToString() + cType.ToString() + cVersion);
                if (sourceHash != testHash)
                {
                    return false;
                }
                return true;
            }
        }

        public void setNewCHash()
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                string newHash = "";
                // Must concatenate the same fields in the same order as checkHash, or freshly
                // written hashes will never verify.
                newHash = CryptHelper.GetHash(sha256Hash, cDomain + cProductId + bEnabled.ToString() + bForceCheckup.ToString() + dValidDate.ToString("u") + dLastCheckDate.ToString("u") + cVariant.ToString() + cType.ToString() + cVersion);
                cHash = newHash;
            }
        }

        /// <summary>
        /// Changes a hashed field without rehashing, so call setNewCHash afterwards, as
        /// setToForceCheckup and setChecked do.
        /// </summary>
        public void setNewDLastCheckDate()
        {
            dLastCheckDate = DateTime.Now;
        }

        /// <summary>
        /// The modified date is not hashed, so this alone leaves checkHash unaffected.
        /// </summary>
        public void setNewDModifiedDate()
        {
            dModifiedDate = DateTime.Now;
        }

        /// <summary>
        /// Rehashes right away because cVersion is part of the hash.
        /// </summary>
        public void setNewCVersion(string cVersion)
        {
            this.cVersion = cVersion;
            setNewCHash();
        }

        /// <summary>
        /// Returns true once the stored last-check time lies before the current moment, or whenever
        /// bForceCheckup is 1.
        /// </summary>
        public bool needToCheck()
        {
            if (dLastCheckDate < DateTime.Now || bForceCheckup == 1)
            {
                return true;
            }
            return false;
        }

        public bool isValid()
        {
            // A license counts as valid up to and including the exact moment of dValidDate.
            if (DateTime.Compare(dValidDate, DateTime.Now) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The hash is computed last so that it covers the new flag and the new last-check date.
        /// </summary>
        public void setToForceCheckup(Boolean activate)
        {
            bForceCheckup = activate ? 1 : 0;
            setNewDModifiedDate();
            setNewDLastCheckDate();
            setNewCHash();
        }

        /// <summary>
        /// Stamps both dates and then rehashes; reversing the order would store a hash of the old
        /// last-check date.
        /// </summary>
        public void setChecked()
        {
            setNewDModifiedDate();
            setNewDLastCheckDate();
            setNewCHash();
        }

        /// <summary>
        /// Compares the major, minor and patch parts in turn and decides at the first part that
        /// differs. Example: installed "2.1.0" against cVersion "2.0.9" returns true at the minor
        /// part. Both strings need at least three numeric parts: fewer throws
        /// IndexOutOfRangeException, and non-numeric text throws FormatException.
        /// </summary>
        public Boolean isInstalledVersionNewer(string installedVersion)
        {
            string[] installedVersionParts = installedVersion.Split('.');
            string[] cVersionParts = cVersion.Split('.');

            if (Int32.Parse(installedVersionParts[0]) < Int32.Parse(cVersionParts[0]))
            {
                return false;
            }
            else if (Int32.Parse(installedVersionParts[0]) > Int32.Parse(cVersionParts[0]))
            {
                return true;
            }

            if (Int32.Parse(installedVersionParts[1]) < Int32.Parse(cVersionParts[1]))
            {
                return false;
            }
            else if (Int32.Parse(installedVersionParts[1]) > Int32.Parse(cVersionParts[1]))
            {
                return true;
            }

            if (Int32.Parse(installedVersionParts[2]) < Int32.Parse(cVersionParts[2]))
            {
                return false;
            }
            else if (Int32.Parse(installedVersionParts[2]) > Int32.Parse(cVersionParts[2]))
            {
                return true;
            }

            // Equal versions return false, so only a strictly newer installed version counts.
            return false;
        }
    }
}
