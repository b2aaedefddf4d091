/*
 * Wraps a log4net ILogger so callers log through SpcfLevel values, translating levels in both
 * directions and catching every failure so it is reported through
 * SpcfLogManagerImpl.InternalLogError instead of thrown to the caller. Log either hands the object
 * and exception straight to log4net or, when SpcfLogManager.SwallowNewLine is set, renders both
 * through the repository's renderer map into one line. LogMethod builds a Debug message from a
 * method name and name/value pairs, and its MethodBase overload fills the names by reflection.
 * Level and SetLevel work only when the wrapped logger is a log4net hierarchy Logger.
 */
#region Using Directives
using System;
using log4net.Core;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Primary.Logging;
using System.Reflection;

using Level=log4net.Core.Level;

#endregion  // Using Directives

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    public class SpcfLoggerImpl : SpcfLogger
    {
        /// <summary>
        /// The wrapped log4net logger, set once in the constructor; the private constructor passes
        /// null here.
        /// </summary>
        private ILogger mSpecificLogger;

        private SpcfLoggerImpl() : this(null)
        {
        }

        /// <summary>
        /// Reached from SpcfLogManagerImpl.DoGetLogger, which passes a logger from the manager's
        /// own repository or its root.
        /// </summary>
        protected internal SpcfLoggerImpl(ILogger logger)
        {
            mSpecificLogger = logger;
        }

        public override void Log(SpcfLevel level, Object obj, Exception e)
        {
            try
            {
                // A null level is reported internally and nothing is logged.
                if (level == null)
                {
                    SpcfLogManagerImpl.InternalLogError(
                        "Null level parameter not allowed in SpcfLogger.Log.", null);
                    return;
                }

                // SwallowNewLine is read on every call, so changing it affects loggers that
                // already exist.
                if (SpcfLogManager.SwallowNewLine)
                {
                    LogAfterSwallowingNewLine(level, obj, e);
                }
                else
                {
                    // Passing this type as the stack boundary lets log4net find the caller's
                    // location above this wrapper.
                    mSpecificLogger.Log(this.GetType(), ConvertLevel(level), obj, e);
                }
            }
            catch (Exception ee)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown logging: ", ee);
            }
        }

        private void LogAfterSwallowingNewLine(SpcfLevel level, Object obj, Exception e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (obj != null)
            {
                // Rendering through the repository's RendererMap gives the same text log4net would
                // have written for the object.
                sb.Append(mSpecificLogger.Repository.RendererMap.FindAndRender(obj));
            }

            if (e != null)
            {
                sb.Append(" " + mSpecificLogger.Repository.RendererMap.FindAndRender(e));
            }

            // The platform newline is replaced first, then any bare "\n" left; with NewLine
            // "\r\n", "a\r\nb\nc" becomes "a b c". Trim drops spaces produced at either end.
            String singleLineMessage = sb.ToString().Replace(SpcfSystem.NewLine, " ").Trim();
            singleLineMessage = singleLineMessage.Replace("\n", " ").Trim();

            // The exception is passed as null because its rendered text is already part of the
            // message.
            mSpecificLogger.Log(this.GetType(), ConvertLevel(level), singleLineMessage, null);

        }

        protected override bool IsEnabledFor(SpcfLevel level)
        {
            try
            {
                if (level == null)
                {
                    SpcfLogManagerImpl.InternalLogError(
                        "Null level parameter not allowed in SpcfLogger.IsEnabledFor.", null);
                    return (false);
                }

                // A null return from ConvertLevel cannot occur here because null was rejected
                // above.
                return mSpecificLogger.IsEnabledFor(ConvertLevel(level));
            }
            catch (Exception e)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown determining if enabled for level: " + level +
                                                   ", exception: ", e);
                return false;
            }
        }

        /// <summary>
        /// This method is available for situations where one wants to access platform
        /// specific functionality.
        /// </summary>
        /// <returns> The logger. </returns>
        public ILogger ToSpecific()
        {
            return mSpecificLogger;
        }

        /// <summary>
        /// Compares against each predefined SpcfLevel with ==; null maps to null and any other
        /// value throws SpcfIllegalArgumentException, which the callers above catch.
        /// </summary>
        internal static Level ConvertLevel(SpcfLevel level)
        {
            if (level == null)
            {
                return null;
            }
            else if (level == SpcfLevel.Off)
            {
                return log4net.Core.Level.Off;
            }
            else if (level == SpcfLevel.Debug)
            {
                return log4net.Core.Level.Debug;
            }
            else if (level == SpcfLevel.Error)
            {
                return log4net.Core.Level.Error;
            }
            else if (level == SpcfLevel.Fatal)
            {
                return log4net.Core.Level.Fatal;
            }
            else if (level == SpcfLevel.Info)
            {
                return log4net.Core.Level.Info;
            }
            else if (level == SpcfLevel.Trace)
            {
                return log4net.Core.Level.Trace;
            }
            else if (level == SpcfLevel.Warn)
            {
                return log4net.Core.Level.Warn;
            }
            else if (level == SpcfLevel.All)
            {
                return log4net.Core.Level.All;
            }
            else
            {
                throw new SpcfIllegalArgumentException();
            }
        }

        /// <summary>
        /// Checks log4net levels from lowest to highest value and returns the first whose value is
        /// at least the given one, so a custom level lying between Info and Warn maps to Warn; a
        /// value above Off throws.
        /// </summary>
        internal static SpcfLevel ConvertLevel(Level level)
        {
            if (level == null)
            {
                return null;
            }
            else if (log4net.Core.Level.All.Value >= level.Value)
            {
                return SpcfLevel.All;
            }
            else if (log4net.Core.Level.Trace.Value >= level.Value)
            {
                return SpcfLevel.Trace;
            }
            else if (log4net.Core.Level.Debug.Value >= level.Value)
            {
                return SpcfLevel.Debug;
            }
            else if (log4net.Core.Level.Info.Value >= level.Value)
            {
                return SpcfLevel.Info;
            }
            else if (log4net.Core.Level.Warn.Value >= level.Value)
            {
                return SpcfLevel.Warn;
            }
            else if (log4net.Core.Level.Error.Value >= level.Value)
            {
                return SpcfLevel.Error;
            }
            else if (log4net.Core.Level.Fatal.Value >= level.Value)
            {
                return SpcfLevel.Fatal;
            }
            else if (log4net.Core.Level.Off.Value >= level.Value)
            {
                return SpcfLevel.Off;
            }
            else
            {
                throw new SpcfIllegalArgumentException();
            }
        }
        /// <summary>
        /// Returns the previous level so a caller can restore it; on failure, such as a wrapped
        /// logger that is not a hierarchy Logger, it returns null and leaves the level unchanged. A
        /// null newLevel sets a null log4net level, so the logger inherits from its ancestors.
        /// </summary>
        public override SpcfLevel SetLevel(SpcfLevel newLevel)
        {
            try
            {
                // Read before the change, because afterwards only the new level is visible.
                SpcfLevel currentLevel = Level;

                ((log4net.Repository.Hierarchy.Logger) mSpecificLogger).Level = ConvertLevel(newLevel);

                return currentLevel;
            }
            catch (Exception e)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown setting the level to the logger: ", e);
                return null;
            }
        }

        public override SpcfLevel Level
        {
            get
            {
                try
                {
                    // This is the logger's own level, not its effective one, so a logger that
                    // inherits its level yields null.
                    log4net.Core.Level level = ((log4net.Repository.Hierarchy.Logger) mSpecificLogger).Level;

                    return ConvertLevel(level);
                }
                catch (Exception e)
                {
                    SpcfLogManagerImpl.InternalLogError("Exception thrown getting the level to the logger: ", e);
                    return null;
                }
            }
        }

        public override void LogMethod(String methodName, String[] parameterNames, Object[] parameterValues)
        {
            try
            {
                SpcfStringBuilder msg = SpcfFactory.Instance.CreateStringBuilder();
                if (methodName == null)
                {
                    msg.Append("<null>");
                }
                else
                {
                    msg.Append(methodName);
                }

                // Pairs are appended only when both arrays exist and have the same length;
                // otherwise just the method name is logged.
                if (parameterNames != null && parameterValues != null && parameterNames.Length == parameterValues.Length)
                {
                    for (short i = 0; i < parameterValues.Length; i++)
                    {
                        msg.Append(" ");
                        if (parameterNames[i] == null)
                        {
                            msg.Append("<null>");
                        }
                        else
                        {
                            msg.Append(parameterNames[i]);
                        }

                        msg.Append(": '");

                        Object paramValue = parameterValues[i];
                        String valueString;

                        if (paramValue == null)
                        {
                            valueString = "<null>";
                        }
                        else if (paramValue.GetType().IsArray)
                        {
                            // For an array, ToString gives its type name, so a three-element int[]
                            // becomes "System.Int32[3]" instead of listing elements.
                            String typeStr = paramValue.ToString();
                            int length = ((Array) paramValue).Length;

                            valueString = typeStr.Replace("[]", "[" + length + "]");
                        }
                        else
                        {
                            valueString = paramValue.ToString();
                        }

                        msg.Append(valueString);
                        msg.Append("'");
                    }
                }

                // Going through Log means the null-level check, newline swallowing and exception
                // catching all apply to this message.
                Log(SpcfLevel.Debug, msg.ToString(), null);
            }
            catch (Exception e)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown logging method info: ", e);
            }
        }

        public void LogMethod(MethodBase methodBase, Object[] parameterValues)
        {
            string methodName = null;
            string[] parameterNames = null;

            // A null methodBase leaves both name and parameter names null, which the other
            // overload logs as "<null>" with no parameters.
            if (methodBase != null)
            {
                methodName = methodBase.Name;
                System.Reflection.ParameterInfo[] parameters = methodBase.GetParameters();
                // Sized to the declared parameter count, so values must match it one for one or
                // they are left out of the message.
                parameterNames = new string[parameters.Length];

                int i = 0;
                foreach (ParameterInfo pi in parameters)
                {
                    parameterNames[i++] = pi.Name;
                }
            }

            LogMethod(methodName, parameterNames, parameterValues);
        }
    }
}
