// Stand-in for Xamarin.Forms' XAML loader (not served here): InitializeComponent, as written by Xaml.targets,
// calls LoadFromXaml, which builds the page's element tree from its embedded .xaml.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            // This stub finds the page's XAML by scanning every embedded .xaml resource for an
            // x:Class matching the calling type, unlike Xamarin.Forms, which locates the resource
            // through the assembly's XamlResourceId attributes.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                XDocument document;
                using (var stream = assembly.GetManifestResourceStream(name))
                    document = XDocument.Load(stream);
                if ((string)document.Root.Attribute(XamlBuilder.X + "Class") == callingType.FullName)
                {
                    new XamlBuilder(view, true).Apply(view, document.Root);
                    return view;
                }
            }
            throw new InvalidOperationException("No embedded XAML for " + callingType.FullName);
        }
    }

    sealed class XamlBuilder
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly object root;
        readonly bool setsFields;

        internal XamlBuilder(object root, bool setsFields)
        {
            this.root = root;
            this.setsFields = setsFields;
        }

        internal void Apply(object target, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name")
                {
                    if (setsFields)
                        root.GetType().GetField(attribute.Value, Members)?.SetValue(root, target);
                }
                else if (attribute.Name.Namespace != X)
                    SetAttribute(target, element, attribute);
            }

            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                    SetPropertyElement(target, child);
                else
                    AddContent(target, Create(child));
            }
        }

        object Create(XElement element)
        {
            if (element.Name == X + "Array")
            {
                var itemType = TypeOf(element.Attribute("Type").Value, element);
                var items = element.Elements().Select(e => Convert(e.Value, itemType)).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }

            var type = Resolve(element.Name.NamespaceName, element.Name.LocalName);
            if (type == typeof(DataTemplate))
            {
                var content = element.Elements().Single();
                return new DataTemplate(() => new XamlBuilder(root, false).Create(content));
            }
            var created = Activator.CreateInstance(type);
            Apply(created, element);
            return created;
        }

        void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            var value = attribute.Value;
            if (name.Contains("."))
            {
                // An attached property, such as Grid.Row or NavigationPage.HasNavigationBar.
                var ns = attribute.Name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName;
                var owner = Resolve(ns, name.Substring(0, name.IndexOf('.')));
                var field = owner.GetField(name.Substring(name.IndexOf('.') + 1) + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field != null && target is BindableObject bindable)
                {
                    var property = (BindableProperty)field.GetValue(null);
                    bindable.SetValue(property, Convert(value, property.ReturnType));
                }
                return;
            }

            var type = target.GetType();
            var evt = type.GetEvent(name);
            if (evt != null)
            {
                var handler = root.GetType().GetMethod(value, Members);
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }

            // Attributes that only style a view the stand-in does not draw have no property here, and are passed over.
            var clrProperty = type.GetProperty(name);
            // An attribute naming a property the target type lacks is silently skipped here,
            // unlike Xamarin.Forms, which throws a XamlParseException for a property it cannot
            // find.
            if (clrProperty == null)
                return;

            // Only a bare {Binding Name} or {Binding Path=Name} becomes a binding in this stub;
            // Xamarin.Forms also accepts settings such as Mode, Converter and Source inside the
            // braces.
            var binding = Regex.Match(value, @"^\{Binding\s+(?:Path=)?(\w+)\s*\}$");
            if (binding.Success)
            {
                var property = (BindableProperty)type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
                ((BindableObject)target).SetBinding(property, binding.Groups[1].Value);
            }
            else if (value.StartsWith("{"))
                clrProperty.SetValue(target, ProvideValue(value, element));
            else
                clrProperty.SetValue(target, Convert(value, clrProperty.PropertyType));
        }

        // A markup extension such as {sh:SingleShade Offset='3, 3', Opacity=0.6, Color=Gray}.
        object ProvideValue(string text, XElement element)
        {
            var match = Regex.Match(text, @"^\{(\w+):(\w+)\s*(.*)\}$");
            var type = Resolve(element.GetNamespaceOfPrefix(match.Groups[1].Value).NamespaceName, match.Groups[2].Value + "Extension");
            var extension = (IMarkupExtension)Activator.CreateInstance(type);
            foreach (Match setting in Regex.Matches(match.Groups[3].Value, @"(\w+)\s*=\s*('[^']*'|[^,]*)"))
            {
                var property = type.GetProperty(setting.Groups[1].Value);
                property.SetValue(extension, Convert(setting.Groups[2].Value.Trim('\'', ' '), property.PropertyType));
            }
            // The stub passes a null service provider, while Xamarin.Forms hands every markup
            // extension a provider that supplies services such as the target object and property.
            return extension.ProvideValue(null);
        }

        void SetPropertyElement(object target, XElement propertyElement)
        {
            var property = target.GetType().GetProperty(propertyElement.Name.LocalName.Split('.')[1]);
            if (property == null)
                return;
            var values = propertyElement.Elements().Select(Create).ToList();
            if (values.Count == 1 && property.CanWrite && property.PropertyType.IsInstanceOfType(values[0]))
                property.SetValue(target, values[0]);
            else
                foreach (var value in values)
                    ((IList)property.GetValue(target)).Add(value);
        }

        static void AddContent(object parent, object child)
        {
            var type = parent.GetType();
            var list = type.GetProperty("Children") ?? type.GetProperty("Spans");
            if (list != null)
                ((IList)list.GetValue(parent)).Add(child);
            else
                (type.GetProperty("Content") ?? type.GetProperty("View")).SetValue(parent, child);
        }

        static Type TypeOf(string markup, XElement element)
        {
            var match = Regex.Match(markup, @"^\{x:Type\s+(\w+):(\w+)\}$");
            var ns = element.GetNamespaceOfPrefix(match.Groups[1].Value);
            return ns == X ? Type.GetType("System." + match.Groups[2].Value) : Resolve(ns.NamespaceName, match.Groups[2].Value);
        }

        static Type Resolve(string xmlns, string name)
        {
            string clrNamespace;
            // The stub recognises only these two URIs and clr-namespace mappings, unlike
            // Xamarin.Forms, which also maps any URI that an assembly declares with
            // XmlnsDefinitionAttribute.
            if (xmlns == "http://xamarin.com/schemas/2014/forms")
                clrNamespace = "Xamarin.Forms";
            else if (xmlns == "http://sharpnado.com")
                clrNamespace = "Sharpnado.Shades";
            else if (xmlns.StartsWith("clr-namespace:"))
                clrNamespace = xmlns.Substring("clr-namespace:".Length).Split(';')[0];
            else
                throw new InvalidOperationException("Unknown XAML namespace " + xmlns);

            var fullName = clrNamespace + "." + name;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("No type " + fullName);
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(bool))
                return bool.Parse(value);
            if (type == typeof(int))
                return int.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(double))
                return new FontSizeConverter().ConvertFromInvariantString(value);
            if (type == typeof(Point))
                return new PointTypeConverter().ConvertFromInvariantString(value);
            if (type == typeof(ImageSource))
                return new ImageSourceConverter().ConvertFromInvariantString(value);
            if (type == typeof(Color))
                return value.StartsWith("#") ? Color.FromHex(value) : typeof(Color).GetProperty(value).GetValue(null);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(value).GetValue(null);
            if (type == typeof(Thickness))
            {
                var n = value.Split(',').Select(TypeConverter.Number).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (value == "Auto")
                    return new GridLength(1, GridUnitType.Auto);
                if (value.EndsWith("*"))
                    return new GridLength(value == "*" ? 1 : TypeConverter.Number(value.TrimEnd('*')), GridUnitType.Star);
                return new GridLength(TypeConverter.Number(value));
            }
            throw new NotSupportedException("No XAML conversion to " + type);
        }
    }
}
