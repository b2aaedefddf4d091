#region Using Directives
using System;
using System.IO;
#endregion  // Using Directives

namespace Intuit.Spc.Foundations.Portability
{
    public enum SpcfCommonDirectoryEnum
    {
        Temporary
    }

    //
    // The facts about the running system that the libraries need, in one place.
    //
    public static class SpcfSystem
    {
        public static string CurrentProcessID
        {
            get { return Environment.ProcessId.ToString(); }
        }

        public static string FileSeparator
        {
            get { return Path.DirectorySeparatorChar.ToString(); }
        }

        public static string NewLine
        {
            get { return Environment.NewLine; }
        }

        // Gives the directory without a trailing separator.
        public static string GetCommonDirectory(SpcfCommonDirectoryEnum directory)
        {
            if (directory == SpcfCommonDirectoryEnum.Temporary)
            {
                // GetTempPath ends in a separator. Trimming it lets callers add FileSeparator
                // themselves, e.g. "/tmp/" gives "/tmp".
                return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            }

            // Only Temporary is handled. Any other value, such as one cast from an int, throws.
            throw new SpcfIllegalArgumentException();
        }
    }
}
