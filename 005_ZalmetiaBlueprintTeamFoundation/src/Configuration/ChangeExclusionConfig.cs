/*
 * Holds one excluded server folder in memory; the config section's Read and Write copy it to and
 * from ChangeExclusionConfigElement.
 */
namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class ChangeExclusionConfig
    {
        #region Private Fields

        private string _folder;

        #endregion

        #region Public Properties

        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        #endregion
    }
}
