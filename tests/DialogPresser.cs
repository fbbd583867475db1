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
		private readonly string _buttonText;
		public readonly List<string> Buttons = new List<string>();
		public readonly List<string> Texts = new List<string>();
		public string Caption;

		public DialogPresser(string buttonText)
		{
			_buttonText = buttonText;
			_timer.Interval = 100;
			_timer.Tick += OnTick;
			_timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms)
			{
				if (!form.Visible || !form.Modal)
					continue;
				Button target = null;
				Collect(form, ref target);
				if (target == null)
					continue;
				_timer.Stop();
				Caption = form.Text;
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
					if (control.Text == _buttonText)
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
