using System;

namespace DolotoLib
{
    /// <summary>
    /// A mistake the user can mend (a wrong path, a missing file); its message is shown as a warning.
    /// </summary>
    public class DolotoGUIException : Exception
    {
        /// <summary>
        /// The message goes through String.Format, so literal braces in format must be doubled.
        /// </summary>
        public DolotoGUIException(string format, params object[] args)
            : base(String.Format(format, args))
        {
        }
    }
}
