using System;
using System.Resources;

namespace Beldavia.Properties
{
	/// <summary>
	/// Strongly typed access to the strings of Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
					_resourceManager = new ResourceManager("Beldavia.Properties.Resources", typeof(Resources).Assembly);
				return _resourceManager;
			}
		}

		internal static string ThisCacheIsOnlyIntendedForDeserialziation
		{
			get { return ResourceManager.GetString("ThisCacheIsOnlyIntendedForDeserialziation"); }
		}

		internal static string ThisCacheIsOnlyIntendedForSerialization
		{
			get { return ResourceManager.GetString("ThisCacheIsOnlyIntendedForSerialization"); }
		}
	}
}
