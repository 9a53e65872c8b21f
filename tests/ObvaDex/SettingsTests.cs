/*
 * Checks the registry-backed settings helpers and the command-line parser.
 * RegistryAttribute.Exchange reads the attributed fields of an object when given false and writes
 * them when given true, descending into nested attributed objects. FormStateSaver saves a form's
 * bounds on close and restores them when another form is attached. CommandLineParser is built once
 * from an option spec and then parses whole lines against that spec.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using global::ObvaDex;
using Xunit;

namespace DocMaker.Tests.ObvaDex
{
	public class SettingsTests
	{
		public enum Shade { Light, Dark }

		class Inner
		{
			/// <summary>
			/// Name sets the stored value name; when nothing is stored, the field's initial
			/// "nested" is replaced by the default.
			/// </summary>
			[Registry(Name = "InnerText", DefaultValue = "none")] public string Text = "nested";
		}

		class Settings
		{
			/// <summary>
			/// A default of 0 reads as false for the bool.
			/// </summary>
			[Registry(DefaultValue = 0)] public bool Flag;
			[Registry(DefaultValue = 3)] public int Count;
			[Registry(DefaultValue = "Light")] public Shade Tone;
			[Registry(DefaultValue = "")] public string Title;
			[Registry] public Inner Inner = new Inner();
			/// <summary>
			/// The initial 9 is replaced by the default 5 on every read.
			/// </summary>
			[Registry(DefaultValue = 5, WriteBack = false)] public int Fixed = 9;
		}

		[Fact]
		public void FieldsRoundTripThroughTheRegistry()
		{
			// A unique key under the current user keeps runs apart; the finally block deletes the
			// whole tree.
			string path = @"Software\DocMaker.Tests\" + Guid.NewGuid().ToString("N");
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(path);
				Settings fresh = new Settings();
				RegistryAttribute.Exchange(fresh, key, false);
				// An empty key yields every default, including the nested InnerText and the enum
				// parsed from "Light".
				Assert.Equal(new object[] { false, 3, Shade.Light, "", "none", 5 },
					new object[] { fresh.Flag, fresh.Count, fresh.Tone, fresh.Title, fresh.Inner.Text, fresh.Fixed });

				Settings saved = new Settings { Flag = true, Count = 42, Tone = Shade.Dark, Title = "Report", Fixed = 7 };
				saved.Inner.Text = "inside";
				RegistryAttribute.Exchange(saved, key, true);
				Settings loaded = new Settings();
				RegistryAttribute.Exchange(loaded, key, false);
				// Fixed is not written back, so it reads its default again.
				Assert.Equal(new object[] { true, 42, Shade.Dark, "Report", "inside", 5 },
					new object[] { loaded.Flag, loaded.Count, loaded.Tone, loaded.Title, loaded.Inner.Text, loaded.Fixed });
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(path, false);
			}
		}

		[Fact]
		public void FormBoundsAreRestoredAndKeptInsideTheMonitor()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			using (Form first = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 80, 300, 200) })
			{
				// The first form's bounds are saved when it closes.
				FormStateSaver.Attach(first);
				first.Show();
				first.Close();
			}
			using (Form second = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 150, 100) })
			{
				FormStateSaver.Attach(second);
				second.Show();
				// The second form takes the saved bounds, not its own 150 by 100.
				Assert.Equal(new Rectangle(100, 80, 300, 200), second.Bounds);
				// The position saved here lies far outside the working area.
				second.Location = new Point(5000, 5000);
				second.Close();
			}
			using (Form third = new Form { StartPosition = FormStartPosition.Manual })
			{
				FormStateSaver.Attach(third);
				third.Show();
				Rectangle work = Screen.FromControl(third).WorkingArea;
				// The restored 300 by 200 window is pulled back inside: left is work.Right minus
				// 300 and top is work.Bottom minus 200.
				Assert.Equal(new Rectangle(work.Right - 300, work.Bottom - 200, 300, 200), third.Bounds);
				third.Close();
			}
		}

		[Fact]
		public void CommandLineSplitsOptionsValuesAndArguments()
		{
			// A colon after a letter marks an option that takes a value, as with c and d here.
			CommandLineParser config = new CommandLineParser("ab c:d:?", false);
			// -ab sets two flags, -c takes the next word, -dinline takes the rest of its own word,
			// the quoted part stays one argument and a lone "-" is an argument.
			CommandLineParser p = new CommandLineParser(config, "prog -ab -c value file1 \"two words\" -dinline -", true);
			Assert.True(p.HasOption('a') && p.HasOption('b'));
			Assert.False(p.HasOption('?'));
			Assert.Equal("value", p.GetString('c'));
			Assert.Equal("inline", p.GetString('d'));
			Assert.Equal(new[] { "file1", "two words", "-" }, p.Arguments);
			// appended after the line was read to its end, past a last option
			CommandLineParser q = new CommandLineParser(config, "prog x -a", true);
			// The new line's program name is skipped, so only a and b follow x.
			q.AppendArguments("prog2 a b", true);
			Assert.Equal(new[] { "x", "a", "b" }, q.Arguments);
		}

		[Theory]
		[InlineData("prog -x")]
		[InlineData("prog -ax")]
		[InlineData("prog -a -c")]
		public void CommandLineRejectsUnknownOptionsAndMissingValues(string line)
		{
			// Each line must throw: x is not in the spec, even after a in one word, and a final -c
			// has no value.
			CommandLineParser config = new CommandLineParser("ab c:", false);
			Assert.Throws<CommandLineParser.InvalidOptionException>(() => new CommandLineParser(config, line, true));
		}
	}
}
