using System;
using Solveto.Win32;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DocMaker.Base
{
	/// <summary>
	///		Represents a target (e.g. menu item).
	///	</summary>
	public class Target
	{
		/// <summary>
		///		Initializes a new instance of the <see cref="Target"/> class.
		///	</summary>
		public Target()
		{
		}

		/// <summary>
		///		Gets or sets the format to use to describe the target (item).
		///	</summary>
		/// <value>The format.</value>
		/// <remarks>
		///		This value contains a string like: "the {0} ({1})".
		/// </remarks>
		[XmlAttribute("format")]
		public string Format;

		/// <summary>
		///		Gets or sets role (control type) for which this target is valid.
		///	</summary>
		/// <value>The role.</value>
		[XmlIgnore]
		public AccessibleRole AccessibleRole = AccessibleItem.DefaultRole;

		/// <summary>
		///		Gets or sets role (control type) for which this target is valid as a string.
		///	</summary>
		/// <value>The role.</value>
		[XmlAttribute("role")]
		public string RoleName
		{
			get
			{
				// Returns the custom roles as their numeric text, since they are not named members
				// of AccessibleRole.
				return this.AccessibleRole.ToString();
			}
			set
			{
				try
				{
					// Parsing is case-sensitive; a name that is not an AccessibleRole member lands
					// in the catch, where only "MsgBox" is accepted and any other value rethrows
					// the parse error.
					this.AccessibleRole = (AccessibleRole)Enum.Parse(typeof(AccessibleRole), value, false);
				}
				catch
				{
					switch (value)
					{
						case "MsgBox":
							this.AccessibleRole = AccessibleItem.MsgBox;
							break;

						default:
							throw;
					}
				}
			}
		}

		/// <summary>
		///		Hierarchy of parents (containers) for this target/item.
		///	</summary>
		[XmlElement("parent")]
		public Target[] Parents;

		/// <summary>
		///		Formats the target component name.
		///	</summary>
		///	<param name="gen">The <see cref="TextGenerator"/> who makes the sentence.</param>
		///	<param name="name">The name of the item.</param>
		///	<param name="role">The role of the item.</param>
		///	<param name="roleName">The name of the item, or <c>null</c> for retrieve the name of the role.</param>
		///	<returns>A string (sentence) description of a target/item.</returns>
		public string FormatTargetName(TextGenerator gen, string name, AccessibleRole role, string roleName)
		{
			if (name == null)
				name = gen.UnknownName;

			if (roleName == null)
				roleName = GetAccessibleRoleText(role);

			// Format takes {0} as the item name and {1} as the role text, e.g. "the {0} ({1})"
			// with "OK" and "push button" gives "the OK (push button)".
			return string.Format
			(
				this.Format,
				name,
				roleName
			);
		}

		/// <summary>
		///		Formats the target component name.
		///	</summary>
		///	<param name="gen">The <see cref="TextGenerator"/> who makes the sentence.</param>
		///	<param name="item">The item.</param>
		///	<returns>A string (sentence) description of a target/item.</returns>
		public string FormatTargetName(TextGenerator gen, AccessibleItem item)
		{
			return this.FormatTargetName(gen, item.Name, item.Role, item.RoleText);
		}

		/// <summary>
		///		Formats names of controls/components in the parent container hierarchy.
		///	</summary>
		///	<param name="gen">The <see cref="TextGenerator"/> who makes the sentence.</param>
		///	<param name="items">Collection of parents (containers).</param>
		///	<returns>A string (sentence) description of a target's context (parents).</returns>
		public string FormatParentName(TextGenerator gen, AccessibleItem[] items)
		{
			// menu window = no names
			if (items.Length <= 1)
				return null;

			// this is an unknown target, find the defualt target
			if (this.Parents == null || this.Parents.Length == 0)
			{
				// don't recurse
				if (this != gen.DefaultTarget)
					return gen.DefaultTarget.FormatParentName(gen, items);
				else
					return null;
			}

			// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msaa/msaastart_7l6b.asp
			// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msaa/msaa_simple_ui_elements_b2a0.asp

			// some UI elements are not like others
			// http://msdn.microsoft.com/library/en-us/msaa/msaa_selection_model_7g4s.asp

			string _parent = null;
			Target _target = this;

			// Walks from the outermost container (last item) down to index 1; index 0 is the
			// target itself and is named by FormatTargetName. Each level wraps the text built so
			// far, so the innermost parent ends up outermost in the sentence.
			for (int i = items.Length - 1; i > 0; i--)
			{
				AccessibleItem _item = items[i];

				// try to find the specified parent target
				Target _newTarget = _target.FindParent(_item.Role);

				// A found parent becomes the current level, so the next lookup searches its own
				// Parents.
				if (_newTarget != null)
					_target = _newTarget;
				// go one level up if current and item have the same role
				else if (_target != this && _target.AccessibleRole == _item.Role)
					_newTarget = _target;
				else // try the default target
				{
					// Falls back to the default target's parents without moving the current level;
					// a role unknown there too is left out of the sentence.
					_newTarget = gen.DefaultTarget.FindParent(_item.Role);

					if (_newTarget == null)
						continue;
				}

				_parent = _newTarget.FormatParentName
				(
					gen,
					_item,
					_parent
				);
			}

			return _parent;
		}

		/// <summary>
		///		Find the item's parent by the accessibility role.
		/// </summary>
		/// <param name="role">The accessibility role.</param>
		/// <returns>The description of the item's parent.</returns>
		private Target FindParent(AccessibleRole role)
		{
			// Returns the first parent with a matching role; later duplicates are never reached.
			if (this.Parents == null)
				return null;

			for (int i = 0; i < this.Parents.Length; i++)
			{
				Target _target = this.Parents[i];

				if (_target.AccessibleRole == role)
					return _target;
			}

			return null;
		}

		/// <summary>
		///		Format the name of a container (parent).
		///	</summary>
		/// <param name="gen">The text generator.</param>
		/// <param name="item">The item (parent).</param>
		/// <param name="previous">The text of this parent.</param>
		private string FormatParentName(TextGenerator gen, AccessibleItem item, string previous)
		{
			return this.FormatParentName(gen, item.Name, previous);
		}

		public string FormatParentName(TextGenerator gen, string name, string previous)
		{
			if (name == null)
				name = gen.UnknownName;

			// Here {0} is the container name and {1} the text of the enclosing containers, which
			// is null for the outermost one.
			return string.Format(this.Format, name, previous);
		}

		/// <summary>
		///		Find the target description in the target hierarchy.
		///	</summary>
		///	<param name="targets">Targets description hierarchy.</param>
		///	<param name="role">RAccessibility role.</param>
		///	<returns>A target description.</returns>
		public static Target Find(Target[] targets, AccessibleRole role)
		{
			int _idx = Target.IndexOf(targets, role, 0);

			if (_idx < 0)
				return null;
			else
				return targets[_idx];
		}

		/// <summary>
		///		Searches the array <see cref="Parents"/> for the specified accessibility role and returns the index of the first occurrence.
		///	</summary>
		/// <param name="targets">Targets description hierarchy.</param>
		/// <param name="role">The accessibility role.</param>
		/// <param name="startIndex">The starting position of the search.</param>
		/// <returns>The index of the first occurrence of role in the entire <see cref="Parents"/>, if found; otherwise, -1.</returns>
		public static int IndexOf(Target[] targets, AccessibleRole role, int startIndex)
		{
			// Throws when targets is null; callers rely on the deserialized set holding at least
			// one target.
			for (int i = startIndex; i < targets.Length; i++)
				if (targets[i].AccessibleRole == role)
					return i;

			return -1;
		}

		/// <summary>
		///		Gets the accessibility role text.
		///	</summary>
		///	<param name="role">The accessibility role.</param>
		/// <returns>The name of the accessibility role.</returns>
		public static string GetAccessibleRoleText(AccessibleRole role)
		{
			string _name = Accessible.GetRoleText(role);

			// Empty role text is turned into null so callers treat it as absent.
			if (_name == null || _name.Length == 0)
				return null;
			else
				return _name;
		}
	}
}
