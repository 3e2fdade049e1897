/*
 * An MSBuild task that deserializes its Parameters XML into XmlCheckerParameters, expands the
 * listed file paths, and requires each listed XPath to select at least one node in every file not
 * excluded for it. GetAllFiles expands wildcard paths, and InitialiseNamespaceManager binds the
 * configured prefixes for each document. CheckForFileExclusion decides per XPath whether a file is
 * tested, and TestXPath does the lookup. A static list of passed paths is shared by every instance
 * in the process, so a file that passed in one run of the task is skipped in later runs. The first
 * failing XPath logs an error and ends the task.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using Zalmetia.Blueprint.Xml;
using Zalmetia.Blueprint.Xml.Serialization;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    public class XmlChecker : Task
    {
        private String _parameters;
        private XmlCheckerParameters _configuration;

        /// <summary>
        /// Static, so it outlives each task instance; paths are compared as exact, case-sensitive
        /// strings, so the same file written another way, such as relative against absolute, is
        /// checked again.
        /// </summary>
        private static StringCollection _checkedFilePaths = new StringCollection();

        #region Properties
        [Required]
        public String Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }
        #endregion

        #region Task Members

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override Boolean Execute()
        {
            // The Parameters string is the XML text of an XmlCheckerParameters element; its
            // FilePaths, XmlNamespaces and XPathsToCheck drive the rest of Execute.
            _configuration = SimpleXmlSerializer<XmlCheckerParameters>.Deserialize(_parameters);

            Collection<String> filePaths = GetAllFiles(_configuration.FilePaths);

            foreach (String filePath in filePaths)
            {
                if (_checkedFilePaths.Contains(filePath))
                {
                    String skippingCheckingMessage = String.Format(CultureInfo.CurrentCulture, "The XML File '{0}' has already been checked elsewhere, skipping.", filePath);
                    Log.LogMessage(skippingCheckingMessage);
                }
                else
                {
                    XmlDocument document = new XmlDocument();
                    // Load throws if the file is missing or not well-formed, which ends Execute
                    // with an exception rather than a logged XPath failure.
                    document.Load(filePath);
                    // A new manager is built for each document because it must share that
                    // document's NameTable.
                    XmlNamespaceManager manager = InitialiseNamespaceManager(document, _configuration.XmlNamespaces);

                    foreach (CheckedXPath checkedXPath in _configuration.XPathsToCheck)
                    {
                        String testingXPathMessage = String.Format(CultureInfo.CurrentCulture, "Testing XPath '{0}' for XML File '{1}'.", checkedXPath.XPath, filePath);
                        Log.LogMessage(testingXPathMessage);

                        // True means the file is not excluded for this XPath and must be tested.
                        if (CheckForFileExclusion(filePath, checkedXPath.FileExclusions))
                        {
                            if (!TestXPath(document, checkedXPath.XPath, manager))
                            {
                                String failedXPathMessage = String.Format(CultureInfo.CurrentCulture, "The XPath '{0}' for XML File '{1}' failed.", checkedXPath.XPath, filePath);
                                Log.LogError(failedXPathMessage);

                                // Returning here leaves the remaining XPaths and files untested
                                // and keeps this file out of _checkedFilePaths, so a later run
                                // checks it again.
                                return false;
                            }
                        }
                        else
                        {
                            String excludedMessage = String.Format(CultureInfo.CurrentCulture, "The file '{0}' has been excluded for XPath '{1}'.", filePath, checkedXPath.XPath);
                            Log.LogMessage(excludedMessage);
                        }
                    }

                    String succeededXPathsMessage = String.Format(CultureInfo.CurrentCulture, "All XPaths for XML File '{0}' succeeded.", filePath);
                    Log.LogMessage(succeededXPathsMessage);

                    // A path is recorded only after every XPath has either passed or been excluded
                    // for it.
                    _checkedFilePaths.Add(filePath);
                }
            }

            return true;
        }
        #endregion

        #region Private Methods

        private static XmlNamespaceManager InitialiseNamespaceManager(XmlDocument xmlDocument, Collection<XmlNamespace> xmlNamespaces)
        {
            // Prefixes added here are the ones the configured XPaths may use; an XPath with an
            // unbound prefix makes SelectSingleNode throw.
            XmlNamespaceManager manager = new XmlNamespaceManager(xmlDocument.NameTable);
            foreach (XmlNamespace xmlNamespace in xmlNamespaces)
            {
                manager.AddNamespace(xmlNamespace.Id, xmlNamespace.Value);
            }

            return manager;
        }

        private static Boolean TestXPath(XmlDocument xmlDocument, String xpath, XmlNamespaceManager xmlNamespaceManager)
        {
            // Only existence is tested: any matching node passes, and its content is not examined.
            XmlNode node = xmlDocument.SelectSingleNode(xpath, xmlNamespaceManager);
            if (node == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the file is excluded and true when it should be tested. An entry that
        /// is a bare file name, such as web.config, matches that name in any folder. An entry
        /// containing \*.*, such as C:\site\*.*, matches files directly in C:\site but not in
        /// C:\site\sub. Any other entry must equal the full path exactly.
        /// </summary>
        private static Boolean CheckForFileExclusion(String currentTestFilePath, Collection<String> fileExclusionList)
        {
            foreach (String exclusionSuggestion in fileExclusionList)
            {
                // The exclusion path could just be a file name - could apply to any folder.
                if (exclusionSuggestion == Path.GetFileName(exclusionSuggestion))
                {
                    if (exclusionSuggestion == Path.GetFileName(currentTestFilePath))
                    {
                        return false;
                    }
                }
                else
                {
                    // The exlusion path could have a wildcard (*) character - testing the folders only will be sufficient.
                    if (exclusionSuggestion.Contains(@"\*.*"))
                    {
                        String exclusionSuggestionFolder = Path.GetDirectoryName(exclusionSuggestion);
                        String currentTestFolder = Path.GetDirectoryName(currentTestFilePath);
                        // Folder names are compared as plain strings, so subfolders and folders
                        // written another way do not match.
                        if (exclusionSuggestionFolder == currentTestFolder)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The exclude path only applies to a specific file.
                        if (exclusionSuggestion == currentTestFilePath)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Paths with no * are passed through without an existence check, so a missing file fails
        /// later in XmlDocument.Load. A wildcard is only allowed after the last slash.
        /// </summary>
        private static Collection<String> GetAllFiles(Collection<String> filePaths)
        {
            Collection<String> allFiles = new Collection<String>();

            foreach (String filePath in filePaths)
            {
                if (filePath.Contains(@"*"))
                {
                    // Example: for C:\site\*.config, the folder is "C:\site\" and the mask is
                    // "*.config". A forward slash splits it too, and a bare mask searches the
                    // current folder.
                    Int32 lastBackSlashPosition = filePath.LastIndexOfAny(new Char[] { '\\', '/' });

                    String filePathWithNoWildcards = filePath.Substring(0, lastBackSlashPosition + 1);
                    String searchMask = filePath.Substring(lastBackSlashPosition + 1);

                    // AllDirectories makes the mask also match files in every subfolder; a folder
                    // that does not exist makes GetFiles throw.
                    String[] allFilePathsWithMaskApplied = Directory.GetFiles(filePathWithNoWildcards.Length == 0 ? "." : filePathWithNoWildcards, searchMask, SearchOption.AllDirectories);

                    foreach (String item in allFilePathsWithMaskApplied)
                    {
                        allFiles.Add(item);
                    }
                }
                else
                {
                    allFiles.Add(filePath);
                }
            }

            return allFiles;
        }
        #endregion
    }
}
