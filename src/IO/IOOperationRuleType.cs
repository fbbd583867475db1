/*
 * Situations an IO operation rule can address, from existing targets to errors.
 */
namespace Beldavia.IO{
	public enum IOOperationRuleType{
		TargetExists,
		TargetIsReadOnly,
		TargetGivesAccessDenied,
		Error,
		TargetIsSystemFile,
		DirectoryContainsFiles
	}
}
