using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Beldavia.Win32
{
	/// <summary>
	/// Util class to manipulate registry.
	/// </summary>
	public class RegistryUtil
	{

		/// <summary>The base key of the instance</summary>
		private RegistryKey baseKey;

		/// <summary>
		/// Initializes a new instance of RegistryUtil using 
		/// CompanyName/ProductName as starting key.
		/// </summary>
		public RegistryUtil() : this(Application.CompanyName, Application.ProductName) {}

		/// <summary>
		/// Initializes a new instance of RegistryUtil
		/// </summary>
		/// <param name="baseKey">
		/// The start key that path will be appended to 
		/// when opening keys.
		/// </param>
		/// <param name="path">
		/// The path to the start key
		/// </param>
		public RegistryUtil(RegistryKey baseKey, string path) 
		{
			this.baseKey = GetRegistryKey(baseKey, path);
		}

		/// <summary>
		/// Initializes a new instance of RegistryUtil using starting key 
		/// LocalMachine.
		/// </summary>
		public RegistryUtil(string path) : this(Registry.LocalMachine, path) {}

		/// <summary>
		/// Initializes a new instance of RegistryUtil using starting key 
		/// LocalMachine.
		/// </summary>
		public RegistryUtil(string manufacturerName, string productName)
			: this(Registry.LocalMachine, "Software/" + manufacturerName +
				"/" + productName) {}

		/// <summary>
		/// Returns the base RegistryKey.LocalMachine key.
		///	</summary>
		public static RegistryKey LocalMachine { get { return Registry.LocalMachine; } }
		/// <summary>
		/// Returns the base RegistryKey.ClassesRoot key.
		///	</summary>
		public static RegistryKey ClassesRoot { get { return Registry.ClassesRoot; } }
		/// <summary>
		/// Returns the base RegistryKey.CurrentConfig key.
		///	</summary>
		public static RegistryKey CurrentConfig { get { return Registry.CurrentConfig; } }
		/// <summary>
		/// Returns the base RegistryKey.CurrentUser key.
		///	</summary>
		public static RegistryKey CurrentUser { get { return Registry.CurrentUser; } }
		/// <summary>
		/// Returns the base RegistryKey.DynData key.
		///	</summary>
		public static RegistryKey DynData { get { return Registry.DynData; } }
		/// <summary>
		/// Returns the base RegistryKey.PerformanceData key.
		///	</summary>
		public static RegistryKey PerformanceData { get { return Registry.PerformanceData; } }
		/// <summary>
		/// Returns the base RegistryKey.Users key.
		///	</summary>
		public static RegistryKey Users { get { return Registry.Users; } }
		
		/// <summary>
		/// Returns the value of the value with the specified name.
		/// </summary>
		public object GetValue(string name) 
		{
			return baseKey.GetValue(name);
		}

		/// <summary>
		/// Returns the value of the value with the specified name as a 
		/// string.
		/// </summary>
		public string GetValueAsString(string name) 
		{
			return GetValueAsString(name, null);
		}

		/// <summary>
		/// Returns the value of the value with the specified name as a 
		/// string with a specified default value returned if the value or 
		/// the registry key doesn't exist.
		/// </summary>
		public string GetValueAsString(string name, string defaultValue) 
		{
			object obj = GetValue(name);
			if (obj != null) 
				return obj.ToString();
			else
				return defaultValue;
		}

		/// <summary>
		/// Returns the value of the value with the specified name as an 
		/// integer.
		/// </summary>
		public int GetValueAsInt(string name) 
		{
			return Int32.Parse(GetValueAsString(name));
		}

		/// <summary>
		/// Returns the value of the value with the specified name as a 
		/// boolean, returns false if either the value doesn't exist or if 
		/// the value can not be converted into a boolean.
		/// </summary>
		public bool GetValueAsBool(string name) 
		{
			return GetValueAsBool(name, false);
		}

		/// <summary>
		/// Returns the value of the value with the specified name as a 
		/// boolean with a specified default value returned if the value 
		/// of the registry key doesn't exist or cannot be converted to 
		/// a boolean value.
		/// </summary>
		public bool GetValueAsBool(string name, bool defaultValue) 
		{
			string value = GetValueAsString(name);
			if (value != null) {
				try {
					return Boolean.Parse(value);
				} catch {}
			}
			return defaultValue;
		}

		/// <summary>
		/// Returns true if the value with the specified name exists.
		/// </summary>
		public bool Exists(string name) 
		{
			return baseKey.GetValue(name) != null;
		}

		/// <summary>
		/// Returns a key below the specified baseKey with the specified
		/// path.
		/// </summary>
		/// <param name="baseKey">the key where the specified path starts</param>
		/// <param name="path">the path to the key that shall be created.</param>
		public static RegistryKey GetRegistryKey(
			RegistryKey baseKey, string path) 
		{
			RegistryKey key = baseKey.OpenSubKey(path, true);
			if (key == null) 
			{
				path = path.Replace("/", "\\");
				// try to find the "root key"
				string[] components = path.Split('\\');
				key = baseKey;				
				int startIndex = 0;
				for (int i = components.Length -1; i > 0; i--) 
				{
					key = baseKey.OpenSubKey(
						String.Join("\\", components, 0, i), false);
					if (key != null) 
					{
						startIndex = i;
						break;
					}
				}
				// startIndex is where the new keys shall be created.
				for (int i = startIndex; i < components.Length; i++) 
				{
					RegistryKey newKey = baseKey.OpenSubKey(
						String.Join("\\", components, 0, i + 1), true);
					if (newKey == null) 
					{
						newKey = baseKey.CreateSubKey(
							String.Join("\\", components, 0, i + 1));
					}
					if (key != null && key != baseKey)
						key.Close();
					key = newKey;
				}
			}
			return key;
		}

		/// <summary>
		/// Sets the value of the value with the specified name.
		/// </summary>
		public void SetValue(string name, object value) 
		{
			baseKey.SetValue(name, value);
		}

		/// <summary>
		/// Deletes the registry value with the name the specified names.
		/// </summary>
		/// <param name="name">The name of the registry value.</param>
		public void DeleteValue(string name)
		{
			baseKey.DeleteValue(name, false);
		}
	}
}
