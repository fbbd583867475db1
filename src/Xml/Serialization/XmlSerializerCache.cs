using System;
using System.Collections;

namespace Beldavia.Xml.Serialization
{
	/// <summary>
	/// Cache that is easily usable in serializer / deserializer that
	/// supports caching of any object.
	/// 
	/// A cache is usually tied to a specific run of a serializer /
	/// deserializer.
	/// 
	/// The XmlSerializerCache expects to recieve the first object of
	/// which child objects needs to be serialized / deserialized.
	/// First object may also be a ordinary BaseObject.
	/// 
	/// There are two modes of operation: Cache to be used with the
	/// serializer or with the deserializer.
	/// 
	/// When the cache is to be used with the serialier you need to
	/// to call the EnsureInCache function which adds the object to
	/// the cache if it hasn't been done so before.
	/// 
	/// To retrieve associated id for a cached object call the 
	/// function GetId.
	/// 
	/// When the cache is to be used with the deserializer you only
	/// need to call the Add method with each cached object which will
	/// be assigned an unique id which can then be used to serialize
	/// object references to be ensured in the cache.
	/// 
	/// To retrieve a cached object from using the unique id call the
	/// GetObject method.
	/// 
	/// There may be any number of deserializer caches but only ONE
	/// serializer cache with the same XmlId since this will only be 
	/// used if the reference to the touoched object hasn't been ensured
	/// in the cache.
	/// </summary>
	public class XmlSerializerCache : IDisposable
	{
		/// <summary>Object that representes the first 
		/// object that is to be serialized.</summary>
		private object _startItem;

		/// <summary>The cache. Either a Hashtable containing an ID:object
		/// pair for the deserializationCache or an object:ID pair for the 
		/// serializationCache.</summary>
		private Hashtable _cachedObjects = new Hashtable();

		/// <summary>The nr of objects cached so far (the nr of entries in the hashtable).</summary>
		private int _nrOfObjects = 0;

		/// <summary>Indicates that the cache is intended to be used
		/// by the serializer..</summary>
		private bool _forSerialization = false;

		private bool _disposed = false;

		/// <summary>
		/// An object that represents the first object.
		/// </summary>
		public object StartItem
		{
			get
			{
				return _startItem;
			}
		}

	
		private bool Disposed
		{
			get
			{
				return _disposed;
			}
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="startItem">An object that represents the first object to be
		/// serialized / deserialized.</param>
		/// <param name="forSerialization">True if the cache is to be used by the
		/// serializer.</param>
		public XmlSerializerCache(object startItem, bool forSerialization)
		{
			_startItem = startItem;
			_forSerialization = forSerialization;
		}

		/// <summary>
		/// Destructors.
		/// </summary>
		~XmlSerializerCache()
		{
			Dispose(false);
		}

		/// <summary>
		/// Should be called before an object is adding to the output stream
		/// by the serialzier (this method is never called by the deserialzier).
		/// 
		/// This method ensures that the object is cached in the cache by
		/// calling the Add method if it was added now.
		/// 
		/// Finally it assigns the id out parameter with the id with which the object
		/// can be found in the cache.
		/// </summary>
		/// <param name="o">The o.</param>
		/// <param name="id">The id.</param>
		/// <returns>True if the object is in the cache after the function has been
		/// called..</returns>
		public bool EnsureInCache(object o, out int id)
		{
			if (!_forSerialization)
				throw new ApplicationException(Properties.Resources.ThisCacheIsOnlyIntendedForDeserialziation);

			id = 0;

			// If the object is null, we must return a predefined id for all nulls.
			if (o == null)
				return false;

			bool ret = IsInCache(o);
			if (!ret)
			{
				// Add the object with the next free id.
				id = Add(o);
			}
			else
			{
				id = GetId(o);
			}

			return ret;
		}

		/// <summary>
		/// Returns the id of the object parameter if in cache.
		/// </summary>
		/// <param name="o">The o.</param>
		public int GetId(object o)
		{
			if (!_forSerialization)
				throw new ApplicationException(Properties.Resources.ThisCacheIsOnlyIntendedForSerialization);

			object oid = _cachedObjects[o];
			if (oid == null)
			{
				throw new ApplicationException("The object was not found in the cache.");
			}
			return (int)oid;
		}

		/// <summary>
		/// Caches an object if possible. If the cache is intended to be used for serialization
		/// the object is assigned an unique id which is returned. If the cache is intended
		/// to be used for deserialization the object is not assigned an id (the nr of entries
		/// is simply incremented) and -1 is returned since the unique id comes from the xml
		/// when deserializing.
		/// </summary>
		public int Add(object o)
		{
			if (!_forSerialization)
				_cachedObjects.Add(++_nrOfObjects, o);
			else
				_cachedObjects.Add(o, ++_nrOfObjects);
            return _nrOfObjects;
		}

        

		/// <summary>
		/// Returns the object with the specified id (the id assigned to the object
		/// when it was added wth the Add method).
		/// </summary>
		/// <param name="id">The id.</param>
		public object GetObject(int id)
		{
			if (_forSerialization)
				throw new ApplicationException("This cache is only intended for deserialziation");

			object o = _cachedObjects[id];
			if (o == null)
			{
				throw new ApplicationException("The object with id " + id + " was not found in the cache.");
			}
			return o;
		}



		/// <summary>
		/// Determines if a specific object is in the cache or not.
		/// </summary>
		/// <param name="o">The o.</param>
		private bool IsInCache(object o)
		{
			if (!_forSerialization)
				throw new ApplicationException("This cache is only intended for serialization");

			return _cachedObjects.ContainsKey(o);
		}
		
		/// <summary>
		/// Dispose.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing)
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this)
				{
					if (!this.Disposed)
					{
						_startItem = null;
						_cachedObjects.Clear();
						_cachedObjects = null;
						_nrOfObjects = 0;
						_disposed = true;
					}
				}
			}
		}
	}
}
