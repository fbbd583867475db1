/*
 * Delegate type taking one string and returning a string.
 */
namespace Beldavia{
	public delegate string CoderDelegate(string value);
}
