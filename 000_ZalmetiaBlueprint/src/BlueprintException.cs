using System;

namespace Zalmetia.Blueprint
{
    /// <summary>
    /// The exception every Blueprint part throws for a failure of its own.
    /// </summary>
    [Serializable]
    public class BlueprintException : Exception
    {
        public BlueprintException(string message)
            : base(message)
        {
        }

        public BlueprintException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
