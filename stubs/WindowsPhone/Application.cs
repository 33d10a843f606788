// Stand-in: the Silverlight Application, as the app calls it.
using System;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal static void RaiseUnhandled(Exception ex)
        {
            var app = Current;
            if (app != null && app.UnhandledException != null)
                app.UnhandledException(app, new ApplicationUnhandledExceptionEventArgs(ex));
            else
                Console.Error.WriteLine(ex);
        }
    }
}
