#region Using Directives
using System;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Primary.Logging
{
    //
    // A named logger. SpcfLogManager.GetLogger gives the platform's implementation.
    //
    public abstract class SpcfLogger
    {
        /// <summary>
        /// obj is the message. e may be null when there is no exception.
        /// </summary>
        public abstract void Log(SpcfLevel level, Object obj, Exception e);

        /// <summary>
        /// Lets callers skip building a costly message when the level is not enabled.
        /// </summary>
        public bool IsEnabled(SpcfLevel level)
        {
            return IsEnabledFor(level);
        }

        protected abstract bool IsEnabledFor(SpcfLevel level);

        // Gives back the previous level.
        public abstract SpcfLevel SetLevel(SpcfLevel newLevel);

        public abstract SpcfLevel Level { get; }

        // Logs the method's name with its parameters' names and values, at Debug.
        public abstract void LogMethod(String methodName, String[] parameterNames, Object[] parameterValues);
    }
}
