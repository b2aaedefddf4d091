using System;
using System.IO;
using System.Text;
using System.Threading;

using log4net.Appender;
using log4net.Core;

using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Intuit.Spc.Foundations.Primary.Logging;


namespace Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender
{
    // *****EXCEPTION MANAGEMENT POLICY*****
    // This rolling file appender subclasses the log4net rolling file appender.
    // Its locking model opens the log file when a lock is acquired. While the log
    // file cannot be opened, the events are kept in a memory buffer, which is
    // dumped to a backup file when it grows too large or too old.
    public class SpcfBufferedRollingFileAppender : RollingFileAppender
    {
        ////////////////////////////////////////
        // static data
        ////////////////////////////////////////

        protected const int DefaultBufferSize = 16384;
        /// <summary>
        /// In seconds: 600 is ten minutes. DefaultBufferSize is in bytes.
        /// </summary>
        protected const int DefaultBufferTime = 600;

        ////////////////////////////////////////
        // member data
        ////////////////////////////////////////

        protected int mBufferSize = DefaultBufferSize; // These are initialized to default values.
        /// <summary>
        /// BufferSize is in bytes and BufferTime in seconds. DumpToBackupFileIfThresholdReached
        /// compares both.
        /// </summary>
        protected int mBufferTime = DefaultBufferTime;

        ////////////////////////////////////////
        // constructors
        ////////////////////////////////////////

        public SpcfBufferedRollingFileAppender()
        {
            // Set in the constructor so that base.ActivateOptions, which opens the file, already
            // uses the buffering lock.
            LockingModel = new SpcfBufferingLock();
        }

        ////////////////////////////////////////
        // interface properties
        ////////////////////////////////////////

        public virtual int BufferSize
        {
            get { return mBufferSize; }
            set
            {
                mBufferSize = value;
                // Negative values become 0. A BufferSize of 0 makes any buffered byte trigger a
                // dump at the next check.
                if (mBufferSize < 0)
                {
                    mBufferSize = 0;
                }
            }
        }

        public virtual int BufferTime
        {
            get { return mBufferTime; }
            set
            {
                mBufferTime = value;
                if (mBufferTime < 0)
                {
                    mBufferTime = 0;
                }
            }
        }

        ////////////////////////////////////////
        // interface methods
        ////////////////////////////////////////

        public override void ActivateOptions()
        {
            base.ActivateOptions();

            // Buffering works only with SpcfBufferingLock, so any other model the configuration
            // set is replaced.
            if ((LockingModel == null)
                || (LockingModel is SpcfBufferingLock == false))
            {
                LockingModel = new SpcfBufferingLock();
            }
        }

        ////////////////////////////////////////
        // SpcfBufferingLock class
        ////////////////////////////////////////

        // *****EXCEPTION MANAGEMENT POLICY*****
        // Calls into code that could throw exceptions are guarded below, and
        // failures are reported through the internal logging.
        public class SpcfBufferingLock : FileAppender.LockingModelBase
        {
            // member data

            private string mFileName;
            /// <summary>
            /// When false, only the first open truncates the file. AcquireLock then sets it to
            /// true.
            /// </summary>
            private bool mAppend;
            private Stream mStream;
            private Timer mTimer;

            private MemoryStream mBufferStream = new MemoryStream();
            private MemoryStream mBackupHistory = new MemoryStream();

            /// <summary>
            /// MaxValue means nothing is queued. Otherwise it holds when the first event was
            /// buffered after the last flush or dump.
            /// </summary>
            private DateTime mFirstQueuedMessageTimestamp = DateTime.MaxValue;

            // The file is not opened here; it is opened each time the lock is acquired.
            // The timer flushes buffered events periodically while the file cannot be opened.
            public override void OpenFile(string filename, bool append, Encoding encoding)
            {
                mFileName = filename;
                mAppend = append;

                // A Timer built from just a callback starts disarmed. StartTimer arms it when the
                // first event is buffered.
                mTimer = new Timer(AttemptFlush);
            }

            public override void CloseFile()
            {
                // The log file is not held open between locks, so only the memory buffer remains;
                // it goes to a backup file.
                DumpToBackupFile();
            }

            // Nothing to prepare: the file is opened each time the lock is acquired.
            public override void ActivateOptions()
            {
            }

            // Nothing to release: CloseFile already dumps the buffer.
            public override void OnClose()
            {
            }

            // *****EXCEPTION MANAGEMENT POLICY*****
            // Creating the directory and opening the file may throw,
            // e.g. because of read-only access or insufficient permissions. These
            // exceptions are caught and the events are buffered instead.
            //
            public override Stream AcquireLock()
            {
                // mStream is null between locks, so the file is reopened on every acquire. Once
                // the file becomes writable again, buffered events reach it.
                if (mStream == null)
                {
                    try
                    {
                        using (CurrentAppender.SecurityContext.Impersonate(this))
                        {
                            string directory = Path.GetDirectoryName(mFileName);
                            // Creates missing folders, such as those in the default temporary
                            // path.
                            if (Directory.Exists(directory) == false)
                            {
                                Directory.CreateDirectory(directory);
                            }

                            FileMode fileMode = mAppend
                                                          ? FileMode.Append
                                                          : FileMode.Create;

								mStream = new FileStream(mFileName, fileMode, FileAccess.Write,
												FileShare.Read);
                        }
                    }
                    catch (Exception exception)
                    {
                        SpcfLogManager.InternalLogError("Unable to acquire lock on file " + mFileName + ".", exception);
                    }

                    // Set even when opening failed, so later opens use FileMode.Append and never
                    // truncate events already written.
                    mAppend = true;
                }

                if (mStream == null)
                {
                    // if we do not already have the timestamp of the first queued up message
                    if (mFirstQueuedMessageTimestamp == DateTime.MaxValue)
                    {
                        // Marks the start of buffering. The timer then retries every BufferTime
                        // seconds even if no further events arrive.
                        mFirstQueuedMessageTimestamp = DateTime.Now;

                        StartTimer();
                    }

                    // Runs before this event is written, so the size check covers only events
                    // already buffered.
                    DumpToBackupFileIfThresholdReached();

                    // The caller writes the event into memory instead of the file.
                    return (mBufferStream);
                }

                //
                // First write any contents in the backup file to the log file. This should be an
                // exceptional circumstance.
                //
                if (mBackupHistory.Length > 0)
                {
                    // History notes go first, then the buffered events, which are newer than the
                    // dumps the notes describe.
                    mBackupHistory.WriteTo(mStream);
                    mBackupHistory.SetLength(0);
                }

                if (mBufferStream.Length > 0)
                {
                    mBufferStream.WriteTo(mStream);
                    mBufferStream.SetLength(0);
                }
                
                // Nothing is queued any more, so the timer is no longer needed.
                mFirstQueuedMessageTimestamp = DateTime.MaxValue;
                StopTimer();

                return (mStream);
            }

            public override void ReleaseLock()
            {
                using (CurrentAppender.SecurityContext.Impersonate(this))
                {
                    // Runs after the event was written, so the check includes it. Done under
                    // impersonation, since a dump opens a backup file.
                    DumpToBackupFileIfThresholdReached();
                    
                    if (mStream != null)
                    {
                        mStream.Close();
                    }
                    // Closed after every write, so the file is never held between events.
                    mStream = null;
                }
            }

            protected virtual void DumpToBackupFileIfThresholdReached()
            {
                if (mBufferStream.Length == 0)
                {
                    return;
                }

                SpcfBufferedRollingFileAppender appender = CurrentAppender as SpcfBufferedRollingFileAppender;
                if (appender == null)
                {
                    return;
                }

                // With the defaults, a dump happens when the buffer exceeds 16384 bytes or its
                // first event is over 600 seconds old.
                if ((mBufferStream.Length > appender.BufferSize)
                    || (mFirstQueuedMessageTimestamp.CompareTo(DateTime.Now.AddSeconds(-appender.BufferTime)) < 0))
                {
                    DumpToBackupFile();
                }
            }

            protected virtual void DumpToBackupFile()
            {
                if (mBufferStream.Length == 0)
                {
                    return;
                }


                SpcfBufferedRollingFileAppender appender = CurrentAppender as SpcfBufferedRollingFileAppender;
                if (appender == null)
                {
                    return;
                }

                string fileName = mFileName;
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Log";
                }
                // Each dump gets its own file, named with a timestamp to a ten-thousandth of a
                // second, e.g. "a.log" becomes "a.log.backup.<18 digits>.log".
                fileName = fileName + ".backup." + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".log";
                
                // *****EXCEPTION MANAGEMENT POLICY*****
                // This code is guarded by an exception
                StreamWriter writer = null;
                try
                {
                    // The writer is never disposed: disposing it would close mBackupHistory, which
                    // is reused.
                    writer = new StreamWriter(mBackupHistory);
                    writer.WriteLine("Could not write to rolling log file " + mFileName
                                     + ". Attempting to save events to backup file " + fileName + ".");
                }
                catch (Exception exception)
                {
                    SpcfLogManager.InternalLogError("Unable to record backup history.", exception);
                }

                // *****EXCEPTION MANAGEMENT POLICY*****
                // Opening the backup file and writing the buffered events to it may throw,
                // e.g. because of read-only access to the directory. These exceptions are
                // caught and recorded in the backup history.
                //
                try
                {
                    using (CurrentAppender.SecurityContext.Impersonate(this))
                    {
                        using (FileStream backupFile = new FileStream(fileName, FileMode.Append, FileAccess.Write,
                                                               FileShare.Read))
                        {
                            // mBufferStream is written whole, including any partial event at its
                            // end.
                            mBufferStream.WriteTo(backupFile);
                        }
                        if (writer != null)
                        {
                            writer.WriteLine("Successfully saved events to " + fileName + ".");
                        }
                    }
                }
                catch (Exception exception)
                {
                    SpcfLogManager.InternalLogError("Unable to acquire lock on backup file " + fileName + ".", exception);
                    if (writer != null)
                    {
                        writer.WriteLine("Failed to save events to backup file " + fileName + ".");
                    }
                }

                if (writer != null)
                {
                    // Without Flush, the notes would stay in the writer's own buffer instead of
                    // reaching mBackupHistory.
                    writer.Flush();
                }

                // The buffer is cleared whether or not the backup file was written. After a
                // failure, only the note in the history remains.
                mBufferStream.SetLength(0);
                mFirstQueuedMessageTimestamp = DateTime.MaxValue;

                // Caps the history. Over 16384 bytes, the first 8192 are dropped: 17000 bytes keep
                // the last 8808.
                if (mBackupHistory.Length > DefaultBufferSize)
                {
                    // Cut the buffer stream in half before moving on...
                    byte[] buffer = mBackupHistory.ToArray();
                    mBackupHistory.SetLength(0);
                    mBackupHistory.Write(buffer, DefaultBufferSize / 2, buffer.Length - (DefaultBufferSize / 2));
                }
            }

            protected void StartTimer()
            {
                SpcfBufferedRollingFileAppender appender = CurrentAppender as SpcfBufferedRollingFileAppender;
                // Seconds to milliseconds, used both for the first firing and for the period, e.g.
                // 600 gives 600000 ms.
                mTimer.Change(appender.BufferTime*1000, appender.BufferTime*1000);
            }

            protected void StopTimer()
            {
                // -1 is Timeout.Infinite for both values, which disarms the timer.
                mTimer.Change(-1, -1);
            }

            // The timer runs on a pool thread: it takes the appender's lock, as logging does.
            protected void AttemptFlush(object stateInfo)
            {
                lock (((SpcfBufferedRollingFileAppender)CurrentAppender).LockObj)
                {
                    // Either moves the buffer into the file, if it now opens, or dumps it once a
                    // threshold is reached.
                    AcquireLock();
                    ReleaseLock();
                }
            }
        }
    }
}
