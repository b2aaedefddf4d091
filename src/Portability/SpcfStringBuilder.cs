/*
 * Wraps a StringBuilder behind an internal constructor, so instances come from SpcfFactory. Append
 * returns the same builder so calls can be chained, and ToString gives the text built so far.
 */
#region Using Directives
using System.Text;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Portability
{
    public class SpcfStringBuilder
    {
        private StringBuilder mBuilder;

        internal SpcfStringBuilder(string initialValue)
        {
            mBuilder = new StringBuilder(initialValue);
        }

        public SpcfStringBuilder Append(string value)
        {
            mBuilder.Append(value);
            return this;
        }

        public override string ToString()
        {
            return mBuilder.ToString();
        }
    }
}
