/*
 * Holds per-view state, including the tracking of a common dialog that hosts the view.
 * InitHostType classifies the host from its browser and caption. Unless the host is known not to
 * be a common dialog, OnViewCreated then installs a call-window hook and a mouse hook on the
 * current thread. The hooks record the last selected dialog object and clicks in the bottom-right
 * button area. When the dialog's top-level window is destroyed without a cancel, they read the
 * entered file name, report it once through OnCommonDialogOKButtonClicked, and remove both hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions
{
	internal class NSEViewData
	{
		/// <summary>
		/// Keeps the hook delegates reachable while native hooks point at them, so they are not
		/// garbage-collected. RemoveHook takes them out again.
		/// </summary>
		internal static System.Collections.ArrayList hooksKeepAlive = new System.Collections.ArrayList();
		
		internal ShellViewImpl customShellViewImpl;
		internal IntPtr pISV;
		internal ShellMenu menu;
		internal int firstCmdID;
		internal ShellToolbarButton[] toolbarButtons;
		internal Timer t;


		internal IntPtr m_hhook;
		internal IntPtr m_hMouseHook;
		internal HookProc h;
		internal HookProc mh;

		// type of dialog, used with NSEFolder.CommonDialog == true
		internal CommonDialogType commonDialogType;

		private NSEFolder nseFolder;

		internal IntPtr hwndRichTextBox = IntPtr.Zero;

		/// <summary>
		/// Starts at 1. The view window's WM_DESTROY sets it to 0, and after that the next
		/// WM_CREATE seen on the thread removes the hooks.
		/// </summary>
		internal int WM_CREATE_Messages_Received = 1;
		internal uint WM_OBJECTSEL = Win32.RegisterWindowMessage("WM_OBJECTSEL");
		private bool m_fired;
		internal IntPtr topLevelHWnd = IntPtr.Zero;
		internal IntPtr hwndCabinet;
		internal bool cancelButton_WM_LBUTTONDOWN;
		internal bool cancelButton_WM_LBUTTONUP;
		internal const int MSOfficeCommonDialogObjectCancelButton = 2;

		private string fileNameEntered;
		internal IntPtr hwndView;

		/// <summary>
		/// Starts at the cancel value, so a destroy reports nothing unless OnViewCreated or a later
		/// selection message changes it.
		/// </summary>
		private int lastObjectSelected = MSOfficeCommonDialogObjectCancelButton;

		internal NSEViewData(NSEFolder nseFolder)
		{
			this.nseFolder = nseFolder;
			commonDialogType = CommonDialogType.Unknown;
		}

		/// <summary>
		/// Both hooks are removed together based on the call-window handle, so a second call does
		/// nothing.
		/// </summary>
		internal void RemoveHook()
		{
			if (m_hhook != IntPtr.Zero)
			{
				Win32.UnhookWindowsHookEx(m_hhook);
				m_hhook = IntPtr.Zero;
				Win32.UnhookWindowsHookEx(m_hMouseHook);
				m_hMouseHook = IntPtr.Zero;

				hooksKeepAlive.Remove(h);
				hooksKeepAlive.Remove(mh);
			}
		}

		/// <summary>
		/// Button-down records whether the click landed in a 75 by 23 rectangle set 8 pixels in
		/// from the client area's bottom-right corner; in a 400 by 300 client area that is x 317 to
		/// 392 and y 269 to 292. Button-up is tested only after a press inside that rectangle, so
		/// both press and release must fall inside it to set cancelButton_WM_LBUTTONUP.
		/// </summary>
		private unsafe IntPtr OnMouseDialogMsg(int nCode, IntPtr wParam, IntPtr lParam)
		{
			MOUSEHOOKSTRUCT* ms = (MOUSEHOOKSTRUCT*)lParam;
			if ((int)wParam == 0x201) // WM_LBUTTONDOWN
			{
				if (ms->hwnd == topLevelHWnd)
				{
					Win32.ScreenToClient(topLevelHWnd, ref ms->pt);

					int x = ms->pt.x;
					int y = ms->pt.y;

					RECT rcBtn = new RECT();
					Win32.GetClientRect(topLevelHWnd, ref rcBtn);
					rcBtn.right -= 8;
					rcBtn.left = rcBtn.right - 75;
					rcBtn.bottom -= 8;
					rcBtn.top = rcBtn.bottom - 23;

					if (x >= rcBtn.left && x <= rcBtn.right && y >= rcBtn.top && y <= rcBtn.bottom)
					{
						cancelButton_WM_LBUTTONDOWN = true;
					}
					else
					{
						cancelButton_WM_LBUTTONDOWN = false;
					}
				}
			}
			else if ((int)wParam == 0x202) // WM_LBUTTONUP
			{
				if (ms->hwnd == topLevelHWnd && cancelButton_WM_LBUTTONDOWN)
				{
					Win32.ScreenToClient(topLevelHWnd, ref ms->pt);

					int x = ms->pt.x;
					int y = ms->pt.y;

					RECT rcBtn = new RECT();
					Win32.GetClientRect(topLevelHWnd, ref rcBtn);
					rcBtn.right -= 8;
					rcBtn.left = rcBtn.right - 75;
					rcBtn.bottom -= 8;
					rcBtn.top = rcBtn.bottom - 23;

					if (x >= rcBtn.left && x <= rcBtn.right && y >= rcBtn.top && y <= rcBtn.bottom)
					{
						cancelButton_WM_LBUTTONUP = true;
					}
					else
					{
						cancelButton_WM_LBUTTONUP = false;
					}
				}
			}
			return Win32.CallNextHookEx(m_hMouseHook, nCode, wParam, lParam);
		}

		/// <summary>
		/// Every branch falls through to CallNextHookEx, so other hooks on the thread still see
		/// each message.
		/// </summary>
		private IntPtr OnDialogMsg(int nCode, IntPtr wParam, IntPtr lParam)
		{
			CWPSTRUCT cs = (CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPSTRUCT));

			if (cs.message == 0x0002) // WM_DESTROY
			{
				if (cs.hwnd == topLevelHWnd)
				{
					// A release over the button area counts as cancel, even when the last
					// selection said otherwise.
					if (lastObjectSelected != MSOfficeCommonDialogObjectCancelButton && cancelButton_WM_LBUTTONUP)
					{
						lastObjectSelected = MSOfficeCommonDialogObjectCancelButton;
					}

					if (lastObjectSelected != MSOfficeCommonDialogObjectCancelButton)
					{
						// m_fired limits the report to once per instance. The text comes from the
						// rich edit control when one was seen, and otherwise from the dialog's
						// standard controls.
						if (!m_fired)
						{
							if (hwndRichTextBox != IntPtr.Zero)
							{
								fileNameEntered = Win32.GetWindowTextRichEdit(hwndRichTextBox);
							}
							else
							{
								fileNameEntered = GetFileNameFileOpenDialogNormal(topLevelHWnd);
							}

							nseFolder.OnCommonDialogOKButtonClicked(new CommonDialogOKButtonClickedEventArgs(fileNameEntered));
							m_fired = true;
						}
					}

					RemoveHook();
				}
				else if (cs.hwnd == hwndView)
				{
					hwndView = IntPtr.Zero;
					WM_CREATE_Messages_Received = 0;
				}
			}
			else if (cs.message == 0x0010) // WM_CLOSE
			{
				if (cs.hwnd == topLevelHWnd)
				{
					lastObjectSelected = MSOfficeCommonDialogObjectCancelButton;
				}
			}
			else if (cs.message == 0x45E) // rich edit control message
			{
				// Only the first visible window that receives this message is kept.
				if (hwndRichTextBox == IntPtr.Zero && Win32.IsWindowVisible(cs.hwnd) == 1)
				{
					hwndRichTextBox = cs.hwnd;
				}
			}
			else if (cs.message == 0x0001) // WM_CREATE
			{
				if (WM_CREATE_Messages_Received == 0)
				{
					RemoveHook();
				}
			}
			else if (cs.message == (uint)WM_OBJECTSEL) // custom user message registered by MS common dialog
			{
				lastObjectSelected = (int)cs.lParam;
			}
			else if (cs.message == (uint)Msg.WM_COMMAND) // WM_COMMAND
			{
				if (cs.hwnd == topLevelHWnd)
				{
					int hi = Win32.HIWORD(cs.wParam);
					uint lo = (uint)Win32.LOWORD(cs.wParam);

					// A command with notification code 0 and ID 2 also marks cancel, in the same
					// way as WM_CLOSE above.
					if (hi == 0 && lo == 2)
					{
						lastObjectSelected = MSOfficeCommonDialogObjectCancelButton;
					}
				}
			}
			return Win32.CallNextHookEx(m_hhook, nCode, wParam, lParam);
		}

		/// <summary>
		/// Tries two dialog item IDs, each accepted only with the expected class name, and then
		/// searches all child windows. Returns an empty string when nothing matches.
		/// </summary>
		private unsafe string GetFileNameFileOpenDialogNormal(IntPtr hDlg)
		{
			IntPtr hFilenameEditControl = Win32.GetDlgItem(hDlg, 1152);
			if (hFilenameEditControl != IntPtr.Zero && Win32.GetWindowClassName(hFilenameEditControl).ToLower() == "edit")
			{
				return Win32.GetWindowText(hFilenameEditControl);
			}
			hFilenameEditControl = Win32.GetDlgItem(hDlg, 1148);
			if (hFilenameEditControl != IntPtr.Zero && Win32.GetWindowClassName(hFilenameEditControl).ToLower() == "comboboxex32")
			{
				return Win32.GetWindowText(hFilenameEditControl);
			}

			IntPtr hEditChildId = IntPtr.Zero;
			// hEditChildId is a stack local, so its address can be passed without pinning.
			// EnumProc writes the match there.
			Win32.EnumChildWindows(hDlg,
				new EnumChildWindowProc(EnumProc), (IntPtr)(&hEditChildId));
			return hEditChildId != IntPtr.Zero ? Win32.GetWindowText(hEditChildId) : String.Empty;
		}

		private int EnumProc(IntPtr hWnd, IntPtr data)
		{
			// Returning 0 stops the enumeration at the first combobox that passes all three tests.
			if (Win32.GetWindowClassName(hWnd).ToLower() == "combobox"
			    && Win32.GetWindowClassName(Win32.GetParent(hWnd)).ToLower() == "floatnotifysink"
			    && (((int)Win32.GetWindowLongInt(hWnd, -16)) & 0x0003) == 2) 
			{
				Marshal.WriteIntPtr(data, hWnd);
				return 0;
			}
			return 1;
		}

		internal static IntPtr GetTopLevelWindow(IntPtr wnd)
		{
			// Climbs through parents while the tested style bit is set and returns the first
			// window without it, or zero if the chain ends.
			while (wnd != IntPtr.Zero)
			{
				if (((uint)Win32.GetWindowLongInt(wnd, -16) & 0X40000000) == 0)
				{
					return wnd;
				}

				wnd = Win32.GetParent(wnd);
			}
			return IntPtr.Zero;
		}

		internal static CommonDialogType GetActionType(string text)
		{
			// Matching is ordinal on the lowercased caption, and the open words are checked first,
			// so a caption that contains words from both lists counts as an open dialog.
			text = text.ToLower();
			foreach (string s in Utils.OpenDialogWordList)
			{
				if (text.IndexOf(s, StringComparison.Ordinal) != -1)
				{
					return CommonDialogType.OpenDialog;
				}
			}

			foreach (string s in Utils.SaveDialogWordList)
			{
				if (text.IndexOf(s, StringComparison.Ordinal) != -1)
				{
					return CommonDialogType.SaveDialog;
				}
			}

			return CommonDialogType.UnknownCommonDialog;
		}

		internal void InitHostType(IntPtr hwndOwner)
		{
			// When no browser is found, commonDialogType keeps its default Unknown, which still
			// lets OnViewCreated install the hooks.
			IShellBrowser shellBrowser = nseFolder.GetShellBrowser(hwndOwner);
			if (shellBrowser != null)
			{
				ICommDlgBrowser commDlgBrowser = shellBrowser as ICommDlgBrowser;
				if (commDlgBrowser != null)
				{
					string commDlgCaption = Win32.GetWindowText(hwndOwner);
					commonDialogType = GetActionType(commDlgCaption);

					Marshal.ReleaseComObject(commDlgBrowser);
					commDlgBrowser = null;
				}
				else
				{
					commonDialogType = CommonDialogType.NotACommonDialog;
				}

				Marshal.ReleaseComObject(shellBrowser);
				shellBrowser = null;
			}
		}

		internal void OnViewCreated(IntPtr hwndView)
		{
			this.hwndView = hwndView;

			IntPtr hwndParent = Win32.GetParent(hwndView);

			topLevelHWnd = GetTopLevelWindow(hwndParent);

			if (commonDialogType != CommonDialogType.NotACommonDialog)
			{
				h = new HookProc(OnDialogMsg);
				mh = new HookProc(OnMouseDialogMsg);
				m_hhook = Win32.SetWindowsHookEx((int)HookType.WH_CALLWNDPROC, h, IntPtr.Zero, Win32.GetCurrentThreadId());
				m_hMouseHook = Win32.SetWindowsHookEx((int)HookType.WH_MOUSE, mh, IntPtr.Zero, Win32.GetCurrentThreadId());

				hooksKeepAlive.Add(h);
				hooksKeepAlive.Add(mh);

				// Any value other than the cancel constant means a later destroy without a cancel
				// will report a file name.
				lastObjectSelected = 5;
			}
		}

		internal void OnViewDestroyed()
		{
			if (t != null)
			{
				t.Stop();
				t.Dispose();
				t = null;
			}
			pISV = IntPtr.Zero;
			customShellViewImpl = null;
		}
	}
}
