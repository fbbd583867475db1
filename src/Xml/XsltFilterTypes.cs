/*
 * Enums for where an element is inserted and for sort order and sort data type.
 */
namespace Beldavia.Xml
{
	public enum ElementInsertPosition
	{
		/// <summary>
		/// Set equal to Last, which is 2, after NotParsed at 0 and First at 1.
		/// </summary>
		Default			= ElementInsertPosition.Last,
		
		NotParsed		= 0,

		First,
		Last
	};

	public enum XSLTSortOrder
	{
		Ascending,
		Descending
	};

	public enum XSLTSortDataType
	{
		Text,
		Number
	};
}
