/*
 * A TreeView that shows the folder tree below the directory assigned to DirectoryInfo and loads
 * nodes lazily. Setting DirectoryInfo replaces every node with a single root FolderTreeNode. Each
 * node loads its subfolders only when first expanded or selected. A context menu with a Rename
 * item renames the selected folder on disk and then refreshes that node.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	public class FolderTreeView : System.Windows.Forms.TreeView
	{
		private DirectoryInfo _directoryInfo;

		private ContextMenu contextMenu1;

		/// <summary>
		/// Determines the directory that forms the root directory of the TreeView contents.
		/// </summary>
		public DirectoryInfo DirectoryInfo
		{
			get { return _directoryInfo; }
			// Every assignment rebuilds the tree, even for the same directory, so any expanded
			// state is discarded.
			set
			{
				_directoryInfo = value;
				PopulateChildren();
			}
		}

		/// <summary>
		/// Returns the currently selected directory in the treeview.
		/// </summary>
		public DirectoryInfo SelectedDirectory
		{
			get
			{
				if (SelectedFolderTreeNode != null) 
				{
					return SelectedFolderTreeNode.DirectoryInfo;
				} 
				else 
				{
					return null;
				}				
			}
		}

		public FolderTreeNode SelectedFolderTreeNode
		{
			get { return (FolderTreeNode)SelectedNode; }
		}

        public FolderTreeView()
            : base()
        {
            InitializeComponent();
        }

		public FolderTreeView(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		private void PopulateChildren()
		{
			// Populate the tree.
			this.Nodes.Clear();

			try
			{
				// If building the root node throws, the tree stays empty because Nodes was already
				// cleared.
				this.Nodes.Add(new FolderTreeNode(DirectoryInfo));
			}
			catch (Exception)
			{
			}
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			FolderTreeNode node = (FolderTreeNode)e.Node;

			// The IsPopulated check means each node loads its subfolders only once, whether it is
			// first expanded or first selected.
			if (!node.IsPopulated) 
			{
				node.PopulateNode();
			}
			
			base.OnBeforeExpand(e);
		}

		private void InitializeComponent()
		{
			contextMenu1 = new ContextMenu();
			
			this.ContextMenu = contextMenu1;

			MenuItem mi = new MenuItem("Rename");

			contextMenu1.MenuItems.Add(mi);
			mi.Click+=new EventHandler(this.mi_rename_Click);			
		}

		protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
		{
			FolderTreeNode node = (FolderTreeNode)e.Node;

			if (!node.IsPopulated) 
			{
				node.PopulateNode();
			}
			
			base.OnBeforeSelect(e);
		}

		private void mi_rename_Click(object sender, EventArgs e)
		{
			if (SelectedDirectory != null)
			{
				string newName = Beldavia.Windows.Forms.RenameDialog.ShowRenameDialog(
					this,
					"Rename folder",
					"Enter the new name for the folder",
					SelectedDirectory.Name);
				
				if( newName != null )
				{
					// Rejects names containing the characters that Windows forbids in folder names
					// before anything on disk is touched.
					if( System.Text.RegularExpressions.Regex.IsMatch(newName, @"[\\\/\:\?\*\""\<\>\|]") )
					{
						MessageBox.Show("A foldername cannot contain any of the following characters:\n\t" + @"\ / : * ? "" < > |");
						return;
					}

					try
					{
						// The folder is moved within its own parent, which renames it, and then
						// the node is refreshed and its children reloaded. Errors such as a name
						// already in use are shown in a message box.
						SelectedDirectory.MoveTo(SelectedDirectory.Parent.FullName + "/" + newName);
						SelectedFolderTreeNode.UpdateNode();
						SelectedFolderTreeNode.PopulateNode();
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message);
					}

				}
			
			}
		}
	}
}
