using System;
using System.Reflection;

namespace Beldavia.Reflection
{
	/// <summary>
	/// The <see cref="InvokeUtil"/> class includes method for invoking static methods.
	/// </summary>
	public static class InvokeUtil
	{
		/// <summary>
		/// Invokes the static method matching the name and parameters. If no method can be found,
		/// then exception will be raised.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="methodName"></param>
		/// <param name="parameters"></param>
		public static object InvokeStatic<T>(string methodName, params object[] parameters)
		{
			return InvokeCore(typeof(T), null, methodName, parameters);
		}

		/// <summary>
		/// Invokes the method with the given instance that matches the given name and parameters. If
		/// no method is found exception, will be raised.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instance"></param>
		/// <param name="methodName"></param>
		/// <param name="parameters"></param>
		public static object Invoke<T>(T instance, string methodName, params object[] parameters)
		{
			return InvokeCore(typeof(T), instance, methodName, parameters);
		}

		/// <summary>
		/// Invokes a static methods by the given type, method name and parameters.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="methodName"></param>
		/// <param name="parameters"></param>
		public static object InvokeStatic(Type type, string methodName, params object[] parameters)
		{
			return InvokeCore(type, null, methodName, parameters);
		}

		/// <summary>
		/// Invokes a method on the given instance with parameters. If no instance is given,
		/// a static method is looked up; otherwise an instance method is looked up.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="instance"></param>
		/// <param name="methodName"></param>
		/// <param name="parameters"></param>
		private static object InvokeCore(Type type, object instance, string methodName, params object[] parameters)
		{
			if (type == null) { throw new ArgumentNullException("type"); }
			if (methodName == null) { throw new ArgumentNullException("methodName"); }

			MethodInfo member;
			Type[] typeArray = ReflectionUtil.GetTypeArray(parameters);
			bool isStatic = (instance == null);

			if (isStatic)
			{
				member = ReflectionCache.GetStaticMethodInfo(type, methodName, typeArray);
			}
			else
			{
				member = ReflectionCache.GetInstanceMethodInfo(type, methodName, typeArray);
			}

			if (member == null)
			{
				throw new TypeReflectionException(type,
					"The {2} method {0} was not found on the type {1}",
					methodName, type.FullName, isStatic ? "static" : "instance");
			}

			try
			{
				// If some method was found, then we are going to use that now.
				return member.Invoke(instance, parameters);
			}
			catch (TargetInvocationException tex)
			{
				if (tex.InnerException != null)
				{
					throw tex.InnerException;
				}
				else
				{
					throw;
				}
			}
		}
	}
}
