/*
 * Hands out new hash maps and string builders through one shared instance, since their
 * constructors are internal and code in other assemblies cannot call them directly. The private
 * constructor makes Instance the only SpcfFactory, and each Create call returns a fresh object.
 */
#region Using Directives
using Intuit.Spc.Foundations.Portability.Collections;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Portability
{
    //
    // Creates the platform-neutral collections and string builders that the
    // libraries use instead of the platform's own types.
    //
    public class SpcfFactory
    {
        private static readonly SpcfFactory mInstance = new SpcfFactory();

        private SpcfFactory()
        {
        }

        public static SpcfFactory Instance
        {
            get { return mInstance; }
        }

        public SpcfHashMap<K, V> CreateHashMap<K, V>()
        {
            return new SpcfHashMap<K, V>();
        }

        public SpcfStringBuilder CreateStringBuilder()
        {
            // The parameterless overload starts from an empty string.
            return new SpcfStringBuilder(string.Empty);
        }

        public SpcfStringBuilder CreateStringBuilder(string initialValue)
        {
            return new SpcfStringBuilder(initialValue);
        }
    }
}
