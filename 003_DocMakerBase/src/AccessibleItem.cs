using System.Windows.Forms;

namespace DocMaker.Base
{
	/// <summary>
	///		Contains all information about an UI item.
	///	</summary>
	public class AccessibleItem
	{
		/// <summary>
		/// Role ids above the standard AccessibleRole values, so a cast to AccessibleRole never
		/// collides with a real role; the default target and the message box are keyed on these.
		/// </summary>
		private const int DefaultRoleId = 0x40000000;

		private const int MsgBoxRoleId = 0x40000001;

		/// <summary>
		///		Empty role.
		///	</summary>
		public const AccessibleRole DefaultRole = (AccessibleRole)DefaultRoleId;

		/// <summary>
		///		Message box role.
		///	</summary>
		public const AccessibleRole MsgBox= (AccessibleRole)MsgBoxRoleId;

		/// <summary>
		///		The accessibility role.
		///	</summary>
		public AccessibleRole Role;

		/// <summary>
		///		The default role text, if the user don't provide any value.
		///	</summary>
		private string _roleText;

		/// <summary>
		///		The name of the item.
		/// </summary>
		public string Name;

		/// <summary>
		///		Initializes a new instance of the <see cref="AccessibleItem"/> class.
		///	</summary>
		///	<param name="role">The accessibility role.</param>
		///	<param name="roleText">The name of the role.</param>
		///	<param name="name">The name of the item.</param>
		public AccessibleItem(AccessibleRole role, string roleText, string name)
		{
			this.Role = role;
			this.RoleText = roleText;
			this.Name = name;
		}

		/// <summary>
		///		Initializes a new instance of the <see cref="AccessibleItem"/> class.
		///	</summary>
		///	<param name="role">The accessibility role.</param>
		///	<param name="name">The name of the item.</param>
		public AccessibleItem(AccessibleRole role, string name)
			: this(role, null, name)
		{
		}

		/// <summary>
		///		Gets or sets the role text.
		///	</summary>
		/// <value>The name of the accessibility role.</value>
		public string RoleText
		{
			// Falls back to the text of the role when no explicit text was set, so a null
			// constructor argument still yields a role name, or null when the role has no text.
			get
			{
				if (this._roleText != null)
					return this._roleText;
				else
					return Target.GetAccessibleRoleText(this.Role);
			}
			set
			{
				this._roleText = value;
			}
		}
	}
}
