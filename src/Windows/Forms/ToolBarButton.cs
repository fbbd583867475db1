namespace Beldavia.Windows.Forms
{
	public delegate void ToolBarButtonClickEventHandler(object sender, ToolBarButtonClickEventArgs e);
}
