// Stand-in for the Windows Phone SDK's markup compiler: gives each .xaml with an x:Class its partial
// class, with a field for each x:Name and InitializeComponent(), which loads the .xaml at run time.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlCompiler
{
    /// <summary>
    /// Runs for each .xaml additional file, paired with the ProjectDir build property and the
    /// compilation, and adds nothing when the root has no x:Class; the component URI uses the path
    /// below ProjectDir, or only the file name when ProjectDir is unset or is not a prefix of the
    /// path.
    /// </summary>
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"));
            var projectDir = context.AnalyzerConfigOptionsProvider.Select((o, _) =>
                o.GlobalOptions.TryGetValue("build_property.ProjectDir", out var dir) ? dir : "");
            context.RegisterSourceOutput(files.Combine(projectDir).Combine(context.CompilationProvider),
                (output, input) => Generate(output, input.Left.Left, input.Left.Right, input.Right));
        }

        static void Generate(SourceProductionContext output, AdditionalText file, string projectDir, Compilation compilation)
        {
            XElement root = XElement.Parse(file.GetText().ToString());
            string cls = (string)root.Attribute(X + "Class");
            if (cls == null)
                return;
            string path = file.Path;
            if (projectDir != "" && path.StartsWith(projectDir))
                path = path.Substring(projectDir.Length);
            else
                path = Path.GetFileName(path);
            path = path.Replace('\\', '/');

            var named = root.Descendants()
                .Where(e => e.Attribute(X + "Name") != null && !e.Ancestors().Any(a => a.Name.LocalName == "DataTemplate"))
                .Select(e => new { Name = (string)e.Attribute(X + "Name"), Type = TypeOf(e, compilation) })
                .ToList();

            int dot = cls.LastIndexOf('.');
            var code = new StringBuilder();
            code.AppendLine("namespace " + cls.Substring(0, dot) + " {");
            code.AppendLine("partial class " + cls.Substring(dot + 1) + " {");
            foreach (var n in named)
                code.AppendLine("internal " + n.Type + " " + n.Name + ";");
            code.AppendLine("private bool _contentLoaded;");
            code.AppendLine("public void InitializeComponent() {");
            code.AppendLine("if (_contentLoaded) return;");
            code.AppendLine("_contentLoaded = true;");
            code.AppendLine("global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/" + compilation.AssemblyName + ";component/" + path + "\", global::System.UriKind.Relative));");
            foreach (var n in named)
                code.AppendLine("this." + n.Name + " = (" + n.Type + ")this.FindName(\"" + n.Name + "\");");
            code.AppendLine("}\n}\n}");
            output.AddSource(cls + ".g.cs", SourceText.From(code.ToString(), Encoding.UTF8));
        }

        // The element's type through its xmlns: the presentation namespace stands for the
        // System.Windows namespaces, clr-namespace:X;assembly=Y for X, whatever the assembly.
        static string TypeOf(XElement e, Compilation compilation)
        {
            string ns = e.Name.NamespaceName;
            var candidates = ns == Presentation ? DefaultNamespaces
                : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] };
            foreach (string candidate in candidates)
            {
                var type = compilation.GetTypeByMetadataName(candidate + "." + e.Name.LocalName);
                if (type != null)
                    return "global::" + type.ToDisplayString();
            }
            return "global::" + candidates[0] + "." + e.Name.LocalName;
        }
    }
}
