using Xunit;
using global::NorneRio;

namespace DocMaker.Tests.NorneRio
{
	public class FpControlTests
	{
		[Fact]
		public void SetChangesTheMaskedBitsAndResetRestoresTheDefault()
		{
			// _PC_24 under _MCW_PC: the 53-bit precision of the default word becomes 24-bit.
			Assert.Equal(0xA001Fu, FpControl.Set(0x20000, 0x30000));
			Assert.Equal(0xA001Fu, FpControl.Set(0, 0));
			Assert.Equal(0x9001Fu, FpControl.Reset());
		}
	}
}
