namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// A button of a MessageBoxEx: the text it shows and the value Show returns when it is pressed.
	/// </summary>
	public class MessageBoxExButton
	{
		private string _text;
		private string _value;

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
