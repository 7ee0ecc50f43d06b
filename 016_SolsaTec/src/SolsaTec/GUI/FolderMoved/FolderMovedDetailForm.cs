/*
 * Shows a dialog for a sync folder whose local path no longer exists, letting the user choose
 * between rebinding it and deleting it through a follow-up dialog. With autoRetry, a one-second
 * timer drives a countdown toward _stopTime. When it expires, ResumeProcedure runs, resets the
 * countdown to five seconds, and rebinds the cached sandbox to its original path if the directory
 * has reappeared. Pressing setup stops the countdown, and closing the form stops and unhooks the
 * timer.
 */
using System;
using System.Windows.Forms;
using SolsaTec.Common;
using SyvoNor.Utils;
using log4net;
using App.Resources;
using Pri.LongPath;

namespace SolsaTec.GUI.FolderMoved {
  public partial class FolderMovedDetailForm : Form {

    private readonly String _syncFolderName;
    private readonly Timer _timer;
    /// <summary>
    /// Starts at default(DateTime), so the first tick is already past it and triggers an immediate
    /// retry.
    /// </summary>
    private DateTime _stopTime;
    private readonly NSSandbox _sandbox;

    private FolderMovedDetailForm() {
      InitializeComponent();
      this.Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
      // Both radios share one handler so that the first selection of either enables setup.
      radioRebindFolder.CheckedChanged += StateChanged;
      radioDeleteSyncFolder.CheckedChanged += StateChanged;
    }

    private static readonly ILog LOG = LogManager.GetLogger(typeof(FolderMovedDetailForm));
    public FolderMovedDetailForm(NSSandbox sandbox, Boolean autoRetry) : this() {
      _sandbox = sandbox;
      _syncFolderName = Path.GetFileName(sandbox.LocalAbsPath);
      labelMovedFolder.Text = String.Format(labelMovedFolder.Text, _syncFolderName);
      btnNow.Visible = autoRetry;
      labelAutoRetry.Visible = autoRetry;
      if (autoRetry) {
        _timer = new Timer{Interval = 1000};
        _timer.Tick += OnTimerRun;
        _timer.Start();
      }
    }

    private void OnTimerRun(Object sender, EventArgs e) {
      // E.g. 4.6 seconds remaining is shown as 5 after rounding; a zero or negative remainder
      // triggers a retry.
      var seconds = _stopTime - DateTime.Now;
      if (seconds.TotalSeconds <= 0) {
        ResumeProcedure();
      }
      else {
        labelAutoRetry.Text = String.Format(LocalizedResources.AUTO_RETRY_IN_SECONDS, Math.Round(seconds.TotalSeconds));
      }
    }

    private void FolderMovedDetailForm_Load(object sender, EventArgs e) {
    }

    private void btnSetup_Click(Object sender, EventArgs e) {
      var sandbox = Preconditions.CheckNotNull(_sandbox);
      if (_timer != null) {
        if (_timer.Enabled) {
          _timer.Stop();
        }
      }
      labelAutoRetry.Visible = false;
      Form form = null;
      if (radioRebindFolder.Checked) {
        form = new ReSyncWizardForm(_sandbox);
      }
      else if (radioDeleteSyncFolder.Checked) {
        form = new DeleteSyncFolderForm(_sandbox, _syncFolderName);
      }
      if (form != null) {
        // Any result other than Yes keeps this form open, with the countdown still stopped.
        if (form.ShowDialog() != DialogResult.Yes) {
          Show();
          return;
        }
      }
      // Also reached when neither radio is checked.
      Close();
    }

    private void btnCancel_Click(Object sender, EventArgs e) {
      Close();
    }

    private void StateChanged(Object sender, EventArgs e) {
      btnSetup.Enabled = true;
      // Unhooks both radios so this runs only once.
      radioRebindFolder.CheckedChanged -= StateChanged;
      radioDeleteSyncFolder.CheckedChanged -= StateChanged;
    }

    private void btnNow_Click(Object sender, EventArgs e) {
      ResumeProcedure();
    }

    private void ResumeProcedure() {
      // Set before the checks, so a failed attempt schedules the next one five seconds later.
      _stopTime = DateTime.Now.AddSeconds(5);
      var localAbsPath = _sandbox.LocalAbsPath;
      if (!Directory.Exists(localAbsPath)) {
        return;
      }
      var oldSandboxInfo = SandboxCache.Instance.FindSandboxById(_sandbox.ID);
      if (oldSandboxInfo == null) {
        return;
      }
      SandboxManager.BindSandboxLocation(oldSandboxInfo, localAbsPath);
      _timer.Stop();
      _timer.Tick -= OnTimerRun;
      Close();
    }
    private void FolderMovedDetailForm_FormClosing(object sender, FormClosingEventArgs e) {
      if (_timer != null) {
        _timer.Stop();
        _timer.Tick -= OnTimerRun;
      }
    }
  }
}
