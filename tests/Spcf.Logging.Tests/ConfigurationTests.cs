/*
 * Tests the ways a logger is configured: ConfigureLogger for one named logger and file,
 * SetConfiguration with log4net XML taken from a single configuration or from a
 * SpcfConfigurationManager, the SwallowNewLine key, ResetConfiguration and the internal-logging
 * switches. Most tests write through a logger and then read the file back to check which lines
 * reached it.
 */
#region Using Directives
using System;
using System.IO;
using System.Threading;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Primary.Config.Util;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Xunit;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Tests
{
    public class ConfigurationTests : LoggingTestBase
    {
        [Fact]
        public void ConfigureLoggerWritesTheNamedLoggerToItsOwnFileAtItsLevel()
        {
            // The &, < and " characters in the logger name and the folder name must still give a
            // working logger, file and line header.
            string name = "Tests.Own&<\"";
            string file = Path.Combine(mFolder, "a&b<c\"d", "own.log");

            Assert.True(SpcfLogManager.ConfigureLogger(name, file, SpcfLevel.Info, false));
            // A second call for the same name returns false and keeps the Info level, as the
            // hidden Debug event below shows.
            Assert.False(SpcfLogManager.ConfigureLogger(name, file, SpcfLevel.Debug, false));
            SpcfLogManager.GetLogger("Tests.Known");
            // A logger that has only been fetched with GetLogger already counts as known, so it
            // cannot be configured afterwards.
            Assert.False(SpcfLogManager.ConfigureLogger("Tests.Known", file, SpcfLevel.Debug, false));

            SpcfLogger logger = SpcfLogManager.GetLogger(name);
            logger.Log(SpcfLevel.Debug, "hidden", null);
            // The process id is written by every thread, not only the one that first used the library.
            Thread other = new Thread(() => logger.Log(SpcfLevel.Info, "shown", null));
            other.Start();
            other.Join();

            // The line holds the level padded to five characters, the logger name, the thread and
            // the process, then the message.
            string line = Assert.Single(ReadLines(file));
            Assert.Contains(" INFO  [" + name + "] [Thread: ", line);
            Assert.EndsWith("] [Process: " + Environment.ProcessId + "] shown", line);
        }

        [Fact]
        public void SetConfigurationAppliesTheXmlAndRegistersItsLoggers()
        {
            string file = Path.Combine(mFolder, "xml.log");
            SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
            config.SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr, LoggerXml("Tests.Xml", file, ""));
            SpcfLogManagerImpl.SetConfiguration(config);

            string managedFile = Path.Combine(mFolder, "managed.log");
            SpcfConfigurationManager manager = new SpcfConfigurationManager();
            // The test expects SetConfiguration(manager) to apply the XML stored under module id
            // SpcfLogger-2, since Tests.Managed is known afterwards.
            manager.GetConfiguration("SpcfLogger-2").SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr,
                LoggerXml("Tests.Managed", managedFile, ""));
            SpcfLogManagerImpl.SetConfiguration(manager);

            // Both loggers are known after SetConfiguration, so ConfigureLogger refuses them.
            Assert.False(SpcfLogManager.ConfigureLogger("Tests.Xml", file, SpcfLevel.All, false));
            Assert.False(SpcfLogManager.ConfigureLogger("Tests.Managed", file, SpcfLevel.All, false));

            SpcfLogManager.GetLogger("Tests.Xml").Log(SpcfLevel.Debug, "hidden", null);
            SpcfLogManager.GetLogger("Tests.Xml").Log(SpcfLevel.Info, "shown", null);
            SpcfLogManager.GetLogger("Tests.Managed").Log(SpcfLevel.Warn, "managed", null);

            Assert.Equal(new string[] { "shown" }, ReadLines(file));
            Assert.Equal(new string[] { "managed" }, ReadLines(managedFile));
        }

        [Fact]
        public void SwallowNewLinePutsTheMessageAndItsExceptionOnOneLine()
        {
            string file = Path.Combine(mFolder, "swallow.log");
            SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
            // The flag is set here through the configuration key instead of the SwallowNewLine
            // property.
            config.SetString(SpcfLogManagerImpl.SwallowNewLineStr, "true");
            config.SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr, LoggerXml("Tests.Swallow", file, ""));
            SpcfLogManagerImpl.SetConfiguration(config);

            SpcfLogManager.GetLogger("Tests.Swallow").Log(SpcfLevel.Error, "one\ntwo",
                new InvalidOperationException("three\nfour"));

            string line = Assert.Single(ReadLines(file));
            // The message, a space, then the exception's type and message, each with its line
            // break turned into a space.
            Assert.StartsWith("one two System.InvalidOperationException: three four", line);
        }

        [Fact]
        public void ResetConfigurationForgetsConfiguredLoggersAndSwallowNewLine()
        {
            string file = Path.Combine(mFolder, "reset.log");
            Assert.True(SpcfLogManager.ConfigureLogger("Tests.Reset", file, SpcfLevel.Info, false));
            SpcfLogManager.SwallowNewLine = true;

            SpcfLogManager.ResetConfiguration();

            // Reset clears the flag and forgets Tests.Reset, yet IsConfigured stays true because
            // the default configuration is back in place.
            Assert.False(SpcfLogManager.SwallowNewLine);
            Assert.True(SpcfLogManager.IsConfigured);
            Assert.True(SpcfLogManager.ConfigureLogger("Tests.Reset", file, SpcfLevel.Info, false));
        }

        [Fact]
        public void InternalLogOutWritesOnlyWhileInternalDebuggingIsOnAndInternalLogErrorAlways()
        {
            // The console writers are swapped for StringWriters to capture output, and are
            // restored in finally so later tests write to the real console.
            TextWriter stdout = Console.Out;
            TextWriter stderr = Console.Error;
            StringWriter output = new StringWriter();
            StringWriter errors = new StringWriter();
            Console.SetOut(output);
            Console.SetError(errors);
            try
            {
                SpcfLogManager.InternalLogOut("hidden");

                SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
                config.SetString(SpcfLogManagerImpl.InternalDebugConfigStr, "true");
                SpcfLogManagerImpl.SetConfiguration(config);
                SpcfLogManager.InternalLogOut("shown");

                SpcfLogManager.InternalLogError("failed", new InvalidOperationException("why"));
            }
            finally
            {
                // InternalDebugging was switched on through the configuration key and is static,
                // so it is switched off here for the tests that follow.
                SpcfLogManager.InternalDebugging = false;
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }

            Assert.DoesNotContain("hidden", output.ToString());
            Assert.Contains("shown", output.ToString());
            Assert.Contains("failed", errors.ToString());
            Assert.Contains("System.InvalidOperationException: why", errors.ToString());
        }
    }
}
