/*
 * Gets and sets a member value on a target, with index arguments.
 */
namespace Beldavia.Reflection{
	public interface IAssociatedMemberAccessor{
		object GetValue(object target, object[] index);
		void SetValue(object target, object value, object[] index);
	}
}
