/*
 * Carries one file copy or delete problem to a handler, builds the message text for it and can ask
 * the user how to go on. The caller supplies source, target, operation and rule type, and the
 * handler may set Exception and FeedbackResponse. The first read of any message property builds
 * all three messages from the operation and rule type and keeps them.
 * ShowMessageBoxAndHandleFeedback picks a dialog by rule type, shows those messages and stores the
 * button pressed as FeedbackResponse.
 */
using System;
using System.IO;
using Beldavia.Windows.Forms;

namespace Beldavia.IO
{
    public class IOOperationEventArgs : EventArgs
    {
        public FileSystemInfo Source { get { return _source; } } 
        public FileSystemInfo Target { get { return _target; } } 
        public IOOperation CurrentOperation { get { return _currentOperation; } }
        public IOOperationRuleType CurrentRuleType { get { return _currentRuleType; } }
        
        public Exception Exception 
        { 
            set { _exception = value; } 
            get { return _exception; } 
        }

        /// <summary>
        /// Not set by the constructor. ShowMessageBoxAndHandleFeedback leaves it unchanged when the
        /// dialog returns a result it does not map.
        /// </summary>
        public IOOperationFeedbackResponse FeedbackResponse 
        {
            set { _feedbackResponse = value; } 
            get { return _feedbackResponse; } 
        }

        /// <summary>
        /// The three messages are built together on first read and then cached. For an Error rule,
        /// Exception must be set before any of them is read, or the text holds the exception as it
        /// was at that moment.
        /// </summary>
        public string MessageCaption { get { if (_messageCaption == null) PopulateMessages(); return _messageCaption; } }
        public string LogMessage { get { if (_logMessage == null) PopulateMessages(); return _logMessage;} }
        public string MessageQuestion { get { if (_messageQuestion == null) PopulateMessages(); return _messageQuestion;} }
        /// <summary>
        /// Joins the log text and the question with a space, e.g. "The file C:\a.txt already
        /// exists. Do you want to overwrite it?". For Error rules the question is empty, so the
        /// text ends with a space.
        /// </summary>
        public string MessageText { get { return LogMessage + " " + MessageQuestion ;} }
 
        /// <summary>
        /// The dialogs are static, built on first use and reused by every instance, so each show
        /// overwrites the text and caption the previous one set.
        /// </summary>
        private static MessageBoxEx _yesYesToAllNoNoToAllCancelMessageBox;
        private static MessageBoxEx _okRetryAbortMessageBox;

        private static MessageBoxEx YesYesToAllNoNoToAllCancelMessageBox 
        { 
            get 
            {
                if (_yesYesToAllNoNoToAllCancelMessageBox == null)
                {
                    _yesYesToAllNoNoToAllCancelMessageBox = MessageBoxExManager.CreateMessageBox("YesYesToAllNoNoToAllCancelMessageBox");
                    _yesYesToAllNoNoToAllCancelMessageBox.AddButton(MessageBoxExButtons.Yes);
                    _yesYesToAllNoNoToAllCancelMessageBox.AddButton("Yes to all", "YesToAll");
                    _yesYesToAllNoNoToAllCancelMessageBox.AddButton(MessageBoxExButtons.No);
                    _yesYesToAllNoNoToAllCancelMessageBox.AddButton("No to all", "NoToAll");
                    _yesYesToAllNoNoToAllCancelMessageBox.AddButton(MessageBoxExButtons.Cancel);
                }
                return _yesYesToAllNoNoToAllCancelMessageBox;
            } 
        }

        private static MessageBoxEx OkRetryAbortMessageBox 
        { 
            get 
            {
                if (_okRetryAbortMessageBox == null)
                {
                    _okRetryAbortMessageBox = MessageBoxExManager.CreateMessageBox("OkRetryAbortMessageBox");
                    _okRetryAbortMessageBox.AddButton(MessageBoxExButtons.Ok);
                    _okRetryAbortMessageBox.AddButton(MessageBoxExButtons.Retry);
                    _okRetryAbortMessageBox.AddButton(MessageBoxExButtons.Abort);
                }
                return _okRetryAbortMessageBox;
            }  
        }

        private FileSystemInfo _source;
        private FileSystemInfo _target;
        private IOOperation _currentOperation;
        private IOOperationRuleType _currentRuleType;
        private Exception _exception;
        private IOOperationFeedbackResponse _feedbackResponse;

        private string _messageCaption;
        private string _logMessage;
        private string _messageQuestion;
        
        /// <summary>
        /// Only stores its arguments; no message is built until one is read.
        /// </summary>
        public IOOperationEventArgs(FileSystemInfo source, FileSystemInfo target, IOOperation currentOperation, IOOperationRuleType currentRuleType)
        {
            _currentOperation = currentOperation;
            _currentRuleType = currentRuleType;
            _target = target;
            _source = source;
        }

        /// <summary>
        /// Copy and Delete are the only operations with messages; any other operation throws
        /// NotImplementedException on the first message read.
        /// </summary>
        private void PopulateMessages()
        {
            switch (CurrentOperation)
            {
                case IOOperation.Copy:
                    PopulateCopyMessages();
                    break;
                case IOOperation.Delete:
                    PopulateDeleteMessages();
                    break;
                default:
                    throw new NotImplementedException("No message is defined for the operation " + CurrentOperation);
            }
        }

        private void PopulateDeleteMessages()
        {
            if (Source == null)
            {
                throw new ArgumentException("Source is null, cannot calculate Delete message");
            }

            // The file or folder wording follows the source type, so a DirectoryInfo source reads
            // "folder". Every delete message names Source.FullName. The question starts empty, so
            // rules without one, such as Error, leave it empty rather than null, which stops the
            // cache check from rebuilding.
            bool isSourceFile = Source is FileInfo;
            string isSourceFileOrFolderText = isSourceFile ? "file" : "folder";
            _messageCaption = "Deleting " + isSourceFileOrFolderText;
            _messageQuestion = string.Empty;

            switch (CurrentRuleType)
            {
                case IOOperationRuleType.TargetIsReadOnly:
                    _logMessage = string.Format("The {0} {1} is readonly.", isSourceFileOrFolderText, Source.FullName);
                    _messageQuestion = "Do you want to delete it?";
                    break;
                case IOOperationRuleType.TargetGivesAccessDenied:
                    _logMessage = string.Format("The {0} {1} cannot be deleted.", isSourceFileOrFolderText, Source.FullName);
                    _messageQuestion = "Access is denied";
                    break;
                case IOOperationRuleType.Error:
                    _logMessage = string.Format("An error occured while deleting the {0} {1}\n{2}", isSourceFileOrFolderText, Source.FullName, this.Exception);
                    break;
                case IOOperationRuleType.TargetIsSystemFile:
                    _logMessage = string.Format("The {0} {1} is a system file.", isSourceFileOrFolderText, Source.FullName);
                    _messageQuestion = "Do you want to delete it?";
                    break;
                case IOOperationRuleType.DirectoryContainsFiles:
                    _logMessage = string.Format("The {0} {1} contains files.", isSourceFileOrFolderText, Source.FullName);
                    _messageQuestion = "Do you want to delete them?";
                    break;
                default:
                    throw new NotImplementedException("No delete message is defined for rule " + CurrentRuleType);
            }
        }

        private void PopulateCopyMessages()
        {
            if (Source == null)
            {
                throw new ArgumentException("Source is null, cannot calculate Copy message");
            }

            // Copy wording also follows the source type, but the messages name Target.FullName, so
            // a copy event needs a target; only the Error text names both paths.
            // DirectoryContainsFiles has no copy message and throws.
            bool isSourceFile = Source is FileInfo;
            string isSourceFileOrFolderText = isSourceFile ? "file" : "folder";
            _messageCaption = "Copying " + isSourceFileOrFolderText;
            _messageQuestion = string.Empty;

            switch (CurrentRuleType)
            {
                case IOOperationRuleType.TargetExists:
                    _logMessage = string.Format("The {0} {1} already exists.", isSourceFileOrFolderText, Target.FullName);
                    _messageQuestion = "Do you want to overwrite it?";
                    break;
                case IOOperationRuleType.TargetIsReadOnly:
                    _logMessage = string.Format("The {0} {1} is readonly.", isSourceFileOrFolderText, Target.FullName);
                    _messageQuestion = "Do you want to overwrite it?";
                    break;
                case IOOperationRuleType.TargetGivesAccessDenied:
                    _logMessage = string.Format("The {0} {1} cannot be overwritten.", isSourceFileOrFolderText, Target.FullName);
                    _messageQuestion = "Access is denied";
                    break;
                case IOOperationRuleType.Error:
                    _logMessage = string.Format("Error copying the {0} {1} to {2}.\n{3}", isSourceFileOrFolderText, Source.FullName, Target.FullName, this.Exception);
                    break;
                case IOOperationRuleType.TargetIsSystemFile:
                    _logMessage = string.Format("The {0} {1} is a system file.", isSourceFileOrFolderText, Target.FullName);
                    _messageQuestion = "Do you want to overwrite it?";
                    break;
                default:
                    throw new NotImplementedException("No copy message is defined for rule " + CurrentRuleType);
            }
        }

        public static void ShowMessageBoxAndHandleFeedback(IOOperationEventArgs e, System.Windows.Forms.IWin32Window owner)
        {
            MessageBoxEx messageBox; 
            // Rules that need a decision get the Yes, Yes to all, No, No to all, Cancel dialog;
            // access denied and errors get Ok, Retry, Abort. The rule, not the operation, picks
            // the dialog.
            switch (e.CurrentRuleType)
            {
                case IOOperationRuleType.TargetExists:
                case IOOperationRuleType.TargetIsReadOnly:
                case IOOperationRuleType.TargetIsSystemFile:
                case IOOperationRuleType.DirectoryContainsFiles:
                    messageBox = YesYesToAllNoNoToAllCancelMessageBox;
                    break;
                case IOOperationRuleType.TargetGivesAccessDenied:
                case IOOperationRuleType.Error:
                    messageBox = OkRetryAbortMessageBox;
                    break;
                default:
                    throw new NotImplementedException(string.Format("MessageBox for type {0} is not implemented", e.CurrentRuleType));
            }

            if (messageBox != null)
            {
                // Reading the message properties here builds the messages if no handler has read
                // them yet.
                messageBox.Text = e.MessageText;
                messageBox.Caption = e.MessageCaption;

                string result = messageBox.Show(owner);

                // Ok and Yes map to Yes, Cancel and Abort to Abort, YesToAll to All, and NoToAll
                // to None. Any other result leaves FeedbackResponse as it was.
                switch (result)
                {
                    case "Ok":
                    case "Yes":
                        e.FeedbackResponse = IOOperationFeedbackResponse.Yes;
                        break;
                    case "Retry":
                        e.FeedbackResponse = IOOperationFeedbackResponse.Retry;
                        break;
                    case "Cancel":
                    case "Abort":
                        e.FeedbackResponse = IOOperationFeedbackResponse.Abort;
                        break;
                    case "YesToAll":
                        e.FeedbackResponse = IOOperationFeedbackResponse.All;
                        break;
                    case "No":
                        e.FeedbackResponse = IOOperationFeedbackResponse.No;
                        break;
                    case "NoToAll":
                        e.FeedbackResponse = IOOperationFeedbackResponse.None;
                        break;
                }
            }
        }
    }
}
