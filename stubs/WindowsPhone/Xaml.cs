// Stand-in: the XAML reader of the phone runtime. It creates the elements, sets names and plain
// attribute values, hooks events to the component's methods and fills resources and property
// collections. Markup extensions ({...}) and template contents are left alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media.Animation",
            "System.Windows.Media", "System.Windows"
        };

        public static void Load(object component, string xaml)
        {
            var names = new Dictionary<string, object>();
            Apply(component, XDocument.Parse(xaml).Root, component, names);
            var element = component as FrameworkElement;
            if (element != null)
                element.NameScope = names;
        }

        /// <summary>
        /// The type named by x:Class of the XAML text.
        /// </summary>
        public static Type ClassOf(string xaml, Assembly assembly)
        {
            return assembly.GetType((string)XDocument.Parse(xaml).Root.Attribute(X + "Class"), true);
        }

        private static void Apply(object target, XElement element, object component, Dictionary<string, object> names)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                // Attributes with a dot, such as attached properties like Grid.Row, are skipped
                // here and take no effect; the phone's parser sets them.
                if (attribute.IsNamespaceDeclaration || name.Contains("."))
                    continue;
                if (attribute.Name == X + "Name" || attribute.Name == "Name")
                {
                    // A repeated name replaces the earlier entry here, whereas the phone's parser
                    // rejects a name used twice in one namescope with a XamlParseException.
                    names[attribute.Value] = target;
                    var framework = target as FrameworkElement;
                    if (framework != null)
                        framework.Name = attribute.Value;
                    continue;
                }
                if (attribute.Name.Namespace != XNamespace.None)
                    continue;

                var eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    var method = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null)
                        throw new XamlParseException("No handler " + attribute.Value + " on " + component.GetType().Name + " for " + name);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
                    continue;
                }

                var property = type.GetProperty(name);
                object value;
                // An attribute that names no event or writable property, or whose text does not
                // convert, is passed over silently here; the phone's parser throws
                // XamlParseException for both.
                if (property != null && property.CanWrite && !attribute.Value.StartsWith("{") && TryConvert(attribute.Value, property.PropertyType, out value))
                    property.SetValue(target, value);
            }

            foreach (var child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains("."))
                {
                    // A property element: its children fill the property's collection or set it.
                    var property = type.GetProperty(local.Substring(local.LastIndexOf('.') + 1));
                    if (property == null)
                        continue;
                    foreach (var item in child.Elements())
                        Fill(target, property, item, component, names);
                }
                else
                {
                    var content = type.GetCustomAttribute<ContentPropertyAttribute>(true);
                    if (content == null)
                        throw new XamlParseException(type.Name + " takes no content");
                    Fill(target, type.GetProperty(content.Name), child, component, names);
                }
            }
        }

        /// <summary>
        /// Creates the element and adds it to the property's resources or collection, or sets it.
        /// </summary>
        private static void Fill(object target, PropertyInfo property, XElement item, object component, Dictionary<string, object> names)
        {
            object value = Create(item, component, names);
            object current = property.GetValue(target);
            if (current is ResourceDictionary)
                ((ResourceDictionary)current).Add((string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name"), value);
            else if (current is IList && !(value is IList))
                ((IList)current).Add(value);
            else
                property.SetValue(target, value);
        }

        private static object Create(XElement element, object component, Dictionary<string, object> names)
        {
            var type = Resolve(element.Name, component);
            object instance = Activator.CreateInstance(type);
            if (!(instance is DataTemplate))
                Apply(instance, element, component, names);
            return instance;
        }

        private static Type Resolve(XName name, object component)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> fullNames;
            IEnumerable<Assembly> assemblies;
            if (ns.StartsWith("clr-namespace:"))
            {
                fullNames = new[] { ns.Substring(14).Split(';')[0] + "." + name.LocalName };
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            else
            {
                fullNames = PresentationNamespaces.Select(n => n + "." + name.LocalName);
                assemblies = new[] { typeof(XamlLoader).Assembly };
            }
            var type = assemblies.SelectMany(a => fullNames.Select(n => a.GetType(n))).FirstOrDefault(t => t != null);
            if (type == null)
                throw new XamlParseException("The stand-in has no element type " + name);
            return type;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            value = null;
            if (plain == typeof(string) || plain == typeof(object))
                value = text;
            else if (plain.IsEnum)
                value = Enum.Parse(plain, text);
            else if (plain == typeof(TimeSpan))
                value = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            else if (plain == typeof(Duration))
                value = new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            else if (plain == typeof(Uri))
                value = new Uri(text, UriKind.RelativeOrAbsolute);
            else if (plain.IsPrimitive)
            {
                try { value = Convert.ChangeType(text, plain, CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            return value != null;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}
