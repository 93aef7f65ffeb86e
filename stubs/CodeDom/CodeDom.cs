// Local stand-in for the CodeDom C# compiler (System.CodeDom's CSharpCodeProvider and friends),
// which compiles nothing on .NET 10 (PlatformNotSupportedException). Only the members
// ScriptManager calls; the compile is handed to Roslyn (Microsoft.CodeAnalysis.CSharp) in memory,
// referencing the running app's loaded assemblies plus CompilerParameters.ReferencedAssemblies.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace System.CodeDom.Compiler
{
    public class CompilerParameters
    {
        /// <summary>
        /// Ignored in this stub: the assembly is always emitted to memory and loaded. The CodeDom
        /// provider writes it to a file when this is false.
        /// </summary>
        public bool GenerateInMemory;
        public bool GenerateExecutable;
        // Paths (or names, resolved next to the runtime) of assemblies the source may use.
        public StringCollection ReferencedAssemblies = new StringCollection();
    }

    public class CompilerError
    {
        public string FileName = "";
        public int Line;
        public int Column;
        public string ErrorText = "";
        public bool IsWarning;
    }

    public class CompilerErrorCollection : List<CompilerError>
    {
        public bool HasErrors { get { return this.Any(e => !e.IsWarning); } }
    }

    public class CompilerResults
    {
        public CompilerErrorCollection Errors = new CompilerErrorCollection();
        // The emitted bytes, loaded; null when there are errors.
        public Assembly CompiledAssembly;
    }
}

namespace Microsoft.CSharp
{
    public class CSharpCodeProvider
    {
        public CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            List<SyntaxTree> trees = sources.Select(s => CSharpSyntaxTree.ParseText(s)).ToList();

            Dictionary<string, MetadataReference> refs = new Dictionary<string, MetadataReference>(StringComparer.OrdinalIgnoreCase);
            IEnumerable<string> paths = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.Location != "").Select(a => a.Location)
                .Concat(options.ReferencedAssemblies.Cast<string>());
            string runtimeDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            foreach (string name in paths)
            {
                if (string.IsNullOrEmpty(name)) continue;
                string path = File.Exists(name) ? name : Path.Combine(runtimeDir, name);
                if (File.Exists(path) && !refs.ContainsKey(Path.GetFullPath(path)))
                    refs[Path.GetFullPath(path)] = MetadataReference.CreateFromFile(path);
            }

            CSharpCompilation compilation = CSharpCompilation.Create(
                "Script" + Guid.NewGuid().ToString("N"), trees, refs.Values,
                new CSharpCompilationOptions(options.GenerateExecutable ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary));

            CompilerResults results = new CompilerResults();
            using (MemoryStream ms = new MemoryStream())
            {
                Microsoft.CodeAnalysis.Emit.EmitResult emitted = compilation.Emit(ms);
                foreach (Diagnostic d in emitted.Diagnostics)
                {
                    if (d.Severity != DiagnosticSeverity.Error && d.Severity != DiagnosticSeverity.Warning) continue;
                    FileLinePositionSpan span = d.Location.GetLineSpan();
                    results.Errors.Add(new CompilerError
                    {
                        FileName = span.Path ?? "",
                        Line = span.StartLinePosition.Line + 1,
                        Column = span.StartLinePosition.Character + 1,
                        ErrorText = d.GetMessage(),
                        IsWarning = d.Severity == DiagnosticSeverity.Warning
                    });
                }
                if (emitted.Success)
                    results.CompiledAssembly = Assembly.Load(ms.ToArray());
            }
            return results;
        }
    }
}
