/*
 * The two IO operations distinguished: copying and deleting.
 */
namespace Beldavia.IO{
	public enum IOOperation{
		Copy,
		Delete
	}
}
