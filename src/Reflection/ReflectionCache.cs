/*
 * Resolves an overloaded method from its name and the runtime types of its arguments, and
 * remembers each answer in one process-wide synchronized Hashtable. GetMethodInfo builds a string
 * key from the kind (static or instance), the type, the name and each argument type. On a hit it
 * returns the cached method; otherwise FindMethod scans the methods of that kind, public or not
 * and static ones inherited too, and keeps the most specific one that Fits. A lookup that finds
 * nothing caches null as well.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace Beldavia.Reflection
{
	/// <summary>
	/// Finds the method of a name whose parameters take arguments of the given runtime types,
	/// public or not, and keeps what it found. A null argument type stands for a null argument,
	/// which fits any reference-type parameter.
	/// </summary>
	public static class ReflectionCache
	{
		private static readonly Hashtable _methods = Hashtable.Synchronized(new Hashtable());

		public static MethodInfo GetStaticMethodInfo(Type type, string name, Type[] argTypes)
		{
			return GetMethodInfo(type, name, argTypes, BindingFlags.Static);
		}

		public static MethodInfo GetInstanceMethodInfo(Type type, string name, Type[] argTypes)
		{
			return GetMethodInfo(type, name, argTypes, BindingFlags.Instance);
		}

		private static MethodInfo GetMethodInfo(Type type, string name, Type[] argTypes, BindingFlags kind)
		{
			if (argTypes == null)
				argTypes = Type.EmptyTypes;

			StringBuilder key = new StringBuilder();
			// Assembly-qualified names keep same-named types from different assemblies apart. A
			// null argument is written as the word null, so a key looks like
			// "Static|<type>|Parse|null".
			key.Append(kind).Append('|').Append(type.AssemblyQualifiedName).Append('|').Append(name);
			foreach (Type argType in argTypes)
				key.Append('|').Append(argType == null ? "null" : argType.AssemblyQualifiedName);

			string cacheKey = key.ToString();
			// The check uses ContainsKey rather than a null test of the stored value. A cached
			// miss, stored as null, is therefore returned without searching again.
			if (_methods.ContainsKey(cacheKey))
				return (MethodInfo)_methods[cacheKey];

			MethodInfo found = FindMethod(type, name, argTypes, kind);
			_methods[cacheKey] = found;
			return found;
		}

		private static MethodInfo FindMethod(Type type, string name, Type[] argTypes, BindingFlags kind)
		{
			// For one string argument, both M(object) and M(string) fit. M(string)'s parameter
			// types fit M(object), so M(string) wins whichever order the two are scanned in. When
			// neither accepts the other's types, the one seen first is kept.
			MethodInfo best = null;
			BindingFlags flags = kind | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			foreach (MethodInfo method in type.GetMethods(flags))
			{
				// Open generic definitions are skipped because runtime argument types cannot fill
				// their type parameters here.
				if (method.Name != name || method.IsGenericMethodDefinition)
					continue;

				ParameterInfo[] parameters = method.GetParameters();
				if (!Fits(parameters, argTypes))
					continue;

				// Of two that fit, the one whose parameters the other's accept is more specific.
				if (best == null || Fits(best.GetParameters(), GetParameterTypes(parameters)))
					best = method;
			}
			return best;
		}

		private static bool Fits(ParameterInfo[] parameters, Type[] argTypes)
		{
			if (parameters.Length != argTypes.Length)
				return false;

			for (int i = 0; i < parameters.Length; i++)
			{
				Type parameterType = parameters[i].ParameterType;
				if (argTypes[i] == null)
				{
					// A null argument rules out only non-nullable value types. M(int) is rejected
					// for it, while M(int?) and M(string) both fit.
					if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
						return false;
				}
				else if (!parameterType.IsAssignableFrom(argTypes[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static Type[] GetParameterTypes(ParameterInfo[] parameters)
		{
			Type[] types = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				types[i] = parameters[i].ParameterType;
			return types;
		}
	}
}
