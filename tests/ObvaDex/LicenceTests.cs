/*
 * Drives the Register licence flow: a trial running out, keys refused by a local licence server or
 * as an offline key, and an uncaught error sent to the reporting service. Each test first calls
 * OwnRegistry.Enter and skips itself when that returns a negative value. Otherwise the value is
 * the port a local Services.Server is started on. StartAsDocMakerDoes must run before any Register
 * call, so that the trial span and offline keys are set. Dialogs and message boxes are answered by
 * DialogDriver callbacks.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using global::ObvaDex;
using Xunit;

namespace DocMaker.Tests.ObvaDex
{
	/// <summary>
	/// Each test runs in a registry of its own (OwnRegistry): a fresh trial, as on a first start.
	/// </summary>
	public class LicenceTests
	{
		static void StartAsDocMakerDoes()
		{
			// The 14-day span set here is what DaysLeft reports on a first run.
			Register.TrialExpireIn = TimeSpan.FromDays(14);
			Register.AllowTrial(Application2.ProductVersion, TimeSpan.FromDays(7));
			OfflineKey.AllowOfflineKey = true;
		}

		/// <summary>Closes the Register dialog and any message box; counts the message boxes.</summary>
		static int CheckFeatureShowingTheDialog(out bool allowed)
		{
			int dialogs = 0;
			// Every form shown is closed, but only Register forms are counted.
			using (new DialogDriver(f => { if (f is Register) dialogs++; f.Close(); return true; }))
				allowed = Register.CheckFeature(null, false, true, false);
			return dialogs;
		}

		[Fact]
		public void TrialRunsItsSpanThenRefusesFeatures()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			StartAsDocMakerDoes();
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
			Assert.Equal(14, Register.DaysLeft);
			// FirstRunDate is stamped when the trial starts, so it lies less than a minute before
			// now.
			Assert.InRange(DateTime.UtcNow - Register.FirstRunDate, TimeSpan.Zero, TimeSpan.FromMinutes(1));
			bool allowed;
			Assert.Equal(1, CheckFeatureShowingTheDialog(out allowed));
			Assert.True(allowed);

			// A trial span that has passed since the first run: expired.
			Register.TrialExpireIn = TimeSpan.FromMilliseconds(1);
			// Sleeping 10 ms lets the 1 ms span pass for certain.
			Thread.Sleep(10);
			Assert.Equal(Register.StateValues.Expired, Register.State);
			Assert.Equal(0, Register.DaysLeft);
			// The dialog still opens once, but the feature is now refused.
			Assert.Equal(1, CheckFeatureShowingTheDialog(out allowed));
			Assert.False(allowed);
			Assert.False(Register.IsRegistered());
		}

		/// <summary>Types mail and key into the Register dialog and presses its OK button; returns the texts of the message boxes shown.</summary>
		static string RegisterWith(string key, out Exception error)
		{
			string shown = null;
			// driver is declared before the lambda so that the callback can read its Error and
			// call Click on it.
			DialogDriver driver = null;
			using (driver = new DialogDriver(f =>
			{
				if (f is Register)
				{
					// Once a message has been shown or an error caught, a reopened Register dialog
					// is closed instead of submitted, so the key goes in only once.
					if (shown != null || driver.Error != null)
					{
						f.Close();
						return false;
					}
					DialogDriver.Find(f, "tMail").Text = "user@example.com";
					DialogDriver.Find(f, "tKey").Text = key;
					driver.Click(f, "bOK");
				}
				else if (!(f is BusyState))
				{
					shown += DialogDriver.MessageText(f);
					f.Close();
				}
				return true;
			}))
			{
				Register.ShowRegisterDialog(null);
			}
			error = driver.Error;
			return shown;
		}

		[Fact]
		public void KeyRefusedByTheLicenceServerLeavesTheTrial()
		{
			int port = OwnRegistry.Enter(GetType());
			if (port < 0)
				return;
			StartAsDocMakerDoes();
			using (new global::Services.Server(port))
			{
				Exception error;
				string shown = RegisterWith("ABCDEFGHIJKL", out error);
				Assert.Null(error);
				// The server's answer follows the RegNoMatch text after a blank line.
				Assert.StartsWith(global::ObvaDex.Resources.GetString("RegNoMatch") + "\n\nThe key cannot be confirmed", shown);
			}
			// A refused key leaves the trial state in place and no busy window open.
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
			Assert.False(BusyState.IsBusy);
		}

		[Fact]
		public void OfflineKeyOfAnotherMachineIsRefused()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			StartAsDocMakerDoes();
			Exception error;
			string shown = RegisterWith("TH2QUC-K3BRWN", out error);
			Assert.Null(error);
			// The refused offline key gets the same RegNoMatch text, without any server running.
			Assert.StartsWith(global::ObvaDex.Resources.GetString("RegNoMatch"), shown);
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
			Assert.False(BusyState.IsBusy);
		}

		[Fact]
		public void UncaughtErrorIsReportedToTheService()
		{
			int port = OwnRegistry.Enter(GetType());
			if (port < 0)
				return;
			StartAsDocMakerDoes();
			AppMessage.AddErrorInfo("document", "steps.xml", false);
			string answer = null;
			int step = 0;
			using (new global::Services.Server(port))
			using (Form main = new Form())
			{
				bool failed = false;
				// The first paint throws once; the assignment inside the condition sets failed, so
				// later paints pass.
				main.Paint += delegate
				{
					if (!failed && (failed = true))
						throw new InvalidOperationException("capture failed");
				};
				using (new DialogDriver(f =>
				{
					// Accepting the error dialog sends the report to the local service.
					if (f is AppMessage)
						((Button)f.AcceptButton).PerformClick();
					else if (f != main)
					{
						answer = DialogDriver.MessageText(f);	// the service's answer
						f.Close();
					}
					else if (step++ > 0)
						main.Close();
					return true;
				}))
				{
					Application2.Run(main);
				}
			}
			// The answer box must carry the SendSucceeded text.
			Assert.Equal(global::ObvaDex.Resources.GetString("SendSucceeded"), answer);
		}
	}
}
