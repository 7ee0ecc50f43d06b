using System;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.GUI.MainFormControl;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The main window opened from the tray: header, account, search bar with its results, sync
    /// status and the recent updates, stacked top to bottom. Its context menu pauses or resumes
    /// sync.
    /// </summary>
    public class MainForm : Form
    {
        public static readonly Color COLOR_BG = Color.White;
        public static readonly Color COLOR_HOVER = Color.FromArgb(229, 243, 251);
        public static readonly Color COLOR_ACTIVE = Color.FromArgb(27, 161, 226);
        public static readonly Color COLOR_BORDER = Color.FromArgb(204, 204, 204);
        public static readonly Color COLOR_SEPARATOR_LINE = Color.FromArgb(230, 230, 230);

        public ToolStripMenuItem pauseToolStripMenuItem;

        private readonly RenleniaGUI owner;
        private readonly HeaderPanel headerPanel;
        private readonly UserAccountPanel userAccountPanel;
        private readonly SearchBar searchBar;
        private readonly SearchResultPanel searchResultPanel;
        private readonly SyncStatusPanel syncStatusPanel;
        private readonly RecentUpdatePanel recentUpdatePanel;
        private readonly AdPanel adPanel;

        public MainForm(RenleniaGUI owner)
        {
            this.owner = owner;
            Text = LocalizedResources.RENLENIA;
            BackColor = COLOR_BG;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 600);

            headerPanel = new HeaderPanel { Dock = DockStyle.Top };
            userAccountPanel = new UserAccountPanel { Dock = DockStyle.Top };
            searchBar = new SearchBar { Dock = DockStyle.Top };
            syncStatusPanel = new SyncStatusPanel { Dock = DockStyle.Bottom };
            adPanel = new AdPanel { Dock = DockStyle.Bottom };
            recentUpdatePanel = new RecentUpdatePanel { Dock = DockStyle.Fill };
            searchResultPanel = new SearchResultPanel { Dock = DockStyle.Fill, Visible = false };

            // Fill controls first, so the docked bars take their edges before them.
            Controls.Add(recentUpdatePanel);
            Controls.Add(searchResultPanel);
            Controls.Add(searchBar);
            Controls.Add(userAccountPanel);
            Controls.Add(headerPanel);
            Controls.Add(adPanel);
            Controls.Add(syncStatusPanel);

            headerPanel.SetMainForm(this);
            userAccountPanel.SetMainForm(this);
            adPanel.SetMainForm(this);
            searchBar.SetSearchResultPanel(searchResultPanel);
            searchBar.SearchBegin += ShowSearchResults;
            searchBar.SearchEnd += stillFocused =>
            {
                if (!stillFocused)
                {
                    ShowRecentUpdates();
                }
            };

            pauseToolStripMenuItem = new ToolStripMenuItem(LocalizedResources.PAUSE_SYNC);
            pauseToolStripMenuItem.Click += (s, e) =>
                owner.AsyncPauseSync(!SyncSession.GetInstance().TelemetryEnabled);
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add(pauseToolStripMenuItem);
        }

        private void ShowSearchResults()
        {
            recentUpdatePanel.Hide();
            searchResultPanel.Show();
        }

        private void ShowRecentUpdates()
        {
            searchResultPanel.Hide();
            recentUpdatePanel.Show();
        }

        public void AsyncUpdateSandbox()
        {
            BeginInvokeIfReady(recentUpdatePanel.UpdateSandboxesComboBox);
        }

        public void AsyncUpdateEventCount(long unreadCount)
        {
            BeginInvokeIfReady(() =>
            {
                Text = unreadCount > 0
                    ? string.Format("{0} ({1})", LocalizedResources.RENLENIA, unreadCount)
                    : LocalizedResources.RENLENIA;
            });
        }

        public void AsyncFocusSearchBar()
        {
            BeginInvokeIfReady(() => searchBar.Focus());
        }

        private void BeginInvokeIfReady(MethodInvoker action)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                BeginInvoke(action);
            }
        }
    }
}
