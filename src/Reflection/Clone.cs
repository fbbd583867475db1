/*
 * Makes a working copy of an object graph and later writes that copy's field values back onto the
 * objects it was made from. The constructor clones the original and keeps the table filled during
 * cloning. Merge inverts that table so each recorded value becomes a key. It then walks the copy
 * field by field, reusing the matching original where one is known and building a new object where
 * none is. Merge depends on the table the constructor filled, so it can only follow construction.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using Beldavia.Collections.Generic;

namespace Beldavia.Reflection
{
    public class Clone<T>
    {
        private T _item;
        /// <summary>
        /// Filled by CloneUtil.Clone in the constructor and read again only by Merge, which swaps
        /// its keys and values before use.
        /// </summary>
        private readonly Hashtable _clonedGraph;

        public T Item
        {
            [DebuggerStepThrough]
            get { return _item; }
            [DebuggerStepThrough]
            set { _item = value; }
        }

        public Clone(T original)
        {
            _clonedGraph = new Hashtable();
            Item = (T)CloneUtil.Clone(original, _clonedGraph);
        }

        public void Merge(ref T original)
        {
            if (ReflectionUtil.IsReferenceObjectAndNull<T>(original) == false) //original !=null
            {
                // Runs only for a non-null original, and demands the exact type: an instance of a
                // subclass of T fails because GetType must equal typeof(T).
                if (typeof(T).Equals(original.GetType()) == false)
                {
                    throw new ArgumentException(string.Format(
                        "The original is of the wrong type({0}). Should be a {1}.", 
                        original.GetType().FullName,
                        typeof(T).FullName), 
                        "original");
                }
            }

            // Turns the table around so the values recorded during cloning become keys, matching
            // how the static Merge looks up each object of the copy.
            Hashtable source = SwapKeyValue(_clonedGraph);

            var destinationGraph = new OrderedFlagDictionary<object, object, bool>(source);
            // The result goes back through ref, so for a value type the caller receives a newly
            // built copy rather than an edit in place.
            original = (T)Merge(Item, destinationGraph);
        }

        /// <summary>
        /// Returns the object that should hold clone's values: strings and primitives come back
        /// unchanged, a known object gets its counterpart from the graph, and anything unknown gets
        /// a new memberwise copy with its reference fields cleared.
        /// </summary>
        internal static object Merge(object clone, OrderedFlagDictionary<object, object, bool> objectGraph)
        {
            if (clone == null)
            {
                return null;
            }

            if (IsTypeCopyDirect(clone.GetType()))
            {
                return clone;
            }

            // A set flag means this object was already visited, so shared references and cycles
            // resolve to the same destination instead of recursing again.
            if (objectGraph.GetFlag(clone))
            {
                return objectGraph[clone];
            }

            object dest;

            if (objectGraph.ContainsKey(clone) == false)
            {
                dest = CloneUtil.CreateMemberwiseClone(clone);
                CloneUtil.ClearAllReferenceValueFields(dest);
            }
            else
            {
                dest = objectGraph[clone];
            }

            Type destType = dest.GetType();

            if (destType.Equals(clone.GetType()) == false)
            {
                throw new NotSupportedException("Cannot merge two objects that isn't of the same type. Possible error in objectGraph.");
            }

            // Value types are never flagged or reused; each occurrence gets a fresh boxed copy, so
            // the lookup above only matters for reference types.
            if (destType.IsValueType)
            {
                dest = CloneUtil.CreateMemberwiseClone(clone);
                CloneUtil.ClearAllReferenceValueFields(dest);
            }
            else
            {
                // Flagging before the fields are walked is what ends a cycle: a field pointing
                // back to this object hits GetFlag and returns dest.
                objectGraph.Set(clone, dest, true);
            }


            Array cloneArray = clone as Array;
            if (cloneArray != null)
            {
                // An array is merged item by item; one that changed its length is replaced.
                if (((Array)dest).Length != cloneArray.Length)
                {
                    dest = CloneUtil.CreateMemberwiseClone(clone);
                    objectGraph.Set(clone, dest, true);
                }
                MergeArray(cloneArray, (Array)dest, objectGraph);
                return dest;
            }

            // Private fields of the base types are walked too, as CloneUtil.Clone does.
            for (Type type = destType; type != null; type = type.BaseType)
            foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object fieldValue = fieldInfo.GetValue(clone);

                // The test uses the declared field type; a primitive stored in an object-typed
                // field still goes through Merge, which returns it unchanged by its runtime type.
                if (fieldValue == null || IsTypeCopyDirect(fieldInfo.FieldType))
                {
                    fieldInfo.SetValue(dest, fieldValue);
                }
                else
                {
                    object cloneFieldValue = Merge(fieldValue, objectGraph);

                    bool doSet = false;

                    // Boxed value-type results are always written so the field receives the new
                    // copy; reference fields are written only when dest does not already hold that
                    // exact object.
                    if (fieldInfo.FieldType.IsValueType)
                    {
                        doSet = true;
                    }
                    else
                    {
                        object destValue = fieldInfo.GetValue(dest);

                        if (!ReferenceEquals(destValue, cloneFieldValue))
                        {
                            doSet = true;
                        }
                    }

                    if (doSet)
                    {
                        fieldInfo.SetValue(dest, cloneFieldValue);
                    }
                }
            }

            return dest;
        }

        private static void MergeArray(Array clone, Array dest, OrderedFlagDictionary<object, object, bool> objectGraph)
        {
            int[] indices = new int[clone.Rank];
            for (int n = 0; n < clone.Length; n++)
            {
                int rest = n;
                for (int dimension = clone.Rank - 1; dimension >= 0; dimension--)
                {
                    indices[dimension] = rest % clone.GetLength(dimension);
                    rest /= clone.GetLength(dimension);
                }
                dest.SetValue(Merge(clone.GetValue(indices), objectGraph), indices);
            }
        }

        private static bool IsTypeCopyDirect(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Only string and primitive types qualify; decimal, DateTime and enums are not
            // primitive, so they take the field-by-field path.
            return type.Equals(typeof(string)) || type.IsPrimitive;
        }


        private static Hashtable SwapKeyValue(Hashtable graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }

            var cloneGraph = new Hashtable(graph.Count);

            foreach (DictionaryEntry entry in graph)
            {
                // Null values are skipped, and when two keys share a value the one enumerated
                // first wins, so each value maps back to a single key.
                if (entry.Value != null && cloneGraph.ContainsKey(entry.Value) == false)
                {
                    cloneGraph.Add(entry.Value, entry.Key);
                }
            }
            return cloneGraph;
        }
    }
}
