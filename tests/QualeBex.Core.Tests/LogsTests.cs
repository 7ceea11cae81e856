/*
 * Writes three entries through Logger: a plain text row with no level, an object row at Error, and
 * an exception row. It reads them back through LogsViewModel and checks that each clear command
 * empties only its own list. An anonymous object is stored as its JSON text, and the call without
 * a level is stored as "Warning".
 */
using System;
using System.Linq;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class LogsTests
    {
        [Fact]
        public void LoggedRowsReadBackByLogsPageAndClearedSeparately()
        {
            TestProfile.Start();
            Logger.Log("Log-Text", "Inhalt");
            Logger.Log("Log-Objekt", new { Key = 5 }, LogLevel.Error);
            Logger.LogError("Log-Fehler", new InvalidOperationException("kaputt"), new { Key = 7 });

            LogsViewModel vm = new LogsViewModel();

            Assert.Contains(vm.Logs, l => l.cHead == "Log-Text" && l.cContent == "Inhalt" && l.cLevel == "Warning");
            Assert.Contains(vm.Logs, l => l.cHead == "Log-Objekt" && l.cContent == "{\"Key\":5}" && l.cLevel == "Error");
            ErrorLog error = vm.ErrorLogs.Single(e => e.cHead == "Log-Fehler");
            Assert.Equal("kaputt", error.cMessage);
            Assert.Equal("{\"Key\":7}", error.cData);
            Assert.Equal("Error", error.cLevel);

            // Clearing the plain logs leaves the error log untouched. Its own command empties it
            // afterwards, which also empties what Logger.GetErrorLogs returns.
            vm.ClearLogsCommand.Execute(null);

            Assert.Empty(vm.Logs);
            Assert.Contains(vm.ErrorLogs, e => e.cHead == "Log-Fehler");

            vm.ClearErrorLogsCommand.Execute(null);

            Assert.Empty(vm.ErrorLogs);
            Assert.Empty(Logger.GetErrorLogs());
        }
    }
}
