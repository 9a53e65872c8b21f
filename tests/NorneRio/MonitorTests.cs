/*
 * Checks Monitor.Find on a rectangle far outside every screen: FindDefault.NULL must give null,
 * while NEAREST must give a monitor whose work area equals the primary screen's working area.
 * Refresh is called before either lookup.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace DocMaker.Tests.NorneRio
{
	public class MonitorTests
	{
		[Fact]
		public void FindFallsBackOnlyWhenAskedTo()
		{
			Rectangle offScreen = new Rectangle(-50000, -50000, 10, 10);
			global::NorneRio.Monitor.Refresh();
			Assert.Null(global::NorneRio.Monitor.Find(offScreen, global::NorneRio.Monitor.FindDefault.NULL));
			global::NorneRio.Monitor nearest = global::NorneRio.Monitor.Find(offScreen, global::NorneRio.Monitor.FindDefault.NEAREST);
			Assert.Equal(Screen.PrimaryScreen.WorkingArea, nearest.Work);
		}
	}
}
