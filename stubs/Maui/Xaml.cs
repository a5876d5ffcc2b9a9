// Stand-in for MAUI's XAML runtime: InitializeComponent loads the page's own embedded .xaml, builds the elements from
// their xmlns, converts attributes, wires events to the page's methods, and applies bindings, resources and markup extensions.
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>
    /// Load picks the embedded .xaml whose x:Class is the root's full type name, then one Builder
    /// walks it. Resources go into the innermost ResourceDictionary in scope, attributes become
    /// names, handlers or values, and child elements become content or property values. Names fill
    /// the dictionary set as the root's NameScope, which FindByName reads.
    /// </summary>
    public static class XamlLoader
    {
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, string[]> Uris = new()
        {
            ["http://schemas.microsoft.com/dotnet/2021/maui"] = ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics"],
            ["http://schemas.syncfusion.com/maui/toolkit"] = ["Syncfusion.Maui.Toolkit.TextInputLayout"],
            ["http://schemas.microsoft.com/dotnet/2022/maui/toolkit"] = ["CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors"],
        };

        public static void Load(object root)
        {
            var type = root.GetType();
            var doc = type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml"))
                .Select(n => XDocument.Parse(new StreamReader(type.Assembly.GetManifestResourceStream(n)!).ReadToEnd()))
                .First(d => (string?)d.Root!.Attribute(XName.Get("Class", X)) == type.FullName);
            var scope = new Dictionary<string, object>();
            if (root is Element e) e.NameScope = scope;
            new Builder(root, scope).Populate(root, doc.Root!, []);
        }

        public static object? FindByName(Element root, string name) => root.FindByName(name);

        public static object? Convert(object? value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (type.IsEnum) return Enum.Parse(type, s, true);
                // Only a Colors field name or a string Color.FromArgb takes is read here, whereas
                // MAUI's colour converter also accepts forms such as rgb(), rgba(), hsl() and
                // hsla().
                if (type == typeof(Color))
                    return typeof(Colors).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) ?? Color.FromArgb(s);
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(s);
            }
            if (type == typeof(string)) return System.Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            return value is IConvertible ? System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture) : value;
        }

        static Type Resolve(XNamespace ns, string name)
        {
            var uri = ns.NamespaceName;
            // For a clr-namespace xmlns only the text between the first colon and the first
            // semicolon is kept. For example, "clr-namespace:Haulier.Views;assembly=Haulier" gives
            // "Haulier.Views", so the assembly part is ignored and every loaded assembly is
            // searched, unlike MAUI.
            string[] namespaces = Uris.TryGetValue(uri, out var known) ? known : [uri.Split(':', ';')[1]];
            return AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Color).Assembly)
                .SelectMany(a => namespaces.SelectMany(n => new[] { a.GetType($"{n}.{name}Extension"), a.GetType($"{n}.{name}") }))
                .FirstOrDefault(t => t != null) ?? throw new InvalidOperationException($"XAML: no type {name} in {uri}");
        }

        sealed class Builder(object owner, Dictionary<string, object>? scope)
        {
            public void Populate(object target, XElement el, IReadOnlyList<ResourceDictionary> outer)
            {
                var stack = target.GetType().GetProperty("Resources")?.GetValue(target) is ResourceDictionary own ? [.. outer, own] : outer;
                var children = el.Elements().ToList();
                foreach (var res in children.Where(c => c.Name.LocalName.EndsWith(".Resources")))
                    foreach (var item in res.Elements().SelectMany(r => r.Name.LocalName == "ResourceDictionary" ? r.Elements() : [r]))
                        stack[^1][(string)item.Attribute(XName.Get("Key", X))!] = Create(item, stack);

                foreach (var a in el.Attributes().Where(a => !a.IsNamespaceDeclaration && (a.Name.NamespaceName != X || a.Name.LocalName == "Name")))
                {
                    if (a.Name == XName.Get("Name", X))
                    {
                        if (target is Element named) named.StyleId = a.Value;
                        scope?.Add(a.Value, target);
                    }
                    else if (target.GetType().GetEvent(a.Name.LocalName) is { } ev)
                        ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType!, owner,
                            owner.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!));
                    else
                        Assign(target, a.Name.LocalName, a.Value.StartsWith('{') ? Extension(a.Value, el, stack) : a.Value);
                }

                var content = target.GetType().GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault()?.Name;
                foreach (var child in children.Where(c => !c.Name.LocalName.EndsWith(".Resources")))
                {
                    var dot = child.Name.LocalName.IndexOf('.');
                    if (dot < 0) { Assign(target, content!, Create(child, stack)); continue; }
                    var owner = child.Name.LocalName[..dot];
                    var member = IsOwner(target.GetType(), owner) ? child.Name.LocalName[(dot + 1)..] : child.Name.LocalName;
                    foreach (var value in child.Elements()) Assign(target, member, Create(value, stack));
                }
            }

            static bool IsOwner(Type? type, string name)
            {
                for (; type != null; type = type.BaseType) if (type.Name == name) return true;
                return false;
            }

            object Create(XElement el, IReadOnlyList<ResourceDictionary> stack)
            {
                var type = Resolve(el.Name.Namespace, el.Name.LocalName);
                if (!el.HasElements && el.Value.Trim() is { Length: > 0 } text) return Convert(text, type)!;
                if (type == typeof(DataTemplate))
                {
                    var body = el.Elements().Single();
                    return new DataTemplate(() => new Builder(owner, null).Create(body, stack));
                }
                var obj = Activator.CreateInstance(type)!;
                Populate(obj, el, stack);
                return obj;
            }

            static void Assign(object target, string member, object? value)
            {
                // ProvideValue gets null for its service provider here, where MAUI passes one.
                if (value is IMarkupExtension ext and not BindingBase) value = ext.ProvideValue(null!);
                if (value is BindingBase binding && target is BindableObject bindable)
                {
                    bindable.SetBinding(member, binding);
                    return;
                }
                var p = target.GetType().GetProperty(member);
                if (p is { CanWrite: true }) p.SetValue(target, Convert(value, p.PropertyType));
                else if (p?.GetValue(target) is IList list) list.Add(value);
                else if (target is BindableObject plain) plain.Set(value, member);
                else throw new InvalidOperationException($"XAML: {target.GetType().Name} has no {member}");
            }

            object? Extension(string text, XElement el, IReadOnlyList<ResourceDictionary> stack)
            {
                var body = text.Trim()[1..^1].Trim();
                var space = body.IndexOfAny([' ', ',']);
                var name = space < 0 ? body : body[..space];
                var args = Split(space < 0 ? "" : body[space..].TrimStart(' ', ','));
                var positional = args.Where(a => a.Key == null).Select(a => a.Value).ToList();
                object? Value(string v) => v.StartsWith('{') ? Extension(v, el, stack) : v;

                switch (name)
                {
                    case "StaticResource":
                        var key = positional[0];
                        return stack.Reverse().FirstOrDefault(d => d.ContainsKey(key))?[key] ?? Application.Current!.Resources[key];
                    // x:Static is the only x: markup extension handled here. MAUI also has x:Null,
                    // x:Type and x:Reference, which in this stub go to Resolve under the x
                    // namespace and throw.
                    case "x:Static":
                        var dot = positional[0].LastIndexOf('.');
                        var type = Resolve(el.GetDefaultNamespace(), positional[0][..dot]);
                        var m = type.GetMember(positional[0][(dot + 1)..], BindingFlags.Public | BindingFlags.Static)[0];
                        return m is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)m).GetValue(null);
                }

                var colon = name.IndexOf(':');
                var ext = Activator.CreateInstance(name == "Binding" ? typeof(Binding)
                    : Resolve(colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name[..colon])!, name[(colon + 1)..]))!;
                if (positional.Count > 0)
                    Assign(ext, ext is Binding ? nameof(Binding.Path) : ext.GetType().GetCustomAttributes<ContentPropertyAttribute>(true).First().Name, Value(positional[0]));
                foreach (var (k, v) in args.Where(a => a.Key != null)) Assign(ext, k!, Value(v));
                return ext;
            }

            /// <summary>Splits markup-extension arguments at top-level commas, keeping nested braces and quoted text.</summary>
            static List<(string? Key, string Value)> Split(string text)
            {
                var parts = new List<(string?, string)>();
                int depth = 0, start = 0;
                var quoted = false;
                for (var i = 0; i <= text.Length; i++)
                {
                    var ch = i < text.Length ? text[i] : ',';
                    if (ch == '\'') quoted = !quoted;
                    else if (!quoted && ch == '{') depth++;
                    else if (!quoted && ch == '}') depth--;
                    else if (!quoted && depth == 0 && ch == ',')
                    {
                        var part = text[start..i].Trim();
                        start = i + 1;
                        if (part.Length == 0) continue;
                        var eq = part.IndexOf('=');
                        var brace = part.IndexOf('{');
                        var (k, v) = eq > 0 && (brace < 0 || eq < brace) ? (part[..eq].Trim(), part[(eq + 1)..].Trim()) : ((string?)null, part);
                        parts.Add((k, v.Length > 1 && v[0] == '\'' && v[^1] == '\'' ? v[1..^1] : v));
                    }
                }
                return parts;
            }
        }
    }
}
