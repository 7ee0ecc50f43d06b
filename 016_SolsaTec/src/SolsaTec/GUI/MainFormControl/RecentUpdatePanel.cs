/*
 * Shows the most recent sync events as a scrolling list of clickable rows, and lets the user
 * filter that list by sync folder or by a dropped path. A timer ticks every few seconds while the
 * list panel is visible and starts a background worker. The worker first compares the newest event
 * id with the one last shown, and only when they differ does it query events and build row
 * controls. The completion handler then swaps the rows into the panel. The combo box, the
 * drag-drop handlers and the path constructor only change the shared filter fields (view mode,
 * sandbox, path) and reset the last id to force a reload.
 */
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Event;
using SolsaTec.GUI.UI;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SolsaTec.GUI.MainFormControl
{
	public partial class RecentUpdatePanel : UserControl
	{
		/// <summary>
		/// Upper bound passed to the collector on each query, so at most this many rows are built.
		/// </summary>
		private const int MaxEventCount = 100;
		/// <summary>
		/// Timer interval in milliseconds, so a new poll is attempted every 3 seconds.
		/// </summary>
		private const int RefreshInterval = 3000;
		/// <summary>
		/// Newest event id reflected in the list. Resetting it to 0 makes the next poll reload even
		/// if no new event arrived.
		/// </summary>
		private long m_lastEventId;
		private BackgroundWorker m_worker;
		/// <summary>
		/// Chooses which collector query the worker runs. m_sandbox is read only in SandboxRoot
		/// mode and m_path only in SubFolder mode.
		/// </summary>
		private ViewMode m_viewMode;
		private NSSandbox m_sandbox;
		private RenleniaPath m_path;
		/// <summary>
		/// Unfiltered variant with the sandbox picker and help icon visible.
		/// </summary>
		public RecentUpdatePanel()
		{
			InitializeComponent();
			pictureBox3.Image = LocalizedResources.help;
			m_viewMode = ViewMode.AllEvents;
			InitBackgroundWorker();
			InitTimer();
			// Must follow InitBackgroundWorker: filling the combo selects index 0, whose change
			// handler starts the worker.
			UpdateSandboxesComboBox();
		}
		/// <summary>
		/// Variant locked to one path. The picker and help icon are hidden and the list moves up
		/// into their place. If the path is outside every sandbox, the view mode stays AllEvents
		/// and the not-in-sandbox message is shown.
		/// </summary>
		public RecentUpdatePanel(string selectedAbsPath)
		{
			Preconditions.CheckArgument(!string.IsNullOrEmpty(selectedAbsPath));
			InitializeComponent();
			bool isInSandbox = SetFilterPath(selectedAbsPath);
			InitBackgroundWorker();
			InitTimer();
			comboBox1.Visible = false;
			pictureBox3.Visible = false;
			leftPanel.Location = new Point(8, 6);
			leftPanel.AllowDrop = false;
		}
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RecentUpdatePanel));
		/// <summary>
		/// Returns true only when the path belongs to a registered sandbox. A sandbox root switches
		/// to SandboxRoot mode and stores context.Name in m_sandbox. Any deeper path switches to
		/// SubFolder mode with the sandbox-relative path. On false, the filter fields are left
		/// unchanged.
		/// </summary>
		private bool SetFilterPath(string absPath)
		{
			if (string.IsNullOrEmpty(absPath))
			{
				return false;
			}
			NSSandboxContext context = SandboxRegistry.Instance.FindContextByPath(absPath);
			if (context == null)
			{
				label1.Text = LocalizedResources.FILTER_EVENTS_ITEM_NOT_IN_SANDBOX;
				dragDropPanel.Visible = true;
				return false;
			}
			RenleniaPath path = RenleniaPath.FromAbsolutePath(context.Name, absPath);
			if (path.IsRoot)
			{
				m_viewMode = ViewMode.SandboxRoot;
				m_sandbox = context.Name;
			}
			else
			{
				m_viewMode = ViewMode.SubFolder;
				m_path = path;
			}
			return true;
		}
		private void InitBackgroundWorker()
		{
			m_worker = new BackgroundWorker();
			m_worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
		}
		private void InitTimer()
		{
			m_timer.Interval = RefreshInterval;
			m_timer.Tick += new EventHandler(m_timer_Tick);
		}
		/// <summary>
		/// Rebuilds the picker with a first "all" entry whose Sandbox is null, followed by one
		/// entry per registered sandbox. Setting SelectedIndex to 0 raises SelectedIndexChanged,
		/// which starts a query.
		/// </summary>
		public void UpdateSandboxesComboBox()
		{
			comboBox1.Items.Clear();
			SandboxItem allItem = new SandboxItem(LocalizedResources.ALL_SYNC_FOLDERS_TEXT);
			int index = comboBox1.Items.Add(allItem);
			foreach (var sandbox in SandboxRegistry.Instance.Sandboxes)
			{
				SandboxItem item = new SandboxItem(sandbox);
				comboBox1.Items.Add(item);
			}
			comboBox1.SelectedIndex = 0;
		}
		/// <summary>
		/// Runs on the worker thread. A null Result tells the completion handler to keep the
		/// current rows; any exception other than ConcurrentDbUpdateException ends up in e.Error.
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			long lastId = EventDAO.GetLastId();
			// Cheap early exit: with no event newer than the one shown, nothing is queried.
			if (m_lastEventId == lastId)
			{
				e.Result = null;
				return;
			}
			List<NSSandbox> sandboxes = SandboxRegistry.Instance.Sandboxes;
			List<DownstreamEvent> events = null;
			// Retries until a query completes; each pass re-reads the last id, so the stored id
			// matches the snapshot the collector was built from.
			while (events == null)
			{
				lastId = EventDAO.GetLastId();
				SandboxEventCollector collector = new SandboxEventCollector(lastId, sandboxes);
				try
				{
					// SandboxRoot with a null m_sandbox (the "all" picker entry) falls through to
					// the unfiltered query.
					if (m_viewMode == ViewMode.SubFolder)
					{
						// Throws if SubFolder mode was set without a path; the exception surfaces
						// as e.Error.
						RenleniaPath path = Preconditions.CheckNotNull<RenleniaPath>(m_path, "DownloadEventsList.m_path is null");
						events = collector.GetPathEvents(MaxEventCount, m_path);
					}
					else if (m_viewMode == ViewMode.SandboxRoot && m_sandbox != null)
					{
						events = collector.GetSandboxEvents(MaxEventCount, m_sandbox);
					}
					else
					{
						events = collector.GetEvents(MaxEventCount);
					}
				}
				catch (ConcurrentDbUpdateException ex)
				{
					// A concurrent database update aborted the query; after logging, the loop
					// tries again with a fresh last id.
					if (Log.IsDebugEnabled)
					{
						Log.Debug(string.Format("新checkoutId: {0} 较上次查询{1} 有增加", lastId, m_lastEventId), ex);
					}
				}
			}
			e.Result = CreateFileItems(events);
			// Stored only after the rows were built, so a failure here leaves the old id and the
			// next tick retries.
			m_lastEventId = lastId;
		}
		/// <summary>
		/// Skips all work if the control was disposed while the worker ran. An error replaces the
		/// rows with a red message, a null result keeps the list, and any array replaces the rows
		/// and hides the drop hint.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (base.IsDisposed)
			{
				return;
			}
			if (e.Error != null)
			{
				Log.Error("Failed to get recent events", e.Error);
				ClearItems();
				Label errorLabel = new Label
				{
					Text = LocalizedResources.FAILED_TO_GET_RECENT_EVENTS + Environment.NewLine + e.Error.Message,
					TextAlign = ContentAlignment.MiddleCenter,
					Width = leftPanel.Width,
					Top = 30,
					AutoSize = false,
					Height = 40,
					ForeColor = Color.Red
				};
				leftPanel.Controls.Add(errorLabel);
				return;
			}
			var items = e.Result as Control[];
			if (items == null)
			{
				return;
			}
			dragDropPanel.Visible = false;
			ShowItems(items);
		}
		/// <summary>
		/// Stacks the rows by index: row i gets Top = i * 62, so the third row (i = 2) sits at 124.
		/// Each row takes the panel width and stretches with it.
		/// </summary>
		private Control[] CreateFileItems(List<DownstreamEvent> events)
		{
			int row = 0, width = leftPanel.Width;
			// Refreshes the shared midnight boundary that every row uses to format its time.
			FileItem.UpdateCurTime();
			Control[] items = new Control[events.Count];
			for (int count = events.Count, i = 0; i < count; ++i)
			{
				FileItem item = new FileItem(events[i])
				{
					Top = row++ * FileItem.ITEM_HEIGHT,
					Width = width,
				};
				item.Open += FileItem_Open;
				item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				items[i] = item;
			}
			return items;
		}
		/// <summary>
		/// Copies the children out first, so they are disposed after removal rather than while the
		/// live collection is iterated.
		/// </summary>
		private void ClearItems()
		{
			Control[] oldControls = new Control[leftPanel.Controls.Count];
			leftPanel.Controls.CopyTo(oldControls, 0);
			leftPanel.Controls.Clear();
			foreach (Control oldControl in oldControls)
			{
				oldControl.Dispose();
			}
		}
		/// <summary>
		/// An empty array shows a centred "no recent events" label instead of rows.
		/// </summary>
		private void ShowItems(Control[] items)
		{
			ClearItems();
			leftPanel.SuspendLayout();
			if (items.Length == 0)
			{
				Label emptyLabel = new Label
				{
					Text = LocalizedResources.NO_RECENT_EVENTS,
					TextAlign = ContentAlignment.MiddleCenter,
					Width = leftPanel.Width,
					Top = 30,
				};
				leftPanel.Controls.Add(emptyLabel);
			}
			else
			{
				leftPanel.Controls.AddRange(items);
			}
			leftPanel.ResumeLayout();
		}
		private void FileItem_Open(string absPath)
		{
			// Tells the shell helper whether the target is a plain file rather than a directory.
			bool isDirectory = Pri.LongPath.Directory.Exists(absPath);
			ShellHelper.OpenPathInExplorer(absPath, !isDirectory);
		}
		/// <summary>
		/// Showing the panel triggers an immediate poll (unless one is running) and starts the
		/// timer; hiding it stops polling.
		/// </summary>
		private void leftPanel_VisibleChanged(object sender, EventArgs e)
		{
			if (leftPanel.Visible)
			{
				if (!m_worker.IsBusy)
				{
					m_worker.RunWorkerAsync();
				}
				leftPanel.Select();
				m_timer.Start();
			}
			else
			{
				m_timer.Stop();
			}
		}
		/// <summary>
		/// Stores the chosen sandbox (null for "all"). Only when the worker is idle are the last id
		/// reset and a query started; otherwise only m_sandbox changes.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			SandboxItem item = comboBox1.SelectedItem as SandboxItem;
			if (item == null)
			{
				return;
			}
			m_sandbox = item.Sandbox;
			if (m_worker != null)
			{
				if (!m_worker.IsBusy)
				{
					m_lastEventId = 0;
					m_viewMode = ViewMode.SandboxRoot;
					m_worker.RunWorkerAsync();
				}
			}
			bool focused = leftPanel.Focus();
		}
		/// <summary>
		/// Marks wheel events as handled so scrolling over the picker does not change the
		/// selection.
		/// </summary>
		private void comboBox1_MouseWheel(object sender, MouseEventArgs e)
		{
			((HandledMouseEventArgs)e).Handled = true;
		}
		private void RecentUpdatePanel_SizeChanged(object sender, EventArgs e)
		{
			comboBox1.Width = leftPanel.Width - 30;
			dragDropPanel.Width = leftPanel.Width;
		}
		/// <summary>
		/// Accepts a file-drop list, or text given as a string or string array; only the first path
		/// is used. The list reloads only if that path lies in a sandbox and the worker is idle.
		/// </summary>
		private void leftPanel_DragDrop(object sender, DragEventArgs e)
		{
			bool hasFiles = e.Data.GetDataPresent(DataFormats.FileDrop);
			bool hasText = e.Data.GetDataPresent("Text");
			string[] paths = null;
			if (hasFiles)
			{
				paths = e.Data.GetData(DataFormats.FileDrop) as string[];
			}
			else if (hasText)
			{
				object text = e.Data.GetData("Text");
				paths = text as string[] ?? (text is string ? new[] { (string)text } : null);
			}
			if (paths == null || paths.Length == 0)
			{
				return;
			}
			string path = paths[0];
			if (SetFilterPath(path) && m_worker != null)
			{
				if (!m_worker.IsBusy)
				{
					m_lastEventId = 0;
					m_worker.RunWorkerAsync();
				}
			}
		}
		/// <summary>
		/// Accepts any drag as a copy and shows the release-to-filter hint.
		/// </summary>
		private void leftPanel_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
			label1.Text = LocalizedResources.FILTER_EVENTS_RELEASE_MOUSE_TO_START;
			dragDropPanel.Visible = true;
		}
		/// <summary>
		/// The help icon toggles the drag-drop hint panel.
		/// </summary>
		private void pictureBox3_Click(object sender, EventArgs e)
		{
			label1.Text = LocalizedResources.FILTER_EVENTS_BY_DRAG_DROP_HINT;
			dragDropPanel.Visible = !dragDropPanel.Visible;
		}
		#region __
		/// <summary>
		/// Skips the tick while the control is hidden or a poll is still running.
		/// </summary>
		private void m_timer_Tick(object sender, EventArgs e)
		{
			if (!Visible)
			{
				return;
			}
			if (m_worker.IsBusy)
			{
				return;
			}
			m_worker.RunWorkerAsync();
		}
		#endregion
		/// <summary>
		/// Picker entry; ToString supplies the displayed text, and Sandbox is null for the "all"
		/// entry.
		/// </summary>
		private class SandboxItem
		{
			private readonly NSSandbox m_sandbox;
			private readonly string m_name;
			public SandboxItem(NSSandbox sandbox)
			{
				m_sandbox = sandbox;
				m_name = sandbox.Name;
			}
			public SandboxItem(string name)
			{
				m_sandbox = null;
				m_name = name;
			}
			public NSSandbox Sandbox
			{
				get { return m_sandbox; }
			}
			public string SandboxName
			{
				get { return m_name; }
			}
			public override string ToString()
			{
				return SandboxName;
			}
		}
		/// <summary>
		/// Clickable row for one event. Delete events start disabled.
		/// </summary>
		public class FileItem : ExButton
		{
			#region __
			public const int ITEM_HEIGHT = 62;
			public FileItem(DownstreamEvent evt)
			{
				InitializeComponent();
				m_event = evt;
				if (evt.Type == OperationType.Delete)
				{
					Enabled = false;
				}
			}
			/// <summary>
			/// The CompareExchange loops retry until the combined delegate is stored without
			/// another thread having changed m_open in between.
			/// </summary>
			public event Action<string> Open
			{
				add
				{
					var current = m_open;
					Action<string> original;
					do
					{
						original = current;
						current = System.Threading.Interlocked.CompareExchange(ref m_open, original + value, original);
					}
					while (current != original);
				}
				remove
				{
					var current = m_open;
					Action<string> original;
					do
					{
						original = current;
						current = System.Threading.Interlocked.CompareExchange(ref m_open, original - value, original);
					}
					while (current != original);
				}
			}
			/// <summary>
			/// Prefers the destination path and falls back to the source path.
			/// </summary>
			public RenleniaPath GetPath()
			{
				return m_event.DestPath ?? m_event.SrcPath;
			}
			/// <summary>
			/// Static, so one call refreshes the day boundary for every row.
			/// </summary>
			public static void UpdateCurTime()
			{
				s_tomorrow = DateTime.Today.AddDays(1);
			}
			/// <summary>
			/// A path that no longer exists disables the row instead of opening it.
			/// </summary>
			private void FileItem_Click(object sender, EventArgs e)
			{
				if (!IOUtils.Exists(GetPath().ToAbsolutePath()))
				{
					Enabled = false;
					return;
				}
				if (m_open != null)
				{
					m_open(GetPath().ToAbsolutePath());
				}
			}
			private void InitializeComponent()
			{
				SuspendLayout();
				HasBorder = false;
				FlatAppearance.MouseOverBackColor = MainForm.COLOR_HOVER;
				DoubleBuffered = true;
				Height = ITEM_HEIGHT;
				Paint += new PaintEventHandler(FileItem_Paint);
				Click += new EventHandler(FileItem_Click);
				ResumeLayout(false);
			}
			private static readonly Color LineColor = Color.FromArgb(248, 248, 248);
			private static readonly Color SubTextColor = Color.FromArgb(196, 196, 196);
			private static readonly Point TitleLocation = new Point(5, 9);
			private static readonly int SubLineTop = 32;
			private static readonly int TagPadding = 2;
			/// <summary>
			/// The tag shares the title's left edge and sits on the second line at y = 32.
			/// </summary>
			private static readonly Point TagLocation = new Point(TitleLocation.X, SubLineTop);
			private static DateTime s_tomorrow;
			private DownstreamEvent m_event;
			private Action<string> m_open;
			private void FileItem_Paint(object sender, PaintEventArgs e)
			{
				System.Drawing.Graphics graphics = e.Graphics;
				string title = GetTitleText();
				// Disabled rows are gray; enabled rows use the active colour on hover and
				// ForeColor otherwise.
				Color titleColor = Enabled ? (State == HoverState.Hover) ? MainForm.COLOR_ACTIVE : ForeColor : SystemColors.GrayText;
				TextRenderer.DrawText(graphics, title, Font, TitleLocation, titleColor, TextFormatFlags.NoPrefix);
				string operation = GetOperationText();
				string editor = GetEditorText();
				string time = GetTimeText();
				Size operationSize = TextRenderer.MeasureText(operation, Font);
				Size timeSize = TextRenderer.MeasureText(time, Font);
				Rectangle tagRect = new Rectangle(TagLocation, operationSize);
				// The background grows by 2 px on every side: a 40x15 text at (5,32) gives a 44x19
				// box at (3,30).
				tagRect.Inflate(TagPadding, TagPadding);
				using (Brush brush = new SolidBrush(OperationBackColors.GetBackColor(m_event.Type)))
				{
					graphics.FillRectangle(brush, tagRect);
				}
				TextRenderer.DrawText(graphics, operation, Font, TagLocation, OperationTextColors.GetTextColor(m_event.Type), TextFormatFlags.NoPrefix);
				// The editor name starts 10 px after the tag. The time is right-aligned by
				// starting at Width minus its measured width.
				TextRenderer.DrawText(graphics, editor, Font, new Point(tagRect.Right + 10, SubLineTop), SubTextColor, TextFormatFlags.NoPrefix);
				TextRenderer.DrawText(graphics, time, Font, new Point(Width - timeSize.Width, SubLineTop), SubTextColor, TextFormatFlags.NoPrefix);
				using (var pen = new System.Drawing.Pen(LineColor))
				{
					// Separator drawn on the last pixel row of the 62 px item.
					graphics.DrawLine(pen, 0, 61, Width, 61);
				}
			}
			/// <summary>
			/// Builds the operation word, a space unless the UI is Chinese, and then "virus" for
			/// infected items or the folder/file noun.
			/// </summary>
			private string GetOperationText()
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				System.Text.StringBuilder opResult = builder.Append(FileVersionObjectInfo.GetOperationText(m_event.Type));
				if (!BasicUtils.IsChinese)
				{
					System.Text.StringBuilder spaceResult = builder.Append(" ");
				}
				if (m_event.ExAttr != null && m_event.ExAttr.InfectedByVirus)
				{
					System.Text.StringBuilder virusResult = builder.Append(LocalizedResources.VIRUS);
				}
				else
				{
					System.Text.StringBuilder kindResult = builder.Append(m_event.IsDir ? LocalizedResources.FOLDER : LocalizedResources.FILE);
				}
				return builder.ToString();
			}
			/// <summary>
			/// Builds the source name plus "-&gt; destination" for events other than Move that have
			/// a destination. Folder Add/Delete events also append the file count.
			/// </summary>
			private string GetTitleText()
			{
				System.Text.StringBuilder builder = new StringBuilder();
				System.Text.StringBuilder nameResult = builder.Append(m_event.SrcPath.GetName());
				if (m_event.DestPath != null)
				{
					if (m_event.Type != OperationType.Move)
					{
						builder.AppendFormat(" -> {0}", m_event.DestPath.GetName());
					}
				}
				if (m_event.IsDir)
				{
					if (m_event.Type == OperationType.Add ||
						m_event.Type == OperationType.Delete)
					{
						builder.Append(", ");
						System.Text.StringBuilder contentResult = builder.Append(LocalizedResources.HAS_CONTENT);
						System.Text.StringBuilder spaceResult = builder.Append(" ");
						System.Text.StringBuilder countResult = builder.AppendFormat(LocalizedResources.FILE_STATISTIC, m_event.FileCount);
					}
				}
				return builder.ToString();
			}
			private string GetEditorText()
			{
				return m_event.Editor;
			}
			/// <summary>
			/// days is the whole-day truncation of tomorrow's midnight minus the event time. For
			/// example, 10:00 today gives 14 h, so 0 and time only; 10:00 yesterday gives 38 h, so
			/// 1 and "yesterday"; anything 48 h or more gives a full date. A 0 timestamp shows
			/// "unknown".
			/// </summary>
			private string GetTimeText()
			{
				if (m_event.Timestamp == 0)
				{
					return LocalizedResources.UNKNOWN;
				}
				DateTime time = DateTimeUtils.UnixEpochSecondsToLocalTime(m_event.Timestamp);
				string dayText = null;
				string timeText = time.ToString("HH:mm:ss");
				int days = (int)(s_tomorrow - time).TotalDays;
				if (days != 0)
				{
					if (days == 1)
					{
						dayText = LocalizedResources.YESTERDAY;
					}
					else
					{
						dayText = time.ToString("yyyy-MM-dd");
					}
				}
				if (dayText != null)
				{
					return dayText + " " + timeText;
				}
				return timeText;
			}
			/// <summary>
			/// Tag text colours grouped as add-like, modify-like, delete-like and lock-like; Unknow
			/// or any unlisted type throws.
			/// </summary>
			private class OperationTextColors
			{
				private static readonly Color ModifyColor = System.Drawing.Color.FromArgb(22, 141, 201);
				private static readonly Color DeleteColor = System.Drawing.Color.FromArgb(206, 104, 21);
				private static readonly Color AddColor = System.Drawing.Color.FromArgb(75, 179, 12);
				private static readonly Color OtherColor = System.Drawing.Color.Gray;
				public static System.Drawing.Color GetTextColor(OperationType type)
				{
					switch (type)
					{
						case OperationType.Add:
						case OperationType.Copy:
						case OperationType.Restore:
							return AddColor;
						case OperationType.Edit:
						case OperationType.Rename:
						case OperationType.Move:
							return ModifyColor;
						case OperationType.Delete:
						case OperationType.Purge:
							return DeleteColor;
						case OperationType.Lock:
						case OperationType.Unlock:
							return OtherColor;
						case OperationType.Unknow:
						default:
							throw new ArgumentOutOfRangeException("Unknow operationType:" + type.ToString());
					}
				}
			}
			/// <summary>
			/// Tag background colours with the same grouping and the same throw for unlisted types.
			/// </summary>
			private class OperationBackColors
			{
				private static readonly System.Drawing.Color ModifyColor = System.Drawing.Color.FromArgb(225, 241, 249);
				private static readonly System.Drawing.Color DeleteColor = System.Drawing.Color.FromArgb(249, 234, 225);
				private static readonly System.Drawing.Color AddColor = System.Drawing.Color.FromArgb(234, 249, 225);
				private static readonly System.Drawing.Color OtherColor = System.Drawing.Color.LightGray;
				public static System.Drawing.Color GetBackColor(OperationType type)
				{
					switch (type)
					{
						case OperationType.Add:
						case OperationType.Copy:
						case OperationType.Restore:
							return AddColor;
						case OperationType.Edit:
						case OperationType.Rename:
						case OperationType.Move:
							return ModifyColor;
						case OperationType.Delete:
						case OperationType.Purge:
							return DeleteColor;
						case OperationType.Lock:
						case OperationType.Unlock:
							return OtherColor;
						case OperationType.Unknow:
						default:
							throw new ArgumentOutOfRangeException("Unknow operationType:" + type.ToString());
					}
				}
			}
			#endregion
		}
		private enum ViewMode
		{
			AllEvents = 0,
			SandboxRoot = 1,
			SubFolder = 2,
		}
	}
}
