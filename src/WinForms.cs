/*
 * Two enums: setting value types numbered from 1, and character case modes.
 */
namespace Beldavia{
	#region Enum SystemSettingTypes
	public enum SystemSettingTypes{		
		String = 1,
		Boolean = 2,
		Integer = 3,
		Decimal = 4
	}
	#endregion

	#region Enum CharacterCaseModes
	public enum CharacterCaseModes{
		None,
		Upper,
		Lower,
		Mixed
	}
	#endregion
}
