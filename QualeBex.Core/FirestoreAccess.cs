/*
 * Reads and updates per-license credit and feature data in a Firestore database. The constructor
 * loads the stored license from SQLiteAccess and opens the database with credentials from
 * FirebaseCredentials. After that, every user read or write is keyed by that license's cLicenseKey
 * in the users collection. GetECSetting fills an ECSetting in two passes: first the feature costs
 * from the functions collection, which do not depend on the license, then the credit counters and
 * demo start dates from the license's user document.
 */
using Google.Cloud.Firestore;
using Google.Cloud.Firestore.V1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class FirestoreAccess
    {
        /// <summary>
        /// Database handle bound to FIREBASE.PROJECTID, assigned by the constructor and used by
        /// every method.
        /// </summary>
        public FirestoreDb DB { get; set; }

        /// <summary>
        /// Its cLicenseKey names the user document, so all user reads and writes need this to be
        /// non-null.
        /// </summary>
        public TORMELINLicense License { get; set; }

        public FirestoreAccess()
        {
            // Read once here, so the license stays fixed for this instance unless License is
            // reassigned.
            License = SQLiteAccess.GetLicense().Data;

            // The client uses these explicit JSON credentials, and the database is then opened on
            // that client.
            FirestoreClientBuilder builder = new FirestoreClientBuilder
            {
                JsonCredentials = FirebaseCredentials.GetFirebaseCredentials(),
            };
            FirestoreClient client = builder.Build();
            DB = FirestoreDb.Create(FIREBASE.PROJECTID, client);
        }

        /// <summary>
        /// Awaits one read of functions/PotentialAnalysis and returns nothing from it, so the call
        /// only completes a round trip to the database.
        /// </summary>
        public async Task Warmup()
        {
            DocumentReference docRef = DB.Collection("functions").Document("PotentialAnalysis");
            DocumentSnapshot snap = await docRef.GetSnapshotAsync();
        }

        /// <summary>
        /// Maps the whole users/{cLicenseKey} document onto ECSetting with ConvertTo; it carries
        /// none of the cost data that GetECSetting adds from the functions collection.
        /// </summary>
        public async Task<ECSetting> GetECCredits()
        {
            DocumentSnapshot snap = await DB.Collection("users").Document(License.cLicenseKey).GetSnapshotAsync();
            return snap.ConvertTo<ECSetting>();
        }

        /// <summary>
        /// The keys are dot-separated field paths, so an entry such as CreditsLeft changes only
        /// that field and leaves the rest of the document as it is. Firestore rejects the update if
        /// the user document does not exist.
        /// </summary>
        public async Task UpdateECSetting(Dictionary<string, object> update)
        {
            DocumentReference docRef = DB.Collection("users").Document(License.cLicenseKey);
            await docRef.UpdateAsync(update);
        }

        /// <summary>
        /// Writes costs and per-license fields into the ECSetting passed in and returns it. Its
        /// nested feature objects must already be non-null, because their members are assigned
        /// directly.
        /// </summary>
        public async Task<ECSetting> GetECSetting(ECSetting csetting)
        {
            ECSetting setting = csetting;

            // Fetches every document in the functions collection with no filter; each document id
            // selects which feature's costs it supplies.
            Query functionsQuery = DB.Collection("functions");
            QuerySnapshot fSnap = await functionsQuery.GetSnapshotAsync();
            foreach (DocumentSnapshot fquerySnapshot in fSnap)
            {
                Dictionary<string, object> function = fquerySnapshot.ToDictionary();

                // Ids other than the six listed cases are skipped. A listed id that is missing
                // from the collection leaves that feature's costs as they were in csetting.
                switch (fquerySnapshot.Id)
                {
                    case "PotentialAnalysis":
                        // GetValue throws when a field is absent, so every cost path in a
                        // recognized document must exist. Nested paths such as
                        // Functions.Export.Cost read the Cost inside the Export map of the
                        // Functions map.
                        setting.PotentialAnalysis.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.PotentialAnalysis.Export.Cost = fquerySnapshot.GetValue<long>("Functions.Export.Cost");
                        setting.PotentialAnalysis.ProductHistory.Cost = fquerySnapshot.GetValue<long>("Functions.ProductHistory.Cost");
                        setting.PotentialAnalysis.AdditionalFactors.Cost = fquerySnapshot.GetValue<long>("Functions.AdditionalFactors.Cost");
                        setting.PotentialAnalysis.AttributeFilters.Cost = fquerySnapshot.GetValue<long>("Functions.AttributeFilters.Cost");
                        setting.PotentialAnalysis.TopMarks.Cost = fquerySnapshot.GetValue<long>("Functions.TopMarks.Cost");
                        setting.PotentialAnalysis.FooterGroups.Cost = fquerySnapshot.GetValue<long>("Functions.FooterGroups.Cost");
                        setting.PotentialAnalysis.VisibilityFilters.Cost = fquerySnapshot.GetValue<long>("Functions.VisibilityFilters.Cost");
                        setting.PotentialAnalysis.DefaultFilters.Cost = fquerySnapshot.GetValue<long>("Functions.DefaultFilters.Cost");
                        setting.PotentialAnalysis.LastOrderDate.Cost = fquerySnapshot.GetValue<long>("Functions.LastOrderDate.Cost");
                        break;
                    case "CustomSQLExporter":
                        // Same layout as PotentialAnalysis: a top-level Cost for the feature, then
                        // one Functions.<name>.Cost per sub-function, here Export and Filter.
                        setting.CustomSQLExporter.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.CustomSQLExporter.Export.Cost = fquerySnapshot.GetValue<long>("Functions.Export.Cost");
                        setting.CustomSQLExporter.Filter.Cost = fquerySnapshot.GetValue<long>("Functions.Filter.Cost");
                        break;
                    case "RevenueStatistics":
                        setting.RevenueStatistics.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.RevenueStatistics.Filter.Cost = fquerySnapshot.GetValue<long>("Functions.Filter.Cost");
                        setting.RevenueStatistics.Distribution.Cost = fquerySnapshot.GetValue<long>("Functions.Distribution.Cost");
                        break;
                    case "ProductStatistics":
                        setting.ProductStatistics.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.ProductStatistics.Export.Cost = fquerySnapshot.GetValue<long>("Functions.Export.Cost");
                        setting.ProductStatistics.ABCAnalysis.Cost = fquerySnapshot.GetValue<long>("Functions.ABCAnalysis.Cost");
                        setting.ProductStatistics.VariationGroups.Cost = fquerySnapshot.GetValue<long>("Functions.VariationGroups.Cost");
                        setting.ProductStatistics.StockHistory.Cost = fquerySnapshot.GetValue<long>("Functions.StockHistory.Cost");
                        break;
                    case "CustomerStatistics":
                        setting.CustomerStatistics.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.CustomerStatistics.Export.Cost = fquerySnapshot.GetValue<long>("Functions.Export.Cost");
                        setting.CustomerStatistics.HealthStatus.Cost = fquerySnapshot.GetValue<long>("Functions.HealthStatus.Cost");
                        setting.CustomerStatistics.ABCAnalysis.Cost = fquerySnapshot.GetValue<long>("Functions.ABCAnalysis.Cost");
                        break;
                    case "ProductLabelManager":
                        setting.ProductLabelManager.Cost = fquerySnapshot.GetValue<long>("Cost");
                        setting.ProductLabelManager.Export.Cost = fquerySnapshot.GetValue<long>("Functions.Export.Cost");
                        setting.ProductLabelManager.TopsellerLabel.Cost = fquerySnapshot.GetValue<long>("Functions.TopsellerLabel.Cost");
                        setting.ProductLabelManager.LongrunnerLabel.Cost = fquerySnapshot.GetValue<long>("Functions.LongrunnerLabel.Cost");
                        setting.ProductLabelManager.Import.Cost = fquerySnapshot.GetValue<long>("Functions.Import.Cost");
                        break;

                }
            }

            // The second read starts only after all costs are set. It fetches the user document
            // for the stored license key, which holds the per-license counters and demo dates.
            var userQuerySnapshot = await DB.Collection("users").Document(License.cLicenseKey).GetSnapshotAsync();

            // Unlike the cost reads, each user field is checked with ContainsField first, so a
            // missing field falls back to a default instead of throwing. For example, a document
            // with Credits 500 and no CreditsLeft gives Credits 500 and CreditsLeft 0.
            setting.Credits = userQuerySnapshot.ContainsField("Credits") ? userQuerySnapshot.GetValue<long>("Credits") : 0;
            setting.CreditsLeft = userQuerySnapshot.ContainsField("CreditsLeft") ? userQuerySnapshot.GetValue<long>("CreditsLeft") : 0;
            setting.ForceReset = userQuerySnapshot.ContainsField("ForceReset") ? userQuerySnapshot.GetValue<bool>("ForceReset") : false;
            // default(DateTimeOffset) equals DateTimeOffset.MinValue, so a missing reset date
            // reads as MinValue.
            setting.LastResetDate = userQuerySnapshot.ContainsField("LastResetDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("LastResetDate") : default(DateTimeOffset);
            setting.ResetCode = userQuerySnapshot.ContainsField("ResetCode") ? userQuerySnapshot.GetValue<string>("ResetCode") : "";

            // Demo start dates follow the cost layout, but under the feature's map in the user
            // document: Feature.DemoStartDate for the feature itself and
            // Feature.Functions.Sub.DemoStartDate for each sub-function. Each falls back to
            // default(DateTimeOffset) when absent.
            setting.PotentialAnalysis.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.Export.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.Export.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.Export.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.ProductHistory.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.ProductHistory.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.ProductHistory.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.AdditionalFactors.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.AdditionalFactors.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.AdditionalFactors.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.AttributeFilters.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.AttributeFilters.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.AttributeFilters.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.TopMarks.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.TopMarks.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.TopMarks.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.FooterGroups.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.FooterGroups.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.FooterGroups.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.VisibilityFilters.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.VisibilityFilters.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.VisibilityFilters.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.DefaultFilters.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.DefaultFilters.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.DefaultFilters.DemoStartDate") : default(DateTimeOffset);
            setting.PotentialAnalysis.LastOrderDate.DemoStartDate = userQuerySnapshot.ContainsField("PotentialAnalysis.Functions.LastOrderDate.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("PotentialAnalysis.Functions.LastOrderDate.DemoStartDate") : default(DateTimeOffset);
            // CustomSQLExporter dates cover the feature plus its Export and Filter sub-functions,
            // matching the costs read in its switch case.
            setting.CustomSQLExporter.DemoStartDate = userQuerySnapshot.ContainsField("CustomSQLExporter.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomSQLExporter.DemoStartDate") : default(DateTimeOffset);
            setting.CustomSQLExporter.Export.DemoStartDate = userQuerySnapshot.ContainsField("CustomSQLExporter.Functions.Export.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomSQLExporter.Functions.Export.DemoStartDate") : default(DateTimeOffset);
            setting.CustomSQLExporter.Filter.DemoStartDate = userQuerySnapshot.ContainsField("CustomSQLExporter.Functions.Filter.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomSQLExporter.Functions.Filter.DemoStartDate") : default(DateTimeOffset);
            // Example: if RevenueStatistics holds Functions.Filter.DemoStartDate but has no
            // Distribution entry, Filter gets the stored time and Distribution gets
            // default(DateTimeOffset). The feature-level date is checked separately.
            setting.RevenueStatistics.DemoStartDate = userQuerySnapshot.ContainsField("RevenueStatistics.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("RevenueStatistics.DemoStartDate") : default(DateTimeOffset);
            setting.RevenueStatistics.Filter.DemoStartDate = userQuerySnapshot.ContainsField("RevenueStatistics.Functions.Filter.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("RevenueStatistics.Functions.Filter.DemoStartDate") : default(DateTimeOffset);
            setting.RevenueStatistics.Distribution.DemoStartDate = userQuerySnapshot.ContainsField("RevenueStatistics.Functions.Distribution.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("RevenueStatistics.Functions.Distribution.DemoStartDate") : default(DateTimeOffset);
            // ProductStatistics dates cover the same four sub-functions whose costs the
            // ProductStatistics case reads.
            setting.ProductStatistics.DemoStartDate = userQuerySnapshot.ContainsField("ProductStatistics.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductStatistics.DemoStartDate") : default(DateTimeOffset);
            setting.ProductStatistics.Export.DemoStartDate = userQuerySnapshot.ContainsField("ProductStatistics.Functions.Export.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductStatistics.Functions.Export.DemoStartDate") : default(DateTimeOffset);
            setting.ProductStatistics.ABCAnalysis.DemoStartDate = userQuerySnapshot.ContainsField("ProductStatistics.Functions.ABCAnalysis.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductStatistics.Functions.ABCAnalysis.DemoStartDate") : default(DateTimeOffset);
            setting.ProductStatistics.VariationGroups.DemoStartDate = userQuerySnapshot.ContainsField("ProductStatistics.Functions.VariationGroups.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductStatistics.Functions.VariationGroups.DemoStartDate") : default(DateTimeOffset);
            setting.ProductStatistics.StockHistory.DemoStartDate = userQuerySnapshot.ContainsField("ProductStatistics.Functions.StockHistory.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductStatistics.Functions.StockHistory.DemoStartDate") : default(DateTimeOffset);
            // CustomerStatistics dates cover the feature, Export, HealthStatus and ABCAnalysis,
            // each path checked on its own.
            setting.CustomerStatistics.DemoStartDate = userQuerySnapshot.ContainsField("CustomerStatistics.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomerStatistics.DemoStartDate") : default(DateTimeOffset);
            setting.CustomerStatistics.Export.DemoStartDate = userQuerySnapshot.ContainsField("CustomerStatistics.Functions.Export.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomerStatistics.Functions.Export.DemoStartDate") : default(DateTimeOffset);
            setting.CustomerStatistics.HealthStatus.DemoStartDate = userQuerySnapshot.ContainsField("CustomerStatistics.Functions.HealthStatus.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomerStatistics.Functions.HealthStatus.DemoStartDate") : default(DateTimeOffset);
            setting.CustomerStatistics.ABCAnalysis.DemoStartDate = userQuerySnapshot.ContainsField("CustomerStatistics.Functions.ABCAnalysis.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("CustomerStatistics.Functions.ABCAnalysis.DemoStartDate") : default(DateTimeOffset);
            // The ProductLabelManager dates, including Import, close the list. Each feature and
            // sub-function whose cost is read above also gets its demo date in this block.
            setting.ProductLabelManager.DemoStartDate = userQuerySnapshot.ContainsField("ProductLabelManager.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductLabelManager.DemoStartDate") : default(DateTimeOffset);
            setting.ProductLabelManager.Export.DemoStartDate = userQuerySnapshot.ContainsField("ProductLabelManager.Functions.Export.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductLabelManager.Functions.Export.DemoStartDate") : default(DateTimeOffset);
            setting.ProductLabelManager.TopsellerLabel.DemoStartDate = userQuerySnapshot.ContainsField("ProductLabelManager.Functions.TopsellerLabel.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductLabelManager.Functions.TopsellerLabel.DemoStartDate") : default(DateTimeOffset);
            setting.ProductLabelManager.LongrunnerLabel.DemoStartDate = userQuerySnapshot.ContainsField("ProductLabelManager.Functions.LongrunnerLabel.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductLabelManager.Functions.LongrunnerLabel.DemoStartDate") : default(DateTimeOffset);
            setting.ProductLabelManager.Import.DemoStartDate = userQuerySnapshot.ContainsField("ProductLabelManager.Functions.Import.DemoStartDate") ? userQuerySnapshot.GetValue<DateTimeOffset>("ProductLabelManager.Functions.Import.DemoStartDate") : default(DateTimeOffset);

            return setting;
        }
    }
}
