/*
 * Collects button definitions; Show then builds a new fixed-border dialog form from them on every
 * call. The form holds an optional question icon, a label wrapped at 400 pixels, and the buttons
 * in one row below them. Each button's click handler stores that button's Value in a local
 * variable it shares with Show and closes the form. The form is disposed before Show returns that
 * value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// A message box with the buttons its caller adds. Show opens it as a modal dialog and returns
	/// the Value of the button pressed, or MessageBoxExResult.Cancel when it is closed otherwise.
	/// </summary>
	public class MessageBoxEx
	{
		private const int Margin = 12;
		private const int ButtonWidth = 80;
		private const int ButtonHeight = 25;

		private readonly List<MessageBoxExButton> _buttons = new List<MessageBoxExButton>();
		private string _caption;
		private string _text;
		private MessageBoxExIcon _icon;

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public MessageBoxExIcon Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		public void AddButton(MessageBoxExButtons button)
		{
			// The enum name serves as both the caption and the value, so MessageBoxExButtons.Yes
			// shows "Yes" and returns "Yes".
			AddButton(button.ToString(), button.ToString());
		}

		public void AddButton(string text, string value)
		{
			MessageBoxExButton button = new MessageBoxExButton();
			button.Text = text;
			button.Value = value;
			AddButton(button);
		}

		public void AddButton(MessageBoxExButton button)
		{
			_buttons.Add(button);
		}

		public string Show(IWin32Window owner)
		{
			// Closing the box by any means other than a button, such as the title bar's close box,
			// leaves this default in place.
			string result = MessageBoxExResult.Cancel;
			using (Form form = new Form())
			{
				form.Text = Caption;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;

				int textLeft = Margin;
				if (Icon == MessageBoxExIcon.Question)
				{
					PictureBox picture = new PictureBox();
					picture.Image = SystemIcons.Question.ToBitmap();
					picture.SetBounds(Margin, Margin, 32, 32);
					form.Controls.Add(picture);
					textLeft += 32 + Margin;
				}

				Label label = new Label();
				label.Text = Text;
				// A maximum width of 400 makes long text wrap. A height of 0 puts no limit on the
				// height.
				Size textSize = label.GetPreferredSize(new Size(400, 0));
				label.SetBounds(textLeft, Margin, textSize.Width, textSize.Height);
				form.Controls.Add(label);

				// The buttons go below whichever is taller, the text or the 32-pixel icon height.
				// One line of 13-pixel text puts them at 12 * 2 + 32 = 56.
				int buttonTop = Margin * 2 + Math.Max(textSize.Height, 32);
				int left = Margin;
				foreach (MessageBoxExButton definition in _buttons)
				{
					Button button = new Button();
					button.Text = definition.Text;
					button.SetBounds(left, buttonTop, ButtonWidth, ButtonHeight);
					// Copying the value into a local declared inside the loop gives each handler
					// its own button's value, rather than a value shared through the loop
					// variable.
					string value = definition.Value;
					button.Click += delegate
					{
						result = value;
						form.Close();
					};
					form.Controls.Add(button);
					left += ButtonWidth + 6;
				}

				// The width covers the wider of the text's right edge and the last button's right
				// edge, plus a margin. With two buttons, left ends at 12 + 86 * 2 = 184, so the
				// buttons end at 178. With 100-pixel text and no icon, the text ends at 112, so
				// the client width is 178 + 12 = 190.
				form.ClientSize = new Size(Math.Max(textLeft + textSize.Width, left - 6) + Margin, buttonTop + ButtonHeight + Margin);
				form.ShowDialog(owner);
			}
			return result;
		}
	}
}
