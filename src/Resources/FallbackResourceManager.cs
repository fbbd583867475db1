using System;
using System.Resources;

namespace Beldavia.Resources
{
	/// <summary>
	/// A ResourceManager that returns a fallback value when a string resource is missing.
	/// </summary>
	public class FallbackResourceManager : ResourceManager
	{
		/// <summary>
		/// Initializes a new instance of the FallbackResourceManager class with the specified base name and Assembly loaded from the specified Type.
		/// </summary>
		/// <param name="type">A Type from which to load an Assembly on which to search for the resources</param>
		public FallbackResourceManager(Type type) :base(type){	}

		/// <summary>
		/// Gets the value of the specified string resource.
		/// </summary>
		/// <param name="name">The name of the resource to get.</param>
		/// <param name="fallbackValue">The value returned by the method if it cannot find the named resource.</param>
		/// <returns>The value of the resource localized for the caller's current Culture settings, or the fallback value if no resource is found.</returns>
		public string GetString(string name, string fallbackValue)
		{
			string value = base.GetString(name);
			
			return value == null ? fallbackValue : value;
		}
	}
}
