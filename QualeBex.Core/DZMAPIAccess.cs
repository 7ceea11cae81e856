/*
 * Wraps HTTP calls to a license service. The constructor reads the base URL, token and version
 * from DZAPI and builds one HttpClient. Each method sends one request and packs either the unread
 * HttpResponseMessage or the caught exception into a Transact, leaving parsing to the caller. The
 * client and settings are static, so every new instance replaces them for all instances that
 * already exist.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class DZMAPIAccess
    {
        static HttpClient client;
        static string baseUrl;
        static string token;
        static string version;

        /// <summary>
        /// With auth set, the token goes out as a Basic Authorization header on every request and
        /// PreAuthenticate is on; with auth off, neither is set. Any exception while building is
        /// written to the console and swallowed, so client keeps whatever it held before.
        /// </summary>
        public DZMAPIAccess(bool auth = true)
        {
            baseUrl = DZAPI.BASE_URL();
            token = DZAPI.TOKEN();
            version = DZAPI.VERSION;

            try
            {
                HttpClientHandler handler = new HttpClientHandler();

                if(auth)
                {       
                    handler.PreAuthenticate = true;
                }

                client = new HttpClient(handler);

                if(auth)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
                }

                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public async Task<Transact<HttpResponseMessage>> CheckLicense(string licenseKey, string domain)
        {
            try
            {
                // The segments are joined as given: key K and domain D give
                // baseUrl/version/open/license/checkLicense/K/D/PRODUCT.ID. A non-success status
                // code does not throw, so Data holds the response whatever its status, and only
                // transport failures reach the catch.
                HttpResponseMessage res = await client.GetAsync(baseUrl + "/" + version + "/open/license/checkLicense/" + licenseKey + "/" + domain + "/" + PRODUCT.ID);

                return new Transact<HttpResponseMessage>
                {
                     Data = res,
                     Info = new Info()
                };
            }
            catch (Exception ex)
            {
                return new Transact<HttpResponseMessage> { Data = null, Info = new Info(ex) };
            }
        }

        public async Task<Transact<HttpResponseMessage>> CheckVersion()
        {
            try
            {
                // Uses a fixed v2 path segment in place of the version read by the constructor,
                // and sends no license key or domain.
                HttpResponseMessage res = await client.GetAsync(baseUrl + "/v2/open/license/checkVersion/" + PRODUCT.ID);

                return new Transact<HttpResponseMessage>
                {
                    Data = res,
                    Info = new Info()
                };
            }
            catch (Exception ex)
            {
                return new Transact<HttpResponseMessage> { Data = null, Info = new Info(ex) };
            }
        }

        public async Task<Transact<HttpResponseMessage>> UpdateVersion(DZMAPIUpdateVersionBody body, string cLicenseKey, string cDomain)
        {
            try
            {
                // PutAsJsonAsync serializes body as JSON request content; the URL follows the same
                // layout as CheckLicense.
                HttpResponseMessage res = await client.PutAsJsonAsync(baseUrl + "/" + version + "/open/license/updateVersion/" + cLicenseKey + "/" + cDomain + "/" + PRODUCT.ID, body);

                return new Transact<HttpResponseMessage>
                {
                    Data = res,
                    Info = new Info()
                };
            }
            catch (Exception ex)
            {
                return new Transact<HttpResponseMessage> { Data = null, Info = new Info(ex) };
            }
        }
    }
}
