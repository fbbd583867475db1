/*
 * Exercises RegistryUtil under the current user: writing a value, reading it as int, bool and
 * string, deleting it, and reading a write back through a second instance on the same path.
 */
using System;
using Beldavia.Win32;
using Xunit;

namespace Beldavia.Tests
{
	public class RegistryTests
	{
		[Fact]
		public void RegistryUtilStoresValuesUnderAKey()
		{
			RegistryUtil registry = new RegistryUtil(RegistryUtil.CurrentUser, "Software/BeldaviaTests/Settings");
			registry.SetValue("v", 12);
			Assert.True(registry.Exists("v"));
			Assert.Equal(12, registry.GetValueAsInt("v"));
			// No flag value exists yet, so the supplied default true comes back.
			Assert.True(registry.GetValueAsBool("flag", true));
			registry.SetValue("flag", "False");
			Assert.False(registry.GetValueAsBool("flag", true));
			registry.DeleteValue("v");
			Assert.False(registry.Exists("v"));
			Assert.Equal("False", new RegistryUtil(RegistryUtil.CurrentUser, "Software/BeldaviaTests/Settings").GetValueAsString("flag"));
			// Removes the whole test tree so later runs start empty. This call takes a backslash
			// path, unlike the forward-slash path given to RegistryUtil.
			RegistryUtil.CurrentUser.DeleteSubKeyTree("Software\\BeldaviaTests");
		}
	}
}
