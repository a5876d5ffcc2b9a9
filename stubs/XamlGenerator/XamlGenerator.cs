// Stand-in for MAUI's XAML source generator: for each x:Class it declares InitializeComponent, which loads the .xaml
// at run time, and one field per x:Name outside templates, typed with its full global:: name.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlGenerator
{
    /// <summary>
    /// Each .xaml additional file is handled on its own together with the compilation. A named
    /// element's type is looked up by metadata name in the mapped namespaces, else written as the
    /// first of them plus the tag name.
    /// </summary>
    [Generator]
    public sealed class XamlClassGenerator : IIncrementalGenerator
    {
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";

        static readonly (string Uri, string[] Namespaces)[] Uris =
        {
            ("http://schemas.microsoft.com/dotnet/2021/maui", new[] { "Microsoft.Maui.Controls" }),
            ("http://schemas.syncfusion.com/maui/toolkit", new[] { "Syncfusion.Maui.Toolkit.TextInputLayout" }),
            ("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", new[] { "CommunityToolkit.Maui.Views" }),
        };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml")).Select((f, ct) => f.GetText(ct)?.ToString() ?? "");
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) =>
            {
                var root = XDocument.Parse(pair.Left).Root!;
                var cls = (string?)root.Attribute(XName.Get("Class", X));
                if (cls == null) return;
                var dot = cls.LastIndexOf('.');
                var code = new StringBuilder($"namespace {cls.Substring(0, dot)}\n{{\n    partial class {cls.Substring(dot + 1)}\n    {{\n");
                var named = root.Descendants()
                    .Where(e => e.Attribute(XName.Get("Name", X)) != null && !e.Ancestors().Any(a => a.Name.LocalName == "DataTemplate"))
                    .Select(e => (Name: (string)e.Attribute(XName.Get("Name", X))!, Type: TypeName(e, pair.Right)))
                    .ToList();
                foreach (var (name, type) in named) code.Append($"        private {type} {name};\n");
                code.Append("        private void InitializeComponent()\n        {\n            global::Microsoft.Maui.Controls.Xaml.XamlLoader.Load(this);\n");
                foreach (var (name, type) in named)
                    code.Append($"            {name} = ({type})global::Microsoft.Maui.Controls.Xaml.XamlLoader.FindByName(this, \"{name}\");\n");
                code.Append("        }\n    }\n}\n");
                spc.AddSource(cls + ".xaml.g.cs", code.ToString());
            });
        }

        static string TypeName(XElement e, Compilation compilation)
        {
            var uri = e.Name.NamespaceName;
            var namespaces = Uris.FirstOrDefault(u => u.Uri == uri).Namespaces ?? new[] { uri.Split(':', ';')[1] };
            var found = namespaces.Select(n => compilation.GetTypeByMetadataName($"{n}.{e.Name.LocalName}")).FirstOrDefault(t => t != null);
            return "global::" + (found?.ToDisplayString() ?? $"{namespaces[0]}.{e.Name.LocalName}");
        }
    }
}
