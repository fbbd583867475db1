/*
 * Event data that asks a question and carries back the chosen answer. The sender sets the question
 * and the allowed answers, treated as bit flags of QuestionAnswer; a handler sets Answer, either
 * directly or by calling ShowMessageBox, which shows one button per allowed answer and stores the
 * choice.
 */
using System;

namespace Beldavia.Event
{
    public class QuestionArgs : EventArgs
    {
        private string _question;
        private QuestionAnswer _answer;
        /// <summary>
        /// Holds the allowed answers as a combination of flags; Answer is expected to be one of
        /// them.
        /// </summary>
        private QuestionAnswer _possibleAnswers;

        public QuestionArgs(string question, QuestionAnswer possibleAnswers)
        {
            _question = question;
            _possibleAnswers = possibleAnswers;
        }

        public string Question
        {
            get { return _question; }
        }

        public QuestionAnswer Answer
        {
            get { return _answer; }
            set { _answer = value; }
        }

        public QuestionAnswer PossibleAnswers
        {
            get { return _possibleAnswers; }
        }

        public void ShowMessageBox(System.Windows.Forms.IWin32Window owner)
        {
            Beldavia.Windows.Forms.MessageBoxEx messageBox = Beldavia.Windows.Forms.MessageBoxExManager.CreateMessageBox(null);
            messageBox.Caption = "Question";
            messageBox.Text = Question;
            messageBox.Icon = Beldavia.Windows.Forms.MessageBoxExIcon.Question;

            // Buttons appear in a fixed order: Yes, Yes to all, No, No to all, Cancel. For
            // PossibleAnswers = Yes | No, only the "Yes" and "No" buttons are added.
            if ((PossibleAnswers & QuestionAnswer.Yes) != 0)
            {
                CreateButton(messageBox, "Yes", QuestionAnswer.Yes);
            }
            if ((PossibleAnswers & QuestionAnswer.YesToAll) != 0)
            {
                CreateButton(messageBox, "Yes to all", QuestionAnswer.YesToAll);
            }
            if ((PossibleAnswers & QuestionAnswer.No) != 0)
            {
                CreateButton(messageBox, "No", QuestionAnswer.No);
            }
            if ((PossibleAnswers & QuestionAnswer.NoToAll) != 0)
            {
                CreateButton(messageBox, "No to all", QuestionAnswer.NoToAll);
            }
            if ((PossibleAnswers & QuestionAnswer.Cancel) != 0)
            {
                CreateButton(messageBox, "Cancel", QuestionAnswer.Cancel);
            }

            // Each button's Value is its enum name, so the string that Show returns parses back to
            // the matching QuestionAnswer; choosing "No" returns "No" and sets Answer to
            // QuestionAnswer.No.
            string result = messageBox.Show(owner);
            Answer = (QuestionAnswer)Enum.Parse(typeof(QuestionAnswer), result);
        }

        private void CreateButton(Beldavia.Windows.Forms.MessageBoxEx mb, string text, QuestionAnswer answer)
        {
            Beldavia.Windows.Forms.MessageBoxExButton button = new Beldavia.Windows.Forms.MessageBoxExButton();
            button.Text = text;
            button.Value = answer.ToString();
            mb.AddButton(button);
        }
    }
}
