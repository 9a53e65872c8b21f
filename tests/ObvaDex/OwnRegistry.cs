using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

namespace DocMaker.Tests.ObvaDex
{
	/// <summary>
	/// Runs a test again in a child process whose HOME, and so Mono's registry (~/.mono/registry),
	/// is a new temporary folder: the trial starts fresh there and nothing is left in the user's
	/// registry. The child's configuration points the vendor's services at a free loopback port.
	/// </summary>
	static class OwnRegistry
	{
		const string PortVariable = "OBVADEX_TEST_PORT";

		/// <summary>In the child: the port for the services stand-in. Else runs the calling test in a child and returns -1.</summary>
		public static int Enter(Type test, [CallerMemberName] string method = null)
		{
			string port = Environment.GetEnvironmentVariable(PortVariable);
			if (port != null)
				return int.Parse(port);
			string home = Path.Combine(Path.GetTempPath(), "obvadex-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			try
			{
				// A runner of its own, in the primary domain (-appdomains denied): its .config is then
				// the one read, also after the SOAP client has loaded System.Web's configuration.
				string runner = Environment.GetCommandLineArgs()[0];
				foreach (string file in Directory.GetFiles(Path.GetDirectoryName(runner), "xunit.*"))
					File.Copy(file, Path.Combine(home, Path.GetFileName(file)));
				int free = global::DocMaker.Tests.Solveto.Site.FreePort();
				string dll = test.Assembly.Location;
				File.WriteAllText(Path.Combine(home, Path.GetFileName(runner) + ".config"), File.ReadAllText(dll + ".config").Replace("<appSettings>",
					"<appSettings><add key=\"Solveto.RegSvc.Url\" value=\"http://127.0.0.1:" + free + "/Regist/RegSvc.asmx\" />"));
				ProcessStartInfo psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
					string.Format("\"{0}\" \"{1}\" -noshadow -appdomains denied -parallel none -method \"{2}.{3}\"",
						Path.Combine(home, Path.GetFileName(runner)), dll, test.FullName, method));
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				psi.EnvironmentVariables["HOME"] = home;
				psi.EnvironmentVariables[PortVariable] = free.ToString();
				using (Process p = Process.Start(psi))
				using (new System.Threading.Timer(delegate { p.Kill(); }, null, 90000, -1))
				{
					// The summary decides: Mono may still crash while finalizing forms at exit.
					string output = "", line;
					while ((line = p.StandardOutput.ReadLine()) != null && !line.Contains("Total: 1,"))
						output += line + "\n";
					if (!p.WaitForExit(5000))
						p.Kill();
					Assert.True(line != null && line.Contains("Errors: 0, Failed: 0"), output + line);
				}
			}
			finally
			{
				Directory.Delete(home, true);
			}
			return -1;
		}
	}

	/// <summary>
	/// Works a modal dialog from a timer: each tick hands the topmost open form (other than
	/// the ones open before) to step, until step returns false.
	/// </summary>
	class DialogDriver : IDisposable
	{
		readonly Timer timer = new Timer();
		public Exception Error;

		public DialogDriver(Func<Form, bool> step)
		{
			int before = Application.OpenForms.Count;
			timer.Interval = 300;
			timer.Tick += delegate
			{
				if (Application.OpenForms.Count <= before)
					return;
				Form top = Application.OpenForms[Application.OpenForms.Count - 1];
				try
				{
					if (!step(top))
						timer.Stop();
				}
				catch (Exception e)
				{
					Error = e;
					timer.Stop();
					top.Close();
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			timer.Dispose();
		}

		/// <summary>Clicks a button after the tick, so that a modal loop it opens does not hold up the timer.</summary>
		public void Click(Form form, string name)
		{
			Button button = (Button)Find(form, name);
			form.BeginInvoke((MethodInvoker)delegate
			{
				try
				{
					button.PerformClick();
				}
				catch (Exception e)
				{
					Error = e;
				}
			});
		}

		public static Control Find(Form form, string name)
		{
			return form.Controls.Find(name, true)[0];
		}

		/// <summary>The text of a message box (Mono's MessageBoxForm keeps it in msgbox_text).</summary>
		public static string MessageText(Form box)
		{
			FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text == null ? null : (string)text.GetValue(box);
		}
	}
}
