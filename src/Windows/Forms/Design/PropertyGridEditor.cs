/*
 * Lets a property grid edit a value in a modal PropertyGridEditorForm, which is created once per
 * editor and reused.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;


namespace Beldavia.Windows.Forms.Design
{
	/// <summary>
	/// Modal editor that edits a value in a PropertyGridEditorForm.
	/// </summary>
	public class PropertyGridEditor : UITypeEditor
	{
		private PropertyGridEditorForm _editorForm;
		private PropertyGridEditorForm EditorForm
		{
			get
			{
				if (_editorForm == null)
					_editorForm = new PropertyGridEditorForm();

				return _editorForm;
			}
		}
		
		/// <summary>
		/// Without a provider or editor service the value comes back untouched; otherwise the form
		/// is shown modally and the same value reference is returned, whatever the dialog result.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider != null)
			{
				IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (service == null)
					return value;

				EditorForm.Value = value;
				service.ShowDialog(EditorForm);
			}
			return value;

		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the grid show an ellipsis button that calls EditValue.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
