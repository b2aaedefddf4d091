namespace Intuit.Spc.Foundations.Primary.Logging
{
    //
    // The logging levels, from Off (nothing is logged) to All (everything is logged).
    // There is one instance of each level, so levels are compared by reference.
    //
    public sealed class SpcfLevel
    {
        /// <summary>
        /// The constructor is private, so these eight are the only instances, and == is enough to
        /// compare levels.
        /// </summary>
        public static readonly SpcfLevel Off = new SpcfLevel("OFF");
        public static readonly SpcfLevel Fatal = new SpcfLevel("FATAL");
        public static readonly SpcfLevel Error = new SpcfLevel("ERROR");
        public static readonly SpcfLevel Warn = new SpcfLevel("WARN");
        public static readonly SpcfLevel Info = new SpcfLevel("INFO");
        public static readonly SpcfLevel Debug = new SpcfLevel("DEBUG");
        public static readonly SpcfLevel Trace = new SpcfLevel("TRACE");
        public static readonly SpcfLevel All = new SpcfLevel("ALL");

        private string mName;

        private SpcfLevel(string name)
        {
            mName = name;
        }

        public override string ToString()
        {
            // Gives the upper-case name, e.g. "WARN" for Warn.
            return mName;
        }
    }
}
