/*
 * A tree node labelled with its directory's name whose children are filled on demand: PopulateNode
 * replaces them with one unpopulated node per subdirectory.
 */
using System.Windows.Forms;
using System.IO;

namespace Beldavia.Windows.Forms
{
	public class FolderTreeNode : TreeNode
	{
		private DirectoryInfo _directoryInfo;
		private bool _isPopulated;

		public DirectoryInfo DirectoryInfo
		{
			get { return _directoryInfo; }
		}

		public bool IsPopulated
		{
			get { return _isPopulated; }
		}

		public FolderTreeNode(DirectoryInfo dir)
		{
			_directoryInfo = dir;
			UpdateNode();
		}

		public void PopulateNode()
		{
			Nodes.Clear();
			try
			{
				DirectoryInfo[] subDirs = DirectoryInfo.GetDirectories();
				for (int i = 0; i < subDirs.Length; i++)
				{
					Nodes.Add(new FolderTreeNode(subDirs[i]));
				}
				// This is set only when the listing succeeds; a failure leaves the node empty and
				// unpopulated.
				_isPopulated = true;
			}
			catch
			{
				// These are there to eat all errors that might occur while attempting to read subdirectories
			}
		}

		public void UpdateNode()
		{
			this.Text = DirectoryInfo.Name;
		}
	}
}
