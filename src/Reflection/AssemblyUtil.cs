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
            // Only the assembly's name is read, so the file is neither loaded nor kept locked.
            return AssemblyName.GetAssemblyName(path).Version.ToString();
        }
    }
}
