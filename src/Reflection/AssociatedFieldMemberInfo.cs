/*
 * Exposes a FieldInfo through the IAssociatedMemberInfo interface, so fields can be handled the
 * same way as other member kinds. Reads, writes and attribute lookups pass straight through to the
 * wrapped field, and the indexed accessors, reachable only through the interface, always throw.
 * Equality and hash code follow the wrapped FieldInfo, so two wrappers around the same field count
 * as equal and act as one key in a hash-based collection.
 */
using System;
using System.Reflection;

namespace Beldavia.Reflection
{
    public class AssociatedFieldMemberInfo : IAssociatedMemberInfo, IEquatable<AssociatedFieldMemberInfo>
    {
        private FieldInfo _fieldInfo;

        public AssociatedFieldMemberInfo(FieldInfo fieldInfo)
        {
            _fieldInfo = fieldInfo;
        }

        public System.Type AssociatedType
        {
            get { return _fieldInfo.FieldType; }
        }

        public string Name
        {
            get { return _fieldInfo.Name; }
        }

        /// <summary>
        /// Fields are reported as both writable and readable, with no check of IsInitOnly or
        /// IsLiteral.
        /// </summary>
        public bool CanWrite
        {
            get { return true; }
        }

        public bool CanRead
        {
            get { return true; }
        }

        public AssociatedOptimization Optimization
        {
            get { return AssociatedOptimization.None; }
        }

        public MemberInfo MemberInfo
        {
            get { return _fieldInfo; }
        }

        public object[] GetCustomAttributes(System.Type attributeType, bool inherit)
        {
            return _fieldInfo.GetCustomAttributes(attributeType, inherit);
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            return _fieldInfo.GetCustomAttributes(inherit);
        }

        public object GetValue(object obj)
        {
            return _fieldInfo.GetValue(obj);
        }

        /// <summary>
        /// Implemented explicitly, so these overloads appear only when called through
        /// IAssociatedMemberInfo and always throw NotSupportedException.
        /// </summary>
        object IAssociatedMemberInfo.GetValue(object obj, object[] index)
        {
            throw new NotSupportedException("Fields cannot have indexed accessors");
        }

        public void SetValue(object obj, object value)
        {
            _fieldInfo.SetValue(obj, value);
        }

        void IAssociatedMemberInfo.SetValue(object obj, object value, object[] index)
        {
            throw new NotSupportedException("Fields cannot have indexed accessors");
        }

        public override string ToString()
        {
            // For a field "_name" this gives "_name (AssociatedFieldMemberInfo,Optimization:
            // None)"; GetType().Name reports a subclass's name when one is used.
            return string.Format("{0} ({1},Optimization: {2})", Name, GetType().Name, Optimization);
        }

        public bool Equals(AssociatedFieldMemberInfo associatedFieldMemberInfo)
        {
            if (associatedFieldMemberInfo == null)
            {
                return false;
            }
            // Two wrappers are equal when their FieldInfo objects are equal, so wrappers created
            // separately for the same field match.
            return object.Equals(_fieldInfo, associatedFieldMemberInfo._fieldInfo);
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            return Equals(obj as AssociatedFieldMemberInfo);
        }

        /// <summary>
        /// Matches Equals by hashing the same wrapped FieldInfo.
        /// </summary>
        public override int GetHashCode()
        {
            return _fieldInfo.GetHashCode();
        }
    }
}
