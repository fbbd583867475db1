using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beldavia.Tests
{
	/// <summary>
	/// Presses a button of the next modal dialog the way a person would: a timer on the test's
	/// thread finds the shown form, keeps what it shows, and clicks the button by its text.
	/// </summary>
	public class DialogPresser : IDisposable
	{
		private readonly Timer _timer = new Timer();
		private readonly Queue<string> _buttonTexts;
		/// <summary>Typed into the dialog's text box before the button is pressed.</summary>
		public string TypeText;
		/// <summary>Runs on the dialog before the button is pressed.</summary>
		public Action<Form> BeforePress;
		public readonly List<string> Buttons = new List<string>();
		public readonly List<string> Texts = new List<string>();
		public string Caption;

		/// <summary>Presses one button on each dialog shown, in order.</summary>
		public DialogPresser(params string[] buttonTexts)
		{
			_buttonTexts = new Queue<string>(buttonTexts);
			_timer.Interval = 100;
			_timer.Tick += OnTick;
			_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms)
			{
				if (!form.Visible || !form.Modal || _buttonTexts.Count == 0)
					continue;
				Buttons.Clear();
				Texts.Clear();
				Button target = null;
				Collect(form, ref target);
				if (target == null)
					continue;
				_buttonTexts.Dequeue();
				if (_buttonTexts.Count == 0)
					_timer.Stop();
				Caption = form.Text;
				if (TypeText != null)
					foreach (Control control in form.Controls)
						if (control is TextBox)
							control.Text = TypeText;
				if (BeforePress != null)
					BeforePress(form);
				target.PerformClick();
				return;
			}
		}

		private void Collect(Control parent, ref Button target)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is Button)
				{
					Buttons.Add(control.Text);
					if (control.Text == _buttonTexts.Peek())
						target = (Button)control;
				}
				else if (control.Text.Length > 0)
					Texts.Add(control.Text);
				Collect(control, ref target);
			}
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}
}
