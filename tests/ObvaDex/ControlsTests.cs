/*
 * Exercises the ObvaDex form helpers on real WinForms controls. NameValuePair fills and reads
 * tab-separated list entries and radio buttons, and FileDocument wires a File menu to its dirty
 * state and file name. The tests also check that the browse text boxes keep their text across
 * their dialogs, that BusyState windows nest, and that ComLateBindObject calls members by name.
 * Menu popups go through the protected OnPopup handler by reflection. Dialogs are answered by
 * DialogDriver callbacks, so no user is needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using global::ObvaDex;
using Xunit;

namespace DocMaker.Tests.ObvaDex
{
	public class ControlsTests
	{
		[Fact]
		public void NameValuePairsFillAndReadListsAndRadioButtons()
		{
			// Each item holds a name and a value split by a tab; Create turns the items into
			// NameValuePair entries and selects the one whose value matches.
			ComboBox combo = new ComboBox();
			combo.Items.AddRange(new object[] { "One\t1", "Two\t2" });
			NameValuePair.Create(combo, "2");
			Assert.Equal("2", NameValuePair.GetSelectedValue(combo));
			NameValuePair.Create(combo, "9");	// unknown value: shown as its own entry
			// The unknown value becomes a third entry, and that entry is the selection.
			Assert.Equal(new object[] { 3, "9" }, new object[] { combo.Items.Count, NameValuePair.GetSelectedValue(combo) });
			NameValuePair.Create(combo, "1");	// the entry added before goes again
			Assert.Equal(new object[] { 2, "1" }, new object[] { combo.Items.Count, NameValuePair.GetSelectedValue(combo) });

			ComboBox sizes = new ComboBox();
			sizes.Items.AddRange(new object[] { "Small", "Large", "Huge" });	// no tab: each name is its value
			NameValuePair.Create(sizes, "Small");
			NameValuePair.Create(sizes, "Large");
			// Where the name is the value, selecting by it adds no entry, so the count stays at 3.
			Assert.Equal(3, sizes.Items.Count);

			ListBox list = new ListBox();
			list.Items.AddRange(new object[] { "Light\tL", "Dark\tD" });
			NameValuePair.Create(list, "D");
			NameValuePair.Create(list, "D");	// a second call keeps the values
			// Index 1 is the Dark entry: the shown text is the part before the tab and Value is
			// the part after it.
			Assert.Equal(new object[] { 1, "Dark", "D" }, new object[] { list.SelectedIndex, list.Text, ((NameValuePair)list.SelectedItem).Value });

			ComboBox tones = new ComboBox();
			tones.Items.AddRange(new object[] { "Bright\tLight", "Dim\tDark" });
			// An enum is matched against the entries' value strings by its name, and
			// GetSelectedValue gives back the enum member rather than the string.
			NameValuePair.Create(tones, (object)SettingsTests.Shade.Dark);
			NameValuePair.Create(tones, (object)SettingsTests.Shade.Dark);
			Assert.Equal(SettingsTests.Shade.Dark, NameValuePair.GetSelectedValue(tones));

			Panel panel = new Panel();
			// Radio buttons are matched by their Tag string against the enum member's name.
			panel.Controls.Add(new RadioButton { Tag = "Light" });
			panel.Controls.Add(new RadioButton { Tag = "Dark" });
			NameValuePair.SelectRadioButton(panel, SettingsTests.Shade.Dark);
			Assert.Equal(SettingsTests.Shade.Dark, NameValuePair.GetSelectedRadioButton(panel));
		}

		/// <summary>
		/// A FileDocument that records the path given to SaveFile, then lets the base save run.
		/// </summary>
		class Document : FileDocument
		{
			public string Saved;
			public Document() : base("Text (*.txt)|*.txt") { }
			public override void SaveFile(string path) { Saved = path; base.SaveFile(path); }
		}

		[Fact]
		public void FileMenuFollowsTheDocument()
		{
			Document doc = new Document();
			MenuItem file = new MenuItem("File");
			// The File menu already holds a Recent item, so the standard items are placed around
			// it instead of replacing it.
			file.MenuItems.Add(new MenuItem("Recent"));
			using (Form form = new Form { Menu = new MainMenu(new[] { file }) })
			{
				doc.AddStandardFileMenuItems(file);
				Assert.Equal(8, file.MenuItems.Count);	// New, Open, Save, Save As, -, Recent, -, Quit
				Assert.Equal("Recent", file.MenuItems[5].Text);
				// OnPopup is protected, so it is invoked by reflection to raise Popup as if the
				// menu had opened; the item states change there.
				MethodInfo popup = typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance);
				popup.Invoke(file, new object[] { EventArgs.Empty });
				// A clean, unnamed document leaves Save and Save As disabled.
				Assert.False(file.MenuItems[2].Enabled || file.MenuItems[3].Enabled);

				doc.IsDirty = true;
				doc.FileName = "report.txt";
				popup.Invoke(file, new object[] { EventArgs.Empty });
				Assert.True(file.MenuItems[2].Enabled && file.MenuItems[3].Enabled);
				file.MenuItems[2].PerformClick();	// Save
				// Save goes to the current FileName and clears IsDirty.
				Assert.Equal(new object[] { "report.txt", false }, new object[] { doc.Saved, doc.IsDirty });
				file.MenuItems[0].PerformClick();	// New: the next Save asks for a name
				Assert.Null(doc.FileName);

				bool closed = false;
				// Closed is hooked before Quit is clicked so that closing the shown form can be
				// seen.
				form.Closed += delegate { closed = true; };
				form.Show();
				file.MenuItems[7].PerformClick();	// Quit
				Assert.True(closed);
			}
		}

		[Fact]
		public void BrowseBoxesKeepTheirText()
		{
			// A fresh folder under the temp path holds an empty wav file, so every box starts on a
			// path that exists; the finally block removes it.
			string folder = Path.Combine(Path.GetTempPath(), "obvadex-" + Guid.NewGuid().ToString("N"));
			string wav = Path.Combine(folder, "beep.wav");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(wav, new byte[0]);
			try
			{
				using (Form form = new Form())
				{
					// Each of these boxes has exactly one Button child, and that button opens its
					// browse dialog.
					ReferTextBox[] boxes = { new FileTextBox(), new SoundFileTextBox(), new FolderTextBox() };
					string[] texts = { wav, wav, folder };
					for (int i = 0; i < boxes.Length; i++)
					{
						form.Controls.Add(boxes[i]);
						boxes[i].Text = texts[i];
					}
					form.Show();
					for (int i = 0; i < boxes.Length; i++)
					{
						// Each dialog is first dismissed by closing it, then accepted through its
						// AcceptButton; either way the text must come back unchanged.
						foreach (bool accept in new[] { false, true })
						{
							bool shown = false;
							using (new DialogDriver(f => { shown = true; if (accept) f.AcceptButton.PerformClick(); else f.Close(); return false; }))
								boxes[i].Controls.OfType<Button>().Single().PerformClick();
							Assert.True(shown);
							// A trailing '/' is ignored, so a folder path returned with a
							// separator still matches.
							Assert.Equal(texts[i], boxes[i].Text.TrimEnd('/'));
						}
					}
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void BusyStateNestsAndCloses()
		{
			// A maximum of 10 shows the window with a progress bar of that range.
			BusyState outer = BusyState.Begin("Exporting", 10);
			Assert.True(outer.Visible && outer.ProgressBar.Visible);
			Assert.Equal(10, outer.ProgressBar.Maximum);
			// A nested Begin reuses the current window and only replaces its text.
			BusyState.Begin("Saving images");
			Assert.Same(outer, BusyState.Current);
			Assert.Equal("Saving images", outer.Text);
			// Each End unwinds one level: the first restores the outer text, and the second clears
			// IsBusy and disposes the window.
			BusyState.End();
			Assert.Equal(new object[] { true, "Exporting" }, new object[] { BusyState.IsBusy, outer.Text });
			BusyState.End();
			Assert.False(BusyState.IsBusy);
			Assert.True(outer.IsDisposed);
			BusyState plain = BusyState.Begin("Checking", 0);	// no bar: the window ends at its top
			Assert.Equal(plain.ProgressBar.Top, plain.ClientSize.Height);
			BusyState.End();
		}

		class Counter
		{
			/// <summary>
			/// The argument is taken by reference, so the late-bound call must copy the changed
			/// value back into n.
			/// </summary>
			public void Bump(ref int n) { n++; }
		}

		[Fact]
		public void LateBoundCallsReachTheObject()
		{
			// The wrapped StringBuilder is reached only by member name: Append, the Length getter
			// and setter, and ToString.
			ComLateBindObject o = new ComLateBindObject(new StringBuilder("ab"));
			o.InvokeMethod("Append", "cd");
			Assert.Equal(4, o.GetProperty("Length"));
			// Setting Length to 3 cuts "abcd" to "abc".
			o.SetProperty("Length", 3);
			Assert.Equal("abc", o.InvokeMethod("ToString"));
			object n = 1;
			new ComLateBindObject(new Counter()).InvokeMethod("Bump", ref n);
			Assert.Equal(2, n);
			o.Dispose();
			Assert.False(o.IsAttached);
			Assert.Throws<NullReferenceException>(() => o.InvokeMethod("ToString"));
		}
	}
}
