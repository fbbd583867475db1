/*
 * Wraps a PropertyInfo behind the IAssociatedMemberInfo contract so a property can be inspected,
 * read and written like any associated member. Every member forwards to the wrapped PropertyInfo.
 * Equality and hashing also defer to it, so two wrappers around the same property compare equal.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Beldavia.Reflection
{
    public class AssociatedPropertyMemberInfo : IAssociatedMemberInfo, IEquatable<AssociatedPropertyMemberInfo>
    {
        private readonly PropertyInfo _propertyInfo;

        public Type AssociatedType
        {
            get
            {
                return _propertyInfo.PropertyType;
            }
        }

        public string Name
        {
            [DebuggerStepThrough]
            get
            {
                return _propertyInfo.Name;
            }
        }

        public bool CanWrite
        {
            get { return _propertyInfo.CanWrite; }
        }

        public bool CanRead
        {
            get { return _propertyInfo.CanRead; }
        }

        public AssociatedOptimization Optimization
        {
            get
            {
                // Always None; reads and writes here go straight through PropertyInfo with no
                // other path.
                return AssociatedOptimization.None;
            }
        }

        public MemberInfo MemberInfo
        {
            get { return _propertyInfo; }
        }
        
        public AssociatedPropertyMemberInfo(PropertyInfo propertyInfo)
        {
            _propertyInfo = propertyInfo;
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _propertyInfo.GetCustomAttributes(attributeType, inherit);
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            return _propertyInfo.GetCustomAttributes(inherit);
        }

        public object GetValue(object obj)
        {
            // Passes a null index, which suits non-indexed properties; an indexer needs the
            // overload that takes an index array.
            return _propertyInfo.GetValue(obj, null);
        }

        public object GetValue(object obj, object[] index)
        {
            return _propertyInfo.GetValue(obj, index);
        }

        public void SetValue(object obj, object value)
        {
            // Same null-index rule as GetValue, applied to writes.
            _propertyInfo.SetValue(obj, value, null);
        }

        public void SetValue(object obj, object value, object[] index)
        {
            _propertyInfo.SetValue(obj, value, index);
        }

        public override string ToString()
        {
            // Gives the name, then the runtime class name and the optimization, for example Count
            // (AssociatedPropertyMemberInfo,Optimization: None).
            return string.Format("{0} ({1},Optimization: {2})", Name, GetType().Name, Optimization);
        }

        public bool Equals(AssociatedPropertyMemberInfo associatedPropertyMemberInfo)
        {
            if (associatedPropertyMemberInfo == null)
            {
                return false;
            }

            // Uses static object.Equals, so equality rests on how PropertyInfo compares itself,
            // not on the wrappers being the same instance.
            return Equals(_propertyInfo, associatedPropertyMemberInfo._propertyInfo);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The as cast yields null for any other type, which the typed Equals turns into false.
            return Equals(obj as AssociatedPropertyMemberInfo);
        }

        public override int GetHashCode()
        {
            // Hashing the same PropertyInfo that Equals compares keeps equal wrappers in the same
            // hash bucket.
            return _propertyInfo.GetHashCode();
        }
    }
}
