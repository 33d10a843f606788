using System;

namespace uView
{
    /// <summary>
    /// Exception used to exit the application.
    /// </summary>
    public class ExitException : Exception
    {
        /// <summary>
        /// The unhandled-exception handler returns early for this type, so no error dialog is
        /// shown.
        /// </summary>
        public ExitException()
        {
        }
    }

    /// <summary>
    /// General application exception.
    /// </summary>
    public class ApplicationException : Exception
    {
        public ApplicationException()
        {
        }
    }
}
