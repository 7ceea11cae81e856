// Plain stand-in for Google.Cloud.Firestore (not served by the registries here): the attributes and
// types QualeBex.Core names. No Firestore server can be had, so every call that would reach one
// throws; nothing in the program's jobs goes through it (they use the Realtime Database).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Cloud.Firestore.V1;

namespace Google.Cloud.Firestore
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class FirestoreDataAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class FirestorePropertyAttribute : Attribute
    {
    }

    internal static class NoServer
    {
        public static Exception Error()
        {
            return new NotSupportedException("Firestore is not reachable from this build (stand-in).");
        }
    }

    public class FirestoreDb
    {
        /// <summary>
        /// Both arguments are ignored; the real Create binds the database to that project and
        /// client.
        /// </summary>
        public static FirestoreDb Create(string projectId, FirestoreClient client)
        {
            return new FirestoreDb();
        }

        public CollectionReference Collection(string path)
        {
            return new CollectionReference();
        }
    }

    public class Query
    {
        public Task<QuerySnapshot> GetSnapshotAsync()
        {
            throw NoServer.Error();
        }
    }

    public class CollectionReference : Query
    {
        public DocumentReference Document(string path)
        {
            return new DocumentReference();
        }
    }

    public class DocumentReference
    {
        public Task<DocumentSnapshot> GetSnapshotAsync()
        {
            throw NoServer.Error();
        }

        public Task UpdateAsync(IDictionary<string, object> updates)
        {
            throw NoServer.Error();
        }
    }

    public class DocumentSnapshot
    {
        /// <summary>
        /// Never assigned, so it stays null; a real snapshot carries its document's ID.
        /// </summary>
        public string Id { get; private set; }

        public T ConvertTo<T>()
        {
            throw NoServer.Error();
        }

        public T GetValue<T>(string path)
        {
            throw NoServer.Error();
        }

        public bool ContainsField(string path)
        {
            throw NoServer.Error();
        }

        public Dictionary<string, object> ToDictionary()
        {
            throw NoServer.Error();
        }
    }

    public class QuerySnapshot : IEnumerable<DocumentSnapshot>
    {
        public IEnumerator<DocumentSnapshot> GetEnumerator()
        {
            throw NoServer.Error();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Google.Cloud.Firestore.V1
{
    public class FirestoreClient
    {
    }

    public class FirestoreClientBuilder
    {
        public string JsonCredentials { get; set; }

        /// <summary>
        /// Ignores JsonCredentials; the real builder authenticates the client it builds with them.
        /// </summary>
        public FirestoreClient Build()
        {
            return new FirestoreClient();
        }
    }
}
