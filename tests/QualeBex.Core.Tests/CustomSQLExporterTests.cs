using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QualeBex.Core;
using SqlServerStandIn;
using Telerik.Windows.SyntaxEditor.Core.Text;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class CustomSQLExporterTests
    {
        [Fact]
        public async Task StatementWithDateAndTextParametersSendsValuesAndShowsRows()
        {
            // The functions are stored and reloaded with UpdateSettings before the view model is
            // created.
            ApplicationViewModel app = TestProfile.Start();
            ECSetting setting = SQLiteAccess.GetFunctions().Data;
            setting.CustomSQLExporter.Active = true;
            setting.CustomSQLExporter.Filter.Active = true;
            SQLiteAccess.SetFunctions(setting);
            app.UpdateSettings(false);

            using (TdsServer server = new TdsServer().Start())
            {
                // A statement whose text contains "FROM tBestellung" gets two rows back. One
                // containing "FROM tFehlt" fails with the given message instead.
                server.AddResult("FROM tBestellung", new[] { "cBestellNr", "dErstellt" }, new[] { "nvarchar", "datetime" },
                    new object[] { "AU-1", new DateTime(2024, 3, 2) }, new object[] { "AU-2", new DateTime(2024, 3, 5) });
                server.AddError("FROM tFehlt", "Ungültiger Objektname 'tFehlt'.");
                SQLiteAccess.AddNewSQLConnection(new SQLConnectionModel { Name = "Exporter", Server = "127.0.0.1," + server.Port, Database = "eazybusiness", User = "sa", Pass = Helper.Encrypt("pw") });

                CustomSQLExporterViewModel vm = new CustomSQLExporterViewModel();
                // Last takes the connection just stored, even if an earlier one carries the same
                // name.
                vm.SelectedSQLConnection = vm.SQLConnections.Last(c => c.Name == "Exporter");
                vm.Document = new TextDocument("SELECT cBestellNr, dErstellt FROM tBestellung WHERE dErstellt >= @ab AND cBestellNr LIKE @nr");
                vm.Fields.Add(new CustomSQLField { Name = "ab", Type = SQLFieldTypes.Date, DateValue = new DateTime(2024, 3, 1) });
                vm.Fields.Add(new CustomSQLField { Name = "nr", Type = SQLFieldTypes.Text, TextValue = "AU-%" });

                await vm.Update();

                ReceivedStatement sent = server.Received.Last();
                // Parameters are keyed by name including the @ prefix. Convert.ToDateTime lets the
                // date be compared whatever type the received value has.
                Assert.Equal(new DateTime(2024, 3, 1), Convert.ToDateTime(sent.Parameters["@ab"]));
                Assert.Equal("AU-%", sent.Parameters["@nr"]);
                // Each row is read as an IDictionary<string, object> keyed by column name.
                Assert.Equal(new[] { "AU-1", "AU-2" }, vm.Rows.Select(r => (string)((IDictionary<string, object>)r)["cBestellNr"]));
                Assert.Equal("", vm.Message);

                vm.Document = new TextDocument("SELECT * FROM tFehlt");
                await vm.Update();

                Assert.Contains("tFehlt", vm.Message);
                // The failing statement leaves the two rows of the first run unchanged.
                Assert.Equal(2, vm.Rows.Count);
            }
        }
    }
}
