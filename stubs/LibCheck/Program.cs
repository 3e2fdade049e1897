// Stand-in for LibCheck, the tool that stores the public API of assemblies and reports the changes
// between two stores. It reads RefFiles/ under the current folder, as the real tool does.
//   libcheck -store Full <store> -full <folder>
//     writes into the folder <store> one file <assembly file>.api per assembly in <folder>, listing its
//     public types and members one a line, leaving out the files that RefFiles/ignorefiles.txt names
//     (one file name a line).
//   libcheck -compare <store1> <store2> -out <folder>
//     writes <folder>/<store1>to<store2>.txt: RefFiles/header.txt, then the entries that <store2> has
//     removed and added against <store1>.
// Wrong arguments or a missing folder exit nonzero with a message on standard error. ChurnReport.dll,
// ComCompat.dll and SigHelper.dll beside this file are blank placeholders for parts of the real tool
// that this one does not need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LibCheckStandIn
{
    public static class Program
    {
        private const string _usage = "Usage: libcheck -store Full <store> -full <folder> | libcheck -compare <store1> <store2> -out <folder>";
        private const string _storeFileExtension = ".api";

        public static int Main(string[] args)
        {
            try
            {
                if (args.Length == 5 && IsOption(args[0], "-store") && IsOption(args[1], "Full") && IsOption(args[3], "-full"))
                {
                    return Store(args[2], args[4]);
                }
                if (args.Length == 5 && IsOption(args[0], "-compare") && IsOption(args[3], "-out"))
                {
                    return Compare(args[1], args[2], args[4]);
                }
                Console.Error.WriteLine(_usage);
                return 2;
            }
            catch (Exception ex) when (ex is IOException || ex is BadImageFormatException || ex is ReflectionTypeLoadException)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static bool IsOption(string argument, string option)
        {
            return string.Equals(argument, option, StringComparison.OrdinalIgnoreCase);
        }

        private static int Store(string store, string folder)
        {
            if (!Directory.Exists(folder))
            {
                return Fail("The folder '{0}' does not exist.", folder);
            }

            string ignoreFilesPath = Path.Combine("RefFiles", "ignorefiles.txt");
            HashSet<string> ignored = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(ignoreFilesPath))
            {
                ignored.UnionWith(File.ReadAllLines(ignoreFilesPath).Select(line => line.Trim()).Where(line => line.Length > 0));
            }

            Directory.CreateDirectory(store);
            foreach (string file in Directory.GetFiles(folder).OrderBy(file => file, StringComparer.Ordinal))
            {
                string fileName = Path.GetFileName(file);
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if ((extension != ".dll" && extension != ".exe") || ignored.Contains(fileName) || !IsAssembly(file))
                {
                    continue;
                }

                List<string> entries = new List<string>();
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes().OrderBy(type => type.FullName, StringComparer.Ordinal))
                {
                    entries.Add(type.FullName);
                    MemberInfo[] members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    entries.AddRange(members.Select(member => type.FullName + " :: " + member).OrderBy(entry => entry, StringComparer.Ordinal));
                }
                File.WriteAllLines(Path.Combine(store, fileName + _storeFileExtension), entries);
                Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "Stored {0} entries of '{1}' in '{2}'.", entries.Count, fileName, store));
            }
            return 0;
        }

        private static int Compare(string firstStore, string secondStore, string outFolder)
        {
            foreach (string store in new[] { firstStore, secondStore })
            {
                if (!Directory.Exists(store))
                {
                    return Fail("The store '{0}' does not exist.", store);
                }
            }

            HashSet<string> before = ReadStore(firstStore);
            HashSet<string> after = ReadStore(secondStore);
            List<string> removed = before.Where(entry => !after.Contains(entry)).OrderBy(entry => entry, StringComparer.Ordinal).ToList();
            List<string> added = after.Where(entry => !before.Contains(entry)).OrderBy(entry => entry, StringComparer.Ordinal).ToList();

            string headerPath = Path.Combine("RefFiles", "header.txt");
            List<string> report = new List<string>();
            if (File.Exists(headerPath))
            {
                report.AddRange(File.ReadAllLines(headerPath));
            }
            report.Add(string.Format(CultureInfo.CurrentCulture, "Comparison of '{0}' with '{1}'.", firstStore, secondStore));
            report.Add(string.Format(CultureInfo.CurrentCulture, "Removed ({0}):", removed.Count));
            report.AddRange(removed.Select(entry => "  - " + entry));
            report.Add(string.Format(CultureInfo.CurrentCulture, "Added ({0}):", added.Count));
            report.AddRange(added.Select(entry => "  + " + entry));

            Directory.CreateDirectory(outFolder);
            string reportPath = Path.Combine(outFolder, StoreName(firstStore) + "to" + StoreName(secondStore) + ".txt");
            File.WriteAllLines(reportPath, report);
            Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0} removed, {1} added: the report was written to '{2}'.", removed.Count, added.Count, reportPath));
            return 0;
        }

        /// <summary>
        /// Each entry is prefixed with its assembly's file name, so a type moved between assemblies
        /// shows as removed from one and added to the other.
        /// </summary>
        private static HashSet<string> ReadStore(string store)
        {
            HashSet<string> entries = new HashSet<string>(StringComparer.Ordinal);
            foreach (string file in Directory.GetFiles(store, "*" + _storeFileExtension))
            {
                string assemblyFileName = Path.GetFileNameWithoutExtension(file);
                entries.UnionWith(File.ReadAllLines(file).Select(line => assemblyFileName + ": " + line));
            }
            return entries;
        }

        private static string StoreName(string store)
        {
            return Path.GetFileName(store.TrimEnd('/', '\\'));
        }

        private static bool IsAssembly(string file)
        {
            try
            {
                AssemblyName.GetAssemblyName(file);
                return true;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }

        private static int Fail(string format, string argument)
        {
            Console.Error.WriteLine(string.Format(CultureInfo.CurrentCulture, format, argument));
            return 1;
        }
    }
}
