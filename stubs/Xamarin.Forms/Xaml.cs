// Stand-in for Xamarin.Forms.Xaml: the attributes the generated code carries, name scopes, and the runtime loader that
// builds a view's element tree from its embedded .xaml (elements, property elements, content properties, attached
// properties, type conversion, events wired to the root's methods, StaticResource, Binding, x:Static, OnPlatform).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds a view's element tree at run time from its embedded XAML. LoadFromXaml finds the text
    /// by x:Class, and XamlBuilder attaches a name scope to the root and registers x:Name entries
    /// in it. It then walks each element, creating objects by reflection and setting attributes,
    /// attached properties, property elements and content. Attribute text is converted by target
    /// type, and event attributes are wired to methods on the root. A stack of target types, pushed
    /// around each Style and each attached collection, lets a Setter's Property name resolve
    /// against the right owner type.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; }
        public string Path { get; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath) { FilePath = filePath; }
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public static class Extensions
    {
        /// <summary>
        /// The XAML is found by scanning every embedded .xaml resource once per assembly and
        /// matching its x:Class, rather than the XamlResourceId lookup that Xamarin.Forms uses. A
        /// type with no match throws XamlParseException.
        /// </summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlBuilder(view).Load(XamlText(callingType));
            return view;
        }

        static readonly Dictionary<Assembly, Dictionary<string, string>> sources = new Dictionary<Assembly, Dictionary<string, string>>();

        // The embedded .xaml whose x:Class is the type.
        static string XamlText(Type type)
        {
            lock (sources)
            {
                if (!sources.TryGetValue(type.Assembly, out var byClass))
                {
                    byClass = new Dictionary<string, string>();
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var reader = new StreamReader(type.Assembly.GetManifestResourceStream(name)))
                        {
                            var text = reader.ReadToEnd();
                            var match = Regex.Match(text, "x:Class=\"([^\"]+)\"");
                            if (match.Success)
                                byClass[match.Groups[1].Value] = text;
                        }
                    }
                    sources[type.Assembly] = byClass;
                }
                if (byClass.TryGetValue(type.FullName, out var xaml))
                    return xaml;
                throw new XamlParseException("No embedded XAML has x:Class=\"" + type.FullName + "\"");
            }
        }
    }

    sealed class XamlBuilder
    {
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            { "String", typeof(string) }, { "Double", typeof(double) }, { "Int32", typeof(int) }, { "Boolean", typeof(bool) }, { "Object", typeof(object) }
        };

        readonly object root;
        readonly global::Xamarin.Forms.Internals.NameScope scope = new global::Xamarin.Forms.Internals.NameScope();
        readonly Stack<Type> setterTargets = new Stack<Type>();
        Assembly[] assemblies;

        public XamlBuilder(object root)
        {
            this.root = root;
        }

        public void Load(string xaml)
        {
            var document = XDocument.Parse(xaml);
            var rootType = root.GetType();
            assemblies = new[] { rootType.Assembly, typeof(Element).Assembly }
                .Concat(rootType.Assembly.GetReferencedAssemblies().Select(Assembly.Load)).Distinct().ToArray();
            if (root is BindableObject bindable)
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(bindable, scope);
            Name(root, document.Root);
            Apply(root, document.Root);
        }

        void Name(object target, XElement element)
        {
            var name = (string)element.Attribute(XName.Get("Name", XamlNamespace));
            if (name == null)
                return;
            if (target is VisualStateGroup group)
                group.Name = name;
            else if (target is VisualState state)
                state.Name = name;
            else
            {
                if (target is Element e)
                    e.StyleId = name;
                scope.RegisterName(name, target);
            }
        }

        void Apply(object target, XElement element)
        {
            foreach (var attribute in element.Attributes().OrderBy(a => a.Name.LocalName == "Style" || a.Name.LocalName == "Property" ? 0 : 1))
                SetAttribute(target, attribute);
            foreach (var node in element.Nodes())
            {
                if (node is XText text && text.Value.Trim().Length > 0)
                    AddContent(target, text.Value.Trim(), null);
                if (!(node is XElement child))
                    continue;
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                    SetPropertyElement(target, child, child.Name.LocalName.Substring(0, dot), child.Name.LocalName.Substring(dot + 1));
                else
                    AddContent(target, Create(child), child);
            }
        }

        object Create(XElement element)
        {
            var type = ResolveType(element.Name, (string)element.Attribute(XName.Get("TypeArguments", XamlNamespace)));
            if (element.Name.NamespaceName == XamlNamespace && XTypes.ContainsKey(element.Name.LocalName) || type.IsValueType && !element.HasElements)
                return Convert(element.Value.Trim(), type);
            object value;
            var targetType = (string)element.Attribute("TargetType");
            if (targetType != null && type.GetConstructor(Type.EmptyTypes) == null)
                value = Activator.CreateInstance(type, ResolveType(TypeName(targetType, element), null));
            else
                value = Activator.CreateInstance(type);
            Name(value, element);
            if (value is Style style)
                setterTargets.Push(style.TargetType);
            Apply(value, element);
            if (value is Style)
                setterTargets.Pop();
            return value;
        }

        XName TypeName(string qualified, XElement context)
        {
            var colon = qualified.IndexOf(':');
            if (colon < 0)
                return XName.Get(qualified, FormsNamespace);
            return XName.Get(qualified.Substring(colon + 1), context.GetNamespaceOfPrefix(qualified.Substring(0, colon)).NamespaceName);
        }

        Type ResolveType(XName name, string typeArguments)
        {
            var local = name.LocalName;
            if (name.NamespaceName == XamlNamespace && XTypes.TryGetValue(local, out var xType))
                return xType;
            string clrNamespace;
            if (name.NamespaceName == FormsNamespace)
                clrNamespace = "Xamarin.Forms";
            else if (name.NamespaceName.StartsWith("clr-namespace:") || name.NamespaceName.StartsWith("using:"))
                clrNamespace = name.NamespaceName.Substring(name.NamespaceName.IndexOf(':') + 1).Split(';')[0];
            else
                throw new XamlParseException("Unknown XML namespace " + name.NamespaceName);
            if (typeArguments != null)
                local += "`1";
            var type = assemblies.Select(a => a.GetType(clrNamespace + "." + local)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new XamlParseException("Type " + clrNamespace + "." + local + " not found");
            if (typeArguments != null)
            {
                var colon = typeArguments.IndexOf(':');
                var argument = colon < 0 ? XName.Get(typeArguments, FormsNamespace) : XName.Get(typeArguments.Substring(colon + 1), name.NamespaceName);
                type = type.MakeGenericType(ResolveType(argument, null));
            }
            return type;
        }

        void SetAttribute(object target, XAttribute attribute)
        {
            if (attribute.IsNamespaceDeclaration)
                return;
            var local = attribute.Name.LocalName;
            var dot = local.IndexOf('.');
            if (attribute.Name.Namespace != XNamespace.None && dot < 0)
                return; // x:Name, x:Class, x:TypeArguments, mc:Ignorable... are read where they apply
            if (dot > 0)
            {
                var owner = ResolveType(XName.Get(local.Substring(0, dot), attribute.Name.Namespace == XNamespace.None ? attribute.Parent.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName), null);
                var attached = BindableProperty.Find(owner, local.Substring(dot + 1));
                if (attached == null)
                    throw new XamlParseException("No attached property " + local);
                SetValue(target, attached.PropertyName, attached, attribute.Value, attached.ReturnType, attribute.Parent);
                return;
            }
            var type = target.GetType();
            var info = type.GetEvent(local);
            if (info != null)
            {
                var method = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException("No method " + attribute.Value + " for " + local);
                info.AddEventHandler(target, Delegate.CreateDelegate(info.EventHandlerType, root, method));
                return;
            }
            if (target is Setter setter && local == "Property")
            {
                setter.Property = SetterProperty(attribute.Value);
                return;
            }
            if (target is Setter typed && local == "Value")
            {
                SetValue(target, local, null, attribute.Value, typed.Property.ReturnType, attribute.Parent);
                return;
            }
            var property = BindableProperty.Find(type, local);
            var clr = BindableObject.PropertyOf(type, local);
            if (local == "TargetType" && clr != null && !clr.CanWrite)
                return; // given to the constructor
            if (property == null && clr == null)
                throw new XamlParseException("No property " + local + " on " + type.Name);
            SetValue(target, local, property, attribute.Value, property?.ReturnType ?? clr.PropertyType, attribute.Parent);
        }

        BindableProperty SetterProperty(string name)
        {
            var type = setterTargets.Peek();
            return BindableProperty.Find(type, name)
                ?? BindableProperty.Create(name, BindableObject.PropertyOf(type, name)?.PropertyType ?? typeof(object), type);
        }

        void SetValue(object target, string name, BindableProperty property, string text, Type type, XElement context)
        {
            object value = text;
            if (text.StartsWith("{}"))
                value = text.Substring(2);
            else if (text.StartsWith("{"))
            {
                var markup = ParseMarkup(text);
                switch (markup.Item1)
                {
                    case "Binding":
                        // Only Path, or the unnamed first argument, and Mode are read here. Other
                        // Binding arguments such as Converter, StringFormat or Source, which
                        // Xamarin.Forms applies, are dropped.
                        var binding = new Binding(markup.Item2.TryGetValue("Path", out var path) ? path : markup.Item2.TryGetValue("", out path) ? path : ".");
                        if (markup.Item2.TryGetValue("Mode", out var mode))
                            binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode);
                        ((BindableObject)target).SetBinding(name, binding, property);
                        return;
                    case "StaticResource":
                        value = Resource(markup.Item2.TryGetValue("ResourceKey", out var key) ? key : markup.Item2[""]);
                        break;
                    case "x:Static":
                        value = Static(markup.Item2[""], context);
                        break;
                    case "x:Null":
                        value = null;
                        break;
                    case "OnPlatform":
                        if (!markup.Item2.TryGetValue(Device.RuntimePlatform, out var platformValue) && !markup.Item2.TryGetValue("Default", out platformValue))
                            return;
                        value = platformValue;
                        break;
                    // Markup extensions other than these five, such as DynamicResource,
                    // x:Reference or TemplateBinding, throw here, though Xamarin.Forms XAML
                    // accepts them.
                    default:
                        throw new XamlParseException("Unknown markup extension " + markup.Item1);
                }
            }
            if (value is string s && type != typeof(string))
                value = Convert(s, type, context);
            Assign(target, name, property, value);
        }

        static void Assign(object target, string name, BindableProperty property, object value)
        {
            if (property != null)
                ((BindableObject)target).SetValue(property, value);
            else
                BindableObject.PropertyOf(target.GetType(), name).SetValue(target, value);
        }

        static Tuple<string, Dictionary<string, string>> ParseMarkup(string text)
        {
            var body = text.Trim().TrimStart('{').TrimEnd('}').Trim();
            var space = body.IndexOfAny(new[] { ' ', '\n', '\r', '\t' });
            var name = space < 0 ? body : body.Substring(0, space);
            var arguments = new Dictionary<string, string>();
            if (space > 0)
            {
                foreach (Match m in Regex.Matches(body.Substring(space), @"\s*(?:([\w:.]+)\s*=\s*)?(?:'([^']*)'|([^,]*))\s*(,|$)"))
                {
                    if (m.Length == 0 || m.Groups[2].Value.Length == 0 && m.Groups[3].Value.Trim().Length == 0)
                        continue;
                    arguments[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim();
                }
            }
            return Tuple.Create(name, arguments);
        }

        /// <summary>
        /// The lookup checks only the root's own resources, then the application's. Xamarin.Forms
        /// walks from the element being set up through each parent's resources, so a key defined on
        /// an inner element is not found here.
        /// </summary>
        object Resource(string key)
        {
            if (root is VisualElement element && element.Resources.TryGetValue(key, out var value))
                return value;
            if (root is Application application && application.Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new XamlParseException("StaticResource not found for key " + key);
        }

        object Static(string member, XElement context)
        {
            var dot = member.LastIndexOf('.');
            var type = ResolveType(TypeName(member.Substring(0, dot), context), null);
            var name = member.Substring(dot + 1);
            return (object)type.GetField(name)?.GetValue(null) ?? BindableObject.PropertyOf(type, name).GetValue(null);
        }

        object Convert(string text, Type type, XElement context = null)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object))
                return text;
            if (target.IsEnum)
                return Enum.Parse(target, text.Trim(), true);
            if (target == typeof(Color))
                return Color.Parse(text.Trim());
            if (target == typeof(Thickness))
                return Thickness.Parse(text);
            if (target == typeof(GridLength))
                return GridLength.Parse(text);
            if (target == typeof(Rectangle))
                return Rectangle.Parse(text);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (target == typeof(ImageSource))
                return ImageSource.FromFile(text);
            if (target == typeof(Type))
                return ResolveType(TypeName(text, context), null);
            if (target == typeof(BindableProperty))
                return SetterProperty(text);
            if (typeof(IConvertible).IsAssignableFrom(target))
                return System.Convert.ChangeType(text.Trim(), target, CultureInfo.InvariantCulture);
            var named = (object)target.GetField(text.Trim(), BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? target.GetProperty(text.Trim(), BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (named != null)
                return named;
            var parse = target.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { text });
            throw new XamlParseException("Cannot convert \"" + text + "\" to " + target.Name);
        }

        void SetPropertyElement(object target, XElement element, string ownerName, string name)
        {
            var children = element.Elements().ToList();
            var owner = ResolveType(XName.Get(ownerName, element.Name.NamespaceName), null);
            if (!owner.IsInstanceOfType(target))
            {
                // An attached collection, such as VisualStateManager.VisualStateGroups.
                var getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static)
                    ?? throw new XamlParseException("No attached property " + ownerName + "." + name);
                var collection = (IList)getter.Invoke(null, new[] { target });
                setterTargets.Push(target.GetType());
                foreach (var child in children)
                    collection.Add(Create(child));
                setterTargets.Pop();
                return;
            }
            var type = target.GetType();
            var property = BindableProperty.Find(type, name);
            var clr = BindableObject.PropertyOf(type, name) ?? throw new XamlParseException("No property " + name + " on " + type.Name);
            var current = clr.GetValue(target);
            if (current is ResourceDictionary dictionary)
            {
                foreach (var child in children)
                {
                    if (child.Name.LocalName == nameof(ResourceDictionary))
                        Apply(dictionary, child);
                    else
                        AddContent(dictionary, Create(child), child);
                }
                return;
            }
            if (children.Count == 0)
            {
                SetValue(target, name, property, element.Value.Trim(), clr.PropertyType, element);
                return;
            }
            if (current is IEnumerable && !(current is string) && !(children.Count == 1 && clr.PropertyType.IsAssignableFrom(ResolveType(children[0].Name, null))))
            {
                foreach (var child in children)
                    TryAdd(current, Create(child));
                return;
            }
            var value = Create(children[0]);
            if (value is string s && clr.PropertyType != typeof(string) && clr.PropertyType != typeof(object))
                value = Convert(s, clr.PropertyType, element);
            if (target is Setter setter && name == "Value" && value is string text)
                value = Convert(text, setter.Property.ReturnType, element);
            Assign(target, name, property, value);
        }

        // Adds to a collection (IList, or a generic one through its Add method).
        static bool TryAdd(object collection, object value)
        {
            if (collection is IList list)
            {
                list.Add(value);
                return true;
            }
            var add = collection?.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            add?.Invoke(collection, new[] { value });
            return add != null;
        }

        void AddContent(object target, object value, XElement element)
        {
            if (target is ResourceDictionary dictionary)
            {
                var key = (string)element?.Attribute(XName.Get("Key", XamlNamespace));
                if (key != null)
                    dictionary.Add(key, value);
                else
                    dictionary.Add((Style)value);
                return;
            }
            if (target is IList list)
            {
                list.Add(value);
                return;
            }
            var attribute = target.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault()
                ?? throw new XamlParseException(target.GetType().Name + " has no content property");
            var clr = BindableObject.PropertyOf(target.GetType(), attribute.Name);
            var current = clr.GetValue(target);
            if (!clr.PropertyType.IsInstanceOfType(value) && TryAdd(current, value))
                return;
            if (value is string s)
                value = Convert(s, clr.PropertyType, element);
            Assign(target, attribute.Name, BindableProperty.Find(target.GetType(), attribute.Name), value);
        }
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    public static class XamlLoader
    {
        public static Func<Type, string> XamlFileProvider { get; internal set; }
    }
}

namespace Xamarin.Forms.Xaml.Diagnostics
{
    public static class VisualDiagnostics
    {
        /// <summary>
        /// This does nothing here. Xamarin.Forms records the XAML source position of the object
        /// when a debugger is attached, so tools can look it up later.
        /// </summary>
        public static void RegisterSourceInfo(object target, Uri uri, int lineNumber, int linePosition)
        {
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        static readonly BindableProperty NameScopeProperty = BindableProperty.Create("NameScope", typeof(INameScope), typeof(NameScope));
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var value) ? value : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException("An element with the name \"" + name + "\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    public static class ResourceLoader
    {
        public sealed class ResourceLoadingQuery
        {
            public AssemblyName AssemblyName { get; set; }
            public string ResourcePath { get; set; }
            public object Instance { get; set; }
        }

        /// <summary>
        /// Both members always report false here. Xamarin.Forms reports true once a resource
        /// provider has been registered and, for CanProvideContentFor, when that provider returns
        /// content for the query.
        /// </summary>
        public static bool IsEnabled => false;

        public static bool CanProvideContentFor(ResourceLoadingQuery query) => false;
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        /// <summary>
        /// When no element up the parent chain has a name scope, this returns default(T).
        /// Xamarin.Forms throws InvalidOperationException in that case.
        /// </summary>
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(e);
                if (scope != null)
                    return (T)scope.FindByName(name);
            }
            return default(T);
        }
    }
}
