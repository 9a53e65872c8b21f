using System;
using System.Windows.Forms;
using Solveto.Win32;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DocMaker.Base
{
	/// <summary>
	///		Doc Maker text generator. Translates actions to sentences.
	///	</summary>
	public class TextGenerator
	{
		/// <summary>
		///		The current active text generator.
		///	</summary>
		public static TextGenerator Current;

		///<summary>
		///		Instantiates a new instance of the TextGenerator class.
		///</summary>
		public TextGenerator()
		{
		}

		/// <summary>
		///		The name of the unknown items.
		///	</summary>
		[XmlElement("unknown")]
		public string UnknownName;

		/// <summary>
		///		Words or characters that will be added to the sentence.
		///	</summary>
		[XmlElement("endOfSentence")]
		public string EndOfSentence;

		/// <summary>
		///		Names of the buttons.
		///	</summary>
		[XmlElement("button")]
		public string[] ButtonNames;

		/// <summary>
		///		Text that is added to "mouse down" action.
		///	</summary>
		[XmlElement("mouseDown")]
		public string MouseDownFormat;

		/// <summary>
		///		Text that is added to "mouse up" action.
		///	</summary>
		[XmlElement("mouseUp")]
		public string MouseUpFormat;

		/// <summary>
		///		Text that is added to "(single) click" action.
		///	</summary>
		[XmlElement("click")]
		public string[] ClickFormats;

		/// <summary>
		///		Text that is added to "double click" action.
		///	</summary>
		[XmlElement("doubleClick")]
		public string[] DoubleClickFormats;

		/// <summary>
		///		Text that is added to "menu click" action.
		///	</summary>
		[XmlElement("menuClick")]
		public string[] MenuClickFormats;

		/// <summary>
		///		Text that is added to combo box and edit box changes.
		///	</summary>
		[XmlElement("setValue")]
		public string SetValueFormat;

		/// <summary>
		///		Text that is added to a checkbox or a radio button changes.
		///	</summary>
		///	<remarks>Index 0 is for "to uncheck"; Index 1 is for "to check".</remarks>
		[XmlElement("setState")]
		public string[] SetStateFormats;

		/// <summary>
		///		The text that indicates the start of the menus activation.
		///	</summary>
		[XmlElement("menuStart")]
		public string MenuStartText;

		/// <summary>
		///		The text that indicates the end of the menus activation.
		///	</summary>
		[XmlElement("menuEnd")]
		public string MenuEndText;

		/// <summary>
		///		The text that indicates the opening of a popup menu.
		///	</summary>
		[XmlElement("menuPopupStart")]
		public string MenuPopupStartFormat;

		/// <summary>
		///		The text that indicates the end of a popup menu.
		///	</summary>
		[XmlElement("menuPopupEnd")]
		public string MenuPopupEndText;

		/// <summary>
		///		The text that indicates the opening of a dialog.
		///	</summary>
		[XmlElement("dialogStart")]
		public string[] DialogStartFormats;

		/// <summary>
		///		The text that indicates the end of a dialog.
		///	</summary>
		[XmlElement("dialogEnd")]
		public string DialogEndText;

		/// <summary>
		///		Text indicating a dragging action.
		///	</summary>
		[XmlElement("drag")]
		public string[] DragFormats;

		/// <summary>
		///		Text indicating a files/items choosing (in a dialog).
		///	</summary>
		[XmlElement("choose")]
		public string ChooseFormat;

		/// <summary>
		///		Text indicating a keypress action.
		///	</summary>
		[XmlElement("keyPress")]
		public string KeyPressFormat;

		/// <summary>
		///		Hierarchy of targets (components).
		///	</summary>
		[XmlElement("target")]
		public Target[] Targets;

		/// <summary>
		///		The default target.
		///	</summary>
		public Target DefaultTarget;

		/// <summary>
		///		Hierarchy of parents (containers) for a menu item.
		///	</summary>
		[XmlElement("menuItemParent")]
		public string[] MenuItemParentFormats;

		[XmlElement("listItemParent")]
		public string ListItemParentFormat;

		[XmlIgnore]
		public CultureInfo CultureInfo = CultureInfo.InvariantCulture;

		/// <summary>
		///		Initialize this instance after the deserialization.
		///	</summary>
		public void OnLoad()
		{
			// Must run after deserialization; the default target is the entry whose role is
			// DefaultRole, and FindTarget and FormatParentName fall back to it.
			this.DefaultTarget = Target.Find(this.Targets, AccessibleItem.DefaultRole);
		}

		#region Methods
		/// <summary>
		///		Gets or set the culture for this target manager.
		///	</summary>
		/// <value>The name of the culture.</value>
		[XmlAttribute("language")]
		public string Language
		{
			get
			{
				return this.CultureInfo.Name;
			}
			set
			{
				// Throws for a culture name the framework does not know, which fails loading the
				// whole set.
				this.CultureInfo = new CultureInfo(value);
			}
		}

		/// <summary>
		///		Gets the name of the button.
		///	</summary>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>The name of the pressed button.</returns>
		///	<remarks>
		///		This method tries to find the button name. If the button name doesn't exists in
		///		DocMaker XML settings, it will returns the default name.
		///	</remarks>
		public string GetButtonName(int buttonId)
		{
			// Ids past the list reuse the last entry, and the id is shown one-based: with three
			// names, id 5 takes entry 2 formatted with 6. A negative id throws.
			int _buttonId = Math.Min(buttonId, this.ButtonNames.Length - 1);

			return string.Format(this.ButtonNames[_buttonId], buttonId + 1);
		}

		/// <summary>
		///		Generates a sentence for a "mouse down" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>A sentence description for a "mouse down" action.</returns>
		public string MouseDown(string target, string targetParent, int buttonId)
		{
			return this.MakeSentence
			(
				this.MouseDownFormat,
				target ?? this.UnknownName,
				targetParent,
				this.GetButtonName(buttonId)
			);
		}

		/// <summary>
		///		Generates a sentence for a "mouse up" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>A sentence description for a "mouse up" action.</returns>
		public string MouseUp(string target, string targetParent, int buttonId)
		{
			return this.MakeSentence
			(
				this.MouseUpFormat,
				target ?? this.UnknownName,
				targetParent,
				this.GetButtonName(buttonId)
			);
		}

		/// <summary>
		///		Generates a sentence for a "single click" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>A sentence description for a "single click" action.</returns>
		public string Click(string target, string targetParent, int buttonId)
		{
			return this.Click
			(
				target,
				targetParent,
				buttonId,
				this.ClickFormats
			);
		}

		/// <summary>
		///		Generates a sentence for a "double click" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>A sentence description for a "double click" action.</returns>
		public string DoubleClick(string target, string targetParent, int buttonId)
		{
			return this.Click
			(
				target,
				targetParent,
				buttonId,
				this.DoubleClickFormats
			);
		}

		/// <summary>
		///		Generates a sentence for the "menu click" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<returns>A sentence for the "menu click" action.</returns>
		public string MenuClick(string target, string targetParent, int buttonId)
		{
			return this.Click
			(
				target,
				targetParent,
				buttonId,
				this.MenuClickFormats
			);
		}

		/// <summary>
		///		Generates a click sentence.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="buttonId">The Id code of the button.</param>
		///	<param name="formats">The format.</param>
		///	<returns>A sentence for the "click" action.</returns>
		private string Click(string target, string targetParent, int buttonId, string[] formats)
		{
			if (target == null)
				target = this.UnknownName;

			// Same clamping as GetButtonName: an id beyond the formats uses the last format.
			int _buttonId = Math.Min(buttonId, formats.Length - 1);
			string _format = formats[_buttonId];

			return this.MakeSentence
			(
				_format,
				target,
				targetParent,
				GetButtonName(buttonId)
			);
		}

		/// <summary>
		///		Generates a sentence for the "drag" action.
		///	</summary>
		public string Drag()
		{
			return this.Drag(null, null);
		}

		/// <summary>
		///		Generates a sentence for the "drag" action.
		///	</summary>
		///	<param name="target">Target to drag.</param>
		public string Drag(string target)
		{
			return Drag(target, null);
		}

		/// <summary>
		///		Generates a sentence for the "drag" action.
		///	</summary>
		///	<param name="from">Source of the operation.</param>
		///	<param name="to">Detination of the operation.</param>
		public string Drag(string from, string to)
		{
			// A single end is always treated as the source, so callers may pass it in either
			// position.
			if (to != null && from == null)
			{
				from = to;
				to = null;
			}

			int _dragFormats = this.DragFormats.Length;

			// Picks the richest format the set supports: index 2 needs both ends, index 1 the
			// source only, index 0 none; a shorter list degrades to a less detailed sentence.
			if (to != null && _dragFormats >= 3)
				return this.MakeSentence(this.DragFormats[2], from, to);
			else if (from != null && _dragFormats >= 2)
				return this.MakeSentence(this.DragFormats[1], from);
			else
				return this.MakeSentence(this.DragFormats[0]);
		}

		/// <summary>
		///		Generates a sentence for the "keypress" action.
		///	</summary>
		///	<param name="keyName">Name of the key that was pressed.</param>
		///	<returns>A sentence describing the action.</returns>
		public string KeyPress(string keyName)
		{
			if (keyName == null)
				keyName = this.UnknownName;

			return this.MakeSentence(this.KeyPressFormat, keyName);
		}

		/// <summary>
		///		Generates a sentence for the "choose" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<returns>A sentence for the "choose" action.</returns>
		public string Choose(string target, string targetParent)
		{
			return this.MakeSentence(this.ChooseFormat, target ?? this.UnknownName, targetParent);
		}

		/// <summary>
		///		Generates a sentence for the "set value" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="value">The new value.</param>
		///	<returns>A sentence answer.</returns>
		public string SetValue(string target, string targetParent, string value)
		{
			return this.MakeSentence
			(
				this.SetValueFormat,
				target ?? this.UnknownName,
				targetParent,
				value
			);
		}

		/// <summary>
		///		Generates a sentence for the "set state" action.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<param name="targetParent">The hierarchy of parents of the target.</param>
		///	<param name="state">The new state of the checkbox or radio button.</param>
		///	<returns>A sentence answer.</returns>
		public string SetValue(string target, string targetParent, bool state)
		{
			return this.MakeSentence
			(
				state ? this.SetStateFormats[1] : this.SetStateFormats[0],
				target ?? this.UnknownName,
				targetParent
			);
		}

		/// <summary>
		///		Generates a sentence for the "menu start" action.
		///	</summary>
		///	<returns>A sentence for the starts of the menu bar activation.</returns>
		public string MenuStart()
		{
			return this.MakeSentence(this.MenuStartText);
		}

		/// <summary>
		///		Generates a sentence for the "menu end" action.
		///	</summary>
		///	<returns>A sentence for the ends of the menu bar activation.</returns>
		public string MenuEnd()
		{
			return this.MakeSentence(this.MenuEndText);
		}

		/// <summary>
		///		Generates a sentence for the opening of a popup.
		///	</summary>
		///	<param name="target">The target.</param>
		///	<returns>A sentence that indicates the action.</returns>
		public string MenuPopupStart(string target)
		{
			return this.MakeSentence(this.MenuPopupStartFormat, target ?? this.UnknownName);
		}

		/// <summary>
		///		Generates a sentence for the closing of a popup.
		///	</summary>
		///	<returns>A sentence that indicates the action.</returns>
		public string MenuPopupEnd()
		{
			return this.MakeSentence(this.MenuPopupEndText);
		}

		/// <summary>
		///		Generates a sentence for the opening of a dialog.
		///	</summary>
		///	<param name="name">The name of the dialog.</param>
		///	<param name="isMessageBox"><b>True</b> if the dialog is a message box.</param>
		///	<returns>A sentence that indicates the action.</returns>
		public string DialogStart(string name, bool isMessageBox)
		{
			// Index 0 has no name placeholder; index 1 is for a named dialog and index 2 for a
			// named message box, so all three must be present.
			if (name == null)
				return this.MakeSentence(this.DialogStartFormats[0]);
			else
				return this.MakeSentence
				(
					this.DialogStartFormats[isMessageBox ? 2 : 1],
					name
				);
		}

		/// <summary>
		///		Generates a sentence for the closing of a dialog.
		///	</summary>
		///	<returns>A sentence that indicates the action.</returns>
		public string DialogEnd()
		{
			return this.MakeSentence(this.DialogEndText);
		}

		/// <summary>
		///		Get the descriptive name of the target.
		///	</summary>
		///	<param name="name">The name of the item.</param>
		///	<param name="role">Target accessibility role.</param>
		///	<param name="roleName">The name of the item, or <c>null</c> for retrieve the name of the role.</param>
		///	<returns>A description of the target/item.</returns>
		///	<remarks>This method analyse the targets and creates a string.</remarks>
		public string GetTargetName(string name, AccessibleRole role, string roleName)
		{
			Target _target = this.FindTarget(role);

			return _target.FormatTargetName(this, name, role, roleName);
		}

		/// <summary>
		///		Get the descriptive name of the target.
		///	</summary>
		///	<param name="items">Collection of items (the hierarchy).</param>
		///	<param name="parentText">The target context (out).</param>
		///	<returns>A description of the target/item.</returns>
		///	<remarks>This method analyse the targets and creates a string.</remarks>
		public string GetTargetName(AccessibleItem[] items, out string parentText)
		{
			parentText = null;

			// An empty hierarchy yields the unknown name and no context rather than throwing.
			if (items == null || items.Length == 0)
				return this.UnknownName;

			AccessibleItem _item = items[0];

			Target _target = this.FindTarget(_item.Role);
			string _name = _target.FormatTargetName(this, _item);
			// Uses the target matched for the item itself, so its Parents list guides the
			// container walk.
			parentText = _target.FormatParentName(this, items);

			return _name;
		}

		/// <summary>
		///		Finds a target description for an accessibility role.
		/// </summary>
		/// <param name="role">The accessibility role.</param>
		/// <returns>A <see cref="Target"/> description.</returns>
		private Target FindTarget(AccessibleRole role)
		{
			// Unknown roles fall back to the default target; if the set lacks one this returns
			// null.
			Target _target = Target.Find(this.Targets, role);

			if (_target != null)
				return _target;
			else
				return this.DefaultTarget;
		}

		/// <summary>
		///		Produces a sentence of the specified format and args.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">Values for the format.</param>
		/// <returns>A formatted sentence.</returns>
		public string MakeSentence(string format, params object[] args)
		{
			// The capacity is only a size hint; AppendFormat grows the buffer as needed.
			StringBuilder _text = new StringBuilder(format.Length + args.Length * 8);
			_text.AppendFormat(format, args);

			return this.MakeSentence(_text);
		}

		/// <summary>
		///		Produces a sentence of the specified text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>A formatted sentence.</returns>
		public string MakeSentence(string text)
		{
			return this.MakeSentence(new StringBuilder(text, text.Length + 8));
		}

		/// <summary>
		///		Applies the correct value to the target string.
		///	</summary>
		///	<param name="text">String to be fixed.</param>
		///	<returns>Returns a sentence with the text.</returns>
		private string MakeSentence(StringBuilder text)
		{
			// Only the first character is capitalised, so formats may start in lower case; an
			// empty text throws here.
			if (Char.IsLower(text[0]))
				text[0] = Char.ToUpper(text[0]);

			// The ending is appended to every sentence, including fixed texts like MenuStart.
			if (this.EndOfSentence != null)
				text.Append(this.EndOfSentence);

			return text.ToString();
		}
		#endregion
	}

	/// <summary>
	///		Contains a collection of <see cref="TextGenerator"/>.
	///	</summary>
	[XmlRoot("sets")]
	public class TextGenerators
	{
		/// <summary>
		///		Available sets of words to build sentences.
		///	</summary>
		[XmlElement("set")]
		public TextGenerator[] Generators;

		/// <summary>
		///		Initializes a new instance of the <see cref="TextGenerators"/> class.
		/// </summary>
		public TextGenerators()
		{
		}

		/// <summary>
		///		Initializes the default culture.
		///	</summary>
		public static void Initialize()
		{
			TextGenerators _generators = Load();
			// Matches by exact culture name, so a regional culture such as "en-US" does not match
			// an "en" set; when nothing matches the first set is used.
			TextGenerator _defaultGenerator = _generators.Find(CultureInfo.CurrentUICulture);

			if (_defaultGenerator == null)
				TextGenerator.Current = _generators.Generators[0];
			else
				TextGenerator.Current = _defaultGenerator;
		}

		/// <summary>
		///		Load the settings from XML file.
		///	</summary>
		///	<returns>Generator settings.</returns>
		private static TextGenerators Load()
		{
			Assembly _assembly = typeof(TextGenerators).Assembly;
			// The resource name is resolved against this type's namespace; a missing resource
			// gives a null stream, reported as such.
			Stream _xmlDataSteam = _assembly.GetManifestResourceStream
			(
				typeof(TextGenerators),
				"TextSet.xml"
			);
			if (_xmlDataSteam == null)
				throw new System.Resources.MissingManifestResourceException("DocMaker.Base.TextSet.xml");

			try
			{
				XmlSerializer _serializer = new XmlSerializer(typeof(TextGenerators));
				TextGenerators _textGenerators = (TextGenerators)_serializer.Deserialize(_xmlDataSteam);

				// initialize each generator object in the list
				foreach (TextGenerator _generator in _textGenerators.Generators)
					_generator.OnLoad();

				return _textGenerators;
			}
			finally
			{
				// The stream is closed even when deserialization or OnLoad throws.
				_xmlDataSteam.Close();
			}

		}

		/// <summary>
		///		Find the specified text generator (culture data).
		///	</summary>
		///	<param name="culture">The culture to find.</param>
		///	<returns>A text generator, or <c>null</c> if this culture doesn't exists.</returns>
		public TextGenerator Find(CultureInfo culture)
		{
			foreach (TextGenerator _textGenerator in this.Generators)
				if (_textGenerator.CultureInfo.Name == culture.Name)
					return _textGenerator;

			return null;
		}
	}
}
