using System;

namespace Zalmetia.Blueprint
{
    /// <summary>
    /// Holds one instance of T per process, made through T's parameterless constructor, public or not.
    /// </summary>
    public static class GenericSingleton<T> where T : class
    {
        private static readonly object _lock = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = (T)Activator.CreateInstance(typeof(T), true);
                    }
                    return _instance;
                }
            }
        }
    }
}
