/*
 * Deep-copies object graphs and compares them deeply, both through reflection over every instance
 * field, public and non-public, up the base-type chain. Clone and AreEqual each thread a Hashtable
 * through their recursion. For Clone it maps every source object to its copy, so shared and cyclic
 * references are reproduced once. For AreEqual it maps each expected object to its actual
 * counterpart, so the sharing pattern must match and cycles end. Arrays of any rank are walked
 * dimension by dimension. Strings, pointers, delegates and a fixed set of simple values are
 * returned or compared directly instead of walked.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using System.Text;

namespace Beldavia.Reflection
{
    public class CloneUtil
    {
        private const string AccessDeniedMessage = "Access Denied. CloneUtil has unsuficcient ReflectionPermission to complete the operation.";

        /// <summary>
        /// Declared-only is not set, so each GetFields call also returns the non-private fields a
        /// type inherits; private fields of base classes appear only when that base type is
        /// queried.
        /// </summary>
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly ReflectionPermission CloneUtilPermission = new ReflectionPermission(ReflectionPermissionFlag.AllFlags);

        /// <summary>
        /// Receives the first mismatch found, with a dotted path to it such as "Items[1,2].Name",
        /// and the two differing values.
        /// </summary>
        public delegate void EqualsHandler(object expected, object actual, string path);

        private CloneUtil()
        {
        }

        public static object Clone(object source)
        {
            // Each public entry point checks this permission object first and throws
            // ApplicationException when it is not unrestricted.
            if (!CloneUtilPermission.IsUnrestricted())
            {
                throw new ApplicationException(AccessDeniedMessage);
            }
            return Clone(source, new Hashtable());
        }

        internal static object Clone(object source, Hashtable objectGraph)
        {
            if (source == null)
            {
                return null;
            }
            // Returns the copy already made for this object, so a second reference to the same
            // source object gets the same clone and cycles stop.
            if (objectGraph.ContainsKey(source))
            {
                return objectGraph[source];
            }

            System.Type type = source.GetType();
            if (type.IsArray)
            {
                return CloneArray(source as System.Array, objectGraph);
            }

            // Strings and reflection pointers are returned as the same instance, not copied.
            string text = source as string;
            if (text != null)
            {
                return text;
            }

            Pointer pointer = source as Pointer;
            if (pointer != null)
            {
                return pointer;
            }

            object clone;
            // Delegates are copied with their own Clone, which copies the invocation list but does
            // not deep-copy the target objects.
            if (typeof(MulticastDelegate).IsAssignableFrom(type))
            {
                clone = ((MulticastDelegate)source).Clone();
            }
            else if (IsSimpleValue(source))
            {
                // Simple values are returned as they are; every other value type, such as DateTime
                // or an enum, goes through the field-by-field path below.
                clone = source;
            }
            else
            {
                clone = CreateMemberwiseClone(source);
                // Registers the copy before its fields are filled, so a field that points back to
                // this object finds the copy in the graph instead of recursing forever.
                objectGraph.Add(source, clone);
                // Walks up to object so that private fields declared on base classes are copied as
                // well.
                for (; type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(InstanceFields))
                    {
                        object value = field.GetValue(source);
                        if (value != null)
                        {
                            if (objectGraph.ContainsKey(value))
                            {
                                value = objectGraph[value];
                            }
                            else
                            {
                                value = Clone(value, objectGraph);
                            }
                        }
                        field.SetValue(clone, value);
                    }
                }
            }
            return clone;
        }

        internal static object CreateMemberwiseClone(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            System.Type type = obj.GetType();
            // Calls the protected Object.MemberwiseClone through reflection to get a shallow copy
            // of the right runtime type, which the caller then deep-fills.
            return type.InvokeMember("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, obj, null);
        }

        public static System.Array CloneArray(System.Array source)
        {
            if (!CloneUtilPermission.IsUnrestricted())
            {
                throw new ApplicationException(AccessDeniedMessage);
            }
            return CloneArray(source, new Hashtable());
        }

        private static System.Array CloneArray(System.Array source, Hashtable objectGraph)
        {
            // Array.Clone makes a shallow copy with the same rank and bounds, and its items are
            // then replaced one by one with deep copies.
            System.Array clone = source.Clone() as System.Array;
            // Registered before the items are copied, so an item that refers back to this array
            // resolves to the new copy.
            objectGraph.Add(source, clone);
            CloneAndReplaceArrayItems(clone, null, objectGraph);
            return clone;
        }

        /// <summary>
        /// The indices argument holds the leading indices already fixed by outer calls, and each
        /// call loops over one more dimension. For a 2x3 array the first call loops i over 0..1 and
        /// calls itself with [i]; that call loops j over 0..2 and, being at the last dimension,
        /// deep-copies the item at [i,j] in place.
        /// </summary>
        private static void CloneAndReplaceArrayItems(System.Array sourceAndTarget, int[] indices, Hashtable objectGraph)
        {
            int dimension = 0;
            if (indices != null)
            {
                dimension = indices.Length;
            }

            int[] current = new int[dimension + 1];
            if (dimension > 0)
            {
                System.Array.Copy(indices, 0, current, 0, dimension);
            }

            // GetLength(dimension) bounds the loop, so the array is traversed from index 0 in each
            // dimension.
            for (int index = 0; index < sourceAndTarget.GetLength(dimension); index++)
            {
                current[dimension] = index;
                if (dimension + 1 == sourceAndTarget.Rank)
                {
                    object item = sourceAndTarget.GetValue(current);
                    object clonedItem = Clone(item, objectGraph);
                    sourceAndTarget.SetValue(clonedItem, current);
                }
                else
                {
                    CloneAndReplaceArrayItems(sourceAndTarget, current, objectGraph);
                }
            }
        }

        public static bool AreEqual(object expected, object actual)
        {
            if (!CloneUtilPermission.IsUnrestricted())
            {
                throw new ApplicationException(AccessDeniedMessage);
            }
            return AreEqual(expected, actual, new Hashtable(), string.Empty, null);
        }

        public static bool AreEqual(object expected, object actual, EqualsHandler callbackOnNotEquals)
        {
            if (!CloneUtilPermission.IsUnrestricted())
            {
                throw new ApplicationException(AccessDeniedMessage);
            }
            return AreEqual(expected, actual, new Hashtable(), string.Empty, callbackOnNotEquals);
        }

        /// <summary>
        /// Returns false at the first difference and reports it to the callback if one is given;
        /// the order of checks is null, runtime type, string, delegate or simple value, then arrays
        /// and fields.
        /// </summary>
        private static bool AreEqual(object expected, object actual, Hashtable objectGraph, string path, EqualsHandler callbackOnNotEquals)
        {
            if (path == null)
            {
                path = string.Empty;
            }
            if (expected == null && actual == null)
            {
                return true;
            }
            if (expected == null || actual == null)
            {
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected, actual, path);
                }
                return false;
            }

            System.Type type = expected.GetType();
            // Objects of different runtime types are never equal, even when one type derives from
            // the other.
            if (type != actual.GetType())
            {
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected, actual, path);
                }
                return false;
            }

            string text = expected as string;
            if (text != null)
            {
                if (text.Equals((string)actual))
                {
                    return true;
                }
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected, actual, path);
                }
                return false;
            }

            // Delegates and simple values are compared with object.Equals instead of field by
            // field.
            if (typeof(MulticastDelegate).IsAssignableFrom(type) || IsSimpleValue(expected))
            {
                if (object.Equals(expected, actual))
                {
                    return true;
                }
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected, actual, path);
                }
                return false;
            }

            if (!type.IsValueType)
            {
                // Records the pairing before descending into fields, so a later reference to the
                // same expected object is checked for identity instead of being compared again.
                // Value types are left out because a boxed copy has no identity to share.
                objectGraph[expected] = actual;
            }

            if (type.IsArray)
            {
                return AreEqual(expected as System.Array, actual as System.Array, objectGraph, path, callbackOnNotEquals);
            }

            for (; type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                {
                    object expectedValue = field.GetValue(expected);
                    object actualValue = field.GetValue(actual);
                    // Compares a field by value unless the expected value is a reference object
                    // already seen. In that case the actual side must hold the very object paired
                    // with it: if expected.A and expected.B share node X, but actual.A and
                    // actual.B are two separate equal nodes, comparing A pairs X with actual.A and
                    // the check at B fails with path "B".
                    if (expectedValue == null
                        || actualValue == null
                        || typeof(ValueType).IsAssignableFrom(field.FieldType)
                        || typeof(string).IsAssignableFrom(field.FieldType)
                        || !objectGraph.ContainsKey(expectedValue))
                    {
                        string fieldPath = path;
                        if (path.Length > 0)
                        {
                            fieldPath += ".";
                        }
                        fieldPath += field.Name;

                        if (!AreEqual(expectedValue, actualValue, objectGraph, fieldPath, callbackOnNotEquals))
                        {
                            return false;
                        }
                    }
                    else if (objectGraph[expectedValue] != actualValue)
                    {
                        // A shared object must be shared in actual too.
                        if (callbackOnNotEquals != null)
                        {
                            callbackOnNotEquals(expectedValue, actualValue, path.Length > 0 ? path + "." + field.Name : field.Name);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the total length and rank before comparing items; a root array reports a mismatch
        /// with a path such as ".Length".
        /// </summary>
        private static bool AreEqual(System.Array expected, System.Array actual, Hashtable objectGraph, string path, EqualsHandler callbackOnNotEquals)
        {
            if (path == null)
            {
                path = string.Empty;
            }
            if (expected.Length != actual.Length)
            {
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected.Length, actual.Length, path + ".Length");
                }
                return false;
            }
            if (expected.Rank != actual.Rank)
            {
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected.Rank, actual.Rank, path + ".Rank");
                }
                return false;
            }
            return AreEqual(expected, actual, null, objectGraph, path, callbackOnNotEquals);
        }

        private static bool AreEqual(System.Array expected, System.Array actual, int[] indices, Hashtable objectGraph, string path, EqualsHandler callbackOnNotEquals)
        {
            if (path == null)
            {
                path = string.Empty;
            }

            int dimension = 0;
            if (indices != null)
            {
                dimension = indices.Length;
            }

            // Catches arrays that agree in total length and rank but differ in shape: a 2x3 and a
            // 3x2 array both have length 6 and rank 2, yet fail here at ".GetLength(0)" because 2
            // differs from 3.
            if (expected.GetLength(dimension) != actual.GetLength(dimension))
            {
                if (callbackOnNotEquals != null)
                {
                    callbackOnNotEquals(expected.GetLength(dimension), actual.GetLength(dimension), path + ".GetLength(" + dimension + ")");
                }
                return false;
            }

            int[] current = new int[dimension + 1];
            if (dimension > 0)
            {
                System.Array.Copy(indices, 0, current, 0, dimension);
            }

            for (int index = 0; index < expected.GetLength(dimension); index++)
            {
                current[dimension] = index;
                if (dimension + 1 == expected.Rank)
                {
                    object expectedItem = expected.GetValue(current);
                    object actualItem = actual.GetValue(current);
                    // The item path is built only when a callback exists, since paths are used
                    // only in its reports; a null path becomes empty in the callee. For path
                    // "Items" and indices [1,2] it reads "Items[1,2]".
                    string itemPath = null;
                    if (callbackOnNotEquals != null)
                    {
                        StringBuilder builder = new StringBuilder(path);
                        builder.Append("[");
                        for (int position = 0; position < current.Length; position++)
                        {
                            if (position > 0)
                            {
                                builder.Append(",");
                            }
                            builder.Append(current[position]);
                        }
                        builder.Append("]");
                        itemPath = builder.ToString();
                    }

                    if (!AreEqual(expectedItem, actualItem, objectGraph, itemPath, callbackOnNotEquals))
                    {
                        return false;
                    }
                }
                else if (!AreEqual(expected, actual, current, objectGraph, path, callbackOnNotEquals))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets to null every reference-typed instance field declared anywhere in the object's type
        /// hierarchy, strings included, and leaves value-type fields unchanged; a null object is
        /// ignored.
        /// </summary>
        internal static void ClearAllReferenceValueFields(object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Declared-only fields are used here, so each field is visited once, by the type that
            // declares it.
            for (System.Type type = obj.GetType(); type != null; type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(InstanceFields | BindingFlags.DeclaredOnly))
            {
                if (!typeof(ValueType).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(obj, null);
                }
            }
        }

        /// <summary>
        /// These types are copied and compared directly with no field walk; string is handled
        /// before this check in both callers.
        /// </summary>
        private static bool IsSimpleValue(object value)
        {
            return value is IntPtr
                || value is bool
                || value is char
                || value is int
                || value is short
                || value is long
                || value is float
                || value is double
                || value is decimal
                || value is byte
                || value is sbyte
                || value is ulong
                || value is uint
                || value is ushort
                || value is System.Drawing.Point;
        }
    }
}
