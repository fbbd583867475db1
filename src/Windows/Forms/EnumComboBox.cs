/*
 * A drop-down-only combo box whose data source is a list of EnumDescriptor items, shown by their
 * DisplayName, with SelectedEnum reading and writing the choice as an Enum. When nothing is
 * selected, the getter falls back to a default value named by an EnumDefaultNullValueAttribute on
 * the enum type. That enum type is taken from the first item, and both it and the default are
 * cached until the items are replaced through SetItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using Beldavia.Reflection;
using Beldavia.ComponentModel;

namespace Beldavia.Windows.Forms
{
	public class EnumComboBox : ComboBox
	{
		private Enum _defaultNullValue;
		private Type _enumType;

		/// <summary>
		/// Get or sets the current selected value as an Enum.
		/// </summary>
		public Enum SelectedEnum
		{
			get 
			{
				EnumDescriptor ed = SelectedEnumDescriptor;
				// With no selection, such as an empty list or a cleared SelectedItem, this returns
				// DefaultNullValue, which throws when the list is empty or the enum type has no
				// EnumDefaultNullValueAttribute.
				return ed == null ? DefaultNullValue : ed.Enum;
			}
			set 
			{
				SelectedEnumDescriptor = EnumDescriptor.Parse(value);
			}
		}

		/// <summary>
		/// Get or sets the current selected value as an EnumDescriptor.
		/// </summary>
		private EnumDescriptor SelectedEnumDescriptor 
		{
			get 
			{
				return SelectedItem as EnumDescriptor;
			}
			set 
			{
				SelectedItem = value;
			}
		}

		/// <summary>
		/// Get or sets the items to use as a list of EnumDesciptors.
		/// </summary>
		private IList<EnumDescriptor> EnumItems 
		{
			get
			{
				return DataSource as IList<EnumDescriptor>;
			}
			set 
			{
				// Both caches are cleared before the new data source is set, so EnumType and
				// DefaultNullValue are recomputed from the new items instead of being kept from
				// the previous enum.
				_enumType = null;
				_defaultNullValue = null;
				DataSource = value;
			}
		}

		private Enum DefaultNullValue
		{
			get 
			{
				if (_defaultNullValue == null)
				{
					Type eType = EnumType;
					if (eType == null)
						throw new ArgumentException(
							"Cannot calculate DefaultNullValue, EnumType is null");

					EnumDefaultNullValueAttribute attr = 
						ReflectionUtil.GetAttribute<EnumDefaultNullValueAttribute>(eType);

					if (attr == null)
						throw new ArgumentNullException(string.Format(
							"Cannot calculate DefaultNullValue. The enum type {0} has " +
							"on EnumDefaultNullValueAttribute set.", 
							eType.FullName));

					object o = Enum.Parse(eType, attr.DefaultNullValue);

					if (o == null || !(o is Enum))
						throw new ArgumentException(string.Format(
							"The EnumDefaultValueAttribute declares a enum {0} that " +
							"isn't found on the enum {1}", 
							attr.DefaultNullValue, eType.FullName));
					_defaultNullValue = o as Enum;
				}
				return _defaultNullValue;
			}
		}

		private Type EnumType
		{
			get 
			{
				if (_enumType == null)
				{
					IList<EnumDescriptor> items = EnumItems;
					if (items == null || items.Count < 1)
						// There are not items yet - no type able to calculate
						return null;
					// Only the first item decides the type; later items are not checked.
					_enumType = items[0].Enum.GetType();
				}
				return _enumType;
			}
		}

		public EnumComboBox()
		{
			InitializeComponent();
		}

		public void SetItems(Type enumType)
		{
			IList<EnumDescriptor> list = EnumDescriptor.Parse(enumType);
			for (int i = 0; i < list.Count; i++)
			{
				EnumDescriptor desc = list[i];
				if (!desc.Browsable)
					list.RemoveAt(i--);
			}
			EnumItems = list;
		}

		public void SetItems(Array enums)
		{
			EnumItems = EnumDescriptor.Parse(enums);
		}

		public void SetItems(IList<EnumDescriptor> items)
		{
			EnumItems = items;
		}

		/// <summary>
		/// DisplayMember makes each EnumDescriptor show its DisplayName property as the item text.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			DropDownStyle = ComboBoxStyle.DropDownList;

			this.DisplayMember = "DisplayName";
			this.ResumeLayout(false);

		}
	}


}
