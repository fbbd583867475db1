/*
 * Checks the bit-mask helpers, the typed IntList and StringList, and ListItem: masks tested and
 * changed on plain integers, lists joined, sliced and guarded against other element types, and an
 * entry whose name is what a WinForms list control shows.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Beldavia;
using Xunit;

namespace Beldavia.Tests
{
	public class CollectionsTests
	{
		[Fact]
		public void BitUtilTestsSetsAndClearsFlags()
		{
			// 5 is binary 101, so mask 4 (100) is fully set, while mask 3 (011) shares only the
			// lowest bit and still counts as not set.
			Assert.True(BitUtil.IsSet(5, 4));
			Assert.False(BitUtil.IsSet(5, 3));
			Assert.Equal(7, BitUtil.Set(5, 2));
			Assert.Equal(4, BitUtil.Clear(5, 1));
		}

		[Fact]
		public void IntListAndStringListJoinSliceAndRejectOtherTypes()
		{
			IntList list = new IntList();
			list.Add(1); list.Add(2); list.Add(3);
			Assert.Equal("1;2;3", list.ToString(";"));
			// The slice runs from index 1 up to, but not including, index 3, which keeps 2 and 3.
			Assert.Equal("2;3", new IntList(list, 1, 3).ToString(";"));
			// Through the non-generic IList, a value of another element type is refused with an
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => ((IList)list).Add("x"));

			StringList strings = new StringList();
			strings.Add("1"); strings.Add("2"); strings.Add("3");
			Assert.Equal("1;2;3", strings.ToString(";"));
			Assert.Throws<ArgumentException>(() => ((IList)strings).Add(4));
		}

		[Fact]
		public void ListItemShowsItsNameInAListControl()
		{
			using (ListBox box = new ListBox())
			{
				ListItem<int> item = new ListItem<int>(3, "Three");
				box.Items.Add(item);
				Assert.Equal("Three", box.GetItemText(box.Items[0]));
			}
			Assert.Throws<ArgumentNullException>(() => new ListItem<int>(3, null));
		}
	}
}
