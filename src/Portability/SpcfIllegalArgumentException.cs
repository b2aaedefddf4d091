/*
 * An ArgumentException with no message of its own, thrown by SpcfSystem.GetCommonDirectory for a
 * directory kind it does not handle.
 */
#region Using Directives
using System;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Portability
{
    public class SpcfIllegalArgumentException : ArgumentException
    {
        public SpcfIllegalArgumentException()
        {
        }
    }
}
