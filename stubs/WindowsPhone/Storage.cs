// Stand-in: the phone's isolated-storage settings. Values are kept in settings.json, each with its
// type, in the folder that PHONE_ISOLATED_STORAGE names (else .isolated-storage in the working
// folder), so that runs and tests keep apart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly string _file;

        /// <summary>
        /// Private setters are written too, so that an object comes back as it was saved.
        /// </summary>
        private class Resolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var info = member as PropertyInfo;
                if (info != null && info.SetMethod != null)
                    property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new Resolver() });

        private IsolatedStorageSettings()
        {
            string folder = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE") ?? ".isolated-storage";
            _file = Path.Combine(folder, "settings.json");
            if (!File.Exists(_file))
                return;
            foreach (var entry in JObject.Parse(File.ReadAllText(_file)))
            {
                var type = (string)entry.Value["type"];
                _values[entry.Key] = type == null ? null : entry.Value["value"].ToObject(Type.GetType(type, true), Serializer);
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        /// <summary>
        /// Only this call writes the file here; the phone also saves these settings itself when the
        /// app closes.
        /// </summary>
        public void Save()
        {
            var data = new JObject();
            foreach (var pair in _values)
            {
                data[pair.Key] = new JObject
                {
                    ["type"] = pair.Value == null ? null : pair.Value.GetType().AssemblyQualifiedName,
                    ["value"] = pair.Value == null ? null : JToken.FromObject(pair.Value, Serializer)
                };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllText(_file, data.ToString());
        }
    }
}
