/*
 * Three default rule choices for an operation: Ask, All or None.
 */
namespace Beldavia.IO{
	public enum DefaultOperationRule{
		Ask,
		All,
		None
	}
}
