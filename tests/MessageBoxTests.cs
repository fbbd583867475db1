/*
 * Checks the question and message boxes by answering them through DialogPresser, which presses a
 * named button on the next modal dialog and keeps the button captions, texts and caption it found
 * there. Ask shows a QuestionArgs and returns its Answer. The other tests cover the extended
 * message box's layout and its result when closed, IOOperationUtil's rules with and without a
 * dialog, and MessageBoxUtil's error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Beldavia.Event;
using Beldavia.IO;
using Beldavia.Windows.Forms;
using Xunit;

namespace Beldavia.Tests
{
	public class MessageBoxTests
	{
		/// <summary>
		/// Builds a question that allows the given set of answers, presses the named button and
		/// returns the answer that was recorded. It also hands back the captions of every button
		/// the dialog showed.
		/// </summary>
		private static QuestionAnswer Ask(QuestionAnswer possible, string press, out List<string> buttons)
		{
			QuestionArgs question = new QuestionArgs("Overwrite?", possible);
			using (DialogPresser presser = new DialogPresser(press))
			{
				question.ShowMessageBox(null);
				buttons = presser.Buttons;
				// The question text has to appear among the texts the dialog shows.
				Assert.Contains("Overwrite?", presser.Texts);
			}
			return question.Answer;
		}

		[Fact]
		public void QuestionArgsGivesTheAnswerPressed()
		{
			List<string> buttons;
			Assert.Equal(QuestionAnswer.No, Ask(QuestionAnswer.YesNoCancel, "No", out buttons));
			// The buttons appear in the order Yes, No, Cancel.
			Assert.Equal(new[] { "Yes", "No", "Cancel" }, buttons);
			Assert.Equal(QuestionAnswer.Cancel, Ask(QuestionAnswer.YesNoCancel, "Cancel", out buttons));
			// The five-answer set adds Yes to all and No to all, in this order.
			Assert.Equal(QuestionAnswer.NoToAll, Ask(QuestionAnswer.YesYesToAllNoNoToAllCancel, "No to all", out buttons));
			Assert.Equal(new[] { "Yes", "Yes to all", "No", "No to all", "Cancel" }, buttons);
		}

		[Fact]
		public void MessageBoxExShowsAWrappedTextAboveItsButtons()
		{
			MessageBoxEx box = MessageBoxExManager.CreateMessageBox(null);
			box.Text = "A text long enough to wrap. " + new string('x', 60) + " " + new string('y', 60);
			box.AddButton(MessageBoxExButtons.Ok);
			Label label = null;
			Button button = null;
			using (DialogPresser presser = new DialogPresser("Ok"))
			{
				presser.BeforePress = delegate(Form form)
				{
					foreach (Control control in form.Controls)
					{
						if (control is Label) label = (Label)control;
						if (control is Button) button = (Button)control;
					}
				};
				box.Show(null);
			}
			// The long text has to wrap onto at least three lines, and the button is placed below
			// the label.
			Assert.True(label.Height >= 3 * label.Font.Height);
			Assert.True(button.Top >= label.Bottom);
		}

		[Fact]
		public void MessageBoxExClosedWithoutAButtonGivesCancel()
		{
			MessageBoxEx box = MessageBoxExManager.CreateMessageBox(null);
			box.Text = "Close me";
			box.AddButton(MessageBoxExButtons.Ok);
			// The timer closes the first modal form it finds, so the box ends without any button
			// being pressed, and Show must then return Cancel.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form.Modal) { timer.Stop(); form.Close(); return; }
			};
			timer.Start();
			Assert.Equal(MessageBoxExResult.Cancel, box.Show(null));
			timer.Dispose();
		}

		[Fact]
		public void IOOperationUtilAsksThroughTheMessageBox()
		{
			string source = Path.GetTempFileName();
			string target = Path.GetTempFileName();
			try
			{
				// The handler shows the standard message box for each question and feeds the
				// pressed answer back to the util.
				IOOperationUtil util = new IOOperationUtil(delegate(object sender, IOOperationEventArgs e)
				{
					IOOperationEventArgs.ShowMessageBoxAndHandleFeedback(e, null);
				});
				FileInfo sourceFile = new FileInfo(source), targetFile = new FileInfo(target);
				using (DialogPresser presser = new DialogPresser("Yes to all"))
				{
					// An existing target during a copy asks whether to overwrite; the texts and
					// caption checked below are the ones the dialog must show.
					Assert.Equal(IOOperationUtil.OperationRuleEffect.Yes, util.CheckRule(sourceFile, targetFile, IOOperation.Copy, IOOperationRuleType.TargetExists));
					Assert.Contains("The file " + targetFile.FullName + " already exists. Do you want to overwrite it?", presser.Texts);
					Assert.Equal("Copying file", presser.Caption);
				}
				// Answered for the rule type: no box is shown again.
				Assert.Equal(IOOperationUtil.OperationRuleEffect.Yes, util.CheckRule(sourceFile, targetFile, IOOperation.Copy, IOOperationRuleType.TargetExists));

				// On an I/O error, pressing Abort gives the Abort effect.
				using (new DialogPresser("Abort"))
				{
					Assert.Equal(IOOperationUtil.OperationRuleEffect.Abort, util.CheckError(sourceFile, targetFile, IOOperation.Copy, new IOException("disk")));
				}
			}
			finally
			{
				File.Delete(source);
				File.Delete(target);
			}
		}

		[Fact]
		public void IOOperationUtilDecidesByRulesWithoutADialog()
		{
			FileInfo file = new FileInfo(Path.Combine(Path.GetTempPath(), "beldavia-none.txt"));
			List<string> errors = new List<string>();
			IOOperationUtil util = new IOOperationUtil();
			util.Errors = errors;
			// With the rule for TargetExists set to None, the answer is No and nothing is added to
			// the errors list.
			util[IOOperationRuleType.TargetExists] = DefaultOperationRule.None;
			Assert.Equal(IOOperationUtil.OperationRuleEffect.No, util.CheckRule(file, file, IOOperation.Copy, IOOperationRuleType.TargetExists));
			Assert.Empty(errors);
			// With no handler, a read-only target during a delete gives No and records its message
			// in Errors.
			Assert.Equal(IOOperationUtil.OperationRuleEffect.No, util.CheckRule(file, file, IOOperation.Delete, IOOperationRuleType.TargetIsReadOnly));
			Assert.Equal(new[] { "The file " + file.FullName + " is readonly." }, errors);
		}

		[Fact]
		public void ShowErrorMessageReturnsTheButtonPressed()
		{
			using (DialogPresser presser = new DialogPresser("OK"))
			{
				// The result is the button pressed, and the caption passed in becomes the dialog's
				// caption.
				Assert.Equal(DialogResult.OK, MessageBoxUtil.ShowErrorMessage("caption", "message"));
				Assert.Equal("caption", presser.Caption);
			}
		}
	}
}
