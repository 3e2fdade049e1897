/*
 * Links a named Team Foundation Server event type to the type that processes it.
 */
using System;

namespace Zalmetia.Blueprint.TeamFoundation.Configuration
{
    public class TeamEventConfig
    {
        #region Private Fields

        private string _name;
        private string _tfsEventType;
        /// <summary>
        /// Stores a Type rather than an instance, so creating the processor is left to whoever
        /// reads it.
        /// </summary>
        private Type _processingType;

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string TfsEventType
        {
            get { return _tfsEventType; }
            set { _tfsEventType = value; }
        }

        public Type ProcessingType
        {
            get { return _processingType; }
            set { _processingType = value; }
        }

        #endregion
    }
}
