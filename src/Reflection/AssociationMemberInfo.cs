using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;
using System.Threading;

namespace Beldavia.Reflection
{
	/// <summary>
	/// Replacement for the System.Reflection.MemberInfo class as an implicit used for dynamic reflective invocation. 
	/// Instances of this class will use IL emit to generate invocations of get_Value and set_Value dynamically at runtime.
	/// The dynamically generated methods will be much faster than the reflection based FieldInfo.GetValue(). 
	/// 
	/// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemreflectionmemberinfoclasstopic.asp 
	/// to see which methods are not implemented in this class.
	/// </summary>
	[Obsolete("Use AssociatedMemberFactory instead", true)]
	public class AssociationMemberInfo :
		IAssociatedMemberAccessor
	{
		// Members used for keeping information about the field or property
		private FieldInfo _fieldInfo;
		private PropertyInfo _propertyInfo;

		/// <summary>
		/// Get the type of the associated member.
		/// </summary>
		public Type AssociatedType
		{
			get
			{
				if ( _fieldInfo != null )
				{
					return _fieldInfo.FieldType;
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo.PropertyType;
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}
			}
		}

		/// <summary>
		/// Get the name of the associated member.
		/// </summary>
		public string Name
		{
			get
			{
				if ( _fieldInfo != null )
				{
					return _fieldInfo.Name;
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo.Name;
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}
			}
		}

		/// <summary>
		/// Get the inderlying MemberInfo of the associated member.
		/// </summary>
		public MemberInfo MemberInfo
		{
			get
			{
				if ( _fieldInfo != null )
				{
					return _fieldInfo;
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo;
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}				
			}
		}

		/// <summary>
		/// Check if the associated member is writable
		/// </summary>
		public bool CanWrite
		{
			get
			{
				if ( _fieldInfo != null )
				{
					return !_fieldInfo.IsInitOnly;
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo.CanWrite;
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}				
			}
		}

		/// <summary>
		/// Check if the associated member is readable.
		/// </summary>
		public bool CanRead
		{
			get
			{
				if ( _fieldInfo != null )
				{
					return true;
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo.CanRead;
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}
			}
		}
		

		private static Hashtable _emitValueTypes;

		/// <summary>
		/// An hashtable having all the value types associated with Emit OpCode. Used for emitting the IL code for 
		/// Unboxing and assigning value types by value instead of reference.
		/// 
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfSystemReflectionEmitOpCodesClassTopic.asp 
		/// </summary>
		private static Hashtable EmitValueTypes
		{
			get
			{
				if ( _emitValueTypes == null )
				{
					_emitValueTypes = new Hashtable();
					_emitValueTypes[typeof(  sbyte ) ] =  OpCodes.Ldind_I1;
					_emitValueTypes[typeof(  byte ) ] =  OpCodes.Ldind_U1;
					_emitValueTypes[typeof(  char ) ] =  OpCodes.Ldind_U2;
					_emitValueTypes[typeof(  short ) ] =  OpCodes.Ldind_I2;
					_emitValueTypes[typeof(  ushort ) ] =  OpCodes.Ldind_U2;
					_emitValueTypes[typeof(  int ) ] =  OpCodes.Ldind_I4;
					_emitValueTypes[typeof(  uint ) ] =  OpCodes.Ldind_U4;
					_emitValueTypes[typeof(  long ) ] =  OpCodes.Ldind_I8;
					_emitValueTypes[typeof(  ulong ) ] =  OpCodes.Ldind_I8;
					_emitValueTypes[typeof(  bool ) ] =  OpCodes.Ldind_I1;
					_emitValueTypes[typeof(  double ) ] =  OpCodes.Ldind_R8;
					_emitValueTypes[typeof(  float ) ] =  OpCodes.Ldind_R4;
				}
				return _emitValueTypes;
			}
		}

		// Used when am accessor has been specified or generated
		private IAssociatedMemberAccessor _accessor;
		

		// Used for tracking potential accessor instantiations, should be done only once
		private bool _instanceTested = false;

		/// <summary>
		/// Gets or sets the IAssociationMemberAccessor instance tied to this AssociationMemberInfo. 
		/// </summary>
		public IAssociatedMemberAccessor Accessor
		{
			get
			{
				if ( ! _instanceTested )
				{
					// Now create a new accessor, if something fails,
					// the accessor will remain null
					_instanceTested = true;
					_accessor = InstanceAccessor();
				}
				return _accessor;
			}
			set
			{
				
				_accessor = value;
			}
		}

		// Used for tracking if accessors should be used or not.
		private bool _useAccessor = true;

		/// <summary>
		/// Gets or sets a value indicating whether an IAssociationMemberAccessor should be used instead of the
		/// standard reflection FieldInfo/PropertyInfo methods. 
		/// </summary>
		public bool UseAccessor
		{
			get
			{
				return _useAccessor;
			}
			set
			{
				_useAccessor = value;
			}
		}

		#region Constructors
		
		/// <summary>
		/// Constructs an AssociationMemberInfo using the FieldInfo passed.
		/// </summary>
		/// <param name="fieldInfo">The FieldInfo to associate.</param>
		public AssociationMemberInfo( FieldInfo fieldInfo )
		{
			if ( fieldInfo == null )
			{
				throw new ArgumentNullException( "fieldInfo" );
			}

			// Create the set of info needed
			_fieldInfo = fieldInfo;
		}

		/// <summary>
		/// Constructs an AssociationMemberInfo using the PropertyInfo passed.
		/// </summary>
		/// <param name="propertyInfo">The PropertyInfo to associate.</param>
		public AssociationMemberInfo( PropertyInfo propertyInfo )
		{
			if ( propertyInfo == null )
			{
				throw new ArgumentNullException( "propertyInfo" );
			}
			_propertyInfo = propertyInfo;
		}

		/// <summary>
		/// Involves runtime resolution of the method invoked associated to the member name.
		/// </summary>
		/// <param name="type">The type associated with the member</param>
		/// <param name="memberName">The name of the member</param>
		public AssociationMemberInfo( System.Type type, string memberName )
		{
			if ( type == null )
			{
				throw new ArgumentNullException( "type" );
			}
			if ( memberName == null )
			{
				throw new ArgumentNullException( "memberName" );
			}
			
			// Get the appropiate member,won'tw work for static members
			MemberInfo[] mi = type.GetMember( 
				memberName,
				MemberTypes.Field|MemberTypes.Property,
				BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic );

			// Failed getting object
			if ( mi.Length == 0 )
			{
				throw new ArgumentException( "No field/property with the name " + memberName 
					+ " exists in the type " + type.FullName );
			}
			else if ( mi.Length > 1 )
			{
				throw new ArgumentException( "Multiple fields/properties with the name " + memberName 
					+ " exists in the type " + type.FullName );
			}

			if ( mi[0] is FieldInfo )
			{
				_fieldInfo = mi[0] as FieldInfo;
			}
			else if ( mi[0] is PropertyInfo )
			{
				_propertyInfo = mi[0] as PropertyInfo;
			}
			else
			{
				throw new ArgumentException( "The found member " + memberName 
					+ " is not a compatible member for using with an AssociationMemberInfo." );
			}
		}
		#endregion

		#region Report methods
		
		/// <summary>
		/// Gets all the custom attributes of the underlying MemberInfo.
		/// </summary>
		/// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false.</param>
		/// <returns>An array of type Object containing all the custom attributes of the underlying MemberInfo.</returns>
		public object[] GetCustomAttributes( bool inherit )
		{
			if ( _fieldInfo != null )
			{
				return _fieldInfo.GetCustomAttributes( inherit );	
			}
			else if ( _propertyInfo != null )
			{
				return _propertyInfo.GetCustomAttributes( inherit );
			}
			else
			{
				throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
			}
		}

		/// <summary>
		/// Gets all the custom attributes that derive from the specified Type.
		/// </summary>
		/// <param name="attributeType">The custom attribute type to search for.</param>
		/// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false.</param>
		/// <returns>An array of type Object containing the custom attributes of type attributeType.</returns>
		public object[] GetCustomAttributes( Type attributeType, bool inherit )
		{
			if ( _fieldInfo != null )
			{
				return _fieldInfo.GetCustomAttributes( attributeType, inherit );	
			}
			else if ( _propertyInfo != null )
			{
				return _propertyInfo.GetCustomAttributes( attributeType, inherit );
			}
			else
			{
				throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
			}			
		}


		#endregion

		#region Invoking methods

		/// <summary>
		/// Getting the value for a instance.
		/// </summary>
		/// <param name="obj">Instance to get value from</param>
		/// <returns>The object value of the instance</returns>
		public object GetValue( object obj )
		{
			return GetValue( obj, null );
		}

		/// <summary>
		/// Getting the value for a instance.
		/// </summary>
		/// <param name="obj">Instance to get value from</param>
		/// <param name="index">Optional index values</param>
		/// <returns>The object value of the instance</returns>
		public object GetValue( object obj, object[] index )
		{
			// Use the accessors (generated getter/setter) if they exist and the
			// boolean variable has been set.
			if ( UseAccessor && Accessor != null )
			{
				return Accessor.GetValue( obj, index );
			}
			else
			{
				// Else check the use low level reflection.
				if ( _fieldInfo != null )
				{
					return _fieldInfo.GetValue( obj );
				}
				else if ( _propertyInfo != null )
				{	
					return _propertyInfo.GetValue( obj, index );
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}				
			}
		}

		/// <summary>
		/// Getting the value for a instance.
		/// </summary>
		/// <param name="obj">Instance to get value from</param>
		/// <param name="invokeAttr">Bitwise combination of reflection flags</param>
		/// <param name="binder">A binder when working with overloaded fields etc</param>
		/// <param name="index">Optional index values</param>
		/// <param name="culture">The CultureInfo to use</param>
		/// <returns>The object value of the instance</returns>
		public object GetValue( object obj, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture )
		{
			// Only two ways of getting the value, doesn't do accessors since 
			// they're automatic type safe when generated.
			if ( _fieldInfo != null )
			{
				return _fieldInfo.GetValue( obj );
			}
			else if ( _propertyInfo != null )
			{	
				return _propertyInfo.GetValue( obj, invokeAttr, binder, index, culture );
			}
			else
			{
				throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
			}				
		}


		/// <summary>
		/// Sets the value of a member
		/// </summary>
		/// <param name="obj">Instance of the object</param>
		/// <param name="value">The new value</param>
		public void SetValue( object obj, object value )
		{
			SetValue( obj, value, null );
		}

		/// <summary>
		/// Sets the value of a member
		/// </summary>
		/// <param name="obj">Instance of the object</param>
		/// <param name="value">The new value</param>
		/// <param name="index">Optional index values</param>
		public void SetValue( object obj, object value, object[] index )
		{
			// Use the accessors (generated getter/setter) if they exist and the
			// boolean variable has been set.
			if ( UseAccessor && Accessor != null )
			{
				Accessor.SetValue( obj, value, index );
			}
			else
			{
				// Else check the use low level reflection.
				if ( _fieldInfo != null )
				{
					_fieldInfo.SetValue( obj, value );
				}
				else if ( _propertyInfo != null )
				{	
					_propertyInfo.SetValue( obj, value, index );
				}
				else
				{
					throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
				}				
			}
		}

		/// <summary>
		/// Sets the value of a member
		/// </summary>
		/// <param name="obj">Instance of the object</param>
		/// <param name="value">The new value</param>
		/// <param name="invokeAttr">Bitwise combination of reflection flags</param>
		/// <param name="binder">A binder when working with overloaded fields etc</param>
		/// <param name="culture">The CultureInfo to use</param>
		public void SetValue( object obj, object value, BindingFlags invokeAttr, Binder binder, System.Globalization.CultureInfo culture )
		{
			SetValue( obj, value, invokeAttr, binder, null, culture );
		}

		/// <summary>
		/// Sets the value of a member
		/// </summary>
		/// <param name="obj">Instance of the object</param>
		/// <param name="value">The new value</param>
		/// <param name="invokeAttr">Bitwise combination of reflection flags</param>
		/// <param name="binder">A binder when working with overloaded fields etc</param>
		/// <param name="index">Optional index values</param>
		/// <param name="culture">The CultureInfo to use</param>
		public void SetValue( object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture )
		{
			// Only two ways of getting the value, doesn't do accessors since 
			// they're automatic type safe when generated.
			if ( _fieldInfo != null )
			{
				_fieldInfo.SetValue( obj, value, invokeAttr, binder, culture );
			}
			else if ( _propertyInfo != null )
			{	
				_propertyInfo.SetValue( obj, value, invokeAttr, binder, index, culture );
			}
			else
			{
				throw new ApplicationException( "AssociationMemberInfo is not properly initiated. Missing memberInfo" );
			}				
		}
		#endregion

		#region Emit logic

		/// <summary>
		/// Creates an instance of an emitted assembly with the accessors.
		/// </summary>
		/// <returns></returns>
		private IAssociatedMemberAccessor InstanceAccessor( )
		{
			// A property without a public getter and setter, or with index parameters, is left to
			// reflection, as the generated code calls both without arguments.
			if ( _propertyInfo != null && ( _propertyInfo.GetGetMethod() == null || _propertyInfo.GetSetMethod() == null
				|| _propertyInfo.GetIndexParameters().Length > 0 ) )
			{
				return null;
			}

			// Create the assembly and get the instance of the access class.
			Assembly assembly = EmitAssembly();
			return assembly.CreateInstance( "Accessor" ) as IAssociatedMemberAccessor;
		}

		/// <summary>
		/// Instance the emit assembly. Generate the logic for gemeral 
		/// object which can have several objects wrapped in.
		/// </summary>
		/// <returns>Returns the assembly</returns>		
		private Assembly EmitAssembly()
		{
			// Types used for method generation
			Type objType = typeof( object );
			Type objArrayType = typeof( object[] );

			/////////////////////////////////
			// Create the assembly
			/////////////////////////////////
			AssemblyName assemblyName = new AssemblyName();
			assemblyName.Name = "AssociationMemberAccessorAssembly";

			AssemblyBuilder assemblyBuilder = 
				Thread.GetDomain().DefineDynamicAssembly( assemblyName, AssemblyBuilderAccess.Run );

			/////////////////////////////////
			// Create the module
			/////////////////////////////////
			ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule( "Module" );

			/////////////////////////////////
			// Create the class
			/////////////////////////////////
			TypeBuilder classBuilder = moduleBuilder.DefineType( 
				"Accessor",
				TypeAttributes.Public );

			// Generate the interface impl	
			classBuilder.AddInterfaceImplementation( typeof( IAssociatedMemberAccessor ) );

			// Generate the default constructor
			ConstructorBuilder constructor = 
				classBuilder.DefineDefaultConstructor( MethodAttributes.Public );

			// The getter 
			Type[] getTypeArr = { objType/*target*/, objArrayType };

			// The return value
			Type returnValue = objType;

			// Define the get method and get the maintained IL generator
			MethodBuilder getMethodBuilder = classBuilder.DefineMethod( 
				"GetValue",
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
				returnValue,
				getTypeArr );
			
			ILGenerator getIl = getMethodBuilder.GetILGenerator();

			// Generate the getter code
			// Either getting a value from the property or from a field					
			if ( _propertyInfo != null )
			{			
				// Fecth the getter of the property
				MethodInfo getter = _propertyInfo.GetGetMethod();
					
				// Define local variable
				getIl.DeclareLocal( typeof( object ) );					
					
				// Come this far with the calling argument on the stack
					
				// Load the first argument (0) of the method that was called (passed it on the stack)					
				getIl.Emit( OpCodes.Ldarg_1 );
					
				// Cast the object we got on the stack, can be boxed value type or object reference
				getIl.Emit( OpCodes.Castclass, _propertyInfo.DeclaringType );
					
				// Call the getter
				getIl.EmitCall( OpCodes.Callvirt, getter, null );	
					
				// In case the getter returns a value type
				if ( getter.ReturnType.IsValueType )
				{
					// Box the value type
					getIl.Emit( OpCodes.Box, getter.ReturnType );						
				}
					
				// Store the value callled
				getIl.Emit( OpCodes.Stloc_0 );
					
				// Return the value
				getIl.Emit( OpCodes.Ldloc_0 );					
			}
			else if ( _fieldInfo != null )
			{
				// Load the first argument (0) of the method that was called (passed it on the stack)
				// We don't care about the 'this' reference
				getIl.Emit( OpCodes.Ldarg_1 );
					
				// Cast the object we got on the stack, can be boxed value type or object reference
				getIl.Emit( OpCodes.Castclass, _fieldInfo.DeclaringType );
					
				// Load field
				getIl.Emit( OpCodes.Ldfld, _fieldInfo );

				// Box a value type to return it as object
				if ( _fieldInfo.FieldType.IsValueType )
				{
					getIl.Emit( OpCodes.Box, _fieldInfo.FieldType );
				}
			}
			else
			{
				getIl.ThrowException( typeof(MissingMethodException ) );
			}
				
			// Return on the stack
			getIl.Emit( OpCodes.Ret );

			// The setter
			Type[] setTypeArr = { 	objType /*this*/, 
									objType /*value*/,
									objArrayType /*array with arguments*/ };

			// No return value
			Type emitVoid = null;
			
			// Define the set method and get the maintained IL generator
			MethodBuilder setMethodBuilder = classBuilder.DefineMethod( 
				"SetValue",
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
				emitVoid,
				setTypeArr );
			
			ILGenerator setIl = setMethodBuilder.GetILGenerator();
			
			// Generate the setter code
			if ( _propertyInfo != null )
			{
				// Get the setter of the property
				MethodInfo setMethod = _propertyInfo.GetSetMethod();
					
				// Get the parameter type of the setter
				Type setParamType = setMethod.GetParameters()[0].ParameterType;
					
				// MUST be declared whenever you store something into a local variable
				// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpguide/html/cpconilgeneratordeclaringlocalvariables.asp
				setIl.DeclareLocal( typeof( object ) );
					
				// Load "this" on the stack, to be used as target for the setMethod
				setIl.Emit( OpCodes.Ldarg_1 );
					
				// Cast the "this" object on the stack to its expected object declaring type
				setIl.Emit( OpCodes.Castclass, _propertyInfo.DeclaringType );
					
				// Load the second argument (2)  on the stack, that is the actual value can be a a value type or object reference
				setIl.Emit( OpCodes.Ldarg_2 ); 
					
				// Adjust the argument (do we expect a object reference or a value type, 
				// there is a difference in how they are represented on the stack (reference versus value)
				if ( setParamType.IsValueType )
				{
					// Unbox to get value type
					setIl.Emit( OpCodes.Unbox, setParamType );

					// If we have an OpCode match
					if ( EmitValueTypes[ setParamType ] != null )
					{
						// Load indirect 
						OpCode opCode = (OpCode) EmitValueTypes[ setParamType ]; 
						setIl.Emit( opCode );
					}
					else
					{
						// Copy valuetype instance pointed to and place on the stack
						setIl.Emit( OpCodes.Ldobj, setParamType );
					}
				}
				else
				{
					// Else cast the reference argument just to make sure
					setIl.Emit( OpCodes.Castclass, setParamType );						
				}					
					
				// Call the setter!
				setIl.EmitCall( OpCodes.Callvirt, setMethod, null );	//for calling the method.
			}
			else if ( _fieldInfo != null )
			{
				// Load "this" on the stack, to be used as target for the field
				setIl.Emit( OpCodes.Ldarg_1 );

				// Cast "this" to be used as a target for the field
				setIl.Emit( OpCodes.Castclass, _fieldInfo.DeclaringType );
					
				// Now, load the new value on the stack and perform calculations	
				// Load the second argument (2) of the method that is 
				// already passed it on the stack (that is the new value)
				setIl.Emit( OpCodes.Ldarg_2 );
					
				// Adjust the argument (do we expect a object reference or a value type, 
				// there is a difference in how they are represented on the stack (reference versus value)
				if ( _fieldInfo.FieldType.IsValueType )
				{
					// Unbox
					setIl.Emit( OpCodes.Unbox, _fieldInfo.FieldType );

					// Optimization
					if ( EmitValueTypes[ _fieldInfo.FieldType ] != null )
					{
						OpCode opCode = (OpCode) EmitValueTypes[ _fieldInfo.FieldType ]; 
						setIl.Emit( opCode );
					}
					else
					{
						setIl.Emit( OpCodes.Ldobj, _fieldInfo.FieldType );
					}
				}
				else
				{
					// Else cast the reference argument just to make sure
					setIl.Emit( OpCodes.Castclass, _fieldInfo.FieldType );					
				}

				// Now, set the calculated value to the field
				setIl.Emit( OpCodes.Stfld, _fieldInfo );
			}
			else
			{
				setIl.ThrowException( typeof( MissingMethodException ) );
			}
				
			// Return nothing
			setIl.Emit( OpCodes.Ret );
			/////////////////////////////////
			// Create/Instance the class
			/////////////////////////////////
			classBuilder.CreateType();

			return assemblyBuilder;
		}

		#endregion
	}
}
