/*
 * Pairs a value with a display name, and ToString returns the name, so list controls that display
 * items show the name.
 */
namespace Beldavia
{
	public class ListItem<T>
	{
		private T _item;
		public T Item
		{
			get { return _item; }
			set { _item = value; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public ListItem(T item, string name)
		{
			// The name is required only here; the Name setter accepts null later.
			if (name == null)
				throw new System.ArgumentNullException("name");
			_item = item;
			_name = name;
		}

		/// <summary>
        /// Returns the value of <see cref="Name"/>.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
