using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using Beldavia.Reflection;
using System.Windows.Forms;

namespace Beldavia.Threading
{
	/// <summary>
	/// The purpose og the class is to show how delegate invocation can
	/// be optimized. Check the test module for performance details.
	/// </summary>
	public static class DelegateUtil 
	{
		#region Fields

		private static object _syncRoot = new object();
		private const string CustomAssemblyName = "DelegateUtilAssembly";
		private static Hashtable _types = Hashtable.Synchronized(new Hashtable());

		private static AssemblyBuilder _assembly;
		private static ModuleBuilder _module;

		#endregion

		#region Public methods

		/// <summary>
		/// Invokes a delegate.
		/// </summary>
		/// <param name="del">The Delegate to invoke.</param>
		/// <param name="args">The arguments as object.</param>
		/// <returns>The return value from the delegate when 
		/// invoked.</returns>
		public static object InvokeDelegate(Delegate del, params object[] args)
		{
			if (del == null)
				throw new ArgumentNullException("del");

			object ret = null;
			foreach (Delegate d in del.GetInvocationList()) 
			{
				if (d.Target is Control)
					ret = ((Control) d.Target).Invoke(d, args);
				else
					ret = d.DynamicInvoke(args);
			}
			return ret;
		}

		/// <summary>
		/// Invokes a method.
		/// </summary>
		/// <param name="instance">The instance to invoke the method on.</param>
		/// <param name="methodName">The name of the method to invoke.</param>
		/// <param name="parameters">The arguments as object.</param>
		/// <returns>The return value from the delegate when 
		/// invoked.</returns>
		public static object Invoke<T>(T instance, string methodName, params object[] parameters)
		{
			return InvokeCore(typeof(T), instance, methodName, parameters);
		}

		/// <summary>
		/// Invokes a static method.
		/// </summary>
		/// <typeparam name="T">The type containing the method to be invoked.</typeparam>
		/// <param name="methodName">The name of the method to invoke.</param>
		/// <param name="parameters">The arguments as object.</param>
		/// <returns>The return value from the delegate when 
		/// invoked.</returns>
		public static object InvokeStatic<T>(string methodName, params object[] parameters)
		{
			return InvokeCore(typeof(T), null, methodName, parameters);
		}

		/// <summary>
		/// Invokes a static method.
		/// </summary>
		/// <param name="type">The type containing the method to be invoked.</param>
		/// <param name="methodName">The name of the method to invoke.</param>
		/// <param name="parameters">The arguments as object.</param>
		/// <returns>The return value from the delegate when 
		/// invoked.</returns>
		public static object InvokeStatic(Type type, string methodName, params object[] parameters)
		{
			return InvokeCore(type, null, methodName, parameters);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Actual logic of method invokation. Takes into account the mechanisms
		/// of Control.Invoke when a method is invoked on a WinForms control.
		/// </summary>
		/// <param name="type">The type containing the method to be called.</param>
		/// <param name="instance">The instance object to invoke the method on.</param>
		/// <param name="methodName">The name of the method on the type "type".</param>
		/// <param name="parameters">Parameters to be passed when invoking the method.</param>
		/// <returns>The return value of the method call.</returns>
		private static object InvokeCore(Type type, object instance, string methodName, 
			params object[] parameters)
		{
			Type[] types = ReflectionUtil.GetTypeArray(parameters);

			bool isStatic = instance == null;
			MethodInfo method;
			if (isStatic)
			{
				method = ReflectionCache.GetStaticMethodInfo(type, methodName, types);
			}
			else
			{
				// Looked up on the instance's own type, so an override is called as a virtual call would.
				method = ReflectionCache.GetInstanceMethodInfo(instance.GetType(), methodName, types);
			}
			if (method == null)
				throw new TypeReflectionException(type, 
					"The {2} method {0} was not found on the type {1}", 
					new object[] {methodName, type.FullName, 
						isStatic ? "static" : "instance"}) ;
			MulticastDelegate del = CreateDelegate(instance, method);

			return InvokeDelegate(del, parameters);
		}


		/// <summary>
		/// Creates a delegate of the specified cache object that 
		/// calls the method specified on instances of the type 
		/// passed as the obj parameter. This method generates a 
		/// new type that contains a static method which accepts 
		/// an object as parameter when the corresponding instance
		/// method is an instance method. This static method then 
		/// converts the argument to the type containing the instance
		/// method and then invokes the instance method on the converted 
		/// object. This is definitely faster than using Method.Invoke
		/// since this design removes the need for boxing and unboxing
		/// of primitive types. 
		/// </summary>
		/// <param name="obj">
		/// An instance of the type containing the method specified 
		/// by the method parameter when this corresponds to an instance
		/// method. If the method specified by the method parameter corresponds
		/// to a static method this parameter must be null.
		/// </param>
		/// <param name="method">
		/// The method to create a delegate for.
		/// </param>
		/// <returns>
		/// A delegate that invokes the specified method.
		/// </returns>
		public static MulticastDelegate CreateDelegate(object obj, MethodInfo method)
		{
			if (method == null) { throw new ArgumentNullException("method"); }

			string typeName = GetTypeFullName(method);
			Type generatedType = (Type)_types[typeName];
			if (generatedType == null)
				generatedType = Generate(method, typeName);
			return (MulticastDelegate)Activator.CreateInstance(generatedType, 
				new object[] {obj, method.MethodHandle.GetFunctionPointer()});
		}

		/// <summary>
		/// Gets the full name of the type containing the static method to
		/// be generated.
		/// </summary>
		/// <param name="method">
		/// The method to generate a delegate for.
		/// </param>
		/// <returns>
		/// The full name of the type to be generated which contains 
		/// the proxy method.
		/// </returns>
		private static string GetTypeFullName(MethodInfo method)
		{
			return String.Concat("CustomDelegates", Type.Delimiter, 
				method.DeclaringType.FullName, "_", method.Name, "_", method.MetadataToken);
		}

		/// <summary>
		/// Generates a new type with a static method that has the same
		/// method signature as the method parameter that only converts
		/// the first argument to the calling type of the method parameter
		/// and calls the method parameter on the converted object.
		/// </summary>
		/// <param name="method">The method to generate a static proxy
		/// method for.
		/// </param>
		/// <param name="typeName">
		/// The name of the type to be generated containing the static
		/// method.
		/// </param>
		private static Type Generate(MethodInfo method, string typeName) 
		{
			lock (_syncRoot)
			{
				Type retType = (Type)_types[typeName];
				if (retType != null)
					return retType;

				if (_assembly == null)
				{
					AssemblyName assName = new AssemblyName();
					assName.Name = CustomAssemblyName;
					_assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(assName, AssemblyBuilderAccess.RunAndSave);
					_module = _assembly.DefineDynamicModule(CustomAssemblyName + ".dll", 
						CustomAssemblyName + ".dll", true);
				}
				
				TypeBuilder typeBuilder = _module.DefineType(typeName, 
					TypeAttributes.Public | TypeAttributes.Sealed | 
					TypeAttributes.AutoClass, typeof(MulticastDelegate));
				
				ConstructorBuilder consBuilder = 
					typeBuilder.DefineConstructor(MethodAttributes.Public | 
					MethodAttributes.HideBySig, 
					CallingConventions.Standard, new Type[]{typeof(object), typeof(IntPtr)});
				consBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
					
				ParameterInfo[] parameters = method.GetParameters();
				Type[] parameterTypes = new Type[parameters.Length];
				for (int i = 0; i < parameterTypes.Length; i++)
				{
					parameterTypes[i] = parameters[i].ParameterType;
				}
				MethodBuilder methodBuilder = 
					typeBuilder.DefineMethod("Invoke", 
					MethodAttributes.Virtual | MethodAttributes.HideBySig | 
					MethodAttributes.Public, 
					CallingConventions.Standard, method.ReturnType, parameterTypes);
				
				methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
				
				foreach (ParameterInfo pi in parameters)
				{
					ParameterBuilder pb = 
						methodBuilder.DefineParameter(pi.Position + 1, pi.Attributes, pi.Name);
					if ((pi.Attributes & ParameterAttributes.HasDefault) != 0)
					{
						pb.SetConstant(pi.DefaultValue);
					}
				}
				
				Type[] parameterTypesAsync = 
					new Type[parameterTypes.Length + 2];
				Array.Copy(parameterTypes, parameterTypesAsync, parameterTypes.Length);

				parameterTypesAsync[parameterTypes.Length] = typeof(AsyncCallback);
				parameterTypesAsync[parameterTypes.Length + 1] = typeof(object);

				methodBuilder = typeBuilder.DefineMethod("BeginInvoke", 
					MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | 
					MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Public, 
					CallingConventions.Standard, typeof(IAsyncResult), parameterTypesAsync);
				methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
				
				foreach (ParameterInfo pi in parameters)
				{
					ParameterBuilder pb = 
						methodBuilder.DefineParameter(pi.Position + 1, pi.Attributes, pi.Name);
					if ((pi.Attributes & ParameterAttributes.HasDefault) != 0)
					{
						pb.SetConstant(pi.DefaultValue);
					}
				}
						
				methodBuilder = typeBuilder.DefineMethod("EndInvoke", 
					MethodAttributes.HideBySig | MethodAttributes.NewSlot | 
					MethodAttributes.Virtual | MethodAttributes.Public, 
					CallingConventions.Standard, method.ReturnType, new Type[]{typeof(IAsyncResult)});
				methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
				
				retType = typeBuilder.CreateType();
				_types[typeName] = retType;
				return retType;
			}
		}
		#endregion
	}
}
