// Stand-in for Sandcastle's MRefBuilder, which writes the reflection data of assemblies that the
// documentation build reads. MRefBuilder.exe "a.dll" ... /out:"file.xml" writes file.xml as
//   <reflection><assembly name="A" version="1.0.0.0"><namespace name="N"><type name="T" kind="class">
//   <member name="M" kind="Method">Void M()</member></type></namespace></assembly></reflection>
// with the public types and members of each named assembly. A name may hold wildcards in its file
// part; a missing file, or a wildcard that matches none, exits nonzero with a message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace MRefBuilderStandIn
{
    public static class Program
    {
        private const string _outOption = "/out:";

        public static int Main(string[] args)
        {
            string outputPath = null;
            List<string> assemblyPaths = new List<string>();
            foreach (string argument in args)
            {
                // Each argument other than /out: is taken as an assembly path, so options the real
                // MRefBuilder accepts, such as /dep: or /config:, end here with exit code 1.
                if (argument.StartsWith(_outOption, StringComparison.OrdinalIgnoreCase))
                {
                    outputPath = argument.Substring(_outOption.Length);
                    continue;
                }

                string[] matches = Expand(argument);
                if (matches.Length == 0)
                {
                    Console.Error.WriteLine(string.Format(CultureInfo.CurrentCulture, "The assembly '{0}' could not be found.", argument));
                    return 1;
                }
                assemblyPaths.AddRange(matches);
            }
            if (outputPath == null || assemblyPaths.Count == 0)
            {
                Console.Error.WriteLine("Usage: MRefBuilder.exe \"a.dll\" ... /out:\"file.xml\"");
                return 2;
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(outputPath, settings))
            {
                // The real tool writes an assemblies list followed by an apis list of api elements
                // keyed by member ID; this stub nests namespace, type and member elements under
                // each assembly instead.
                writer.WriteStartElement("reflection");
                foreach (string path in assemblyPaths)
                {
                    WriteAssembly(writer, Assembly.LoadFrom(path));
                }
                writer.WriteEndElement();
            }
            Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "Wrote the reflection data of {0} assemblies to '{1}'.", assemblyPaths.Count, outputPath));
            return 0;
        }

        private static string[] Expand(string path)
        {
            string fileName = Path.GetFileName(path);
            if (fileName.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                return File.Exists(path) ? new[] { path } : new string[0];
            }
            string folder = Path.GetDirectoryName(path);
            folder = string.IsNullOrEmpty(folder) ? "." : folder;
            return Directory.Exists(folder) ? Directory.GetFiles(folder, fileName).OrderBy(file => file, StringComparer.Ordinal).ToArray() : new string[0];
        }

        private static void WriteAssembly(XmlWriter writer, Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            writer.WriteStartElement("assembly");
            writer.WriteAttributeString("name", name.Name);
            writer.WriteAttributeString("version", name.Version.ToString());
            foreach (IGrouping<string, Type> types in assembly.GetExportedTypes().OrderBy(type => type.FullName, StringComparer.Ordinal).GroupBy(type => type.Namespace ?? string.Empty))
            {
                writer.WriteStartElement("namespace");
                writer.WriteAttributeString("name", types.Key);
                foreach (Type type in types)
                {
                    writer.WriteStartElement("type");
                    writer.WriteAttributeString("name", type.FullName.Substring(types.Key.Length).TrimStart('.'));
                    writer.WriteAttributeString("kind", Kind(type));
                    // Only the public members the type declares itself are listed, whereas the
                    // real tool also reports protected and inherited members.
                    MemberInfo[] members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    foreach (MemberInfo member in members.OrderBy(member => member.ToString(), StringComparer.Ordinal))
                    {
                        writer.WriteStartElement("member");
                        writer.WriteAttributeString("name", member.Name);
                        writer.WriteAttributeString("kind", member.MemberType.ToString());
                        writer.WriteString(member.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static string Kind(Type type)
        {
            if (type.IsInterface)
            {
                return "interface";
            }
            if (type.IsEnum)
            {
                return "enum";
            }
            if (type.IsValueType)
            {
                return "struct";
            }
            return typeof(Delegate).IsAssignableFrom(type) ? "delegate" : "class";
        }
    }
}
