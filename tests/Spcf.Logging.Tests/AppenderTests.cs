/*
 * Tests the buffered rolling file appender by configuring one logger through log4net XML and then
 * making its file impossible to open, by putting a directory at the file's path. The tests check
 * four behaviours: events wait in memory until the file opens again, they spill into a backup file
 * under a small BufferSize, a timer flushes them, and an event still reaches a file when the timer
 * fires mid-write. A last test checks that a tiny MaximumFileSize rolls the file. Every test uses
 * the logger name and file set up in the constructor.
 */
#region Using Directives
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Intuit.Spc.Foundations.Primary.Config.Util;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Xunit;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Tests
{
    public class AppenderTests : LoggingTestBase
    {
        private readonly string mFile;
        private readonly SpcfLogger mLogger;

        public AppenderTests()
        {
            mFile = Path.Combine(mFolder, "buffered.log");
            mLogger = SpcfLogManager.GetLogger("Tests.Buffered");
        }

        /// <summary>
        /// Builds a new configuration holding only the XML under the platform-specific key and
        /// applies it; an empty appenderParams leaves the appender's own defaults.
        /// </summary>
        private void Configure(string appenderParams)
        {
            SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
            config.SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr, LoggerXml("Tests.Buffered", mFile, appenderParams));
            SpcfLogManagerImpl.SetConfiguration(config);
        }

        // A directory in the file's place keeps the file from being opened.
        private void BlockFile()
        {
            // Deleting first removes a file that an earlier write may have created; File.Delete
            // does nothing when the file is absent.
            File.Delete(mFile);
            Directory.CreateDirectory(mFile);
        }

        private void UnblockFile()
        {
            Directory.Delete(mFile);
        }

        [Fact]
        public void EventsAreKeptInMemoryWhileTheFileCannotBeOpened()
        {
            Configure("");
            BlockFile();
            mLogger.Log(SpcfLevel.Info, "kept 1", null);
            mLogger.Log(SpcfLevel.Info, "kept 2", null);
            // Only the blocking directory is in the folder, so the events neither reached the log
            // file nor spilled into a backup.
            Assert.Single(Directory.GetFileSystemEntries(mFolder));

            UnblockFile();
            mLogger.Log(SpcfLevel.Info, "new", null);

            // The kept events are written first and in order, ahead of the new one, once the file
            // can be opened.
            Assert.Equal(new string[] { "kept 1", "kept 2", "new" }, ReadLines(mFile));
        }

        [Fact]
        public void EventsPastBufferSizeGoToABackupFileThatTheLogFileRecords()
        {
            // Under this BufferSize the test expects the single event that follows to go straight
            // to a backup file.
            Configure("<param name=\"BufferSize\" value=\"10\"/>");
            BlockFile();
            mLogger.Log(SpcfLevel.Info, "saved to the backup file", null);

            string backup = Assert.Single(Directory.GetFiles(mFolder, "buffered.log.backup.*.log"));
            Assert.Equal(new string[] { "saved to the backup file" }, ReadLines(backup));

            UnblockFile();
            mLogger.Log(SpcfLevel.Info, "new", null);

            // Once the file opens, the appender first records the failed write and the backup's
            // path, then confirms the save, and only then writes the new event.
            Assert.Equal(new string[] { "Could not write to rolling log file " + mFile
                                            + ". Attempting to save events to backup file " + backup + ".",
                                        "Successfully saved events to " + backup + ".",
                                        "new" }, ReadLines(mFile));
        }

        [Fact]
        public void TheTimerWritesTheKeptEventsOnceTheFileCanBeOpened()
        {
            // Nothing is logged after the file is unblocked, so only the timer set by BufferTime
            // can write the kept event.
            Configure("<param name=\"BufferTime\" value=\"1\"/>");
            BlockFile();
            mLogger.Log(SpcfLevel.Info, "kept", null);
            UnblockFile();

            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 50 ms so the test ends as soon as the file has content, and gives up
            // after 30 seconds so a timer that never fires fails the assert instead of hanging.
            while (ReadLines(mFile).Length == 0 && waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
            }

            Assert.Equal(new string[] { "kept" }, ReadLines(mFile));
        }

        // A message that holds its event in the appender until the test lets it go.
        private class SlowMessage
        {
            /// <summary>
            /// Rendering tells the test that the appender has started turning the message into
            /// text; Finish holds that rendering until the test releases it.
            /// </summary>
            public readonly ManualResetEventSlim Rendering = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Finish = new ManualResetEventSlim();

            public override string ToString()
            {
                // ToString runs when the message is rendered, so blocking here keeps the event in
                // the middle of being written.
                Rendering.Set();
                Finish.Wait();
                return "slow";
            }
        }

        [Fact]
        public void TheTimerWaitsForAnEventBeingWritten()
        {
            Configure("<param name=\"BufferTime\" value=\"1\"/>");
            BlockFile();
            mLogger.Log(SpcfLevel.Info, "kept", null);

            SlowMessage slow = new SlowMessage();
            Thread writer = new Thread(() => mLogger.Log(SpcfLevel.Info, slow, null));
            writer.Start();
            slow.Rendering.Wait();
            UnblockFile();
            Thread.Sleep(2000);     // the timer fires while the event is being written
            slow.Finish.Set();
            writer.Join();

            // Any file in the folder may hold the event; the test only requires that it was not
            // lost.
            Assert.Contains(Directory.GetFiles(mFolder), file => File.ReadAllText(file).Contains("slow"));
        }

        [Fact]
        public void ASmallMaximumFileSizeRollsTheFile()
        {
            // MaxSizeRollBackups of 1 keeps one rolled file, which gets the .1 suffix.
            Configure("<param name=\"MaximumFileSize\" value=\"20\"/><param name=\"MaxSizeRollBackups\" value=\"1\"/>");

            // This message is 26 characters plus a line break, over the 20-byte limit, so the next
            // event rolls it into the .1 file.
            mLogger.Log(SpcfLevel.Info, "first event, past 20 bytes", null);
            mLogger.Log(SpcfLevel.Info, "second", null);

            Assert.Equal(new string[] { "first event, past 20 bytes" }, ReadLines(mFile + ".1"));
            Assert.Equal(new string[] { "second" }, ReadLines(mFile));
        }
    }
}
