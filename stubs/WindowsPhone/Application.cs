// Stand-in: the Silverlight Application, as the app calls it, with its resources and the XAML
// loading of components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; set; }
    }

    /// <summary>
    /// Keyed resources; a missing key gives null.
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public object this[object key]
        {
            get { object value; return _items.TryGetValue(key, out value) ? value : null; }
            set { _items[key] = value; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// The real event args also carry Handled, and an exception left unhandled ends the app.
        /// Here the handler is only called and the app goes on, and with no handler the exception
        /// is just written to standard error.
        /// </summary>
        internal static void RaiseUnhandled(Exception ex)
        {
            var app = Current;
            if (app != null && app.UnhandledException != null)
                app.UnhandledException(app, new ApplicationUnhandledExceptionEventArgs(ex));
            else
                Console.Error.WriteLine(ex);
        }

        /// <summary>
        /// Loads "/Assembly;component/Path.xaml" into the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            Markup.XamlLoader.Load(component, ReadResource(assembly, parts[1]));
        }

        internal static string ReadResource(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new IOException("No resource " + name + " in " + assembly.GetName().Name);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
