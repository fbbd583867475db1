/*
 * Decides, for each rule type, whether a file operation goes ahead. A stored All or None rule
 * answers at once; otherwise the handler is asked, and an All or None answer becomes the stored
 * rule for that type. Without a handler, the case is added to the error list, if one was given,
 * and answered No. Errors take the same path under the Error rule type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Beldavia.IO
{
	public class IOOperationUtil
	{
		private readonly Dictionary<IOOperationRuleType, DefaultOperationRule> _rules = new Dictionary<IOOperationRuleType, DefaultOperationRule>();
		public DefaultOperationRule this[IOOperationRuleType ruleType]
		{
			get
			{
				// An unknown rule type starts as Ask and is stored on its first read.
				if (!_rules.ContainsKey(ruleType))
					_rules[ruleType] = DefaultOperationRule.Ask;
				return _rules[ruleType];
			}
			set { _rules[ruleType] = value; }
		}

		private readonly EventHandler<IOOperationEventArgs> _operationHandler;
		private IList<string> _errors;
		public IList<string> Errors
		{ set { _errors = value; } }

		public IOOperationUtil(EventHandler<IOOperationEventArgs> operationHandler)
		{
			_operationHandler = operationHandler;
		}
		public IOOperationUtil()
		{
		}
		public enum OperationRuleEffect
		{
			Yes, 
			No, 
			Abort
		}

		public OperationRuleEffect CheckRule(FileSystemInfo source, FileSystemInfo target, IOOperation operation, IOOperationRuleType ruleType)
		{
			return CheckRule(source, target, operation, ruleType, null);
		}

		public OperationRuleEffect CheckError(FileSystemInfo source, FileSystemInfo target, IOOperation operation, Exception exception)
		{
			return CheckRule(source, target, operation, IOOperationRuleType.Error, exception);
		}

		private OperationRuleEffect CheckRule(FileSystemInfo source, FileSystemInfo target, IOOperation operation, IOOperationRuleType ruleType, Exception exception)
		{
			DefaultOperationRule rule = this[ruleType];
			// Only None and All answer at once; any other rule, including Ask, goes on to the
			// handler.
			switch (rule)
			{
				case DefaultOperationRule.None:
					return OperationRuleEffect.No;
				case DefaultOperationRule.All:
					return OperationRuleEffect.Yes;
			}

			IOOperationEventArgs args = new IOOperationEventArgs(source, target, operation, ruleType);
			args.Exception = exception;

			if (_operationHandler == null)
			{
				if (_errors != null)
					_errors.Add(args.LogMessage);
				return OperationRuleEffect.No;
			}
			// The handler is called with a null sender and answers by setting FeedbackResponse on
			// the arguments.
			_operationHandler.Invoke(null, args);
			switch (args.FeedbackResponse)
			{
				case IOOperationFeedbackResponse.Abort:
					return OperationRuleEffect.Abort;
				case IOOperationFeedbackResponse.All:
					// For example, after one All answer for a given type, later checks of that
					// type return Yes without calling the handler; a None answer likewise turns
					// later checks into No.
					this[ruleType] = DefaultOperationRule.All;
					return OperationRuleEffect.Yes;
				case IOOperationFeedbackResponse.No:
					return OperationRuleEffect.No;
				case IOOperationFeedbackResponse.None:
					this[ruleType] = DefaultOperationRule.None;
					return OperationRuleEffect.No;
			}
			// Any other response, such as Yes or one the handler leaves unset, means the operation
			// goes ahead.
			return OperationRuleEffect.Yes;
		}
	}
}
