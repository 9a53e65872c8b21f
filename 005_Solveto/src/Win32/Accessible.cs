using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

namespace Solveto.Win32
{
	/// <summary>
	/// Microsoft Active Accessibility 2.0 レベルの W32 API です。
	/// </summary>
	public class Accessible
	{
		#region W32 API

		[DllImport("oleacc.dll", SetLastError=true)]
		private static extern uint GetRoleText( uint dwRole, StringBuilder lpszRole, uint cchRoleText );

		#endregion

		/// <summary>
		/// AccessibleRole の文字列化名称を返します。
		/// </summary>
		public static string GetRoleText( AccessibleRole role )
		{
			// Capacity doubles as the buffer length passed as cchRoleText, so the two values stay
			// in step.
			StringBuilder sb = new StringBuilder( 256 );
			
			// A return of 0 means no text was produced, and null is returned.
			if ( GetRoleText( (uint)role, sb, (uint)sb.Capacity ) == 0 )
				return null;

			return sb.ToString();
		}
	}
}
