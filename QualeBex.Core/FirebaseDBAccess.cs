/*
 * Reads and updates a Firebase Realtime Database through FireSharp, using a shared "functions"
 * node and one node per license at users/{cLicenseKey}. GetECSetting merges two reads into a
 * caller-supplied ECSetting. It takes names and costs of each feature and sub-feature from
 * "functions", then credits, reset state and per-feature DemoStartDate from the license node, and
 * falls back to defaults when that node is empty. UpdateECSetting patches the license node, and
 * GetResetCode reads one child of it. Every call goes through Client, which the constructor
 * creates. If creating it throws, only a message box appears and Client stays null.
 */
using FireSharp.Config;
using FireSharp.Interfaces;
using FireSharp.Response;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace QualeBex.Core
{
    public class FirebaseDBAccess
    {
        /// <summary>
        /// Assigned only in the constructor here, and left null when client creation throws; the
        /// public setter allows swapping it afterwards.
        /// </summary>
        public IFirebaseClient Client { get; set; }
        /// <summary>
        /// Its cLicenseKey forms every user path, so it must be set and carry a key before
        /// UpdateECSetting, GetResetCode or GetECSetting run.
        /// </summary>
        public TORMELINLicense License { get; set; }

        //Build Access to Firebase Realtime Database
        public FirebaseDBAccess(TORMELINLicense license)
        {
            // Stored before the client is built, so License is set even when the connection
            // attempt fails.
            License = license;
            //Define Key and Path
            IFirebaseConfig config = new FirebaseConfig
            {
                AuthSecret = "YOUR_FIREBASE_AUTH_SECRET",
                BasePath = System.Configuration.ConfigurationManager.AppSettings["FirebaseDBAccess"] ?? "https://econnect-rtdb.example/",
            };

            // The configuration above takes BasePath from the "FirebaseDBAccess" appSettings entry
            // when present, else a built-in address. Any exception from building the client is
            // caught here, so the object still gets constructed.
            try
            {
                Client = new FireSharp.FirebaseClient(config);
            }
            catch (Exception ex)
            {
                // The user sees only this fixed text; the exception itself goes nowhere.
                System.Windows.Forms.MessageBox.Show("Fehler bei der Datenbankverbindung.");
            }
        }

        public async Task GetFunctions()
        {
            FirebaseResponse response = await Client.GetAsync("functions");
            object functions = response.ResultAs<object>();
        }

        public async Task UpdateECSetting(Dictionary<string,object> update)
        {
            // UpdateAsync sends a partial update, so only the keys in the dictionary change under
            // the user node and its other children stay. For example, {"CreditsLeft": 5} rewrites
            // CreditsLeft and leaves Credits and the DemoStartDate entries as they were.
            await Client.UpdateAsync<Dictionary<string,object>>($"users/{License.cLicenseKey}", update);
        }

        public async Task<string> GetResetCode()
        {
            try
            {
                // Reads just the ResetCode child instead of the whole user record.
                FirebaseResponse response = await Client.GetAsync($"users/{License.cLicenseKey}/ResetCode");
                // Firebase answers a path that holds no data with the JSON text "null"; that case
                // and a null response both give the marker string "void".
                if (response == null || response.Body == "null")
                    return "void";
                // The body is a JSON string, so a stored value arrives quoted, e.g. "\"4711\"",
                // and deserializes to 4711.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Body);
            }catch(Exception ex)
            {
                // Network failures and a body that is not a JSON string also give "void", so
                // callers cannot tell a failed read from a missing code.
                return "void";
            }
        }

        /// <summary>
        /// Fills the given setting from two server reads and returns it. The setting and both
        /// deserialized results must have every nested feature object set, since each assignment
        /// below dereferences them without a null check.
        /// </summary>
        public async Task<ECSetting> GetECSetting(ECSetting csetting)
        {
            ECSetting setting = csetting;

            //Get Functions and assings Name and Cost
            FirebaseResponse response = await Client.GetAsync("functions");
            // The "functions" node is read with the ECSetting shape, but only Cost and Name are
            // taken from it; anything else it holds is ignored.
            ECSetting serverSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<ECSetting>(response.Body);
            // Each feature group has its own Cost and Name plus sub-features with the same pair. A
            // new sub-feature needs a line here, one in the empty-record branch and one in the
            // else branch, or it keeps the caller's old values.
            setting.PotentialAnalysis.Cost = serverSettings.PotentialAnalysis.Cost;
            setting.PotentialAnalysis.Name = serverSettings.PotentialAnalysis.Name;
            setting.PotentialAnalysis.Export.Cost = serverSettings.PotentialAnalysis.Export.Cost;
            setting.PotentialAnalysis.Export.Name = serverSettings.PotentialAnalysis.Export.Name;
            setting.PotentialAnalysis.ProductHistory.Cost = serverSettings.PotentialAnalysis.ProductHistory.Cost;
            setting.PotentialAnalysis.ProductHistory.Name = serverSettings.PotentialAnalysis.ProductHistory.Name;
            setting.PotentialAnalysis.AdditionalFactors.Cost = serverSettings.PotentialAnalysis.AdditionalFactors.Cost;
            setting.PotentialAnalysis.AdditionalFactors.Name = serverSettings.PotentialAnalysis.AdditionalFactors.Name;
            setting.PotentialAnalysis.AttributeFilters.Cost = serverSettings.PotentialAnalysis.AttributeFilters.Cost;
            setting.PotentialAnalysis.AttributeFilters.Name = serverSettings.PotentialAnalysis.AttributeFilters.Name;
            setting.PotentialAnalysis.TopMarks.Cost = serverSettings.PotentialAnalysis.TopMarks.Cost;
            setting.PotentialAnalysis.TopMarks.Name = serverSettings.PotentialAnalysis.TopMarks.Name;
            setting.PotentialAnalysis.FooterGroups.Cost = serverSettings.PotentialAnalysis.FooterGroups.Cost;
            setting.PotentialAnalysis.FooterGroups.Name = serverSettings.PotentialAnalysis.FooterGroups.Name;
            setting.PotentialAnalysis.VisibilityFilters.Cost = serverSettings.PotentialAnalysis.VisibilityFilters.Cost;
            setting.PotentialAnalysis.VisibilityFilters.Name = serverSettings.PotentialAnalysis.VisibilityFilters.Name;
            setting.PotentialAnalysis.DefaultFilters.Cost = serverSettings.PotentialAnalysis.DefaultFilters.Cost;
            setting.PotentialAnalysis.DefaultFilters.Name = serverSettings.PotentialAnalysis.DefaultFilters.Name;
            setting.PotentialAnalysis.LastOrderDate.Cost = serverSettings.PotentialAnalysis.LastOrderDate.Cost;
            setting.PotentialAnalysis.LastOrderDate.Name = serverSettings.PotentialAnalysis.LastOrderDate.Name;

            // The blocks are independent of each other; the order among them does not matter.
            setting.CustomSQLExporter.Cost = serverSettings.CustomSQLExporter.Cost;
            setting.CustomSQLExporter.Name = serverSettings.CustomSQLExporter.Name;
            setting.CustomSQLExporter.Export.Cost = serverSettings.CustomSQLExporter.Export.Cost;
            setting.CustomSQLExporter.Export.Name = serverSettings.CustomSQLExporter.Export.Name;
            setting.CustomSQLExporter.Filter.Cost = serverSettings.CustomSQLExporter.Filter.Cost;
            setting.CustomSQLExporter.Filter.Name = serverSettings.CustomSQLExporter.Filter.Name;

            setting.RevenueStatistics.Cost = serverSettings.RevenueStatistics.Cost;
            setting.RevenueStatistics.Name = serverSettings.RevenueStatistics.Name;
            setting.RevenueStatistics.Filter.Cost = serverSettings.RevenueStatistics.Filter.Cost;
            setting.RevenueStatistics.Filter.Name = serverSettings.RevenueStatistics.Filter.Name;
            setting.RevenueStatistics.Distribution.Cost = serverSettings.RevenueStatistics.Distribution.Cost;
            setting.RevenueStatistics.Distribution.Name = serverSettings.RevenueStatistics.Distribution.Name;

            setting.ProductStatistics.Cost = serverSettings.ProductStatistics.Cost;
            setting.ProductStatistics.Name = serverSettings.ProductStatistics.Name;
            setting.ProductStatistics.Export.Cost= serverSettings.ProductStatistics.Export.Cost;
            setting.ProductStatistics.Export.Name= serverSettings.ProductStatistics.Export.Name;
            setting.ProductStatistics.ABCAnalysis.Cost = serverSettings.ProductStatistics.ABCAnalysis.Cost;
            setting.ProductStatistics.ABCAnalysis.Name = serverSettings.ProductStatistics.ABCAnalysis.Name;
            setting.ProductStatistics.VariationGroups.Cost = serverSettings.ProductStatistics.VariationGroups.Cost;
            setting.ProductStatistics.VariationGroups.Name = serverSettings.ProductStatistics.VariationGroups.Name;
            setting.ProductStatistics.StockHistory.Cost = serverSettings.ProductStatistics.StockHistory.Cost;
            setting.ProductStatistics.StockHistory.Name = serverSettings.ProductStatistics.StockHistory.Name;

            setting.CustomerStatistics.Cost = serverSettings.CustomerStatistics.Cost;
            setting.CustomerStatistics.Name = serverSettings.CustomerStatistics.Name;
            setting.CustomerStatistics.Export.Cost = serverSettings.CustomerStatistics.Export.Cost;
            setting.CustomerStatistics.Export.Name = serverSettings.CustomerStatistics.Export.Name;
            setting.CustomerStatistics.HealthStatus.Cost = serverSettings.CustomerStatistics.HealthStatus.Cost;
            setting.CustomerStatistics.HealthStatus.Name = serverSettings.CustomerStatistics.HealthStatus.Name;
            setting.CustomerStatistics.ABCAnalysis.Cost = serverSettings.CustomerStatistics.ABCAnalysis.Cost;
            setting.CustomerStatistics.ABCAnalysis.Name = serverSettings.CustomerStatistics.ABCAnalysis.Name;

            // The label manager has the most sub-features (Export, TopsellerLabel,
            // LongrunnerLabel, Import), each copied the same way.
            setting.ProductLabelManager.Cost= serverSettings.ProductLabelManager.Cost;
            setting.ProductLabelManager.Name = serverSettings.ProductLabelManager.Name;
            setting.ProductLabelManager.Export.Cost = serverSettings.ProductLabelManager.Export.Cost;
            setting.ProductLabelManager.Export.Name = serverSettings.ProductLabelManager.Export.Name;
            setting.ProductLabelManager.TopsellerLabel.Cost = serverSettings.ProductLabelManager.TopsellerLabel.Cost;
            setting.ProductLabelManager.TopsellerLabel.Name = serverSettings.ProductLabelManager.TopsellerLabel.Name;
            setting.ProductLabelManager.LongrunnerLabel.Cost = serverSettings.ProductLabelManager.LongrunnerLabel.Cost;
            setting.ProductLabelManager.LongrunnerLabel.Name = serverSettings.ProductLabelManager.LongrunnerLabel.Name;
            setting.ProductLabelManager.Import.Cost = serverSettings.ProductLabelManager.Import.Cost;
            setting.ProductLabelManager.Import.Name = serverSettings.ProductLabelManager.Import.Name;

            //Get Customer Settings from Serverdatabase
            response = await Client.GetAsync($"users/{License.cLicenseKey}");
            // For a license with no record, Firebase returns "null" and Json.NET turns it into a
            // null object, which selects the default branch below.
            ECSetting result = Newtonsoft.Json.JsonConvert.DeserializeObject<ECSetting>(response.Body);
            if(result == null)
            {
                // With no user record, credits and reset state start from zero values, ResetCode
                // becomes an empty string, and every DemoStartDate becomes
                // DateTimeOffset.MinValue.
                setting.Credits = 0;
                setting.CreditsLeft = 0;
                setting.ForceReset = false;
                setting.LastResetDate = default(DateTimeOffset);
                setting.ResetCode= string.Empty;

                // Each feature's and sub-feature's DemoStartDate is reset separately, mirroring
                // the list in the else branch.
                setting.PotentialAnalysis.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.Export.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.ProductHistory.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.AdditionalFactors.DemoStartDate= default(DateTimeOffset);
                setting.PotentialAnalysis.AttributeFilters.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.TopMarks.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.FooterGroups.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.VisibilityFilters.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.DefaultFilters.DemoStartDate = default(DateTimeOffset);
                setting.PotentialAnalysis.LastOrderDate.DemoStartDate = default(DateTimeOffset);

                setting.CustomSQLExporter.DemoStartDate = default(DateTimeOffset);
                setting.CustomSQLExporter.Export.DemoStartDate = default(DateTimeOffset);
                setting.CustomSQLExporter.Filter.DemoStartDate = default(DateTimeOffset);

                setting.RevenueStatistics.DemoStartDate = default(DateTimeOffset);
                setting.RevenueStatistics.Filter.DemoStartDate = default(DateTimeOffset);
                setting.RevenueStatistics.Distribution.DemoStartDate = default(DateTimeOffset);

                setting.ProductStatistics.DemoStartDate = default(DateTimeOffset);
                setting.ProductStatistics.Export.DemoStartDate = default(DateTimeOffset);
                setting.ProductStatistics.ABCAnalysis.DemoStartDate = default(DateTimeOffset);
                setting.ProductStatistics.VariationGroups.DemoStartDate = default(DateTimeOffset);
                setting.ProductStatistics.StockHistory.DemoStartDate = default(DateTimeOffset);

                setting.CustomerStatistics.DemoStartDate = default(DateTimeOffset);
                setting.CustomerStatistics.Export.DemoStartDate = default(DateTimeOffset);
                setting.CustomerStatistics.HealthStatus.DemoStartDate = default(DateTimeOffset);
                setting.CustomerStatistics.ABCAnalysis.DemoStartDate = default(DateTimeOffset);

                setting.ProductLabelManager.DemoStartDate = default(DateTimeOffset);
                setting.ProductLabelManager.Export.DemoStartDate = default(DateTimeOffset);
                setting.ProductLabelManager.TopsellerLabel.DemoStartDate = default(DateTimeOffset);
                setting.ProductLabelManager.LongrunnerLabel.DemoStartDate = default(DateTimeOffset);
                setting.ProductLabelManager.Import.DemoStartDate = default(DateTimeOffset);
            }
            else
            {
                // Only credits, reset state and DemoStartDate come from the user record; Cost and
                // Name stay as set from "functions" above.
                setting.Credits = result.Credits;
                setting.CreditsLeft = result.CreditsLeft;
                setting.ForceReset = result.ForceReset;
                // ResetCode is not copied in this branch, so the setting keeps whatever ResetCode
                // the caller passed in; GetResetCode reads that value separately.
                setting.LastResetDate = result.LastResetDate;
                // Every feature object in the user record must exist, so a record missing e.g.
                // PotentialAnalysis throws here instead of falling back.
                setting.PotentialAnalysis.DemoStartDate = result.PotentialAnalysis.DemoStartDate;
                setting.PotentialAnalysis.Export.DemoStartDate = result.PotentialAnalysis.Export.DemoStartDate;
                setting.PotentialAnalysis.ProductHistory.DemoStartDate = result.PotentialAnalysis.ProductHistory.DemoStartDate;
                setting.PotentialAnalysis.AdditionalFactors.DemoStartDate = result.PotentialAnalysis.AdditionalFactors.DemoStartDate;
                setting.PotentialAnalysis.AttributeFilters.DemoStartDate = result.PotentialAnalysis.AttributeFilters.DemoStartDate;
                setting.PotentialAnalysis.TopMarks.DemoStartDate = result.PotentialAnalysis.TopMarks.DemoStartDate;
                setting.PotentialAnalysis.FooterGroups.DemoStartDate = result.PotentialAnalysis.FooterGroups.DemoStartDate;
                setting.PotentialAnalysis.VisibilityFilters.DemoStartDate = result.PotentialAnalysis.VisibilityFilters.DemoStartDate;
                setting.PotentialAnalysis.DefaultFilters.DemoStartDate = result.PotentialAnalysis.DefaultFilters.DemoStartDate;
                setting.PotentialAnalysis.LastOrderDate.DemoStartDate = result.PotentialAnalysis.LastOrderDate.DemoStartDate;

                setting.CustomSQLExporter.DemoStartDate = result.CustomSQLExporter.DemoStartDate;
                setting.CustomSQLExporter.Export.DemoStartDate = result.CustomSQLExporter.Export.DemoStartDate;
                setting.CustomSQLExporter.Filter.DemoStartDate = result.CustomSQLExporter.Filter.DemoStartDate;

                setting.RevenueStatistics.DemoStartDate = result.RevenueStatistics.DemoStartDate;
                setting.RevenueStatistics.Filter.DemoStartDate = result.RevenueStatistics.Filter.DemoStartDate;
                setting.RevenueStatistics.Distribution.DemoStartDate = result.RevenueStatistics.Distribution.DemoStartDate;

                setting.ProductStatistics.DemoStartDate = result.ProductStatistics.DemoStartDate;
                setting.ProductStatistics.Export.DemoStartDate = result.ProductStatistics.Export.DemoStartDate;
                setting.ProductStatistics.ABCAnalysis.DemoStartDate = result.ProductStatistics.ABCAnalysis.DemoStartDate;
                setting.ProductStatistics.VariationGroups.DemoStartDate = result.ProductStatistics.VariationGroups.DemoStartDate;
                setting.ProductStatistics.StockHistory.DemoStartDate = result.ProductStatistics.StockHistory.DemoStartDate;

                setting.CustomerStatistics.DemoStartDate = result.CustomerStatistics.DemoStartDate;
                setting.CustomerStatistics.Export.DemoStartDate = result.CustomerStatistics.Export.DemoStartDate;
                setting.CustomerStatistics.HealthStatus.DemoStartDate = result.CustomerStatistics.HealthStatus.DemoStartDate;
                setting.CustomerStatistics.ABCAnalysis.DemoStartDate = result.CustomerStatistics.ABCAnalysis.DemoStartDate;

                setting.ProductLabelManager.DemoStartDate = result.ProductLabelManager.DemoStartDate;
                setting.ProductLabelManager.Export.DemoStartDate = result.ProductLabelManager.Export.DemoStartDate;
                setting.ProductLabelManager.TopsellerLabel.DemoStartDate = result.ProductLabelManager.TopsellerLabel.DemoStartDate;
                setting.ProductLabelManager.LongrunnerLabel.DemoStartDate = result.ProductLabelManager.LongrunnerLabel.DemoStartDate;
                setting.ProductLabelManager.Import.DemoStartDate = result.ProductLabelManager.Import.DemoStartDate;
            }

            // Returns the merged setting; exceptions from either read or from deserialization
            // reach the caller, unlike GetResetCode.
            return setting;
        }
    }
}
