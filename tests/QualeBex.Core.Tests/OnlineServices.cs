using System;
using System.Net.Http;
using System.Text;
using FirebaseStandIn;
using LicenseApiStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// The licence API and Firebase stand-ins on the ports of the test App.config, started once for
    /// every test class of the "Online services" collection.
    /// </summary>
    public class OnlineServices : IDisposable
    {
        private readonly LicenseApiServer licenseApi = new LicenseApiServer(47811);
        private readonly FirebaseServer firebase = new FirebaseServer(47812);
        private static readonly HttpClient Http = new HttpClient();

        public OnlineServices()
        {
            licenseApi.Start();
            firebase.Start();
        }

        /// <summary>The test's own call that puts data into the Firebase stand-in.</summary>
        public void Patch(string path, string json)
        {
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), firebase.BaseUrl + path + ".json")
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            Http.SendAsync(request).Result.EnsureSuccessStatusCode();
        }

        /// <summary>A small function catalogue: names and costs as the server's `functions` holds them.</summary>
        public void PutFunctions()
        {
            Patch("functions", "{\"PotentialAnalysis\":{\"Name\":\"Potentialanalyse\",\"Cost\":30,\"Export\":{\"Name\":\"Export\",\"Cost\":5}},"
                + "\"ProductStatistics\":{\"Name\":\"Artikelstatistik\",\"Cost\":20,\"Export\":{\"Name\":\"Artikelexport\",\"Cost\":5}}}");
        }

        public string Get(string path)
        {
            return Http.GetStringAsync(firebase.BaseUrl + path + ".json").Result;
        }

        /// <summary>
        /// Stores a licence row as CheckNewLicense stores one: fields filled, then the program's own hash.
        /// </summary>
        public static TORMELINLicense StoreLicense(string key, DateTime lastCheck)
        {
            SQLiteAccess.DeleteLicense();
            var license = new TORMELINLicense { cLicenseKey = key, cDomain = "test.example", cProductId = PRODUCT.ID, cVersion = "1.0.0.0", cType = TORMELINTypes.Fullversion, dValidDate = DateTime.Now.AddYears(1), dLastCheckDate = lastCheck };
            license.setNewCHash();
            SQLiteAccess.SetLicense(license);
            return SQLiteAccess.GetLicense().Data;
        }

        public void Dispose()
        {
            licenseApi.Dispose();
            firebase.Dispose();
        }
    }

    [CollectionDefinition("Online services")]
    public class OnlineServicesCollection : ICollectionFixture<OnlineServices>
    {
    }
}
