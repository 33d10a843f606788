using System;
using System.IO.IsolatedStorage;
using System.Linq;

namespace uView
{
    /// <summary>
    /// Favorite (bookmark) representation.
    /// </summary>
    public class Favorite
    {
        // Host associated with favorite
        private string _host;

        /// <summary>
        /// Unique identifier for favorite.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Name of favorite (bookmark) shown to user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// URL linked to favorite.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// True iff favorite is home page. Only one favorite should
        /// be home page at a given time.
        /// </summary>
        public bool IsHomePage { get; set; }

        /// <summary>
        /// Web browser cookie data saved for host.
        /// </summary>
        public string Cookies { get; set; }

        /// <summary>
        /// Host getter - extracts host name from URL.
        /// </summary>
        public string Host
        {
            get
            {
                try
                {
                    // Host is parsed from Url on each read, so an edited Url gives its new host.
                    _host = new Uri(Url).Host;
                }
                catch
                {
                    // A null, relative or malformed Url gives an empty host.
                    _host = string.Empty;
                }

                return _host;
            }
        }

        /// <summary>
        /// Ctor - initialize Id with unique identifier.
        /// </summary>
        public Favorite()
        {
            // Each new instance gets a fresh Guid. Id has no public setter.
            Id = Guid.NewGuid();
        }
    }
}
