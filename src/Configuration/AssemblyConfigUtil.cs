/*
 * Looks up configuration strings keyed by enum members. A value is searched for first in a
 * NameValueCollection section named after an assembly, then in appSettings, and is finally taken
 * from a DefaultValueAttribute on the enum member. Within each collection the member name is tried
 * before any AlternateConfigurationName attributes. Sections and per-member attribute data are
 * read once and cached in static dictionaries shared by all instances and by the static
 * GetConfiguration.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;

namespace Beldavia.Configuration{
	public class AssemblyConfigUtil{
		private readonly string _configSectionName;
		private NameValueCollection _nameValueCollection;
		/// <summary>
		/// Records that the section lookup has run, so a null result is not looked up again on each
		/// access.
		/// </summary>
		private bool _nameValueCollectionChecked;

		private string ConfigSectionName{
			get{
				return _configSectionName;
			}
		}

		private NameValueCollection NameValueCollection{
			get{
				if (!_nameValueCollectionChecked && _nameValueCollection == null){
					_nameValueCollection = GetConfigurationSection(ConfigSectionName);
					_nameValueCollectionChecked = true;
				}
				return _nameValueCollection;
			}
		}

		/// <summary>
		/// Attribute data for one enum member; the shared Empty instance stands for members with no
		/// default value and no alternate names.
		/// </summary>
		private class EnumDescriptor{
			public static readonly EnumDescriptor Empty = new EnumDescriptor();
			public string DefaultValue;
			public string[] AlternateNames;
		}

		public string this[Enum name]{
			get{
				return this.GetConfigurationValue(name);
			}
		}

		#region Constructors
		/// <summary>
		/// Creates a assembly config utility class. This class reads configuration from system configuration or assembly config file.
		/// </summary>
		protected AssemblyConfigUtil(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");
			this._configSectionName = GetConfigurationSectionName(type.Assembly);
		}
		/// <summary>
		/// Creates a assembly config utility class. This class reads configuration from system configuration or assembly config file.
		/// </summary>
		protected AssemblyConfigUtil(Assembly assembly){
			if (assembly == null)
				throw new ArgumentNullException("assembly");
			this._configSectionName = GetConfigurationSectionName(assembly);
		}

		protected AssemblyConfigUtil(string configSectionName){
			this._configSectionName = configSectionName;
		}

		protected AssemblyConfigUtil(){
			this._configSectionName = GetConfigurationSectionName(this.GetType().Assembly);
		}

		/// <summary>
		/// The supplied collection is used directly as the section, since the lazy property only
		/// loads when its field is null.
		/// </summary>
		public AssemblyConfigUtil(NameValueCollection nameValueCollection){
			_nameValueCollection = nameValueCollection;
		}
		#endregion

		protected string GetConfigurationValue(Enum name)
		{
			return GetConfigurationValue(NameValueCollection, name);
		}

		/// <summary>
		/// The section name comes from the assembly that declares the enum type, not from an
		/// instance.
		/// </summary>
		public static string GetConfiguration(Enum name) {
			if (name == null)
				return null;

			// Try getting the assembly Name..
			string assemblyName = GetConfigurationSectionName(name.GetType().Assembly);
			NameValueCollection section = GetConfigurationSection(assemblyName);
			return GetConfigurationValue(section, name);
		}

		private static string GetConfigurationSectionName(Assembly assembly) {
			if (assembly == null)
				throw new ArgumentNullException("assembly");
			string assemblyName = assembly.GetName().Name;

			// Hack for Visual Studio Designer caller assemblies name.. Usually looks like "ab5vcv7vca6d(Beldavia.ActiveX)"..
			// Instead of DesignMode detection :/..
			assemblyName = assemblyName.Replace('(','_');
			// Both brackets become underscores, so a name ending in "(X)" ends in "_X_".
			assemblyName = assemblyName.Replace(')','_');

			return assemblyName;
		}

		/// <summary>
		/// Reads first from the specificed section. If not found, from appSettings section.
		/// </summary>
		private static string GetConfigurationValue(NameValueCollection section,Enum name){
			string value = null;
			if (section != null) {
				value = GetValueFromCollection(name,section);
			}
			
			if (value == null) {
				value = GetValueFromCollection(name,ConfigurationManager.AppSettings);
			}
				
			if (value == null)
				value = GetDefaultEnumValue(name);

			return value;
		}
		
		private static string GetValueFromCollection(Enum name,NameValueCollection collection) {
			if (name == null)
				return null;

			if (collection == null)
				return null;

			// The member name from ToString is the first key tried.
			string value = collection[name.ToString()];
			if (value != null)
				return value;

			EnumDescriptor enumDescriptor = GetEnumDescriptor(name);

			// See if there's a AlternateConfigurationName
			if (enumDescriptor.AlternateNames != null){
				// The first alternate name holding a value wins, in the order GetCustomAttributes
				// returns them.
				foreach (string alternateName in enumDescriptor.AlternateNames){
					value = collection[alternateName];
					if (value != null)
						return value;
				}
			}
			return null;
		}

			
		/// <summary>
		/// Cache by section name; null results are stored as well, so missing or unreadable
		/// sections are not requested again.
		/// </summary>
		private static readonly Dictionary<string, NameValueCollection> configurationSections = new Dictionary<string, NameValueCollection>();

		private static NameValueCollection GetConfigurationSection(string sectionName) {
			if (configurationSections.ContainsKey(sectionName))
				return configurationSections[sectionName];

			NameValueCollection collection = null;
			try {
				// A failing GetSection is swallowed, and a section of another type becomes null
				// through as; both count as missing.
				collection = ConfigurationManager.GetSection(sectionName) as NameValueCollection;
			}
			catch {
			}
			configurationSections.Add(sectionName,collection);
			return collection;
		}
		
		private static string GetDefaultEnumValue(Enum configName) {
			EnumDescriptor enumDescriptor = GetEnumDescriptor(configName);
			return enumDescriptor.DefaultValue;
		}
		
		/// <summary>
		/// Keyed by the boxed enum value, so equal values of the same enum type share one
		/// descriptor.
		/// </summary>
		private static readonly Dictionary<Enum, EnumDescriptor> enumDescriptors = new Dictionary<Enum, EnumDescriptor>();

		private static EnumDescriptor GetEnumDescriptor(Enum configName){
			if (configName==null)
			   throw new ArgumentNullException("configName");

			if (enumDescriptors.ContainsKey(configName))
				return enumDescriptors[configName];


			EnumDescriptor enumDescriptor = EnumDescriptor.Empty;
			string defaultValue = null;
			string[] alternateNames = null;

			// A value with no single member name, such as an undefined number whose ToString gives
			// digits, finds no field, so Empty is cached for it.
			FieldInfo info = configName.GetType().GetField(configName.ToString());
			if (info != null) {
				object[] attrs = info.GetCustomAttributes(typeof(DefaultValueAttribute),true);
				// Only a lone DefaultValueAttribute is read, and its value is stored as text
				// through ToString.
				if (attrs!=null && attrs.Length==1){
					object o = (attrs[0] as System.ComponentModel.DefaultValueAttribute).Value;
					if (o != null)
						defaultValue = o.ToString();
				}

				// See if there are alternate configuration names.
				attrs = info.GetCustomAttributes(typeof(AlternateConfigurationNameAttribute),true);
				if (attrs!=null && attrs.Length>0){
					alternateNames = new string[attrs.Length];
					for (int i = 0; i < attrs.Length; i++){
						AlternateConfigurationNameAttribute attr = attrs[i] as AlternateConfigurationNameAttribute;
						if (attr != null)
							alternateNames[i] = attr.Name;
					}
				}
			}
			// Members without usable attributes are cached with the shared Empty instance instead
			// of a new object.
			if (defaultValue!=null || alternateNames!=null) {
				enumDescriptor = new EnumDescriptor();
				enumDescriptor.DefaultValue = defaultValue;
				enumDescriptor.AlternateNames = alternateNames;
			}
			enumDescriptors.Add(configName,enumDescriptor);
			return enumDescriptor;
		}
	}
}
