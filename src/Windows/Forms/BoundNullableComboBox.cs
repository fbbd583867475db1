/*
 * Shows a bound list in a combo box with an extra first entry that stands for "no value", and
 * keeps the list's current position in step with the selection. Setting DataSource, DisplayMember
 * or ValueMember leads into SetDataConnection. It gets a CurrencyManager from the BindingContext
 * and wraps it in a shared, reference-counted NullableCurrencyManager. RefreshItems then rebuilds
 * Items so that slot 0 is the null item and row i sits at slot i+1; the wrapper's Position uses
 * the same offset, so SelectedIndex and position are copied directly both ways, with
 * _updatingPosition blocking the echo. In DropDown style, key handlers add prefix auto-completion
 * over the item texts.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Beldavia.Reflection;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// DataSource, DisplayMember, ValueMember and SelectedValue are declared without override, so
	/// they hide the ComboBox members; code holding a ComboBox reference reaches the base ones
	/// instead.
	/// </summary>
	public class BoundNullableComboBox : ComboBox
	{
		/// <summary>
		/// The same instance is always stored at index 0 of every rebuilt _dataItems, so
		/// NullItemDescription and NullItemValue act on the list entry itself; its default value is
		/// DBNull.Value.
		/// </summary>
		private BoundNullableComboBoxItem _nullItem = new BoundNullableComboBoxItem("",System.DBNull.Value);

		public BoundNullableComboBox()
		{
			// The base control reads these names as properties of BoundNullableComboBoxItem, the
			// type put into Items, so it shows Display and takes Value.
			base.ValueMember = "Value";
			base.DisplayMember = "Display";
		}

		private object _dataSource;
		public object DataSource
		{
			get
			{
				return _dataSource;
			}
			set
			{
				// Null is accepted and clears the binding; any other source must be a list or able
				// to supply one.
				if (value != null &&
					!(value is IList) &&
					!(value is IListSource) )
					throw new Exception("BadDataSourceForComplexBinding");
				
				// Reference comparison, so assigning the same source again does nothing. On a
				// failed connection the new source is already stored, and both members are reset
				// to empty, each setter reconnecting with it.
				if( _dataSource != value )
				{
					try
					{
						SetDataConnection(value, _displayMember, _valueMember, false);
					} 
					catch
					{
						this.DisplayMember = "";
						this.ValueMember = "";
					}

					if( value == null )
					{
						this.DisplayMember = "";
						this.ValueMember = "";
					}
				}
			}
		}

		private BindingMemberInfo _displayMember = new BindingMemberInfo("");
		[Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		[DefaultValue("")]
		public string DisplayMember
		{
			get
			{
				return _displayMember.BindingMember;
			}
			set
			{
				// SetDataConnection stores the new member before it checks it against the list's
				// properties, so after a throw the old value is put back here; the exception
				// itself is swallowed.
				BindingMemberInfo previous = _displayMember;
				try
				{
					SetDataConnection(_dataSource, new BindingMemberInfo(value), _valueMember, false);
				}
				catch (Exception)
				{
					_displayMember = previous;
				}
			}
		}

		private BindingMemberInfo _valueMember = new BindingMemberInfo("");
		[DefaultValue("")]
		[Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public string ValueMember
		{
			get
			{
				return _valueMember.BindingMember;
			}
			set
			{
				if( value == null )
					value = "";

				BindingMemberInfo newValueMemberInfo = new BindingMemberInfo(value);
				
				if( !newValueMemberInfo.Equals(_valueMember) )
				{
					// Only when no value member was set before is the connection rebuilt with the
					// new one; otherwise the field is replaced below without rebuilding the items.
					if( this.ValueMember.Length == 0 )
						SetDataConnection( this.DataSource, _displayMember,
							newValueMemberInfo, false);

					// With a manager present, a non-empty member must name an item property as
					// tested by BindingMemberInfoInDataManager.
					if( _dataManager != null && 
						!value.Equals("") && !BindingMemberInfoInDataManager( newValueMemberInfo ) )
						throw new ArgumentException("ListControlWrongValueMember", "value");

					_valueMember = newValueMemberInfo;

					OnValueMemberChanged(EventArgs.Empty);
					// Make sure that the selectedValue is update correctly //
					OnSelectedValueChanged(EventArgs.Empty);
				}
			}
		}

		[Browsable(false)]
		public object SelectedValue
		{
			get	
			{
				// For the null item this returns NullItemValue, DBNull.Value unless changed;
				// entries of other types fall back to the base value.
				if( !(this.SelectedItem is BoundNullableComboBoxItem) )
					return base.SelectedValue;

				BoundNullableComboBoxItem item = this.SelectedItem as BoundNullableComboBoxItem;
				return item.Value;
			}
			set
			{
				// Does nothing until a population has succeeded. The index in _dataItems equals
				// the Items index because RefreshItems adds them in the same order: a value equal
				// to row 2's value is found at _dataItems[3], giving SelectedIndex 3. A value
				// found nowhere leaves the selection unchanged.
				if( _itemsPopulated && _dataItems != null)
				{
					for(int i = 0; i < _dataItems.Length; i++)
					{
						if( object.Equals(value, _dataItems[i].Value ) )
						{
							this.SelectedIndex = i;
							return;
						}
					}
				}
			}
		}

		[DefaultValue("")]
		public string NullItemDescription
		{
			get
			{
				return _nullItem.Display;
			}
			set
			{
				_nullItem.Display = value;
			}
		}

		[Browsable(false)]
		public object NullItemValue
		{
			get
			{
				return _nullItem.Value;
			}
			set
			{
				_nullItem.Value = value;
			}
		}

		private BoundNullableComboBoxItem[] _dataItems;
		private bool _itemsPopulated = false;
		/// <summary>
		/// Returns true if the ComboBox has populated
		/// the items.
		/// </summary>
		private bool PopulateDataItems()
		{
			// Builds only once per rebuild, since RefreshItems(true) clears _dataItems first.
			if( _dataItems == null && this.DataSource != null )
			{
				// With a BindingContext but no manager yet, the connection is forced.
				// SetDataConnection ends in its own RefreshItems(true), which re-enters here with
				// the manager in place and fills Items, so false only tells the outer refresh to
				// leave that list alone.
				if( _dataManager == null && this.BindingContext != null )
				{
					SetDataConnection( _dataSource, _displayMember, _valueMember, true);
					return false; // _dataManager creation delayed
				}

				if( this.DataSource is DataSet )
				{
					DataSet dataSet = (DataSet)this.DataSource;

					// Returning false leaves _itemsPopulated false, so a later RefreshItems tries
					// again once both members are set.
					if( this.DisplayMember == null || this.DisplayMember.Length == 0 )
						return false; // can't populate, not ready
					if( this.ValueMember == null || this.ValueMember.Length == 0 )
						return false; // can't populate, not ready

					// Example: "Customers.Name" and "Customers.Id" give table Customers with
					// columns Name and Id; any other count of dots, or two different tables,
					// throws below.
					string[] displayMemberParts = this.DisplayMember.Split(new char[]{'.'});
					string[] valueMemberParts = this.ValueMember.Split(new char[]{'.'});

					// Check that we use datasets correctly //
					if( displayMemberParts.Length != 2 )
						throw new ArgumentException("DisplayMember is in a wrong format should be table.column but is "+this.DisplayMember, "DisplayMember");
					if( valueMemberParts.Length != 2 )
						throw new ArgumentException("ValueMember is in a wrong format should be table.column but is "+this.ValueMember, "ValueMember");
					if( !displayMemberParts[0].Equals(valueMemberParts[0]) )
						throw new ArgumentException(string.Format("DisplayMember and ValueMember doesn't point to the same table {0},{1}",
							displayMemberParts[0], valueMemberParts[0] ) );

					// Things looks good //

					// Check if the table exists //
					DataTable dataTable = dataSet.Tables[displayMemberParts[0]];
					// The table is only checked here; the rows themselves come from _dataManager,
					// which the BindingContext gave for the display member's path.
					if( dataTable == null )
						throw new ArgumentException("There is no table named "+displayMemberParts[0] );

					// Build the dataitems //
					return this.PopulateDataItems(displayMemberParts[1], valueMemberParts[1]);
				}
				else if( this.DataSource is DataTable )
				{
					// build the dataitems
					return	this.PopulateDataItems(this.DisplayMember, this.ValueMember);
				}	
				else if( this.DataSource is DataView )
				{
					// build the dataitems
					return	this.PopulateDataItems(this.DisplayMember, this.ValueMember);
				}
				else if( this.DataSource is IList )
				{
					// If we can't populate all listitem have the same type !!!!! //
					return this.PopulateDataItems((IList)this.DataSource);
				}
				else
				{
					// An IListSource other than DataSet or DataTable ends here.
					throw new NotSupportedException(string.Format("DataSources of the type {0} is not supported.",
						this.DataSource.GetType().FullName) );
				}
			}
			// Also reached when items are already built or there is no source.
			return false;
		}

		/// <summary>
		/// Used for DataTable, DataView and DataSet sources; rows are read from the manager's list
		/// as DataRowView and columns are looked up by name.
		/// </summary>
		private bool PopulateDataItems(string displayMember, string valueMember)
		{
			
			if( displayMember == null )
				throw new ArgumentNullException("DisplayMember");
			if( valueMember == null )
				throw new ArgumentNullException("ValueMember");
			if( _dataManager == null )
				return false;

			// One slot more than the row count: 3 rows give 4 entries, with row i stored at i+1.
			this._dataItems = new BoundNullableComboBoxItem[ this._dataManager.Count + 1 ];

			this._dataItems[0] = this._nullItem;
			for(int i = 0; i < this._dataItems.Length-1; i++)
			{
				DataRowView rawItemView = this._dataManager.List[i] as DataRowView;
				object display = rawItemView;
				// With an empty member, the row view itself serves as display and value, shown
				// through its ToString.
				if( displayMember.Length > 0 )
					display = rawItemView[displayMember];
				if( display == null )
					display = string.Empty;
				object val = rawItemView;
				if( valueMember.Length > 0 )
					val = rawItemView[valueMember];

				this._dataItems[i+1] = 
					new BoundNullableComboBoxItem( display.ToString(), val );
			}
			
			return true;
		}

		/// <summary>
		/// Reads the list directly, not through _dataManager, so it can build items before any
		/// BindingContext exists.
		/// </summary>
		private bool PopulateDataItems(IList list)
		{
			System.Type itemType = null;
			PropertyInfo displayPropertyInfo = null;
			PropertyInfo valuePropertyInfo = null;
			this._dataItems = new BoundNullableComboBoxItem[ list.Count + 1 ];

			this._dataItems[0] = this._nullItem;
			for(int i = 0; i < list.Count; i++)
			{
				object rawItem = list[i];
				// The first non-null item fixes the type and the property lookups; any later
				// non-null item of another type throws. Null entries become items with display ""
				// and value null.
				if( rawItem != null )
				{
					System.Type itemTypeLocal = rawItem.GetType();
					if( itemType == null ) 
					{
						itemType = itemTypeLocal;
						if( this.DisplayMember.Length > 0 )
							displayPropertyInfo = new BindNavigatorInfo(itemType, this.DisplayMember);
						if( this.ValueMember.Length > 0 )
							valuePropertyInfo = new BindNavigatorInfo(itemType, this.ValueMember);
					}
					else if( !itemType.Equals( itemTypeLocal ) )
						throw new ArrayTypeMismatchException("Can't use an IList DataSource with different types of item in it.");
				}

				object display = rawItem;
				if( displayPropertyInfo != null )
					display = displayPropertyInfo.GetValue(rawItem, null);
				if( display == null )
					display = string.Empty;

				object val = rawItem;
				if( valuePropertyInfo != null )
					val = valuePropertyInfo.GetValue(rawItem, null);

				this._dataItems[i+1] = 
					new BoundNullableComboBoxItem( display.ToString(), val );
			}

			return true;
		}

		public class BoundNullableComboBoxItem
		{
			private string _display;
			public string Display
			{
				get
				{
					return _display;
				}
				set
				{
					_display = value;
				}
			}
			private object _value;

			public object Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			}

			public BoundNullableComboBoxItem(string display, object value)
			{
				_display = display;
				_value = value;
			}

			public override string ToString()
			{
				return Display;
			}

			/// <summary>
			/// Equal when both Display and Value match, so after a rebuild creates new item
			/// objects, RefreshItems can still find the entry that was selected.
			/// </summary>
			public override bool Equals(object obj)
			{
				BoundNullableComboBoxItem anotherItem = obj as BoundNullableComboBoxItem;
				if( anotherItem == null ) return false;
				if( !string.Equals( Display, anotherItem.Display ) ) return false;
				if( !object.Equals( Value, anotherItem.Value ) ) return false;
			
				return true;
			}

			/// <summary>
			/// XOR of both hashes, a null part adding nothing; items equal under Equals get equal
			/// hashes.
			/// </summary>
			public override int GetHashCode()
			{
				int hashCode = 0;
				if( Display != null) hashCode ^= Display.GetHashCode();
				if( Value != null) hashCode ^= Value.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// force discards the built items so they are read again from the source; without it an
		/// already populated list is kept.
		/// </summary>
		private void RefreshItems(bool force)
		{
			if( force )
			{
				this._itemsPopulated = false;
				_dataItems = null;
			}

			if( !_itemsPopulated )
			{
				// Captured before Items.Clear, which drops the selection.
				BoundNullableComboBoxItem selectedItem = this.SelectedItem as BoundNullableComboBoxItem;
				int selectedIndex = this.SelectedIndex;
				int newSelectedIndex = -1;
				this.Items.Clear();

				if(PopulateDataItems())
				{	
					if(_dataItems != null)
					{
						for(int i = 0; i < _dataItems.Length; i++)
						{
							this.Items.Add( _dataItems[i] );
							if( object.Equals( selectedItem, _dataItems[i] ) )
								newSelectedIndex = this.Items.Count-1;
						}
					}

					// Prefer the item equal to the old one; otherwise keep the old index, clamped
					// to the new count. Example: old index 5 with 4 new items gives 3; an old -1
					// stays -1. Setting SelectedIndex runs OnSelectedIndexChanged, which moves the
					// manager position.
					this.SelectedIndex = newSelectedIndex > -1 ? newSelectedIndex : Math.Min(selectedIndex, this.Items.Count - 1);
					this._itemsPopulated = true;
				}			
			} 
		}

		/// <summary>
		/// Every binding change passes through here: it stores source and members, swaps the
		/// wrapped manager and its event handlers, checks the display member and rebuilds the
		/// items.
		/// </summary>
		private void SetDataConnection(object newDataSource, BindingMemberInfo newDisplayMember,
			BindingMemberInfo newValueMember, bool force) 
		{	
			// We need to check valueMember, to deside if we need to populate the items
			bool dataSourceChanged = !(_dataSource == newDataSource);
			bool bindingMemberChanged = !(_displayMember.Equals(newDisplayMember));
			bool valueMemberChanged = !(_valueMember.Equals(newValueMember));

			if (force || dataSourceChanged || bindingMemberChanged || valueMemberChanged) 
			{

				// unwire events for old dataSource...
				if(_dataSource is IComponent)
				{
					((IComponent)_dataSource).Disposed  -= new EventHandler(this.DataSource_Disposed);
				}

				// store data members
				_dataSource = newDataSource;
				_displayMember = newDisplayMember;
				_valueMember = newValueMember;

				if(_dataSource is IComponent)
				{
					((IComponent)_dataSource).Disposed  += new EventHandler(this.DataSource_Disposed);
				}

				// get binding manager base
				NullableCurrencyManager lookup = null;
				if (newDataSource != null && this.BindingContext != null
					&& newDataSource != System.DBNull.Value) // Changing with DBNull lets .NET raise a stupid exception
				{
					// BindingPath is the member without its last part, so "Customers.Name" asks
					// for the Customers list of a DataSet and a plain "Name" for the source
					// itself.
					CurrencyManager currencyManager = this.BindingContext[newDataSource, newDisplayMember.BindingPath] as CurrencyManager;
					// A path into the items' members ("Address.City") leads to no list; the items are
					// then read through BindNavigatorInfo.
					if (currencyManager == null)
						currencyManager = (CurrencyManager)this.BindingContext[newDataSource];
					// GetManager counts one use; each count taken here is given back by a
					// DisposeManager below or in Dispose.
					lookup = BoundNullableComboBox.NullableCurrencyManager.GetManager(currencyManager);
				}				
				
				if( _dataManager != lookup)
				{
					// Remove old eventhandlers
					if( _dataManager != null)
					{
						_dataManager.ItemChanged -= new ItemChangedEventHandler(DataManager_ItemChanged);
						_dataManager.PositionChanged -= new System.EventHandler(DataManager_PositionChanged);
						NullableCurrencyManager.DisposeManager(_dataManager);
					}

					// Set the dataManager to the new found dataManager
					_dataManager = lookup;

					// Add new eventhandlers
					if( _dataManager != null )
					{
						_dataManager.ItemChanged += new ItemChangedEventHandler(DataManager_ItemChanged);
						_dataManager.PositionChanged += new System.EventHandler(DataManager_PositionChanged);
						
					}

				}
				else if( lookup != null )
				{
					// Already held, so the use GetManager counted again is given back
					NullableCurrencyManager.DisposeManager(lookup);
				}
			
				// we are setting a displayMember => we need a valid dataSource
				if( _dataManager != null )
				{
					// The display member is checked only when it or the source changed and it is
					// not empty; the throw leaves the new values stored, which the DisplayMember
					// setter rolls back.
					if( (bindingMemberChanged || dataSourceChanged) && !"".Equals(_displayMember.BindingMember)) 
					{
						if( !BindingMemberInfoInDataManager(_displayMember) )
							throw new ArgumentException("ListControlWrongDisplayMember", "newDisplayMember");
					}
				}

				// perform the update tasks			
				if (_dataManager != null) 
				{
					if (dataSourceChanged || bindingMemberChanged || force) 
					{
						// ItemChangedEventArgs has no public constructor, so it is built through
						// reflection with index -1, the value DataManager_ItemChanged treats as a
						// whole-list reset.
						ItemChangedEventArgs e = Activator.CreateInstance(
							typeof(ItemChangedEventArgs ), 
							BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, 
							new object[]{-1}, System.Globalization.CultureInfo.InvariantCulture ) as ItemChangedEventArgs;
						this.DataManager_ItemChanged( this._dataManager, e );
					}
				}

				// Runs in every case; with no source the Items end up empty.
				RefreshItems(true);
			}
		}

		/// <summary>
		/// Properties of list type, such as related child lists, are skipped. Example: for
		/// "Customers.Name" a property named Name (BindingField) or Customers (first part) counts
		/// as a match.
		/// </summary>
		public bool BindingMemberInfoInDataManager( BindingMemberInfo bindingMemberInfo )
		{
			if( _dataManager == null) return false;
			PropertyDescriptorCollection props = _dataManager.GetItemProperties();
			for (int i = 0; i < props.Count; i++) 
			{
				if (typeof(IList).IsAssignableFrom(props[i].PropertyType))  continue;
				if (props[i].Name.Equals(bindingMemberInfo.BindingField)) return true;
				if (props[i].Name.Equals(bindingMemberInfo.BindingMember.Split('.')[0])) return true;
			}
			return false;
		}


		private bool _updatingPosition = false;
		private NullableCurrencyManager _dataManager;

		/// <summary>
		/// The managers are shared through a static cache, so the count taken in SetDataConnection
		/// is given back and the handlers removed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The managers are cached for the whole process, so they must let go of this control
			if( disposing && _dataManager != null )
			{
				_dataManager.ItemChanged -= new ItemChangedEventHandler(DataManager_ItemChanged);
				_dataManager.PositionChanged -= new System.EventHandler(DataManager_PositionChanged);
				NullableCurrencyManager.DisposeManager(_dataManager);
				_dataManager = null;
			}
			if( disposing && _dataSource is IComponent )
			{
				((IComponent)_dataSource).Disposed -= new EventHandler(this.DataSource_Disposed);
			}
			base.Dispose(disposing);
		}

		#region Event Handlers

		public void DataSource_Disposed(object sender, System.EventArgs e)
		{
			// The source is gone: a forced reset to no source and empty members clears the Items.
			this.SetDataConnection(null, new BindingMemberInfo(""), new BindingMemberInfo(""), true);
		}

		protected override void OnCreateControl()
		{
			// A BindingContext normally exists by now, so items that could not be built when the
			// source was assigned are built here; false keeps an already built list.
			this.RefreshItems(false);
			base.OnCreateControl ();
		}

		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			base.OnSelectionChangeCommitted (e);
			// A user's choice also raises SelectedValueChanged, since the hiding SelectedValue is
			// not tied to the base event.
			this.OnSelectedValueChanged(e);
		}

		public void DataManager_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			if( this._dataManager != null && !_updatingPosition )
			{
				// Both branches rebuild; for a single row the selection then follows the manager
				// position, which already counts the null item and so equals the Items index.
				if(e.Index == -1)
				{
					RefreshItems(true);
					return;
				}
				else
				{
					RefreshItems(true);
					if( _dataItems != null )
						this.SelectedIndex = _dataManager.Position;
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			if( this.AutoComplete )
			{
				switch(e.KeyCode)
				{
					case Keys.Up:
						break;
					// Handing the Left and Right keys manually to keep the "AutoComplete" function //
					case Keys.Left:
						// Left without modifiers: with no selection the caret moves one place
						// left, otherwise the selection collapses at its start; at position 0
						// nothing moves, but the key is still consumed.
						if( e.Modifiers == Keys.None )
						{
							if( this.SelectionStart > 0 )
							{
								if( this.SelectionLength == 0 )
									this.SelectionStart--;
								this.SelectionLength = 0;
							} 
							e.Handled = true;
						}
						break;
					case Keys.Right:
						if( e.Modifiers == Keys.None )
						{
							if( this.SelectionStart + this.SelectionLength <= this.Text.Length )
							{
								// Right jumps past the selection, or one character when nothing is
								// selected.
								this.SelectionStart += this.SelectionLength > 0 ? this.SelectionLength : 1; 
								this.SelectionLength = 0;
							}
							e.Handled = true;
						}
						break;
					default:
						break;
				}
			}
		}

		[Browsable(false)]
		private bool AutoComplete
		{
			get
			{
				return this.DropDownStyle == ComboBoxStyle.DropDown;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);

			if( this.AutoComplete )
			{
				char partChar = e.KeyChar;
				// Character 8 is Backspace.
				bool isDelete = partChar == (char)8;
				if( partChar >= ' ' || isDelete ) // ' ' is first printable char in ascii table
				{
					// Exclude the selected text of the current string.
					int cursorPosition = this.SelectionStart;
					int selectionLength = this.SelectionLength;
					// Example: Text "Berl", SelectionStart 2, SelectionLength 2 leaves "Be", split
					// into "Be" and "".
					string notSelectedText = this.Text.Remove(cursorPosition,selectionLength);
                    
					string subString1 = notSelectedText.Substring(0,cursorPosition);
					string subString2 = notSelectedText.Substring(cursorPosition);

					// If not delete key, add the last input char
					if( isDelete )
					{
						if( cursorPosition > 0 )
						{
							cursorPosition--;
							subString1 = subString1.Remove(cursorPosition,1);
						}
					}
					else
					{
						cursorPosition++;
						subString1 += partChar;
					}

					// Compile the new incomplete string and search for it.
					string strSearch = subString1 + subString2;
					// FindString matches a prefix without regard to case. Example: typing 'r' at
					// caret 2 of "Be" searches "Ber"; with an item "Berlin" the text becomes
					// "Berlin", the caret sits at 3 and "lin" is selected. Backspace and misses
					// only set the typed text.
					int match = base.FindString(strSearch);
					if(isDelete || match<0 || !Items[match].ToString().ToLower().StartsWith(strSearch.ToLower()))
					{
						this.Text = strSearch;
						this.SelectionStart = cursorPosition;
						this.SelectionLength = 0;
					}
					else
					{
						this.Text = Items[match].ToString();
						this.SelectionStart = cursorPosition;
						this.SelectionLength = this.Text.Length - cursorPosition;
					}
				}
				// Every key press is consumed while AutoComplete holds, so the box never inserts
				// characters itself.
				e.Handled = true;
			}
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged (e);
			// _updatingPosition stops the PositionChanged raised by this move from setting
			// SelectedIndex back here.
			if(_dataManager != null && !_updatingPosition)
			{
				_updatingPosition = true;
				_dataManager.Position = this.SelectedIndex;
				_updatingPosition = false;
			}
		}

		public void DataManager_PositionChanged(object sender, EventArgs e)
		{
			if( this._dataManager != null && !_updatingPosition )
			{
				this.SelectedIndex = this._dataManager.Position;
			}
		}
		#endregion


		/// <summary>
		/// Wraps a CurrencyManager and adds a virtual position 0 for the null item, re-raising its
		/// events with the wrapper as sender. One instance exists per CurrencyManager, shared
		/// through _cache.
		/// </summary>
		private class NullableCurrencyManager 
		{
			public int Position
			{
				get
				{
					// Example: IsNull true with Manager.Position 0 gives 0; IsNull false with
					// Manager.Position 2 gives 3.
					return Manager.Position + (this.IsNull ? 0 : 1);
				}
				set
				{
					int prevPosition = this.Position;
					int prevManagerPosition = this.Manager.Position;

					_settingPosition = true;
					// Example: value 3 sets IsNull false and Manager.Position 2; value 0 sets
					// IsNull true and Manager.Position 0.
					IsNull = value == 0;
					Manager.Position = value-(IsNull ? 0 : 1);
					_settingPosition = false;

					// Moving between position 1 and the null item leaves the underlying position
					// at 0, so CurrencyManager raises nothing and the event is raised here by
					// hand; with the wrapper as sender, IsNull is not cleared.
					if( prevManagerPosition == Manager.Position && prevPosition != this.Position )
						this.manager_PositionChanged( this, EventArgs.Empty );
				}
			}
			
			/// <summary>
			/// Counts rows only; callers add one slot for the null item.
			/// </summary>
			public int Count
			{
				get
				{
					return this.Manager.Count;
				}
			}
			
			public IList List
			{
				get
				{
					return this.Manager.List;
				}
			}
			
			public CurrencyManager Manager;
			/// <summary>
			/// Number of GetManager calls not yet matched by DisposeManager.
			/// </summary>
			private int UsedCount;
			/// <summary>
			/// A new wrapper starts on the null item, position 0.
			/// </summary>
			private bool IsNull = true;
			/// <summary>
			/// Set while the Position setter moves Manager, so the events from that move leave
			/// IsNull as set.
			/// </summary>
			private bool _settingPosition;

			private NullableCurrencyManager(CurrencyManager manager)
			{
				if( manager == null )
					throw new ArgumentNullException("manager");
				Manager = manager;
				manager.ItemChanged += new ItemChangedEventHandler(manager_ItemChanged);
				manager.PositionChanged += new EventHandler(manager_PositionChanged);
				manager.MetaDataChanged += new EventHandler(manager_MetaDataChanged);
			}

			/// <summary>
			/// Static and keyed by CurrencyManager, so controls bound to the same list share one
			/// wrapper and its IsNull state.
			/// </summary>
			private static System.Collections.Hashtable _cache = new System.Collections.Hashtable();

			private static NullableCurrencyManager GetManagerFromCache(CurrencyManager manager)
			{
				return _cache[manager] as NullableCurrencyManager;
			}

			public static NullableCurrencyManager GetManager( CurrencyManager manager )
			{
				NullableCurrencyManager retManager = GetManagerFromCache(manager);
				if( retManager == null )
				{
					retManager = new NullableCurrencyManager(manager);
					_cache[manager] = retManager;
				}
				retManager.UsedCount++;
				return retManager;
			}

			public static void DisposeManager(NullableCurrencyManager manager)
			{
				if( manager == null )
					throw new ArgumentNullException("manager");
				// An instance no longer cached changes nothing. At a count of zero it is removed,
				// and the next GetManager creates a fresh wrapper starting on the null item.
				NullableCurrencyManager cacheManager = GetManagerFromCache(manager.Manager);
				if( cacheManager != null )
				{
					cacheManager.UsedCount--;
					if( cacheManager.UsedCount <= 0 )
						_cache.Remove(cacheManager.Manager);
				}
			}

			public PropertyDescriptorCollection GetItemProperties()
			{
				return Manager.GetItemProperties();
			}

			private EventHandler _positionChanged;

			private void manager_ItemChanged(object sender, ItemChangedEventArgs e)
			{
				if(_itemChanged != null)
				{
					_itemChanged(this, e);
				}
			}

			private void manager_PositionChanged(object sender, EventArgs e)
			{
				// Moved by another control bound to the list: a row is current, not the null item
				if( sender == Manager && !_settingPosition )
					IsNull = false;
				if(_positionChanged != null)
				{
					_positionChanged(this, e);
				}
			}

			private void manager_MetaDataChanged(object sender, EventArgs e)
			{
				if(_metaDataChanged != null)
				{
					_metaDataChanged(this, e);
				}
			}
			/// <summary>
			/// Handlers are kept in the wrapper's own delegate fields and called by the manager_
			/// handlers above.
			/// </summary>
			public event EventHandler PositionChanged
			{
				add
				{
					_positionChanged = (EventHandler)MulticastDelegate.Combine(_positionChanged, value);
				}
				remove
				{
					_positionChanged = (EventHandler)MulticastDelegate.Remove(_positionChanged, value);
				}
			}

			private ItemChangedEventHandler _itemChanged;

			public event ItemChangedEventHandler ItemChanged
			{
				add
				{
					_itemChanged = (ItemChangedEventHandler)MulticastDelegate.Combine(_itemChanged, value);
				}
				remove
				{
					_itemChanged = (ItemChangedEventHandler)MulticastDelegate.Remove(_itemChanged, value);
				}
			}

			private EventHandler _metaDataChanged;

			public event EventHandler MetaDataChanged
			{
				add
				{
					_metaDataChanged = (EventHandler)MulticastDelegate.Combine(_metaDataChanged, value);
				}
				remove
				{
					_metaDataChanged = (EventHandler)MulticastDelegate.Remove(_metaDataChanged, value);
				}
			}
		}
	}
}
