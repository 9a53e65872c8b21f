/*
 * Wraps an MSAA IAccessible together with the child id that names the element. The object comes
 * through the oleacc calls on Module, from a window's client area, a screen point or a WinEvent,
 * and each factory turns a failing HRESULT into an exception. Capture then reads role and name
 * from that element up through its parents, and Dispose releases the wrapped COM object.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DocMaker.Base;

namespace DocMakerHook
{
	/// <summary>An MSAA object (IAccessible and child id) from a window, a point or a WinEvent.</summary>
	public unsafe class Accessible : IDisposable
	{
		/// <summary>
		/// OBJID_CLIENT, -4 as an unsigned value, asks for the window's client-area object.
		/// </summary>
		private const uint OBJID_CLIENT = 0xFFFFFFFC;

		Accessibility.IAccessible accessible;
		object childId;

		public Accessible(Accessibility.IAccessible accessible, object childId)
		{
			this.accessible = accessible;
			this.childId = childId;
		}

		public static Accessible FromWindow(HWND__* hWnd)
		{
			object o;
			Guid iid = typeof(Accessibility.IAccessible).GUID;
			Marshal.ThrowExceptionForHR(Module.AccessibleObjectFromWindow(hWnd, OBJID_CLIENT, ref iid, out o));
			// Child id 0 means the object itself rather than one of its simple children.
			return new Accessible((Accessibility.IAccessible)o, 0);
		}

		public static Accessible FromPoint(System.Drawing.Point pt)
		{
			Accessibility.IAccessible o;
			object child;
			tagPOINT p;
			p.x = pt.X;
			p.y = pt.Y;
			Marshal.ThrowExceptionForHR(Module.AccessibleObjectFromPoint(p, out o, out child));
			return new Accessible(o, child);
		}

		public static Accessible FromEvent(HWND__* hWnd, int idObject, int idChild)
		{
			Accessibility.IAccessible o;
			object child;
			Marshal.ThrowExceptionForHR(Module.AccessibleObjectFromEvent(hWnd, (uint)idObject, (uint)idChild, out o, out child));
			return new Accessible(o, child);
		}

		/// <summary>The target first, then its containers, outermost last.</summary>
		public AccessibleItem[] Capture()
		{
			ArrayList list = new ArrayList();
			Accessibility.IAccessible acc = accessible;
			object child = childId;
			while (acc != null)
			{
				list.Add(new AccessibleItem((AccessibleRole)Convert.ToInt32(acc.get_accRole(child)), acc.get_accName(child)));
				// A non-zero id is a simple child with no IAccessible of its own, so the next step
				// reads its containing object with id 0. After that the walk climbs accParent
				// until it gives no IAccessible. A list item with id 3 thus yields the item, then
				// the list, then each container above it.
				if (Convert.ToInt32(child) != 0)
				{
					child = 0;
				}
				else
				{
					acc = acc.accParent as Accessibility.IAccessible;
				}
			}
			return (AccessibleItem[])list.ToArray(typeof(AccessibleItem));
		}

		public void Dispose()
		{
			if (accessible != null && Marshal.IsComObject(accessible))
			{
				Marshal.ReleaseComObject(accessible);
			}
			accessible = null;
		}

		/// <summary>The version of the MSAA runtime (the file that provides oleacc).</summary>
		public static Version GetFileVersion()
		{
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(Module).Assembly.Location);
			return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
		}
	}
}
