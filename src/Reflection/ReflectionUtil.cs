/*
 * Static helpers for common reflection tasks: identifying callers by walking the stack, reading
 * custom attributes with a one-per-member rule, and listing the types or derived types in an
 * assembly. Other helpers read entry-assembly details, create instances, and invoke or set members
 * by name. Setting a member by name goes through a shared cache keyed by type and then by member
 * name, holding accessors built by AssociatedMemberFactory, so each pair is built once and reused.
 * GetMethodFullName reports the method exactly one frame above itself, so it names whichever
 * method calls it directly. The callee helpers instead scan upward for the first change of type or
 * assembly.
 */
using System;

using System.Reflection;

namespace Beldavia.Reflection
{
	public static class ReflectionUtil
	{
        /// <summary>
        /// Maps each Type to a HybridDictionary of member name to IAssociatedMemberInfo. It is
        /// created on first use and shared by all callers for as long as the static field lives.
        /// </summary>
        private static System.Collections.Hashtable _memberCache;
        private static System.Collections.Hashtable MemberCache
        {
            get
            {
                if (_memberCache == null)
                {
                    _memberCache = new System.Collections.Hashtable();
                }
                return _memberCache;
            }
        }


		/// <summary>
		/// Frame 0 is this method, so frame 1 is its direct caller. Called from a void method
		/// Shop.Order.Save(int), it returns "void Shop.Order.Save(Int32)".
		/// </summary>
		public static string GetMethodFullName()
		{
			System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
			System.Diagnostics.StackFrame sf = st.GetFrame(1);
			System.Reflection.MethodBase mb  =  sf.GetMethod();
			
			return GetMethodFullName(mb);
		}

		/// <summary>
		/// Builds "ReturnType Namespace.Type.Method(ParamTypes)" using short type names. A
		/// constructor is not a MethodInfo, so it shows "void" with the name ".ctor". A method
		/// returning string and taking (int, string) gives "String Ns.Cls.Find(Int32, String)".
		/// </summary>
		private static string GetMethodFullName(System.Reflection.MethodBase method)
		{
			System.Reflection.ParameterInfo[] parameters = method.GetParameters();
			
			string returnVal = "void";
			MethodInfo methodInfo = method as MethodInfo;
			if (methodInfo != null && methodInfo.ReturnType != typeof(void))
			{
				returnVal = methodInfo.ReturnType.Name;
			}
			System.Text.StringBuilder args = new System.Text.StringBuilder();
			foreach (System.Reflection.ParameterInfo param in parameters)
			{
				if (param.IsRetval) 
				{
					returnVal = param.ParameterType.Name;
				} 
				else 
				{
					// A separator goes before every parameter except the first, so no trailing
					// comma is left.
					if (args.Length > 0)
					{
						args.Append(", ");
					}
					args.Append(param.ParameterType.Name);
				}
			}
			
			return string.Format(
				"{0} {1}.{2}({3})",
				returnVal,
				method.DeclaringType.FullName, 
				method.Name,
				args);			
		}

        /// <summary>
        /// Returns null when the stack has no frame from a second type above the caller's type.
        /// </summary>
        public static string GetCalleeTypeMethodFullName()
        {
            System.Diagnostics.StackFrame frame = GetCalleeTypeFrame();
            if (frame == null) return null;
            return GetMethodFullName(frame.GetMethod());
        }

        /// <summary>
        /// ReflectedType is the type through which the found method was reached, which is the type
        /// of the code that called the caller.
        /// </summary>
        public static System.Type GetCalleeType()
        {
            System.Diagnostics.StackFrame frame = GetCalleeTypeFrame();
            if (frame == null) return null;
            MethodBase method = frame.GetMethod();
            System.Type callee = method.ReflectedType;
            return callee;
        }

        /// <summary>
        /// Scans from frame 1 upward. The first frame whose type is not ReflectionUtil sets the
        /// reference type, and the next frame of any other type is returned. For the stack
        /// GetCalleeType, Repo.Load, Repo.Run, Service.Start, it returns the Service.Start frame,
        /// skipping Repo's own nested calls.
        /// </summary>
        private static System.Diagnostics.StackFrame GetCalleeTypeFrame()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            if (st.FrameCount < 2) return null;

            System.Type referenceType = null;

            for (int i = 1; i < st.FrameCount; ++i)
            {
                System.Diagnostics.StackFrame frame = st.GetFrame(i);
                System.Reflection.MethodBase method = frame.GetMethod();
                System.Type currentType = method.ReflectedType;

                if (referenceType == null && currentType != typeof(ReflectionUtil))
                {
                    referenceType = currentType;
                }
                else if (referenceType != null && referenceType != currentType)
                {
                    return frame;
                }
            }
            return null;
        }

        /// <summary>
        /// Frame 1 is the direct caller, and its assembly becomes the reference. The first frame
        /// further up in a different assembly supplies the result; if the whole stack stays in one
        /// assembly, the result is null. A library method called from an application's Main gets
        /// the application's assembly back.
        /// </summary>
        public static Assembly GetCalleeAssembly()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            
            if (st.FrameCount < 2) return null;

            Assembly referenceAssembly = null;

            for (int i = 1; i < st.FrameCount; ++i)
            {
                System.Diagnostics.StackFrame frame = st.GetFrame(i);
                System.Reflection.MethodBase method = frame.GetMethod();
                System.Type currentType = method.ReflectedType;

                if (referenceAssembly == null)
                {
                    referenceAssembly = currentType.Assembly;
                }
                else if (referenceAssembly != currentType.Assembly)
                {
                    return currentType.Assembly;
                }
            }
            return null;
        }
        
        public static Attribute GetAttribute(MemberInfo memberInfo, Type attributeType)
        {
            return GetAttribute(memberInfo, attributeType, false);
        }

        /// <summary>
        /// One match is returned, no match gives null, and more than one throws
        /// MemberReflectionException. It therefore suits attributes that are not meant to repeat on
        /// a member.
        /// </summary>
        public static Attribute GetAttribute(MemberInfo memberInfo, Type attributeType, bool inherit)
        {
            Attribute[] attributes = GetAttributes(memberInfo, attributeType, inherit);

            if( attributes != null && attributes.Length > 0 )
            {
                if( attributes.Length > 1 )
                {
                    throw new MemberReflectionException(memberInfo, "The member has more than one attribute of type: " + attributeType.FullName);
                }
                else 
                {
                    return attributes[0];
                }
            }

            return null;
        }

        public static TAttribute GetAttribute<TAttribute>(MemberInfo memberInfo)
            where TAttribute : Attribute
        {
            return ReflectionUtil.GetAttribute<TAttribute>(memberInfo, false);
        }

        public static TAttribute GetAttribute<TAttribute>(MemberInfo memberInfo, bool inherit)
            where TAttribute : Attribute
        {
            Type attributeType = typeof(TAttribute);
            // A null array ends in default(TAttribute), whether nothing came back or the array was
            // not a TAttribute[]. That default is null for any attribute class.
            TAttribute[] attributes = GetAttributes(memberInfo, attributeType, inherit) as TAttribute[];
            
            if( attributes != null && attributes.Length > 0 )
            {
                if( attributes.Length > 1 )
                {
                    throw new MemberReflectionException(memberInfo, "The member has more than one attribute of type: " + attributeType.FullName);
                }
                else 
                {
                    return attributes[0];
                }
            }

            return default(TAttribute);
        }

        public static System.Attribute[] GetAttributes(MemberInfo memberInfo)
        {
            return GetAttributes(memberInfo, null, false);
        }

        public static System.Attribute[] GetAttributes(MemberInfo memberInfo, bool inherit)
        {
            return GetAttributes(memberInfo, null, inherit);
        }

        public static System.Attribute[] GetAttributes(MemberInfo memberInfo, Type attributeType)
        {
            return GetAttributes(memberInfo, attributeType, false);
        }

        /// <summary>
        /// attributeType must be null, meaning all attributes, or a subtype of Attribute; anything
        /// else gives ArgumentException. The object[] from GetCustomAttributes is converted with
        /// as, so an array not typed as Attribute[] comes back as null.
        /// </summary>
        public static System.Attribute[] GetAttributes(MemberInfo memberInfo, Type attributeType, bool inherit)
        {
            if( attributeType != null && 
                typeof(Attribute).IsAssignableFrom(attributeType) == false )
            {
                throw new ArgumentException("You can only get attribute types that inherits the System.Attribute class");
            }
	
            System.Attribute[] attributes = null;
            
            if( attributeType != null )
            {
                attributes = memberInfo.GetCustomAttributes(attributeType, inherit) as System.Attribute[];
            }
            else
            {
                attributes = memberInfo.GetCustomAttributes(inherit) as System.Attribute[];
            }

            return attributes;
        }

        public static TAttribute[] GetAttributes<TAttribute>(MemberInfo memberInfo, bool inherit)
            where TAttribute : Attribute
        {
            // No type check is needed here because the generic constraint already limits
            // TAttribute to Attribute types.
            return memberInfo.GetCustomAttributes(typeof(TAttribute), inherit) as TAttribute[];
        }

        /// <summary>
        /// Gets types that derive from the specified base type in the assembly of the base type.
        /// </summary>
        /// <param name="baseType">The base type</param>
        /// <returns>the derived types</returns>
        public static Type[] GetDerivedTypes(Type baseType)
        {
            // Searches only baseType's own assembly, so derived types defined in other assemblies
            // are not returned.
            return ReflectionUtil.GetDerivedTypes(baseType.Assembly, baseType);
        }

        /// <summary>
        /// Gets types that derive from the specified base type in the provided assembly.
        /// </summary>
        /// <param name="assembly">The assembly that holds the derived types.</param>
        /// <param name="baseType">The base type</param>
        /// <returns>the derived types</returns>
        public static Type[] GetDerivedTypes(System.Reflection.Assembly assembly, Type baseType)
        {
            System.Collections.ArrayList derivedTypes = new System.Collections.ArrayList();

            foreach (System.Type type in ReflectionUtil.GetTypes(assembly))
            {
                // IsAssignableFrom also matches baseType itself, abstract types, and types
                // implementing baseType when it is an interface. It is false for null, so the null
                // gaps left by a partial load are dropped.
                if (baseType.IsAssignableFrom(type))
                {
                    derivedTypes.Add(type);
                }
            }

            return derivedTypes.ToArray(typeof(Type)) as Type[];
        }

        /// <summary>
        /// Gets all the types in the provided assembly
        /// <remarks>
        /// The reason for this method is that the Assembly.GetTypes() method throws an exception if any 
        /// types in the assembly couldn't be loaded. For instance if the assembly references types that 
        /// aren't available.
        /// </remarks>
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static System.Type[] GetTypes(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // On a partial load failure, the exception's Types array keeps its full length with
            // null where a type failed, so callers of this method must skip nulls.
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Return the types that were successfully loaded.
                return e.Types;
            }
        }

        /// <summary>
        /// Returns the property type of a property defined on an IList or IndexedProperty 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Type GetItemPropertyType(Type type, string name)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Matches public and non-public properties, both instance and static. If the type has
            // several properties with this name, such as overloaded indexers named Item,
            // GetProperty throws AmbiguousMatchException.
            PropertyInfo info = type.GetProperty(name,
                                  BindingFlags.Public | BindingFlags.NonPublic |
                                  BindingFlags.Instance | BindingFlags.Static);

            if (info == null)
            {
                return null;
            }

            return info.PropertyType;
        }

        /// <summary>
        /// Sets the value of a field in the instance provided.
        /// 
        /// <remarks>
        /// This is a potential performance hit since this method uses reflection to find the field and set the value
        /// </remarks>
        /// 
        /// </summary>
        /// <param name="instance">The object instance that is going to have a field value set.</param>
        /// <param name="name">The name of the field. (case-sensitive)</param> 
        [Obsolete("Use SetMemberValue instead.")]
        public static void SetFieldValue(Object instance, string name, Object value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }


            Type instanceType = instance.GetType();
            // The field is looked up on the runtime type, with any visibility. Private fields
            // declared on a base class are not returned by this lookup.
            FieldInfo fieldInfo = instanceType.GetField(name,
                                      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (fieldInfo == null)
            {
                throw new MemberReflectionException(instanceType, "Instance field with name " + name + " is missing");
            }

            // Null is refused only for non-nullable value types. For example, null for an int
            // field throws, but null for an int? or a string field is set.
            if (value == null)
            {
                if (typeof(ValueType).IsAssignableFrom(fieldInfo.FieldType) && Nullable.GetUnderlyingType(fieldInfo.FieldType) == null)
                {
                    throw new MemberReflectionException(instanceType, "Cant assign null to field " + name + " since it is a valueType.");
                }
            }
            else
            {
                Type valueType = value.GetType();
                // The check uses the field's declared type, so a boxed int given to a long field
                // is refused even though the value could be converted.
                if (!fieldInfo.FieldType.IsAssignableFrom(valueType))
                {
                    throw new MemberReflectionException(instanceType, string.Format("Cant assign the a {0} to field {1} since it is a {2}.",
                                                                              valueType.FullName, name, fieldInfo.FieldType.FullName));
                }
            }

            // Any failure from SetValue is rethrown with the field name, and the original
            // exception is kept as the inner exception.
            try
            {
                fieldInfo.SetValue(instance, value);                
            }
            catch (Exception e)
            {   
                throw new MemberReflectionException(instanceType, "Can't set value on field " + fieldInfo.Name, e);
            }
        }

        /// <summary>
        /// Uses the runtime type of instance, so a member that exists only on a subclass is found.
        /// Which members qualify, and how the value is checked, is left to the cached accessor.
        /// </summary>
        public static void SetMemberValue(object instance, string name, object value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            IAssociatedMemberInfo accessor = ReflectionUtil.GetAccessor(instance.GetType(), name);
            accessor.SetValue(instance, value);
        }

        /// <summary>
        /// Uses a two-level cache: the outer Hashtable is keyed by type and the inner
        /// HybridDictionary by member name. The first request for a given type and name creates
        /// whichever level is missing and stores the factory's accessor, so later calls skip the
        /// factory.
        /// </summary>
        private static IAssociatedMemberInfo GetAccessor(Type type, string name)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            System.Collections.Specialized.HybridDictionary accessors = MemberCache[type] 
                as System.Collections.Specialized.HybridDictionary;
            IAssociatedMemberInfo accessor = null;

            if (accessors == null)
            {                
                accessors = new System.Collections.Specialized.HybridDictionary();
                MemberCache[type] = accessors;
            }
            else
            {
                accessor = accessors[name] as IAssociatedMemberInfo;
            }

            if (accessor == null)
            {
                accessor = AssociatedMemberFactory.CreateAssociatedMemberInfo(type, name);
                accessors[name] = accessor;
            }

            return accessor;
        }

		public static string GetApplicationName(bool includeVersion)
		{
			Assembly appAssembly = Assembly.GetEntryAssembly();

			string appName =  appAssembly.GetName().Name; 

			if (includeVersion)
			{
				appName += " v" + appAssembly.GetName().Version;
			}

			return appName;
		}

		public static string GetApplicationVersion()
		{
			Assembly appAssembly = Assembly.GetEntryAssembly();
			return appAssembly.GetName().Version.ToString();
		}

		/// <summary>
		/// Returns the full name, including the namespace, of the type that declares the entry
		/// point method.
		/// </summary>
		public static string GetApplicationClassName()
		{
			return Assembly.GetEntryAssembly().EntryPoint.DeclaringType.FullName;
		}

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; to T and returns any other type as it is; int? gives int and
        /// string gives string.
        /// </summary>
        public static Type GetNullableValueType(Type type)
        {
            if (!ReflectionUtil.IsNullable(type))
            {
                return type;
            }

            return Nullable.GetUnderlyingType(type);
        }

        public static bool IsNullable(Type type)
        {
            return type.IsGenericType &&
                   type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static object ConvertValueFromNullable(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            Type valueType = value.GetType();

            if (IsNullable(valueType))
            {
                valueType = GetNullableValueType(valueType);
                IConvertible converter = (IConvertible)value;
                value = converter.ToType(valueType, null);
            }

            return value;
        }

		/// <summary>
		/// Creates a typed generic type and an instance of it
		/// </summary>
		/// <param name="genericType">The generic type e.g. use the typeof operator 
		/// with an class that is a generic type to set this parameter e.g. typeof(IList&lt;&gt;).</param>
		/// <param name="parameterTypes">The type to use as generic type parameters</param>
		/// <param name="args">Arguments to pass to the constructor when the instance is created</param>
		/// <returns>A typed generic instance</returns>
		public static object CreateGenericInstance(Type genericType, Type[] parameterTypes, params object[] args)
		{

			if( genericType == null )
			{
				throw new ArgumentNullException("genericType");
			}
	
			if( parameterTypes == null )
			{
				throw new ArgumentNullException("parameterTypes");
			}

			// MakeGenericType needs one type per generic parameter; typeof(List<>) with
			// {typeof(string)} gives List<string>. Activator then picks a public constructor that
			// matches args.
			Type type = genericType.MakeGenericType(parameterTypes);     

			return Activator.CreateInstance(type, args);
		}

		public static object CreateInstance(System.Reflection.Assembly assembly, string name, params object[] parameters)
		{
			if( assembly == null )
			{
				throw new ArgumentNullException("assembly");
			}

			// GetType needs the namespace-qualified name and returns null for an unknown name,
			// which Activator.CreateInstance rejects with ArgumentNullException.
			return ReflectionUtil.CreateInstance(assembly.GetType(name), parameters);
		}

		public static object CreateInstance(Type type, params object[] parameters)
		{
			// Includes NonPublic, so private and internal constructors can be chosen. The
			// constructor is picked by matching its parameters against the argument types.
			return Activator.CreateInstance(
				type,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, 
				null,
				parameters,
				null);
		}

		/// <summary>
		/// These wrappers pass Instance-only flags. InvokeMember switches them to Static when
		/// instance is null, so GetProperty(type, name, null) reads a static property.
		/// </summary>
		public static object InvokeMethod(Type type, string name, object instance, params object[] parameters)
		{
			return ReflectionUtil.InvokeMember(
				type,
				name,
				instance,
				BindingFlags.Instance | BindingFlags.InvokeMethod,
				parameters);
		}

		public static object GetProperty(Type type, string name, object instance)
		{
			return ReflectionUtil.InvokeMember(
				type,
				name,
				instance,
				BindingFlags.Instance | BindingFlags.GetProperty);
		}

		public static object SetProperty(Type type, string name, object instance, object value)
		{
			return ReflectionUtil.InvokeMember(
				type,
				name,
				instance,
				BindingFlags.Instance | BindingFlags.SetProperty,
				value);
		}

		public static object GetField(Type type, string name, object instance)
		{
			return ReflectionUtil.InvokeMember(
				type,
				name,
				instance,
				BindingFlags.Instance | BindingFlags.GetField);
		}

		public static object SetField(Type type, string name, object instance, object value)
		{
			return ReflectionUtil.InvokeMember(
				type,
				name,
				instance,
				BindingFlags.Instance | BindingFlags.SetField,
				value);
		}

		public static object InvokeStaticMethod(Type type, string name, params object[] parameters)
		{
            return ReflectionUtil.InvokeMember(
                type,
				name,
				null,
				BindingFlags.Static | BindingFlags.InvokeMethod,
				parameters);
		}

		/// <summary>
		/// Adds Public and NonPublic so members of any visibility match. For a null instance,
		/// Instance is swapped for Static, so Instance|InvokeMethod becomes Static|InvokeMethod.
		/// </summary>
		public static object InvokeMember(Type type, string name, object instance, BindingFlags flags, params object[] parameters)
		{
			if( instance == null )
			{
				flags |= BindingFlags.Static;
				flags &= ~BindingFlags.Instance;
			}

			try
			{
				return type.InvokeMember(
					name,
					BindingFlags.Public | BindingFlags.NonPublic | flags,
					null,
					instance,
					parameters);
			}
			catch( TargetInvocationException ex )
			{
				// Unwraps exceptions thrown inside the invoked member, so callers see the original
				// exception type rather than TargetInvocationException.
				if( ex.InnerException != null )
				{
					throw ex.InnerException;
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// The result has the same length as the input, with null wherever an element is null; (1,
		/// null, "a") gives {Int32, null, String}.
		/// </summary>
		public static Type[] GetTypeArray( params object[] objects )
		{
			if( objects == null )
			{
				return null;
			}

			Type[] types = new Type[objects.Length];

			for( int i=0;i<objects.Length;i++ )
			{
				object obj = objects[i];
				if( obj != null )
				{
					types[i] = obj.GetType();
				}
			}

			return types;
		}

		/// <summary>
		/// Always false for a value type T, including Nullable&lt;T&gt;. For a reference type T,
		/// default(T) is null, so the result is true only when obj is null.
		/// </summary>
		public static bool IsReferenceObjectAndNull<T>(object obj)
		{
			Type t = typeof(T);
			return 
				!t.IsValueType &&
				object.Equals(obj, default(T)); 
		}
	}
}
