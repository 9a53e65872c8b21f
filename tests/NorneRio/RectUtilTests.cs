/*
 * Round-trips a Rectangle through a native tagRECT and back with RectUtil.
 */
using System.Drawing;
using Xunit;
using global::NorneRio;

namespace DocMaker.Tests.NorneRio
{
	public class RectUtilTests
	{
		[Fact]
		public unsafe void RectangleAndNativeRectConvertBothWays()
		{
			Rectangle rc = new Rectangle(10, 20, 100, 50);
			tagRECT native;
			RectUtil.CopyRect(&native, ref rc);
			// The native form keeps edges, not a size: X 10 plus width 100 gives right 110, and Y
			// 20 plus height 50 gives bottom 70.
			Assert.Equal(new[] { 10, 20, 110, 70 }, new[] { native.left, native.top, native.right, native.bottom });
			Assert.Equal(rc, RectUtil.ConvertRect(&native));
		}
	}
}
