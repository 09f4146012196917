// Stand-in for the Windows Phone 7.1 SDK (Silverlight for Windows Phone): the XAML loader behind
// Application.LoadComponent, and {Binding}. Layout, fonts and attached properties are passed over.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };

        // "/BandWidth;component/MainPage.xaml" or "/MainPage.xaml": the embedded resource "MainPage.xaml".
        static XElement Read(Assembly assembly, Uri uri)
        {
            string path = uri.OriginalString;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
                path = path.Substring(component + ";component/".Length);
            using Stream stream = assembly.GetManifestResourceStream(path.TrimStart('/'))
                ?? throw new IOException("No XAML resource at " + uri);
            return XElement.Load(stream);
        }

        internal static void Load(object component, Uri uri)
        {
            var names = new Dictionary<string, object>();
            if (component is FrameworkElement root)
                root.NameScope = names;
            new Context(component, new List<ResourceDictionary>(), names).Fill(component, Read(component.GetType().Assembly, uri));
        }

        internal static Type ClassOf(Uri uri)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            return assembly.GetType((string)Read(assembly, uri).Attribute(X + "Class"), true);
        }

        internal static object LoadTemplate(DataTemplate template) =>
            new Context(template.Owner, new List<ResourceDictionary>(template.Scope), new Dictionary<string, object>()).Create(template.Content);

        sealed class Context
        {
            readonly object root;
            readonly List<ResourceDictionary> scope;
            readonly Dictionary<string, object> names;

            internal Context(object root, List<ResourceDictionary> scope, Dictionary<string, object> names)
            {
                this.root = root; this.scope = scope; this.names = names;
            }

            internal object Create(XElement e)
            {
                Type type = Resolve(e.Name);
                if (type == typeof(DataTemplate))
                {
                    var template = new DataTemplate { Content = e.Elements().First(), Owner = root, Scope = new List<ResourceDictionary>(scope) };
                    Name(template, e);
                    return template;
                }
                object o = Activator.CreateInstance(type);
                Fill(o, e);
                return o;
            }

            static Type Resolve(XName name)
            {
                string ns = name.NamespaceName;
                // For a clr-namespace only the namespace is kept; the assembly= part is ignored
                // and every loaded assembly is searched, with the first match winning.
                IEnumerable<string> candidates = ns == Presentation ? DefaultNamespaces : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] };
                foreach (string candidate in candidates)
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type type = assembly.GetType(candidate + "." + name.LocalName);
                        if (type != null)
                            return type;
                    }
                throw new XamlParseException("Unknown element " + name);
            }

            void Name(object o, XElement e)
            {
                string name = (string)e.Attribute(X + "Name");
                if (name == null)
                    return;
                names[name] = o;
                if (o is FrameworkElement element)
                    element.Name = name;
            }

            internal void Fill(object o, XElement e)
            {
                var element = o as FrameworkElement;
                if (element != null)
                    scope.Add(element.Resources);
                Name(o, e);
                foreach (XAttribute a in e.Attributes())
                    if (!a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains('.'))
                        Attribute(o, a.Name.LocalName, a.Value);
                foreach (XElement child in e.Elements())
                {
                    if (child.Name.LocalName.Contains('.'))
                        PropertyElement(o, child);
                    else
                        AddContent(o, Create(child));
                }
                if (element != null)
                    scope.RemoveAt(scope.Count - 1);
            }

            void Attribute(object o, string name, string value)
            {
                Type type = o.GetType();
                EventInfo ev = type.GetEvent(name);
                MethodInfo handler = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (ev != null)
                {
                    if (handler == null)
                        throw new XamlParseException("No method " + value + " for " + type.Name + "." + name);
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                    return;
                }
                if (handler != null)
                    throw new XamlParseException("No event " + type.Name + "." + name);
                PropertyInfo property = type.GetProperty(name);
                // An attribute naming no writable property is passed over silently here, where the
                // library's parser throws.
                if (property == null || !property.CanWrite)
                    return;
                string text = value.Trim();
                if (text.StartsWith("{}"))
                    value = text.Substring(2);
                else if (text.StartsWith("{"))
                {
                    var (kind, args) = Extension(text);
                    if (kind == "Binding")
                    {
                        var element = (FrameworkElement)o;
                        // Only the path and StringFormat are used; Mode, Converter, ElementName
                        // and other settings are ignored, so every binding is one-way from source
                        // to target.
                        var binding = new Binding(element, property, args[""], args.TryGetValue("StringFormat", out string format) ? format : null);
                        element.Bindings.Add(binding);
                        binding.Update();
                        return;
                    }
                    if (kind == "StaticResource")
                    {
                        object resource = FindResource(args[""]);
                        if (property.PropertyType.IsInstanceOfType(resource))
                            property.SetValue(o, resource);
                        // A resource of the wrong type is silently ignored here, where the library
                        // fails to load the XAML.
                        return;
                    }
                }
                // Any other markup extension falls through to here and is converted as its literal
                // text.
                object converted = Convert(value, property.PropertyType);
                if (converted != null)
                    property.SetValue(o, converted);
            }

            object FindResource(string key)
            {
                for (int i = scope.Count - 1; i >= 0; i--)
                    if (scope[i].ContainsKey(key))
                        return scope[i][key];
                return Application.Current.Resources[key] ?? throw new XamlParseException("No resource " + key);
            }

            void PropertyElement(object o, XElement e)
            {
                PropertyInfo property = o.GetType().GetProperty(e.Name.LocalName.Substring(e.Name.LocalName.IndexOf('.') + 1));
                // An unknown property element is skipped here, where the library's parser throws.
                if (property == null)
                    return;
                object target = property.GetValue(o);
                if (target is ResourceDictionary resources)
                    foreach (XElement child in e.Elements())
                        resources[(string)child.Attribute(X + "Key") ?? (string)child.Attribute(X + "Name")] = Create(child);
                else if (target is IList list)
                    foreach (XElement child in e.Elements())
                        list.Add(Create(child));
                else
                    property.SetValue(o, Create(e.Elements().First()));
            }

            static void AddContent(object o, object content)
            {
                var attribute = o.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
                    ?? throw new XamlParseException(o.GetType().Name + " takes no content");
                PropertyInfo property = o.GetType().GetProperty(attribute.Name);
                if (property.GetValue(o) is IList list)
                    list.Add(content);
                else
                    property.SetValue(o, content);
            }
        }

        // {Kind positional, Key=Value, Key='quoted, value'}; "{}" starts a literal.
        static (string, Dictionary<string, string>) Extension(string text)
        {
            text = text.Substring(1, text.Length - 2).Trim();
            int space = text.IndexOf(' ');
            var args = new Dictionary<string, string> { [""] = "" };
            if (space < 0)
                return (text, args);
            var parts = new List<string>();
            var part = new StringBuilder();
            bool quoted = false;
            foreach (char c in text.Substring(space + 1))
            {
                if (c == '\'')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                    part.Append(c);
            }
            parts.Add(part.ToString());
            foreach (string p in parts)
            {
                int eq = p.IndexOf('=');
                string key = eq < 0 ? "" : p.Substring(0, eq).Trim();
                string value = (eq < 0 ? p : p.Substring(eq + 1)).Trim();
                if (value.StartsWith("{}"))
                    value = value.Substring(2);
                args[key == "Path" ? "" : key] = value;
            }
            return (text.Substring(0, space), args);
        }

        // A string as the property's type; null where the stand-in has no conversion.
        static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(bool) || type == typeof(double) || type == typeof(int))
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource))
                return new BitmapImage { UriSource = new Uri(text, UriKind.RelativeOrAbsolute) };
            if (type == typeof(Brush))
            {
                if (!text.StartsWith("#"))
                    return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7)
                    argb |= 0xFF000000;
                return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            return null;
        }
    }

    internal class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    // {Binding Path, StringFormat=...} on a property: follows the element's DataContext and the
    // source's PropertyChanged.
    internal sealed class Binding
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly string path;
        readonly string format;
        object source;

        internal Binding(FrameworkElement target, PropertyInfo property, string path, string format)
        {
            this.target = target; this.property = property; this.path = path; this.format = format;
        }

        internal void Update()
        {
            object context = target.DataContext;
            if (!ReferenceEquals(context, source))
            {
                if (source is INotifyPropertyChanged old)
                    old.PropertyChanged -= SourceChanged;
                source = context;
                if (context is INotifyPropertyChanged changing)
                    changing.PropertyChanged += SourceChanged;
            }
            if (context == null)
                return;
            object value = context;
            if (path != "")
                foreach (string step in path.Split('.'))
                    value = value?.GetType().GetProperty(step)?.GetValue(value);
            Type type = property.PropertyType;
            if (type == typeof(string))
                value = format == null ? value?.ToString() : string.Format(format.Contains("{0") ? format : "{0:" + format + "}", value);
            else if (value is IConvertible && type != typeof(object))
                value = System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            property.SetValue(target, value);
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the first step of the path is watched, so a change further along a dotted path
            // is not seen, unlike the library, which follows each step.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path.Split('.')[0])
                Update();
        }
    }
}
