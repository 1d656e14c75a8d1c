// Stand-in for MAUI's XAML source generator: gives every .xaml with x:Class its InitializeComponent
// and its x:Name fields. The tree itself is built at run time by Microsoft.Maui.Controls.Xaml.XamlLoader.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DeathNotice.XamlGenerator;

/// <summary>
/// Each x:Name field is typed as Microsoft.Maui.Controls plus the element's local name, whatever
/// XML namespace the element is in, and is always private; MAUI's generator resolves the element's
/// namespace to its real type and honors x:FieldModifier.
/// </summary>
[Generator]
public sealed class XamlGenerator : IIncrementalGenerator
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var files = context.AdditionalTextsProvider
            .Where(f => f.Path.EndsWith(".xaml", System.StringComparison.OrdinalIgnoreCase))
            .Select((f, ct) => f.GetText(ct)?.ToString() ?? "");
        context.RegisterSourceOutput(files, (spc, text) =>
        {
            var root = XDocument.Parse(text).Root!;
            var cls = (string?)root.Attribute(X + "Class");
            if (cls is null) return;
            var dot = cls.LastIndexOf('.');
            var sb = new StringBuilder();
            sb.AppendLine("#nullable disable");
            sb.AppendLine($"namespace {cls.Substring(0, dot)};");
            sb.AppendLine($"partial class {cls.Substring(dot + 1)}");
            sb.AppendLine("{");
            var named = root.DescendantsAndSelf().Where(e => e.Attribute(X + "Name") is not null).ToList();
            foreach (var e in named)
                sb.AppendLine($"    private global::Microsoft.Maui.Controls.{e.Name.LocalName} {(string)e.Attribute(X + "Name")!};");
            sb.AppendLine("    private void InitializeComponent()");
            sb.AppendLine("    {");
            sb.AppendLine($"        var names = global::Microsoft.Maui.Controls.Xaml.XamlLoader.Load(this, \"{cls}\");");
            foreach (var e in named)
            {
                var name = (string)e.Attribute(X + "Name")!;
                sb.AppendLine($"        {name} = (global::Microsoft.Maui.Controls.{e.Name.LocalName})names[\"{name}\"];");
            }
            sb.AppendLine("    }");
            sb.AppendLine("}");
            spc.AddSource(cls + ".xaml.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        });
    }
}
