/*
 * Decides whether the stored license may be used, reading it through SQLiteAccess and, when due,
 * confirming it with a remote license service. CheckLicense and CheckLicenseLocal run the same
 * local checks on the hash and the enabled flag; CheckLicense also hands over to
 * CheckExistingLicense when the last check is old, a re-check is pending or force is set.
 * CheckExistingLicense writes the outcome back to the store, and CheckNewLicense replaces the
 * stored license with what the service returns. UpdateToTORMELINLicense copies an older license
 * record into the current format.
 */
using System;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class LicenseHelper
    {
        public static async Task<Transact<TORMELINLicense>> CheckLicense(bool localOnly = true, bool force = false)
        {
            Transact<TORMELINLicense> license = SQLiteAccess.GetLicense();
            if (!license.Info.Successfull || license.Data == null)
            {
                license.Info = new Info("No License found", false);
                return license;
            }

            // force goes straight to the remote check and skips the local hash and enabled tests.
            if (force)
            {
                return await CheckExistingLicense(license);
            }

            // A failed hash check deletes the stored license, so the next call reports that no
            // license was found.
            if (!license.Data.checkHash())
            {
                license.Info.Message = "License corrupt. Renew License";
                SQLiteAccess.DeleteLicense();
                license.Data = null;
                license.Info.Successfull = false;
                return license;
            }

            if (license.Data.bEnabled != 1)
            {
                license.Info.Message = "License is disabled!";
                license.Data = null;
                license.Info.Successfull = false;
                return license;
            }

            // Example: a last check 31 days ago passes this test and triggers a remote check; one
            // 29 days ago does not.
            if (license.Data.dLastCheckDate <= DateTime.Now.AddDays(-30d))
            {
                return await CheckExistingLicense(license);
            }

            // While the force flag is set, a remote check is made whenever the last check is at
            // least one day old.
            if (license.Data.bForceCheckup == 1 && license.Data.dLastCheckDate <= DateTime.Now.AddDays(-1d))
            {
                return await CheckExistingLicense(license);
            }

            return license;
        }

        public static Transact<TORMELINLicense> CheckLicenseLocal()
        {
            Transact<TORMELINLicense> license = SQLiteAccess.GetLicense();
            if (!license.Info.Successfull || license.Data == null)
            {
                license.Info = new Info("No License found", false);
                return license;
            }

            if (!license.Data.checkHash())
            {
                license.Info.Message = "License corrupt. Renew License";
                SQLiteAccess.DeleteLicense();
                license.Data = null;
                license.Info.Successfull = false;
                return license;
            }

            if (license.Data.bEnabled != 1)
            {
                license.Info.Message = "License is disabled!";
                license.Data = null;
                license.Info.Successfull = false;
                return license;
            }

            return license;
        }

        public static async Task<Transact<TORMELINLicense>> CheckExistingLicense(Transact<TORMELINLicense> license)
        {
            Transact<TORMELINLicense> remote = await DZMAPIConnector.CheckLicense(license.Data.cLicenseKey, license.Data.cDomain);
            // If the remote call is not successful, the license comes back with its local Info
            // unchanged, so it stays usable, but the force flag is stored so that CheckLicense
            // re-checks it daily.
            if (!remote.Info.Successfull)
            {
                license.Data.setToForceCheckup(true);
                SQLiteAccess.UpdateLicense(license.Data);
                return license;
            }

            // Only the remote enabled flag is taken over; storing bEnabled = 0 makes later local
            // checks fail until a new license is set.
            if (remote.Data.bEnabled != 1)
            {
                license.Info.Message = "License is disabled!";
                license.Info.Successfull = false;
                license.Data.bEnabled = 0;
                license.Data.setChecked();
                SQLiteAccess.UpdateLicense(license.Data);
                return license;
            }

            if (license.Data.bForceCheckup == 1)
            {
                license.Data.setToForceCheckup(false);
            }
            license.Data.setChecked();
            SQLiteAccess.UpdateLicense(license.Data);
            return license;
        }

        public static async Task<Info> CheckNewLicense(TORMELINLicense license)
        {
            Transact<TORMELINLicense> remote = await DZMAPIConnector.CheckLicense(license.cLicenseKey, license.cDomain);
            // A call that raised an exception returns its Info as is; an unsuccessful call without
            // one gets the generic invalid message below.
            if (remote.Info.Exception != null)
            {
                return remote.Info;
            }

            if (remote.Info.Successfull)
            {
                SQLiteAccess.DeleteLicense();
                // The old row is deleted first, then the remote record replaces the given one and
                // gets a fresh hash before it is stored.
                license = remote.Data;
                license.setNewCHash();
                Info info = SQLiteAccess.SetLicense(license);
                if (!info.Successfull)
                {
                    info.Message = "License valid, but could not update in Database. Please contact the vendor support: support@vendor.example";
                }
                return info;
            }

            return new Info("License invalid. Renew license in mainsettings", false);
        }

        public static void UpdateToTORMELINLicense()
        {
            Transact<License> oldLicense = SQLiteAccess.GetOldLicense();
            // Only an old record with a nonzero kLicense is migrated; the new record is typed as
            // Evaluation and takes the running program's version.
            if (oldLicense.Data != null && oldLicense.Data.kLicense != 0)
            {
                License old = oldLicense.Data;
                TORMELINLicense license = new TORMELINLicense
                {
                    cLicenseKey = old.LicenseKey,
                    cProductId = PRODUCT.ID,
                    cDomain = old.CustomerId,
                    cVariant = old.Variant,
                    cVersion = VersionHelper.GetCurrentVersion(),
                    bEnabled = 1,
                    bForceCheckup = 0,
                    dCreationDate = old.CreationDate,
                    dModifiedDate = old.ModifiedDate,
                    dValidDate = old.ValidDate,
                    dLastCheckDate = old.LastCheck,
                    cType = TORMELINTypes.Evaluation
                };
                license.setNewCHash();
                SQLiteAccess.SetLicense(license);
            }
        }
    }
}
