using System;
using System.Collections;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// A strongly typed collection of <see cref="ToolBarButton"/> objects.
	/// </summary>
	public class ToolBarButtonList : System.Collections.CollectionBase
	{
		/// <summary>
		/// The Indexer.
		/// </summary>
		public ToolBarButton this[int i]
		{
			get { return (ToolBarButton) List[i]; }
			set { List[i] = value; }
		}
		
		/// <summary>
		/// The parameter less constructor.
		/// </summary>
		public ToolBarButtonList()
		{
		}

		/// <summary>
		/// Adds a ToolBarButton.
		/// </summary>
		public int Add(ToolBarButton toolbarButton)
		{
			return List.Add(toolbarButton);
		}

		/// <summary>
		/// Adds an array of ToolBarButtons to the List.
		/// </summary>
		public void AddRange(ToolBarButton[] buttons)
		{
			foreach (ToolBarButton b in buttons)
			{
				Add(b);
			}
		}

		/// <summary>
		/// Removes a ToolBarButton.
		/// </summary>
		public void Remove(ToolBarButton toolbarButton)
		{
			List.Remove(toolbarButton);
		}

		/// <summary>
		/// Returns the index of a specified ToolBarButton.
		/// </summary>
		public int GetIndex(ToolBarButton toolbarButton)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == toolbarButton)
					return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Inserts a ToolBarButton between two ToolBarButtons in the List.
		/// </summary>
		public void Insert(int index, ToolBarButton toolbarButton)
		{
			List.Insert(index, toolbarButton);
		}
		
		/// <summary>
		/// Makes it impossible to insert items without inserting ordinary 
		/// ToolBarButtons.
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			if (!(value is ToolBarButton))
			{
				throw new ArgumentException("value must be of type ToolBarButton.", "value");
			}
		}

		/// <summary>
		/// Makes it impossible to remove other items than ToolBarButtons.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			if (!(value is ToolBarButton))
			{
				throw new ArgumentException("value must be of type ToolBarButton.", "value");
			}
		}

		/// <summary>
		/// Makes it impossible to set items without only inserting ordinary
		/// ToolBarButtons.
		/// </summary>
		protected override void OnSet(int index, object oldValue, 
			object newValue)
		{
			if (!(newValue is ToolBarButton))
			{
				throw new ArgumentException(
					"newValue must be of type ToolBarButton.", "newValue");
			}
		}

		/// <summary>
		/// Only ToolBarButtons will be validated.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if (!(value is ToolBarButton))
			{
				throw new ArgumentException(
					"value must be of type ToolBarButton.");
			}
		}
		
		/// <summary>
		/// The delegate that will be called whenever the content of the 
		/// collection changes.
		/// </summary>
		public event EventHandler CollectionChanged;

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete (index, value);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete (index, value);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete (index, oldValue, newValue);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete ();
			OnCollectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Will notify all subscribers of the collection that the collection 
		/// has changged.
		/// </summary>
		protected virtual void OnCollectionChanged(EventArgs e)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}
	}
}
