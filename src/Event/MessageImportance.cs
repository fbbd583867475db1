/*
 * Importance levels: negative values rank below Normal, positive ones above it.
 */
namespace Beldavia.Event{
	public enum MessageImportance{
		Normal = 0,
		Warning = 1,
		Information = -1,
		Critical = 2,
		Supplemental = -2,
		Debug = -3
	}
}
