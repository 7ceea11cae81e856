/*
 * Stores an ECSetting as JSON text in cSettings, together with a SHA-256 hash of that text in
 * cHash. The constructor and Update always serialize first and hash second, so the two stay in
 * step. CheckHash recomputes the hash from cSettings and compares it with cHash. ToECSetting turns
 * the text back into an ECSetting.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace QualeBex.Core
{
    public class DBFunction
    {
        public int kFunction { get; set; }
        public string cSettings { get; set; }
        public string cHash { get; set; }

        public DBFunction()
        {

        }

        public DBFunction(ECSetting functions)
        {
            cSettings = JsonConvert.SerializeObject(functions);
            GenerateHash();
        }

        public bool CheckHash()
        {
            using (SHA256 shaM = SHA256.Create())
            {
                string firebaseHash = cHash;
                string localHash = "";

                // The comparison below is an exact string match. CheckHash only passes while
                // cSettings is exactly the text GenerateHash last hashed, so editing cSettings
                // without calling GenerateHash makes it return false.
                localHash = CryptHelper.GetHash(shaM, cSettings);

                if (firebaseHash != localHash)
                {
                    return false;
                }
            }

            return true;
        }

        public void GenerateHash()
        {
            using (SHA256 shaM = SHA256.Create())
            {
                cHash = CryptHelper.GetHash(shaM, cSettings);
            }
        }

        public ECSetting ToECSetting()
        {
            return JsonConvert.DeserializeObject<ECSetting>(cSettings);
        }

        //Update ECSetting
        public void Update(ECSetting functions)
        {
            cSettings = JsonConvert.SerializeObject(functions);
            GenerateHash();
        }
    }
}
