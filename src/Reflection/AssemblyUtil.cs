using System;
using System.Reflection;

namespace Beldavia.Reflection
{
    /// <summary>
    /// Utilities for methods relating to Assemblys.
    /// </summary>
    public static class AssemblyUtil
    {
        /// <summary>
        /// Gets the version number for the specified assembly.
        /// </summary>
        /// <param name="path">The path to the assembly.</param>
        public static string GetVersionNumber(string path)
        {
            // LoadFile needs an absolute path.
            Assembly assembly = Assembly.LoadFile(path);
            return assembly.GetName().Version.ToString();
        }
    }
}
