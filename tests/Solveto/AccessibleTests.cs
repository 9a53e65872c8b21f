/*
 * Checks that Accessible.GetRoleText returns the native role names for known roles and null for
 * Default.
 */
using System.Windows.Forms;
using Xunit;
using Solveto.Win32;

namespace DocMaker.Tests.Solveto
{
	public class AccessibleTests
	{
		[Fact]
		public void RoleTextComesFromTheNativeLibrary()
		{
			Assert.Equal("push button", Accessible.GetRoleText(AccessibleRole.PushButton));
			Assert.Equal("page tab list", Accessible.GetRoleText(AccessibleRole.PageTabList));
		}

		[Fact]
		public void RoleWithoutTextGivesNull()
		{
			Assert.Null(Accessible.GetRoleText(AccessibleRole.Default));
		}
	}
}
