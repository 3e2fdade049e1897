/*
 * Applies a list of regular-expression find/replace updates to a list of files, then fails when
 * any update's total match count differs from its Expected value. Execute reads two XML documents,
 * the file list and the update list, and calls UpdateFile for each listed file. UpdateFile runs
 * every update in list order against that file and writes the result back. Counts accumulate per
 * update in _results and are checked only after every file has been rewritten.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Zalmetia.Blueprint.Xml.Serialization;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    /// <summary>
    /// Performs bulk updates on files
    /// </summary>
    public class BulkFileUpdate : Task
    {
        /// <summary>
        /// Execute gives each update an entry of 0 before any file is touched, so UpdateFile can
        /// add to it with +=. Counts are totals over all files, not per file.
        /// </summary>
        private readonly Dictionary<XmlUpdate, int> _results = new Dictionary<XmlUpdate, int>();
        private string _filesFileName;
        private string _updatesFileName;
        private bool _ignoreCase;
        private bool _multiline;
        private bool _singleline;
        private XmlUpdates _updates;
        /// <summary>
        /// Execute builds this from the three flags before any file is updated, so the flags must
        /// be set before Execute runs.
        /// </summary>
        private RegexOptions _regexOption;

        /// <summary>
        /// Pass True to ignore case
        /// </summary>
        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }
        
        /// <summary>
        /// Pass True to use multiline mode
        /// </summary>
        public bool Multiline
        {
            get { return _multiline; }
            set { _multiline = value; }
        }
        
        /// <summary>
        /// Pass True if using Singleline mode
        /// </summary>
        public bool Singleline
        {
            get { return _singleline; }
            set { _singleline = value; }
        }

        /// <summary>
        /// The location of the file that the update will be performed one.
        /// </summary>
        [Required]
        public string FilesFileName
        {
            get { return _filesFileName; }
            set { _filesFileName = value; }
        }

        /// <summary>
        /// The location of the update file
        /// </summary>
        [Required]
        public string UpdatesFileName
        {
            get { return _updatesFileName; }
            // Every literal, case-sensitive "[MachineName]" is replaced before the name is stored.
            // For example, "updates.[MachineName].xml" on a machine named BUILD01 becomes
            // "updates.BUILD01.xml". A null value throws NullReferenceException here.
            set { _updatesFileName = GetUpdatesFileName(value); }
        }

        public override bool Execute()
        {
            EnsureFileExists(_filesFileName);

            _regexOption = CreateRegexOptions();

            // load .xml-files.
            string filesFileContent = File.ReadAllText(_filesFileName);
            XmlFiles files = SimpleXmlSerializer<XmlFiles>.Deserialize(filesFileContent);

            // load .xml-updates.
            string updatesFileContent = File.ReadAllText(_updatesFileName);
            _updates = SimpleXmlSerializer<XmlUpdates>.Deserialize(updatesFileContent);

            foreach (XmlUpdate update in _updates.Items)
            {
                // Dictionary.Add throws ArgumentException if two items in the update list compare
                // equal as keys.
                _results.Add(update, 0);
            }

            foreach (string path in files.Items)
            {
                // A missing or read-only file throws IOException, and any files processed earlier
                // stay rewritten.
                EnsureFileExists(path);

                EnsureFileIsWriteable(path);
                
                // Create the regular expression based on the options
                UpdateFile(path);
            }

            // check expected results.
            StringBuilder sb = new StringBuilder();
            // Expected is compared with the total over every file. An update meant to match once
            // in each of three files needs Expected 3, and Expected 0 passes only if the update
            // never matched.
            foreach (XmlUpdate update in _results.Keys)
            {
                int actual = _results[update];
                if (actual != update.Expected)
                {
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "find:{0}; expected:{1}; actual:{2}", update.Find, update.Expected, actual));
                    sb.Append(Environment.NewLine);
                }
            }

            if (sb.Length > 0)
            {
                // Not all expected where met
                string errorMessage = string.Format(CultureInfo.InvariantCulture, "Following expectation were not met:{0}", sb);
                // Execute returns true or throws; it never returns false, and the throw comes
                // after all files have been written.
                throw new BlueprintException(errorMessage);
            }
            return true;
        }

        private static string GetUpdatesFileName(string pattern)
        {
            return pattern.Replace(@"[MachineName]", Environment.MachineName);
        }

        private static void EnsureFileIsWriteable(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            if (fileInfo.IsReadOnly)
            {
                string errorMessage = string.Format(CultureInfo.InvariantCulture, "File is read only {0}" , fileName);
                throw new IOException(errorMessage);
            }
        }

        private static void EnsureFileExists(string fileName)
        {
            if (!File.Exists(fileName))
            {
                string errorMessage = string.Format(CultureInfo.InvariantCulture, "Could not find file {0}", fileName);
                throw new IOException(errorMessage);
            }
        }

        private void UpdateFile(string fileName)
        {
            foreach (XmlUpdate update in _updates.Items)
            {
                int count = 0;
                // The regex is rebuilt for each update and each file from update.Find with the
                // shared options. update.Replace follows .NET substitution syntax, such as $1.
                Regex regex = new Regex(update.Find, _regexOption);

                // The file is re-read for each update, so each update sees the text left by the
                // ones before it, and the order of the update list matters.
                string content = File.ReadAllText(fileName);

                // Matches are counted on the text before replacement, and Replace then rewrites
                // all of them.
                for (Match match = regex.Match(content); match.Success; match = match.NextMatch())
                {
                    count++;
                }

                string newContent = regex.Replace(content, update.Replace);
                File.WriteAllText(fileName, newContent);

                _results[update] += count;
            }
        }

        private RegexOptions CreateRegexOptions()
        {
            RegexOptions options = RegexOptions.None;
            if (_ignoreCase)
            {
                options |= RegexOptions.IgnoreCase;
            }
            if (_multiline)
            {
                options |= RegexOptions.Multiline;
            }
            if (_singleline)
            {
                // Multiline lets ^ and $ match at each line break, and Singleline lets . match a
                // newline; both flags can be combined.
                options |= RegexOptions.Singleline;
            }
            return options;
        }
    }
}
