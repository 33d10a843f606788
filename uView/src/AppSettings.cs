using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Collections.ObjectModel;

namespace uView
{
    /// <summary>
    /// Application settings storage.
    /// </summary>
    public class AppSettings
    {
        // Our isolated storage settings
        static IsolatedStorageSettings isolatedStore;

        /// <summary>
        /// Get isolated storage setting reference.
        /// </summary>
        static AppSettings()
        {
            // Set up for isolated app storage
            isolatedStore = IsolatedStorageSettings.ApplicationSettings;
        }

        /// <summary>
        /// Update a setting value for our application. If the
        /// setting does not exist, then add the setting.
        /// </summary>
        /// <param name="Key">
        /// Key associated with setting.
        /// </param>
        /// <param name="value">
        /// Value to set.
        /// </param>
        /// <returns>
        /// True iff new value was different than previous value.
        /// </returns>
        public static bool AddOrUpdateValue(string Key, Object value)
        {
            // Note that != compares object references. Boxed values such as short or bool
            // therefore always count as changed, and so do equal strings held in separate
            // instances.
            bool valueChanged = false;

            // If the key exists
            try
            {
                // If the value has changed
                if(isolatedStore[Key] != value)
                {
                    // Store the new value
                    isolatedStore[Key] = value;
                    valueChanged = true;
                }
            }

            // Otherwise create the key.
            catch(System.Collections.Generic.KeyNotFoundException)
            {
                // The indexer throws KeyNotFoundException for a missing key, so the first write of
                // any setting takes this path.
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }

            catch(ArgumentException)
            {
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }

            return valueChanged;
        }

        /// <summary>
        /// Return default value if key not found.
        /// </summary>
        /// <typeparam name="valueType">
        /// Type of value default will be returned as.
        /// </typeparam>
        /// <param name="Key">
        /// Key associated with setting.
        /// </param>
        /// <param name="defaultValue">
        /// Default value to use if key was not found.
        /// </param>
        /// <returns></returns>
        public static valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            try
            {
                // If the stored value has another type, the cast throws InvalidCastException. It
                // is not caught and reaches the caller.
                return (valueType)isolatedStore[Key];
            }

            catch(System.Collections.Generic.KeyNotFoundException)
            {
                return defaultValue;
            }

            catch(ArgumentException)
            {
                return defaultValue;
            }
        }

        // Save all settings
        public static void Save()
        {
            // Every setter calls this straight after writing, so each change is persisted on its
            // own.
            isolatedStore.Save();
        }

        // Host key value
        const string HostKey = "Host";

        // Host default value
        const string HostDefault = "";

        // Port key value
        const string PortKey = "Port";

        // Port default value
        static short? PortDefault = null;

        // Username key value
        const string UsernameKey = "Username";

        // Username default value
        const string UsernameDefault = "";

        // Password key value
        const string PasswordKey = "Password";

        // Password default value
        const string PasswordDefault = "";

        // Favorites key value
        const string FavoritesKey = "Favorites";

        // Have connected with current settings key value
        const string HaveConnectedWithCurrentSettingsKey = "HaveConnectedWithCurrentSettings";

        // Have connected with current settings default
        const bool HaveConnectedWithCurrentSettingsDefault = false;

        // True iff application is 'trial' (not purchased)
        static bool? _cachedIsTrial = null;

        /// <summary>
        /// True iff application is 'trial' (has not been purchased).
        /// </summary>
        public static bool IsTrial
        {
            get
            {
                // The license is queried once and cached for the rest of the process.
                if(!_cachedIsTrial.HasValue)
                {
                    var license = new Microsoft.Phone.Marketplace.LicenseInformation();
                    _cachedIsTrial = license.IsTrial();
                }

                return _cachedIsTrial.Value;
            }
        }

        /// <summary>
        /// Host name or IP address to connect to.
        /// </summary>
        public static string Host
        {
            get
            {
                return GetValueOrDefault<string>(HostKey, HostDefault);
            }

            set
            {
                AddOrUpdateValue(HostKey, value);
                // Changing any connection value clears this flag, even when the value is the same.
                // The next fatal failure is then reported as a possible settings problem.
                AddOrUpdateValue(HaveConnectedWithCurrentSettingsKey, false);

                Save();
            }
        }

        /// <summary>
        /// Port to connect to host with.
        /// </summary>
        public static short? Port
        {
            get
            {
                // Null means no port is configured. StartSession skips logon while it is null.
                return GetValueOrDefault<short?>(PortKey, PortDefault);
            }

            set
            {
                AddOrUpdateValue(PortKey, value);
                AddOrUpdateValue(HaveConnectedWithCurrentSettingsKey, false);

                Save();
            }
        }

        /// <summary>
        /// Username to use with HTTP logon.
        /// </summary>
        public static string Username
        {
            get
            {
                return GetValueOrDefault<string>(UsernameKey, UsernameDefault);
            }

            set
            {
                AddOrUpdateValue(UsernameKey, value);
                AddOrUpdateValue(HaveConnectedWithCurrentSettingsKey, false);

                Save();
            }
        }

        /// <summary>
        /// Password to use with HTTP logon.
        /// </summary>
        public static string Password
        {
            get
            {
                return GetValueOrDefault<string>(PasswordKey, PasswordDefault);
            }

            set
            {
                AddOrUpdateValue(PasswordKey, value);
                AddOrUpdateValue(HaveConnectedWithCurrentSettingsKey, false);

                Save();
            }
        }

        /// <summary>
        /// True iff application has connected with these settings.
        /// </summary>
        public static bool HaveConnectedWithCurrentSettings
        {
            get
            {
                // App.HandleRequestCompleted sets this after a successful request. It chooses
                // which connection error message is shown.
                return GetValueOrDefault<bool>(HaveConnectedWithCurrentSettingsKey, HaveConnectedWithCurrentSettingsDefault);
            }

            set
            {
                AddOrUpdateValue(HaveConnectedWithCurrentSettingsKey, value);
                Save();
            }
        }

        // Favorite (bookmark) defaults
        static ObservableCollection<Favorite> FavoritesDefault =
            new ObservableCollection<Favorite>();

        // Cached favorites
        static ObservableCollection<Favorite> _favorites = null;

        /// <summary>
        /// Favorites list.
        /// </summary>
        public static ObservableCollection<Favorite> Favorites
        {
            get
            {
                // After the first read or a set, the cached list is returned. Changes to its items
                // or contents reach storage only when Save is next called.
                if(_favorites == null)
                {
                    try
                    {
                      _favorites = (ObservableCollection<Favorite>)isolatedStore[FavoritesKey];
                    }
                    catch(KeyNotFoundException)
                    {
                      // Only a missing key seeds the defaults; any other exception propagates. The
                      // seed marks exactly one favorite as home page and persists the list at
                      // once.
                      _favorites = new ObservableCollection<Favorite>();
                      _favorites.Add(new Favorite {Name = "Clearbits", Url = "http://www.clearbits.net", IsHomePage = true });
                      _favorites.Add(new Favorite {Name = "Vodo", Url = "http://vodo.net" });
                      _favorites.Add(new Favorite {Name = "You Torrent", Url = "http://www.youtorrent.com" });
                      _favorites.Add(new Favorite { Name = "Legal Torrent", Url = "http://legaltorrent.net/" });
                      _favorites.Add(new Favorite { Name = "Public Domain Torrents", Url = "http://www.publicdomaintorrents.net" });
                      _favorites.Add(new Favorite { Name = "Legit Torrents", Url = "http://www.legittorrents.info" });
                      
                      // The cached instance itself is stored, so the cache and the stored value
                      // are the same collection.
                      AddOrUpdateValue(FavoritesKey, _favorites);
                      Save();
                    }
                }
                
                return _favorites;
            }

            set
            {
                _favorites = value;
                AddOrUpdateValue(FavoritesKey, value);
                Save();
            }
        }
    }
}
