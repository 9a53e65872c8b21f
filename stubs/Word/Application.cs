// Stand-in for Microsoft Word's Application, Documents, AddIns and Wd enums (automation interface): documents in memory, the user's startup folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Word
{
	public class Application
	{
		internal string FileOpenDirectory = Environment.CurrentDirectory;
		internal readonly Selection SelectionObject = new Selection();
		readonly Documents documents;
		AddIns addins;

		public Application() { documents = new Documents(this); }

		/// <summary>
		/// Fixed here; the real property reports the installed Word's version.
		/// </summary>
		public string Version { get { return "16.0"; } }
		public Documents Documents { get { return documents; } }
		public Selection Selection { get { return SelectionObject; } }
		// %APPDATA%\Microsoft\Word\STARTUP on Windows; here under the user's ApplicationData (XDG_CONFIG_HOME).
		public string StartupPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Word", "STARTUP")).FullName; }
		}
		// Word loads the files of the startup folder as add-ins when it starts.
		public AddIns AddIns { get { return addins ?? (addins = new AddIns(StartupPath)); } }

		public void ChangeFileOpenDirectory(string Path) { FileOpenDirectory = Path; }

		/// <summary>
		/// Closes the documents with the given arguments but ends no process, unlike Word's Quit.
		/// </summary>
		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			foreach (Document doc in documents.List.ToArray())
				doc.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Documents
	{
		readonly Application app;
		internal readonly List<Document> List = new List<Document>();

		internal Documents(Application app) { this.app = app; }

		/// <summary>
		/// Only FileName and ReadOnly are used; conversions, passwords, Format, Encoding, Visible
		/// and AddToRecentFiles are ignored in this stub.
		/// </summary>
		public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
			ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
			ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible)
		{
			string path = Path.GetFullPath(Path.Combine(app.FileOpenDirectory, (string)FileName));
			Document doc = new Document(app, path, ReadOnly is bool && (bool)ReadOnly);
			doc.Load(path);
			List.Add(doc);
			return doc;
		}

		// A missing template is Normal: one empty paragraph.
		public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
		{
			Document doc = new Document(app, null, false);
			if (Template is string)
				doc.Load(Path.Combine(app.FileOpenDirectory, (string)Template));
			List.Add(doc);
			return doc;
		}
	}

	public class AddIns : IEnumerable
	{
		internal readonly List<AddIn> List = new List<AddIn>();

		internal AddIns(string folder)
		{
			foreach (string file in Directory.GetFiles(folder))
				List.Add(new AddIn(this, file));
		}

		public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
	}

	public class AddIn
	{
		readonly AddIns owner;
		readonly string file;

		internal AddIn(AddIns owner, string file) { this.owner = owner; this.file = file; }

		public string Path { get { return System.IO.Path.GetDirectoryName(file); } }
		public string Name { get { return System.IO.Path.GetFileName(file); } }
		// Removes the add-in from Word's list; the file stays.
		public void Delete() { owner.List.Remove(this); }
	}

	public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1 }
	public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
	public enum WdUnits { wdCharacter = 1, wdParagraph = 4, wdRow = 10 }
	public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1 }
	public enum WdFindWrap { wdFindStop = 0 }
}
