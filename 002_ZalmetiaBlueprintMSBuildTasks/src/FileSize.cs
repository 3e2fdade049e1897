/*
 * Checks that each listed file's size, counted in whole thousands of bytes, is at most Size, at
 * least Size, or with both flags set exactly Size. Each file's size is logged, and the task fails
 * at the first file outside the limit.
 */
using System;
using System.IO;
using System.Globalization;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Zalmetia.Blueprint.MSBuild.Tasks
{
    public class FileSize : Task
    {
        private ITaskItem[] _filePaths;
        private int _size;
        private bool _maximum;
        private bool _minimum;

        [Required]
        public ITaskItem[] FilePaths
        {
            get { return _filePaths; }
            set { _filePaths = value; }
        }
        
        [Required]
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }
        
        [Required]
        public bool Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        [Required]
        public bool Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public override bool Execute()
        {
            Log.LogMessage("Started FileSize task.");

            // With neither flag set, the task logs an error and fails before it looks at any file.
            if(!Maximum && !Minimum)
            {
                string noIndicatorMessage = string.Format(CultureInfo.CurrentCulture,
                    "The '{0}' and '{1}' indicators were both set to false, indicating no limit.",
                    "Maximum", "Minimum");
                Log.LogError(noIndicatorMessage);
                return false;
            }

            foreach(ITaskItem item in FilePaths)
            {
                FileInfo file = new FileInfo(item.ItemSpec);
                string fileFullName = file.FullName;
                // Integer division truncates, so a 2,999-byte file counts as 2. FileInfo.Length
                // throws FileNotFoundException for a missing file, and Convert.ToInt32 throws
                // OverflowException for files larger than Int32.MaxValue bytes.
                int fileSize = Convert.ToInt32(file.Length) / 1000;

                string message = string.Format(CultureInfo.CurrentCulture,
                        "File '{0}' has size of '{1}'.", fileFullName, fileSize);
                Log.LogMessage(MessageImportance.Normal, message);
                
                // Each check returns at once, so later files are neither logged nor checked. With
                // both flags true and Size 5, only a size of exactly 5 passes.
                if(Maximum && fileSize > Size)
                {
                    string maxMessage = string.Format(CultureInfo.CurrentCulture,
                        "File '{0}' of size '{1}' exceeded the limit of '{2}'.", fileFullName, fileSize, Size);
                    Log.LogError(maxMessage);
                    return false;
                }

                if(Minimum && fileSize < Size)
                {
                    string minMessage = string.Format(CultureInfo.CurrentCulture,
                        "File '{0}' of size '{1}' was below the limit of '{2}'.", fileFullName, fileSize, Size);
                    Log.LogError(minMessage);
                    return false;
                }
            }

            Log.LogMessage("Finished FileSize task.");

            return true;
        }
    }
}
