/*
 * Turns the raw responses of DZMAPIAccess into typed results. Each method builds a fresh
 * unauthenticated DZMAPIAccess, sends one request and parses the body as a DZAPIResponse envelope.
 * A result can take one of three forms: a transport exception passed through in Info; an envelope
 * whose status is not SUCCESS, giving null Data plus the server message; or a success carrying the
 * data and the message.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class DZMAPIConnector
    {
        public static async Task<Transact<TORMELINLicense>> CheckLicense(string licenseKey, string domain)
        {
            // Passing false builds a client without the Basic header. Because the client is
            // static, this also replaces any authenticated client that another instance set up.
            DZMAPIAccess api = new DZMAPIAccess(false);
            Transact<HttpResponseMessage> trans = await api.CheckLicense(licenseKey, domain);

            if (trans.Info.Exception != null)
            {
                return new Transact<TORMELINLicense> { Data = null, Info = trans.Info };
            }

            // The body is parsed whatever the HTTP status code, so the envelope's status field
            // alone decides success. A parse failure here is not caught and reaches the caller.
            DZAPIResponse<TORMELINLicense> response = await trans.Data.Content.ReadAsAsync<DZAPIResponse<TORMELINLicense>>();

            if(response.status != RESULT_STATUS.SUCCESS)
            {
                return new Transact<TORMELINLicense> { Data = null, Info = new Info(response.message, false) };
            }

            return new Transact<TORMELINLicense> { Data = response.data, Info = new Info(response.message, true) };
        }

        public static async Task<Transact<TORMELINLicense>> UpdateVersion(DZMAPIUpdateVersionBody body, string cLicenseKey, string cDomain)
        {
            DZMAPIAccess api = new DZMAPIAccess(false);
            Transact<HttpResponseMessage> trans = await api.UpdateVersion(body, cLicenseKey, cDomain);

            if (trans.Info.Exception != null)
            {
                return new Transact<TORMELINLicense> { Data = null, Info = trans.Info };
            }

            DZAPIResponse<TORMELINLicense> response = await trans.Data.Content.ReadAsAsync<DZAPIResponse<TORMELINLicense>>();

            if (response.status != RESULT_STATUS.SUCCESS)
            {
                return new Transact<TORMELINLicense> { Data = null, Info = new Info(response.message, false) };
            }

            return new Transact<TORMELINLicense> { Data = response.data, Info = new Info(response.message, true) };
        }

        public static async Task<Transact<AppVersion>> CheckVersion()
        {
            DZMAPIAccess api = new DZMAPIAccess(false);
            Transact<HttpResponseMessage> trans = await api.CheckVersion();

            if (trans.Info.Exception != null)
            {
                return new Transact<AppVersion> { Data = null, Info = trans.Info };
            }

            DZAPIResponse<AppVersion> response = await trans.Data.Content.ReadAsAsync<DZAPIResponse<AppVersion>>();

            if (response.status != RESULT_STATUS.SUCCESS)
            {
                return new Transact<AppVersion> { Data = null, Info = new Info(response.message, false) };
            }

            return new Transact<AppVersion> { Data = response.data, Info = new Info(response.message, true) };
        }
    }
}
