/*
 * An MSBuild task that finds assembly files under a folder, loads each one and checks every public
 * class deriving from WebService for a WebServiceBinding attribute that claims WS-I Basic Profile
 * 1.1. Execute resolves the folder with GetDirectoryToSearch, then collects candidate files with
 * GetAssemblyInfos, which asks GetSearchOption whether to recurse. It then filters types through
 * IsTypeWebService and ConformsToBasicProfile. A nonconforming class makes the task return false,
 * but the loop goes on so that every class is still reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web.Services;

using Zalmetia.Blueprint.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    /// <summary>
    /// This is a MSBuild task class.
    /// It checks the WSI Profile setting in web services.
    /// </summary>
    public class WebServiceWsiProfileChecker : Task
    {
        /// <summary>
        /// Relative folder used when DirectoryToSearch is null or empty, so the search runs from
        /// the process's current directory.
        /// </summary>
        private const String _currentDirectory = ".";

        private Boolean _searchSubDirectories;
        private String _directoryToSearch;
        /// <summary>
        /// Each item's ItemSpec is a file pattern such as *.dll; when the array is null or empty,
        /// the task uses the *.dll and *.exe patterns in SearchPatterns instead.
        /// </summary>
        private ITaskItem[] _searchFilters;

        public Boolean SearchSubDirectories
        {
            get { return _searchSubDirectories; }
            set { _searchSubDirectories = value; }
        }

        public String DirectoryToSearch
        {
            get { return _directoryToSearch; }
            set { _directoryToSearch = value; }
        }

        public ITaskItem[] SearchFilters
        {
            get { return _searchFilters; }
            set { _searchFilters = value; }
        }

        #region ITask Member

        public override Boolean Execute()
        {
            DirectoryInfo parentDirectory = GetDirectoryToSearch();

            FileInfo[] assemblyInfos = GetAssemblyInfos(parentDirectory);

            Boolean allConformsToBasicProfile = true;

            foreach (FileInfo assemblyInfo in assemblyInfos)
            {
                // Only files that FileSystem.IsAssembly accepts are loaded; other files matched by
                // the patterns are skipped without a message.
                if (FileSystem.IsAssembly(assemblyInfo.FullName))
                {
                    String checkingAssemblyMessage = String.Format(CultureInfo.CurrentCulture, "Checking assembly '{0}'.", assemblyInfo.FullName);
                    Log.LogMessage(MessageImportance.Normal, checkingAssemblyMessage);

                    // LoadFrom loads the assembly into the build process so its types can be
                    // reflected over; GetTypes also returns non-public types, which the IsPublic
                    // test below drops.
                    Type[] types = Assembly.LoadFrom(assemblyInfo.FullName).GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.IsClass && type.IsPublic && IsTypeWebService(type))
                        {
                            if (ConformsToBasicProfile(type))
                            {
                                String conformsToBasicProfileMessage = String.Format(CultureInfo.CurrentCulture, "The Web Service Type '{0}' in assembly '{1}' conforms to the WSI Basic Profile 1.1.", type.FullName, assemblyInfo.FullName);
                                Log.LogMessage(MessageImportance.Low, conformsToBasicProfileMessage);
                            }
                            else
                            {
                                String doesNotConformToBasicProfileMessage = String.Format(CultureInfo.CurrentCulture, "The Web Service Type '{0}' in assembly '{1}' did not conform to the WSI Basic Profile 1.1.", type.FullName, assemblyInfo.FullName);
                                // A failure is logged as a high-importance message rather than
                                // through LogError, so the build learns of it only through the
                                // false return value.
                                Log.LogMessage(MessageImportance.High, doesNotConformToBasicProfileMessage);

                                allConformsToBasicProfile = false;
                            }
                        }
                    }
                }
            }

            return allConformsToBasicProfile;
        }

        #endregion

        #region Private Methods

        private DirectoryInfo GetDirectoryToSearch()
        {
            // The default is written back into the field, so DirectoryToSearch reads "." after
            // Execute when it was left empty.
            if (String.IsNullOrEmpty(DirectoryToSearch))
            {
                _directoryToSearch = _currentDirectory;
            }

            return new DirectoryInfo(DirectoryToSearch);
        }

        private FileInfo[] GetAssemblyInfos(DirectoryInfo parentDirectory)
        {
            List<FileInfo> assemblyInfos = new List<FileInfo>();

            if ((SearchFilters == null) ||
                (SearchFilters.Length < 1))
            {
                // Both patterns use the same SearchOption, so SearchSubDirectories applies equally
                // to .dll and .exe files.
                FileInfo[] assemblies = parentDirectory.GetFiles(SearchPatterns.Assemblies, GetSearchOption());
                FileInfo[] executables = parentDirectory.GetFiles(SearchPatterns.Executables, GetSearchOption());

                assemblyInfos.AddRange(assemblies);
                assemblyInfos.AddRange(executables);
            }
            else
            {
                // Results of all filters are appended in order; a file matched by two filters
                // appears twice and is checked twice.
                foreach (ITaskItem searchFilter in _searchFilters)
                {
                    assemblyInfos.AddRange(parentDirectory.GetFiles(searchFilter.ItemSpec, GetSearchOption()));
                }
            }

            return assemblyInfos.ToArray();
        }

        private SearchOption GetSearchOption()
        {
            if (SearchSubDirectories)
            {
                return SearchOption.AllDirectories;
            }

            return SearchOption.TopDirectoryOnly;
        }

        private static Boolean IsTypeWebService(Type type)
        {
            // Walks up the base-type chain. For example, MyService : BaseService : WebService
            // returns true on the third call, while a class whose chain reaches Object first
            // returns false. Execute passes only classes, whose chain ends at Object.
            if (type == typeof(WebService))
            {
                return true;
            }
            else if (type == typeof(Object))
            {
                return false;
            }
            else
            {
                return IsTypeWebService(type.BaseType);
            }
        }

        private static Boolean ConformsToBasicProfile(Type webServiceType)
        {
            // Passing true includes attributes declared on base classes, so a service counts a
            // binding declared on its base.
            Object[] attributes = webServiceType.GetCustomAttributes(typeof(WebServiceBindingAttribute), true);
            foreach (WebServiceBindingAttribute attribute in attributes)
            {
                // ConformsTo must equal BasicProfile1_1 exactly, so a binding set to None or to
                // any other value does not count; one matching attribute among several is enough.
                if (attribute.ConformsTo == WsiProfiles.BasicProfile1_1)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Private Structures

        /// <summary>
        /// Default file patterns used when SearchFilters is null or empty.
        /// </summary>
        private struct SearchPatterns
        {
            public const String Assemblies = "*.dll";
            public const String Executables = "*.exe";
        }

        #endregion
    }
}
