using System;
using System.IO;
using QualeBex.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QualeBex.Core.Tests
{
    /// <summary>
    /// Points the user profile at a temporary folder before the program's own start-up runs, so
    /// tests never touch a real profile. The program is started once per test run, as App does.
    /// </summary>
    public static class TestProfile
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "qualebex-tests-" + Guid.NewGuid().ToString("N"));

        private static ApplicationViewModel _app;

        public static ApplicationViewModel Start()
        {
            if (_app == null)
            {
                Directory.CreateDirectory(Root);
                Environment.SetEnvironmentVariable("APPDATA", Root);
                Environment.SetEnvironmentVariable("HOME", Root);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
                IoC.Setup();
                _app = IoC.Get<ApplicationViewModel>();
            }
            return _app;
        }
    }
}
