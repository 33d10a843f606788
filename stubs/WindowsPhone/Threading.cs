// Stand-in: the phone runtime's UI thread and dependency properties, as the code calls them.
// One dispatcher runs queued work on a UI thread of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        private void Run()
        {
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    // Work that throws is reported as the application's unhandled exception.
                    Application.RaiseUnhandled(ex);
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        /// <summary>
        /// Returns nothing here, while the phone's BeginInvoke returns a DispatcherOperation for
        /// the queued work.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            _queue.Add(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Not of the phone's API: runs work on the UI thread and waits for it, for the launcher
        /// and tests. An exception of the work is thrown to the caller.
        /// </summary>
        public T Invoke<T>(Func<T> work)
        {
            if (CheckAccess())
                return work();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try { result = work(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action work)
        {
            Invoke<object>(() => { work(); return null; });
        }
    }
}

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty() { }

        internal object DefaultValue { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            object defaultValue = typeMetadata != null ? typeMetadata.DefaultValue
                : (propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
            return new DependencyProperty { DefaultValue = defaultValue };
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            lock (_values)
            {
                object value;
                return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
            }
        }

        /// <summary>
        /// Any thread may read or set values here, under a lock; on the phone, using a dependency
        /// object off its UI thread throws UnauthorizedAccessException.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            lock (_values)
                _values[dp] = value;
        }
    }
}
