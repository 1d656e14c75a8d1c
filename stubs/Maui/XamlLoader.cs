// Stand-in for MAUI's XAML inflation: builds the element tree of an x:Class from its .xaml, embedded in
// the app's assembly. Only what the project's .xaml files use: elements, attribute values, {Binding Path},
// property elements (a DataTemplate among them) and x:Name.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

        /// <summary>Fills <paramref name="root"/> from the XAML whose x:Class is <paramref name="className"/>; returns the x:Name'd elements.</summary>
        public static IDictionary<string, object> Load(object root, string className)
        {
            var assembly = root.GetType().Assembly;
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                using var stream = assembly.GetManifestResourceStream(resource)!;
                var document = XDocument.Load(stream);
                if ((string?)document.Root!.Attribute(X + "Class") != className) continue;
                var names = new Dictionary<string, object>();
                Fill(root, document.Root, names);
                return names;
            }
            throw new InvalidOperationException($"No embedded XAML has x:Class=\"{className}\".");
        }

        private static void Fill(object target, XElement element, Dictionary<string, object> names)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name") names[attribute.Value] = target;
                else if (attribute.Name.Namespace != X) Set(target, attribute.Name.LocalName, attribute.Value);
            }

            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    var property = target.GetType().GetProperty(child.Name.LocalName[(dot + 1)..])!;
                    // Only the first child of a property element is used, unlike MAUI, which also
                    // fills collection properties from several children.
                    property.SetValue(target, child.Elements().Select(c => Create(c, names)).First());
                    continue;
                }

                var made = Create(child, names);
                switch (target)
                {
                    case Layout layout: layout.Children.Add((IView)made); break;
                    case ContentView view: view.Content = (View)made; break;
                    case ContentPage page: page.Content = (View)made; break;
                }
            }
        }

        private static object Create(XElement element, Dictionary<string, object> names)
        {
            if (element.Name.LocalName == nameof(DataTemplate))
            {
                var inner = element.Elements().First();
                return new DataTemplate(() => Create(inner, []));
            }

            // Only types named by their bare name in Microsoft.Maui.Controls of this assembly are
            // found; MAUI resolves the element's xmlns, including local namespaces.
            var type = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + element.Name.LocalName)
                ?? throw new InvalidOperationException($"The stand-in has no element {element.Name.LocalName}.");
            var made = Activator.CreateInstance(type)!;
            Fill(made, element, names);
            return made;
        }

        private static void Set(object target, string name, string value)
        {
            if (value.StartsWith("{Binding", StringComparison.Ordinal))
            {
                // All text after "{Binding" becomes the path, so "{Binding Name, Mode=TwoWay}"
                // gives the path "Name, Mode=TwoWay"; MAUI parses the binding's options, and it
                // also handles other markup extensions, which this stub passes on as plain text.
                var path = value["{Binding".Length..].Trim(' ', '}');
                if (path.StartsWith("Path=", StringComparison.Ordinal)) path = path[5..];
                var property = target.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)!;
                ((BindableObject)target).SetBinding((BindableProperty)property.GetValue(null)!, path.Length == 0 ? "." : path);
                return;
            }

            var clr = target.GetType().GetProperty(name)
                ?? throw new InvalidOperationException($"{target.GetType().Name} has no property {name}.");
            clr.SetValue(target, Convert(value, clr.PropertyType));
        }

        private static object? Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return value;
            // Only hex strings such as "#FF0000" are parsed here; MAUI's XAML also accepts named
            // colors such as "Red".
            if (type == typeof(Color)) return Color.FromArgb(value);
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(Thickness))
            {
                var n = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) };
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
