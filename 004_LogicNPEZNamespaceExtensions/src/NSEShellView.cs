/*
 * Base control for a custom shell folder view that connects a WinForms control to the shell
 * browser through the ShellViewImpl held in shellView. Derived views override the virtual methods,
 * and the other members forward to the browser, acting as a common-dialog view when the browser
 * implements ICommDlgBrowser. WndProc passes menu commands, owner-draw menu messages and menu help
 * text from the host's menus to the folder, and TranslateAccelerator keeps Tab, F6, Enter and
 * Backspace inside the view. Apart from GetNSEFolder and GetIShellView, the members that use
 * shellView do not check it for null.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace LogicNP.EZNamespaceExtensions
{
	public class NSEShellView : System.Windows.Forms.UserControl
	{
		internal ShellViewImpl shellView;

		private System.ComponentModel.IContainer components;

		public NSEShellView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        public virtual void OnRefresh()
        {
        }

        public virtual bool OnCreateView()
        {
            return true;
        }

        public virtual void OnDestroyView()
        {
        }

        // Clean up any resources being used.

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// NSEShellView
			// 
			this.Name = "NSEShellView";
			this.ResumeLayout(false);
		}
		#endregion

        #region ICommonDialog impl

		/// <summary>
		/// The error flag on Obsolete makes any call to this method fail to compile.
		/// </summary>
		[Obsolete("Deprecated. Use NSEFolder.OnCommonDialogOKButtonClicked method instead", true)]
        public virtual void OnExecuteCommonDialogAction(CommonDialogType sat)
        {
        }

        /// <summary>
        /// Returns null while no ShellViewImpl is attached.
        /// </summary>
        public NSEFolder GetNSEFolder()
        {
            if (shellView == null)
            {
                return null;
            }
            else
			{
				return shellView.nseFolder;
			}
        }

		public virtual NSEItem[] GetItems(ShellViewItems itemType)
		{
			return null;
		}

		/// <summary>
		/// Does nothing when the browser is not a common dialog. Otherwise the state is passed
		/// through as its raw uint value.
		/// </summary>
		public void NotifyStateChanged(CommonDialogNotificationState state)
		{
			ICommDlgBrowser commDlgBrowser = shellView.shellBrowser as ICommDlgBrowser;
			if (commDlgBrowser != null)
			{
				commDlgBrowser.OnStateChange(shellView as IShellView, (uint) state);
			}
		}

		/// <summary>
		/// Outside a common dialog every item is included. Inside one, the item is serialized and
		/// kept only when IncludeObject returns 0.
		/// </summary>
		public bool ShouldIncludeItem(NSEItem item)
		{
			ICommDlgBrowser commDlgBrowser = shellView.shellBrowser as ICommDlgBrowser;
			if (commDlgBrowser != null)
			{
				IntPtr pItem = item.SerializeInt();

				return (commDlgBrowser.IncludeObject(shellView as IShellView, pItem) == 0);
			}
			return true;
		}

		/// <summary>
		/// Returns false for hosts that are not common dialogs; otherwise it returns true only when
		/// OnDefaultCommand returns 0.
		/// </summary>
		public bool NotifyExecuteDefaultCommand()
		{
			return shellView.shellBrowser is ICommDlgBrowser && (((ICommDlgBrowser) shellView.shellBrowser).OnDefaultCommand(shellView) == 0);
		}

        #endregion

		#region SFVM

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)Msg.WM_COMMAND)
            {
                int id = Win32.LOWORD(m.WParam);
                // Only IDs from FIRST_CMD_ID up to 0x7FFF belong to the extension, and they reach
                // the folder as zero-based offsets, so FIRST_CMD_ID + 3 arrives as 3. The message
                // still goes to base.WndProc at the end.
                if (id >= ShellViewImpl.FIRST_CMD_ID && id <= 0x7FFF)
                {
                    shellView.nseFolder.OnSFVMInvokeCommand(id - ShellViewImpl.FIRST_CMD_ID);
                }
            }
            else if (m.Msg == (int)Msg.WM_MEASUREITEM)
            {
                // A zero wParam marks the message as coming from a menu, so owner-draw messages
                // from controls are left to the base class.
                if (m.WParam == IntPtr.Zero)
                {
                    shellView.nseFolder.OnSFVMMeasureItem(m.LParam, m.WParam);
                }
            }
            else if (m.Msg == (int)Msg.WM_DRAWITEM)
            {
                if (m.WParam == IntPtr.Zero)
                {
                    shellView.nseFolder.OnSFVMDrawItem(m.LParam, m.WParam);
                }
            }
            else if (m.Msg == (int)Msg.WM_MENUSELECT)
            {
                int id = Win32.LOWORD(m.WParam);
                // For a popup item the low word is a position rather than an ID, so the real ID is
                // read by position from the menu whose handle is in LParam.
                if ((Win32.HIWORD(m.WParam) & (int)MenuFlag.MF_POPUP) != 0)
                {
                    // With a null menu handle the method returns without calling base.WndProc.
                    if (m.LParam == IntPtr.Zero)
                    {
                        return;
                    }
                    else
                    {
                        MENUITEMINFO mii = new MENUITEMINFO();
                        mii.cbSize = (uint)Marshal.SizeOf(mii);
                        mii.fMask = (uint)MIIM.MIIM_ID;
                        Win32.GetMenuItemInfo(m.LParam, (uint)id, 1, ref mii);
                        id = (int)mii.wID;
                    }
                }
                if (id >= ShellViewImpl.FIRST_CMD_ID && id <= 0x7FFF)
                {
					// 2000 bytes hold 1000 UTF-16 characters, which matches the size passed to the
					// folder. The text goes to the browser's status bar, and the buffer is freed
					// afterwards.
					IntPtr pwszText = Marshal.AllocCoTaskMem(1000 * 2);
					shellView.nseFolder.OnSFVMGetHelpText(id - ShellViewImpl.FIRST_CMD_ID, pwszText, 1000);
					string txt = Marshal.PtrToStringUni(pwszText);
					shellView.shellBrowser.SetStatusTextSB(txt);
					Marshal.FreeCoTaskMem(pwszText);
				}
            }
			base.WndProc(ref m);
        }

        /// <summary>
        /// Returns true when the key was handled here and the browser must not process it.
        /// </summary>
        public virtual bool TranslateAccelerator(IntPtr pmsg)
        {
            MSG msg = (MSG)Marshal.PtrToStructure(pmsg, typeof(MSG));

            // msg.message == 257: WM_KEYUP
            // msg.message == 256: WM_KEYDOWN
            if (msg.message == 256 || msg.message == 257)
            {
                // WParam == 9:  VK_TAB
                // WParam == 117:VK_F6
                if (((IntPtr)(msg.wParam)).ToInt32() == 9 || ((IntPtr)(msg.wParam)).ToInt32() == 117)
                {
                    // WM_KEYDOWN only
                    if (msg.message == 256)
					{
						// Focus moves forward unless Shift alone is held. Wrapping is off, so at
						// the last tab stop this fails and the key falls through to the browser.
						// The matching key-up is always consumed.
						if (SelectNextControl(this.ActiveControl, ModifierKeys != Keys.Shift, true, true, false))
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
                // WParam == 13: VK_RETURN
                // WParam == 8 : VK_BACK
                else if (((IntPtr)(msg.wParam)).ToInt32() == 13 || ((IntPtr)(msg.wParam)).ToInt32() == 8)
                {
                    IntPtr wnd = Win32.GetFocus();
                    // Enter and Backspace are sent straight to the focused child of this control,
                    // with a WM_CHAR added on key-down, so child controls receive them before the
                    // browser sees them.
                    if (wnd != IntPtr.Zero && Win32.IsChild(this.Handle, wnd) != 0)
                    {
                        Win32.SendMessage(wnd, msg.message, msg.wParam, msg.lParam);
                        if (msg.message == 256)
                        {
                            Win32.SendMessage(wnd, 258 /*WM_CHAR*/, msg.wParam, msg.lParam);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the COM convention: 0 when the key was handled, 1 when the browser should
        /// process the message.
        /// </summary>
        internal int TranslateAcceleratorAImpl(IntPtr pmsg)
        {
            return (!TranslateAccelerator(pmsg)) ? 1 : 0;
        }

        public IntPtr GetShellBrowser()
		{
			return shellView.shellBrowserCOM;
		}

		/// <summary>
		/// Returns null when there is no browser or the stream request fails. The browser wrapper
		/// is released before returning, and the stream pointer is handed to
		/// ManagedStreamForIStream.
		/// </summary>
		public System.IO.Stream GetViewStateStream(StreamAccessMode mode)
		{
			System.IO.Stream stream = null;
			if (shellView.shellBrowser != null)
			{
				IntPtr pStream = IntPtr.Zero;
				IShellBrowser shellBrowser = Marshal.GetObjectForIUnknown(shellView.shellBrowserCOM) as IShellBrowser;
				if (shellBrowser != null)
				{
					if (shellBrowser.GetViewStateStream((uint) mode, ref pStream) == (int)HRESULT.S_OK && pStream != IntPtr.Zero)
					{
						stream = new ManagedStreamForIStream(pStream);
					}
					Marshal.ReleaseComObject(shellBrowser);
				}
			}
			return stream;
		}

		public virtual void SaveViewState(System.IO.Stream stream)
		{
		}

		/// <summary>
		/// The reference added by GetComInterfaceForObject is released at once. The returned
		/// pointer therefore holds no reference of its own and is valid only while shellView lives,
		/// so callers must not release it.
		/// </summary>
		public IntPtr GetIShellView()
		{
			IntPtr ret = IntPtr.Zero;
			if (shellView != null)
			{
				ret = Marshal.GetComInterfaceForObject(shellView, typeof(IShellView));
				int refCount = Marshal.Release(ret);
			}
			return ret;
		}

		/// <summary>
		/// Skipped when there is no browser or no view pointer.
		/// </summary>
		public void NotifyFocused()
		{
			if (shellView.shellBrowser != null)
			{
				IntPtr pISV = GetIShellView();
				if (pISV != IntPtr.Zero)
				{
					shellView.shellBrowser.OnViewWindowActive(pISV);
				}
			}
		}

        #endregion
    }
}
