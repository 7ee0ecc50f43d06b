/*
 * A search box that turns typing into background searches over sandboxes and passes the results to
 * a SearchResultPanel. Typing sets query and isGetAll=false and arms taskTimer, which starts a
 * limited search. Enter or SetQueryText starts a full search at once. Only one BackgroundWorker
 * runs at a time, so changes made while it is busy are only recorded in the fields. The completion
 * handler compares them with the finished task and reruns with the current values when they
 * differ. SetSearchResultPanel must be called before the first search completes, because the
 * worker and completion handler both use that panel.
 */
using App.Resources;
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SolsaTec.GUI.MainFormControl
{
  public class SearchBar : UserControl
  {
    /// <summary>
    /// Nested parameterless delegate; SearchEnd's Action&lt;bool&gt; still resolves to the generic
    /// System.Action&lt;T&gt;.
    /// </summary>
    public delegate void Action();
    public event Action SearchBegin;
    public event Action<bool> SearchEnd;
    public event Action ShowHistory;

    /// <summary>
    /// Value type passed to the worker as its argument and returned as e.Result, so the Result set
    /// in Task_DoWork travels back inside the copy.
    /// </summary>
    public struct SearchTaskInfo
    {
      public string Query;
      public bool IsGetAll;
      public List<RenleniaObjectDAO.SearchResult> Result;
    }

    /// <summary>
    /// Result limit for searches started by typing; full searches use MAX_QUERY_ITEM_COUNT.
    /// </summary>
    public const int MAX_AUTO_QUERY_ITEM_COUNT = 15;
    public const int MAX_QUERY_ITEM_COUNT = 100;
    /// <summary>
    /// Makes TaskTimer_Tick skip one tick, so the search fires on the second tick, about 600 ms
    /// after the last change.
    /// </summary>
    private bool restoreTriggered;
    private string lastQuery;
    private string query;
    private bool isGetAll;
    /// <summary>
    /// Sandboxes that had matches in the previous search, reused when the new query extends the
    /// last one.
    /// </summary>
    private List<NSSandbox> lastFilteredSandboxList;
    private BackgroundWorker task;
    private SearchResultPanel searchResultPanel;
    private static readonly ILog LOG = LogManager.GetLogger(typeof(SearchBar));
    private const int TASK_DELAY = 300;
    private bool tipsMode;

    private IContainer components;
    private TextBox queryText;
    private Timer taskTimer;
    private PicButton btnClear;
    private PicButton btnHistory;

    public SearchBar()
    {
      InitializeComponent();
      // In the designer no worker or handlers are wired, and the other fields stay null.
      if (BasicUtils.IsDesignMode())
      {
        return;
      }

      lastFilteredSandboxList = new List<NSSandbox>();
      taskTimer.Interval = TASK_DELAY;
      task = new BackgroundWorker();
      task.DoWork += new DoWorkEventHandler(Task_DoWork);
      task.RunWorkerCompleted += new RunWorkerCompletedEventHandler(task_RunWorkerCompleted);
      Load += new EventHandler(MainForm_Load);
    }

    public void SetSearchResultPanel(SearchResultPanel searchResultPanel)
    {
      // Throws if a panel was already set, so the panel can be assigned only once.
      Preconditions.CheckState(this.searchResultPanel == null);
      this.searchResultPanel = searchResultPanel;
    }

    private void task_RunWorkerCompleted(object sender,
        RunWorkerCompletedEventArgs e)
    {
      // Cancelled means the query was empty or whitespace, so there is nothing to show.
      if (this.IsDisposed || e.Cancelled)
      {
        return;
      }

      if (e.Error != null)
      {
        throw e.Error;
      }

      SearchTaskInfo taskInfo = (SearchTaskInfo)e.Result;
      // Recorded before the staleness check so IsExtensionQuery compares against what was actually
      // searched.
      lastQuery = taskInfo.Query;

      // New data has arrived
      if (!taskInfo.Query.Equals(this.query) || (this.isGetAll && !taskInfo.IsGetAll))
      {
        taskInfo = new SearchTaskInfo();
        taskInfo.Query = this.query;
        taskInfo.IsGetAll = this.isGetAll;
        task.RunWorkerAsync(taskInfo);
        return;
      }

      // No outside update, we are free to update the view
      searchResultPanel.UpdateResult(taskInfo);
      // A full search that found something moves focus to the results.
      if (taskInfo.Result.Count > 0 && taskInfo.IsGetAll)
      {
        searchResultPanel.Select();
        var success = searchResultPanel.Focus();
      }
    }

    protected virtual void OnSearchBegin()
    {
      var handler = SearchBegin;
      if (handler != null)
      {
        handler();
      }
    }

    protected virtual void OnSearchEnd(bool stillFocused)
    {
      var handler = SearchEnd;
      if (handler != null)
      {
        handler(stillFocused);
      }
    }

    protected virtual void OnShowHistory()
    {
      var handler = ShowHistory;
      if (handler != null)
      {
        handler();
      }
    }

    private void Task_DoWork(object sender, DoWorkEventArgs e)
    {
      SearchTaskInfo taskInfo = (SearchTaskInfo)e.Argument;
      string query = taskInfo.Query;

      if (string.IsNullOrEmpty(query))
      {
        e.Cancel = true;
        return;
      }

      query = query.Trim();
      if (query.Length == 0)
      {
        e.Cancel = true;
        return;
      }

      // The panel is a UI control, so the notification is marshalled to the UI thread and waits
      // there.
      Invoke((MethodInvoker)delegate ()
      {
        searchResultPanel.NotifyBeginSearch();
      });

      // Gets the untrimmed query; the keyword split in SearchLocal drops the surrounding spaces
      // anyway.
      taskInfo.Result = SearchLocal(taskInfo.Query, taskInfo.IsGetAll);
      e.Result = taskInfo;
    }

    public bool IsSearchFocused
    {
      get
      {
        return queryText.Focused;
      }
    }

    public void FocusTextQuery()
    {
      var success = queryText.Focus();
    }

    /// <summary>
    /// Escape with no query closes the search; otherwise it clears the box, and the clear fires
    /// TextChanged, which ends the search while keeping focus.
    /// </summary>
    private void queryText_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        e.Handled = true;
        if (string.IsNullOrEmpty(query))
        {
          OnSearchEnd(false);
        }
        else
        {
          queryText.Clear();
          queryText.Select();
        }
      }
      else if (e.KeyCode == Keys.Enter)
      {
        e.Handled = true;
        StartSearchNow();
      }
    }

    private void StartSearchNow()
    {
      if (taskTimer.Enabled)
      {
        taskTimer.Stop();
      }

      // The running task's completion handler will see isGetAll and rerun as a full search.
      if (task.IsBusy)
      {
        isGetAll = true;
        return;
      }

      SearchTaskInfo taskInfo;
      taskInfo = new SearchTaskInfo();
      taskInfo.Query = queryText.Text;
      taskInfo.IsGetAll = true;
      task.RunWorkerAsync(taskInfo);
    }

    /// <summary>
    /// Called when text changed in the SearchBar.
    /// This methods refreshs the search result after
    /// TASK_DELAY miliseconds since last call of this method.
    /// </summary>
    private void StartSearchLater()
    {
      if (taskTimer.Enabled)
      {
        taskTimer.Stop();
      }

      restoreTriggered = true;
      taskTimer.Start();
    }

    /// <summary>
    /// Runs on the worker thread. It first adds every sandbox whose folder name contains all
    /// keywords, ignoring case. Then it asks FindObject for objects in the filtered sandboxes until
    /// the limit is used up. Example: a full search with 3 name matches leaves 97 slots for
    /// objects.
    /// </summary>
    private List<RenleniaObjectDAO.SearchResult> SearchLocal(string query, bool isGetAll)
    {
      var all = SandboxRegistry.Instance.Sandboxes;
      // When the new query extends the last one, only sandboxes that had matches last time can
      // match now; full searches always scan all sandboxes.
      var filteredList = (!isGetAll && IsExtensionQuery(query)) ? lastFilteredSandboxList : all;
      lastFilteredSandboxList = new List<NSSandbox>(filteredList);

      int restNumOfItems = (isGetAll ? MAX_QUERY_ITEM_COUNT : MAX_AUTO_QUERY_ITEM_COUNT);

      string[] keywords = query.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      List<RenleniaObjectDAO.SearchResult> result = new List<RenleniaObjectDAO.SearchResult>();
      foreach (var ns in all)
      {
        bool containAll = true;
        foreach (string keyword in keywords)
        {
          if (!Path.GetFileName(ns.LocalAbsPath).ToLowerInvariant().Contains(keyword.ToLowerInvariant()))
          {
            containAll = false;
            break;
          }
        }

        if (containAll)
        {
          var resultItem = new RenleniaObjectDAO.SearchResult();
          resultItem.NsPath = RenleniaPath.GetRoot(ns);
          resultItem.IsDir = true;
          resultItem.Time = 0;
          result.Add(resultItem);
        }
      }
      restNumOfItems -= result.Count;

      var tmpResult = new List<RenleniaObjectDAO.SearchResult>();
      foreach (var ns in filteredList)
      {
        // Sandboxes skipped once the limit is reached stay in lastFilteredSandboxList.
        if (restNumOfItems <= 0) break;

        var resultList = RenleniaObjectDAO.FindObject(ns, keywords, restNumOfItems);

        // Eliminate sandboxes without matches
        if (resultList.Count == 0)
        {
          lastFilteredSandboxList.Remove(ns);
          continue;
        }

        tmpResult.AddRange(resultList);
        restNumOfItems -= resultList.Count;
      }

      // Only object results are sorted; sandbox-name matches stay in front. Ties on Time are
      // ordered by NsPath in descending order.
      tmpResult.Sort((RenleniaObjectDAO.SearchResult x, RenleniaObjectDAO.SearchResult y) =>
      {
        // Newest first by Time. Only the sign of the difference is used.
        long diff = y.Time - x.Time;
        if (diff != 0) return diff > 0 ? 1 : -1;
        else return y.NsPath.CompareTo(x.NsPath);
      });

      result.AddRange(tmpResult);

      return result;
    }

    /// <summary>
    /// Uses Contains, not StartsWith: after "b", both "ab" and "bc" count as extensions. Without a
    /// previous query the result is false.
    /// </summary>
    private bool IsExtensionQuery(string newQuery)
    {
      if (!string.IsNullOrEmpty(lastQuery))
      {
        return newQuery.Contains(lastQuery);
      }
      return false;
    }

    private void TaskTimer_Tick(object sender, EventArgs e)
    {
      // The first tick after StartSearchLater only clears the flag and the timer keeps running.
      if (restoreTriggered)
      {
        restoreTriggered = false;
        return;
      }
      taskTimer.Stop();
      // The busy task's completion handler notices the changed query and reruns.
      if (task.IsBusy)
      {
        return;
      }

      SearchTaskInfo taskInfo = new SearchTaskInfo()
      {
        Query = this.query,
        IsGetAll = this.isGetAll
      };
      task.RunWorkerAsync(taskInfo);
    }

    private void queryText_TextChanged(object sender, EventArgs e)
    {
      // The placeholder check also catches the TextChanged raised when queryText_Leave writes the
      // tips text, before tipsMode is set.
      if (tipsMode || queryText.Text.Equals(LocalizedResources.SEARCH_BAR_TIPS))
      {
        return;
      }
      query = queryText.Text;

      isGetAll = false;
      if (string.IsNullOrEmpty(query))
      {
        btnHistory.Show();
        OnSearchEnd(true);
        return;
      }
      else
      {
        btnHistory.Hide();
      }
      OnSearchBegin();

      // Whitespace-only input raises SearchBegin but starts no search.
      if (string.IsNullOrEmpty(query.Trim())) return;

      // We can not directly issue search operation because
      // it is very common that the string changes overtime.
      // The text box update event is too eager as well when using ctrl+a-back
      // sequence, which will accidentally generates a weird empty request.
      StartSearchLater();
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
      BackColor = MainForm.COLOR_BG;
      queryText.BackColor = MainForm.COLOR_BG;
      queryText.ForeColor = Color.DarkGray;
      queryText.Text = LocalizedResources.SEARCH_BAR_TIPS;
      tipsMode = true;
    }

    /// <summary>
    /// Select runs first so queryText_Enter leaves tips mode; otherwise TextChanged would ignore
    /// the new text. The caret is then placed at the end of the text.
    /// </summary>
    public void SetQueryText(string text)
    {
      queryText.Select();
      queryText.Text = text;
      queryText.SelectionStart = text.Length;
      StartSearchNow();
    }

    private void queryText_Leave(object sender, EventArgs e)
    {
      // Restores the placeholder only when the box was left empty; focus moves to btnClear.
      if (string.IsNullOrEmpty(queryText.Text))
      {
        BackColor = MainForm.COLOR_BG;
        queryText.Text = LocalizedResources.SEARCH_BAR_TIPS;
        queryText.BackColor = MainForm.COLOR_BG;
        queryText.ForeColor = Color.DarkGray;
        SwitchToNormalButton(true);
        btnClear.Select();
        btnHistory.Hide();
        tipsMode = true;
      }
    }

    private void queryText_Enter(object sender, EventArgs e)
    {
      if (tipsMode)
      {
        BackColor = SystemColors.Window;
        // Clearing the text here fires TextChanged while tipsMode is still true, so it is ignored.
        queryText.Text = String.Empty;
        queryText.BackColor = SystemColors.Window;
        queryText.ForeColor = SystemColors.WindowText;
        SwitchToNormalButton(false);
        btnHistory.Show();
        tipsMode = false;
      }
    }

    private void btnClear_Click(object sender, EventArgs e)
    {
      // In tips mode the button shows the search icon and only focuses the box.
      if (tipsMode)
      {
        queryText.Focus();
        return;
      }

      var query = queryText.Text;
      if (!string.IsNullOrEmpty(query))
      {
        searchResultPanel.AddSearchHistory(query);
      }

      // Clearing fires TextChanged, which raises SearchEnd(true); the explicit SearchEnd(false)
      // below follows it.
      queryText.Clear();
      queryText_Leave(btnClear, new EventArgs());
      OnSearchEnd(false);
    }

    /// <summary>
    /// true shows the search icon with no hover image; false shows the clear icon with its hover
    /// image.
    /// </summary>
    private void SwitchToNormalButton(bool isNormal)
    {
      if (isNormal)
      {
        btnClear.BackgroundImage = LocalizedResources.search_icon;
        btnClear.NormalImage = LocalizedResources.search_icon;
        btnClear.HoverImage = null;
      }
      else
      {
        btnClear.BackgroundImage = LocalizedResources.clear_search_icon;
        btnClear.NormalImage = LocalizedResources.clear_search_icon;
        btnClear.HoverImage = LocalizedResources.clear_search_hover_icon;
      }
    }

    private void btnHistory_Click(object sender, EventArgs e)
    {
      OnShowHistory();
    }

    private void SearchBar_Paint(object sender, PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      using (Pen p = new Pen(MainForm.COLOR_BORDER))
      {
        // Coordinates run to Width-1 and Height-1, so these lines lie on the last pixel row; only
        // the top and bottom borders are drawn.
        int w = Width - 1;
        int h = Height - 1;
        g.DrawLine(p, 0, 0, w, 0);
        g.DrawLine(p, 0, h, w, h);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(SearchBar));
      this.queryText = new TextBox();
      this.taskTimer = new Timer(this.components);
      this.btnHistory = new PicButton();
      this.btnClear = new PicButton();
      this.SuspendLayout();
      //
      // queryText
      //
      resources.ApplyResources(this.queryText, StringTable.DecodeString(119346));
      this.queryText.BorderStyle = BorderStyle.None;
      this.queryText.Name = StringTable.DecodeString(119346);
      this.queryText.TextChanged += new EventHandler(this.queryText_TextChanged);
      this.queryText.Leave += new EventHandler(this.queryText_Leave);
      this.queryText.KeyUp += new KeyEventHandler(this.queryText_KeyUp);
      this.queryText.Enter += new EventHandler(this.queryText_Enter);
      //
      // taskTimer
      //
      this.taskTimer.Tick += new EventHandler(this.TaskTimer_Tick);
      //
      // btnHistory
      //
      resources.ApplyResources(this.btnHistory, StringTable.DecodeString(119365));
      this.btnHistory.BackColor = Color.Transparent;
      this.btnHistory.BackgroundImage = LocalizedResources.search_history_icon;
      this.btnHistory.FlatAppearance.BorderSize = 0;
      this.btnHistory.FlatAppearance.MouseDownBackColor = Color.Transparent;
      this.btnHistory.FlatAppearance.MouseOverBackColor = Color.Transparent;
      this.btnHistory.HoverImage = LocalizedResources.search_history_hover_icon;
      this.btnHistory.Name = StringTable.DecodeString(119365);
      this.btnHistory.NormalImage = LocalizedResources.search_history_icon;
      this.btnHistory.PressImage = null;
      this.btnHistory.UseVisualStyleBackColor = true;
      this.btnHistory.Click += new EventHandler(this.btnHistory_Click);
      //
      // btnClear
      //
      resources.ApplyResources(this.btnClear, StringTable.DecodeString(119396));
      this.btnClear.BackColor = Color.Transparent;
      this.btnClear.BackgroundImage = LocalizedResources.search_icon;
      this.btnClear.FlatAppearance.BorderSize = 0;
      this.btnClear.FlatAppearance.MouseDownBackColor = Color.Transparent;
      this.btnClear.FlatAppearance.MouseOverBackColor = Color.Transparent;
      this.btnClear.HoverImage = null;
      this.btnClear.Name = StringTable.DecodeString(119396);
      this.btnClear.NormalImage = null;
      this.btnClear.PressImage = null;
      this.btnClear.UseVisualStyleBackColor = true;
      this.btnClear.Click += new EventHandler(this.btnClear_Click);
      //
      // SearchBar
      //
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = SystemColors.Control;
      this.Controls.Add(this.btnHistory);
      this.Controls.Add(this.btnClear);
      this.Controls.Add(this.queryText);
      this.Name = StringTable.DecodeString(119421);
      resources.ApplyResources(this, StringTable.DecodeString(80455));
      this.Paint += new PaintEventHandler(this.SearchBar_Paint);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
