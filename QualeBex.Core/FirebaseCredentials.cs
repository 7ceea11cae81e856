/*
 * Assembles service-account credential fields into a JSON document with Newtonsoft.
 * SetFirebaseCredentials stores that JSON text in the GOOGLE_APPLICATION_CREDENTIALS environment
 * variable. The two-argument SetEnvironmentVariable changes only the current process's
 * environment, not the machine or user settings.
 */
using Google.Cloud.Firestore;
using Newtonsoft.Json;
using System;

namespace QualeBex.Core
{
    public static class FirebaseCredentials
    {
        private static string type = "service_account";
        private static string project_id = "<FIREBASE_PROJECT_ID>";
        private static string private_key_id = "<PRIVATE_KEY_ID>";
        private static string private_key = "<PRIVATE_KEY>";
        private static string client_email = "<CLIENT_EMAIL>";
        private static string client_id = "<CLIENT_ID>";
        private static string auth_uri = "https://accounts.google.com/o/oauth2/auth";
        private static string token_uri = "https://oauth2.googleapis.com/token";
        private static string auth_provider_x509_cert_url = "https://www.googleapis.com/oauth2/v1/certs";
        private static string client_x509_cert_url = "<CLIENT_X509_CERT_URL>";

        public static void SetFirebaseCredentials()
        {
            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", GetFirebaseCredentials());
        }

        public static string GetFirebaseCredentials()
        {
            // Each anonymous-type member name becomes a JSON key spelled exactly as the field, so
            // renaming a field changes the key. Keys are written in the order listed here.
            var data = new
            {
                type,
                project_id,
                private_key,
                private_key_id,
                client_email,
                client_id,
                auth_uri,
                auth_provider_x509_cert_url,
                token_uri,
                client_x509_cert_url
            };

            return JsonConvert.SerializeObject(data);
        }
    }
}
