/*
 * Shows a modal Win32 property sheet built from the page handles in Pages. HPageArrayFromPages
 * turns the page objects into a handle array, and Show pins that array, fills a PROPSHEETHEADER
 * with caption, icon and parent, and calls PropertySheet. Show returns -1 when no usable page
 * remains or when any step throws.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions
{
	public class NSEPropertySheet
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NSEPropertySheet));

		internal string caption;
		internal Icon icon;
		internal object[] pages;
		internal IntPtr hWndParent;

		public string Caption { get => caption; set => caption = value;}
		public Icon Icon { get => icon; set => icon = value;}
		public object[] Pages { get => pages; set => pages = value;}
		public IntPtr HWndParent { get => hWndParent; set => hWndParent = value;}

		/// <summary>
		/// Entries that fail to convert to IntPtr are logged and dropped, and entries that convert
		/// to zero are dropped silently, so the result can be shorter than Pages or empty. A null
		/// Pages throws here, and Show turns that into -1.
		/// </summary>
		internal IntPtr[] HPageArrayFromPages()
		{
			ArrayList HPageArray = new ArrayList();
			foreach (object page in pages)
			{
				IntPtr ptrPage = IntPtr.Zero;
				try
				{
					ptrPage = (IntPtr)Convert.ChangeType(page, typeof(IntPtr));
				}
				catch (Exception e)
				{
					Log.Warn(e);
					ptrPage = IntPtr.Zero;
				}
				if (ptrPage != IntPtr.Zero)
				{
					HPageArray.Add(ptrPage);
				}
			}
			return (IntPtr[])HPageArray.ToArray(typeof(IntPtr));
		}
		public unsafe IntPtr Show()
		{
			try
			{
				IntPtr[] hPageArray = HPageArrayFromPages();
				// This check also guards the fixed statement below, which takes the address of
				// element 0 and could not do so on an empty array.
				if (hPageArray.Length == 0)
				{
					return (IntPtr)(-1);
				}
				// The array stays pinned until this block ends, so the pointer stored in
				// ppspOrphpage remains valid for the whole native call.
				fixed (IntPtr* pHPageArr = &hPageArray[0])
				{
					PROPSHEETHEADER psh = new PROPSHEETHEADER();
					psh.dwSize = (uint)Marshal.SizeOf(psh);
					psh.nPages = (uint)hPageArray.Length;
					psh.ppspOrphpage = (IntPtr)pHPageArr;

					if (!String.IsNullOrEmpty(caption))
					{
						psh.dwFlags |= (uint)PSH.PSH_PROPTITLE;
						psh.pszCaption = Marshal.StringToCoTaskMemAuto(caption);
					}
					if (icon != null)
					{
						psh.dwFlags |= (uint)PSH.PSH_USEHICON;
						psh.hIconOrpszIcon = icon.Handle;
					}
					psh.hwndParent = hWndParent;

					IntPtr ret = Win32.PropertySheet(ref psh);
					// The caption buffer is freed only after PropertySheet returns. The icon
					// handle is borrowed from Icon, so that object must stay alive until then.
					if (psh.pszCaption != IntPtr.Zero)
					{
						Marshal.FreeCoTaskMem(psh.pszCaption);
					}
					return ret;
				}
			}
			catch (Exception e)
			{
				Log.Warn(e);
			}
			return (IntPtr)(-1);
		}

	}
}
