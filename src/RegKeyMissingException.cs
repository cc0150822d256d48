using System;

namespace Presto
{
    /// <summary>
    /// The install's registry key (Software\TeldaLia\Presto, AppDir) is missing.
    /// </summary>
    public class RegKeyMissingException : Exception
    {
        public RegKeyMissingException() : base() {}
    }
}
