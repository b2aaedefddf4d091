#region Using Directives
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;
using Xunit;
#endregion  // Using Directives

// The library's state is static: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intuit.Spc.Foundations.Tests
{
    //
    // Each test starts from the default configuration, with a fresh folder for its files.
    //
    public abstract class LoggingTestBase : IDisposable
    {
        protected readonly string mFolder =
            Path.Combine(Path.GetTempPath(), "SpcfLoggingTests", Guid.NewGuid().ToString("N"));

        protected LoggingTestBase()
        {
            SpcfLogManager.ResetConfiguration();
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            SpcfLogManager.ResetConfiguration();
            Directory.Delete(mFolder, true);
        }

        protected static string[] ReadLines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
