// Small working replacement of the FireSharp client (not served by any registry): the Firebase
// Realtime Database REST calls that QualeBex.Core's FirebaseDBAccess makes, over HttpClient.
// GetAsync(path) sends GET {BasePath}{path}.json?auth={AuthSecret}; UpdateAsync(path, data) sends
// PATCH to the same URL with data as JSON. A non-success HTTP status throws HttpRequestException.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FireSharp.Interfaces;
using FireSharp.Response;
using Newtonsoft.Json;

namespace FireSharp.Interfaces
{
    public interface IFirebaseConfig
    {
        string AuthSecret { get; set; }
        string BasePath { get; set; }
    }

    public interface IFirebaseClient
    {
        Task<FirebaseResponse> GetAsync(string path);
        Task<FirebaseResponse> UpdateAsync<T>(string path, T data);
    }
}

namespace FireSharp.Config
{
    public class FirebaseConfig : IFirebaseConfig
    {
        public string AuthSecret { get; set; }
        public string BasePath { get; set; }
    }
}

namespace FireSharp.Response
{
    public class FirebaseResponse
    {
        public FirebaseResponse(string body, HttpStatusCode statusCode)
        {
            Body = body;
            StatusCode = statusCode;
        }

        public string Body { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }

        public T ResultAs<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }
}

namespace FireSharp
{
    public class FirebaseClient : IFirebaseClient, IDisposable
    {
        private static readonly HttpMethod Patch = new HttpMethod("PATCH");
        private readonly IFirebaseConfig config;
        private readonly HttpClient http = new HttpClient();

        public FirebaseClient(IFirebaseConfig config)
        {
            if (config == null || string.IsNullOrEmpty(config.BasePath))
            {
                throw new ArgumentException("BasePath is required.", nameof(config));
            }
            this.config = config;
        }

        public Task<FirebaseResponse> GetAsync(string path)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, Url(path)));
        }

        public Task<FirebaseResponse> UpdateAsync<T>(string path, T data)
        {
            var request = new HttpRequestMessage(Patch, Url(path))
            {
                Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
            };
            return SendAsync(request);
        }

        public void Dispose()
        {
            http.Dispose();
        }

        private string Url(string path)
        {
            string basePath = config.BasePath.EndsWith("/") ? config.BasePath : config.BasePath + "/";
            string url = basePath + (path ?? string.Empty).Trim('/') + ".json";
            return string.IsNullOrEmpty(config.AuthSecret) ? url : url + "?auth=" + Uri.EscapeDataString(config.AuthSecret);
        }

        private async Task<FirebaseResponse> SendAsync(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"Firebase {request.Method} {request.RequestUri.AbsolutePath}: {(int)response.StatusCode} {body}");
                }
                return new FirebaseResponse(body, response.StatusCode);
            }
        }
    }
}
