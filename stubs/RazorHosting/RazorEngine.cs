// Stand-in for RazorHosting (a Razor template host, not served by any package registry here):
// the engine the record windows compile their page templates with. A template is turned into
// C# by System.Web.Razor (class derived from T) and compiled by CodeDom's C# compiler into a
// dll under Configuration.TempAssemblyPath; the template class is the dll's first type.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;

namespace RazorHosting
{
    public class RazorEngineConfiguration
    {
        public RazorEngineConfiguration()
        {
            TempAssemblyPath = Path.GetTempPath();
        }

        /// <summary>Also loads the compiled dll into memory; the dll is written to TempAssemblyPath either way.</summary>
        public bool CompileToMemory { get; set; }

        public string TempAssemblyPath { get; set; }
    }

    public class RazorEngine<TBaseTemplateType> where TBaseTemplateType : RazorTemplateBase
    {
        private readonly Dictionary<string, Assembly> compiled = new Dictionary<string, Assembly>();

        public RazorEngine()
        {
            Configuration = new RazorEngineConfiguration();
        }

        public RazorEngineConfiguration Configuration { get; private set; }

        /// <summary>Why the last compile or render failed; empty after a success.</summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Compiles the template and returns the path of the dll; null, with ErrorMessage set, when
        /// the generated C# doesn't compile. Referenced assemblies named without a folder are looked up in the
        /// program's folder.
        /// </summary>
        public string ParseAndCompileTemplate2(string[] referencedAssemblies, TextReader templateSource)
        {
            ErrorMessage = string.Empty;
            string className = "RazorTemplate_" + Guid.NewGuid().ToString("N");
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage());
            host.DefaultBaseClass = typeof(TBaseTemplateType).FullName;
            host.DefaultNamespace = "RazorHosting.Templates";
            host.DefaultClassName = className;
            var context = new GeneratedClassContext("Execute", "Write", "WriteLiteral");
            context.ResolveUrlMethodName = "Href";
            host.GeneratedClassContext = context;
            host.NamespaceImports.Add("System");
            host.NamespaceImports.Add("System.Collections.Generic");
            host.NamespaceImports.Add("System.Linq");
            host.NamespaceImports.Add("System.Text");

            // Razor's parser errors (such as an unbraced if, which the client's own template
            // generator writes) still leave usable code: the C# compile below decides, and the
            // parser errors are reported with its errors.
            GeneratorResults razor = new RazorTemplateEngine(host).GenerateCode(templateSource);
            string parserErrors = string.Join(Environment.NewLine, razor.ParserErrors.Select(x => x.Location + ": " + x.Message));

            string folder = Configuration.TempAssemblyPath;
            if (Path.DirectorySeparatorChar != '\\')
            {
                folder = folder.Replace('\\', Path.DirectorySeparatorChar);
            }
            Directory.CreateDirectory(folder);

            var parameters = new CompilerParameters();
            parameters.GenerateInMemory = Configuration.CompileToMemory;
            parameters.OutputAssembly = Path.Combine(folder, className + ".dll");
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Core.dll");
            parameters.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
            parameters.ReferencedAssemblies.Add(typeof(RazorTemplateBase).Assembly.Location);
            if (typeof(TBaseTemplateType).Assembly != typeof(RazorTemplateBase).Assembly)
            {
                parameters.ReferencedAssemblies.Add(typeof(TBaseTemplateType).Assembly.Location);
            }
            foreach (string reference in referencedAssemblies ?? new string[0])
            {
                parameters.ReferencedAssemblies.Add(Locate(reference));
            }

            CompilerResults results;
            using (var compiler = new CSharpCodeProvider())
            {
                results = compiler.CompileAssemblyFromDom(parameters, razor.GeneratedCode);
            }
            if (results.Errors.HasErrors)
            {
                var errors = new StringBuilder();
                foreach (CompilerError error in results.Errors)
                {
                    if (!error.IsWarning)
                    {
                        errors.AppendLine(error.Line + ": " + error.ErrorText);
                    }
                }
                ErrorMessage = parserErrors + Environment.NewLine + errors.ToString();
                return null;
            }
            return parameters.OutputAssembly;
        }

        /// <summary>Compiles and loads the template; returns the assembly's name, which RenderTemplateFromAssembly takes.</summary>
        public string ParseAndCompileTemplate(string[] referencedAssemblies, TextReader templateSource)
        {
            string path = ParseAndCompileTemplate2(referencedAssemblies, templateSource);
            if (path == null)
            {
                return null;
            }
            Assembly assembly = Assembly.LoadFrom(path);
            compiled[assembly.FullName] = assembly;
            return assembly.FullName;
        }

        /// <summary>Runs a template compiled by ParseAndCompileTemplate with the context; null, with ErrorMessage set, on failure.</summary>
        public string RenderTemplateFromAssembly(string assemblyId, object context)
        {
            ErrorMessage = string.Empty;
            Assembly assembly;
            if (assemblyId == null || !compiled.TryGetValue(assemblyId, out assembly))
            {
                ErrorMessage = "No compiled template " + assemblyId;
                return null;
            }
            try
            {
                var template = (RazorTemplateBase)Activator.CreateInstance(assembly.GetTypes()[0]);
                template.Context = context;
                template.Execute();
                return template.Response.ToString();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return null;
            }
        }

        private static string Locate(string reference)
        {
            if (Path.IsPathRooted(reference))
            {
                return reference;
            }
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reference);
            if (File.Exists(local))
            {
                return local;
            }
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x =>
                !x.IsDynamic && !string.IsNullOrEmpty(x.Location) &&
                string.Equals(Path.GetFileName(x.Location), reference, StringComparison.OrdinalIgnoreCase));
            return loaded != null ? loaded.Location : reference;
        }
    }

    public static class RazorEngineFactory<TBaseTemplateType> where TBaseTemplateType : RazorTemplateBase
    {
        /// <summary>Templates run in the caller's AppDomain: the engine is created right here.</summary>
        public static RazorEngine<TBaseTemplateType> CreateRazorHostInAppDomain()
        {
            return new RazorEngine<TBaseTemplateType>();
        }
    }
}
