/*
 * Tracks the presentations open in a WPS presentation process through the PowerPoint interop
 * Application and reports changes as a WpsDocumentState. RefreshAppAsync acquires the Application
 * lazily and binds to the owning process once. It then diffs the current presentation names
 * against those from the previous refresh. When that process exits or its last presentation
 * closes, BeginClose passes the remembered names to CloseAction, clears state and releases the COM
 * object, so the next refresh acquires it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Office.Interop.PowerPoint;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.WpsOffice.Models;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace SolsaTec.Badge.Plugins.WpsOffice.Products
{
  public partial class WpsPowerPointApp
  {
    public WpsPowerPointApp(Action<List<string>> action)
    {
      CloseAction = action;
    }

    private static readonly ILog log = LogManager.GetLogger(typeof(WpsPowerPointApp));
    /// <summary>
    /// Tried in this order against the window; the first process found wins.
    /// </summary>
    private static readonly string[] AppProcessNames = { "wpp", "wpspdf", "wpscloudsvr" };
    public Action<List<string>> CloseAction { get; set; }
    /// <summary>
    /// Zero means no process is attached; written through Interlocked and reset to zero by
    /// BeginClose.
    /// </summary>
    private int _appPid;
    private Application _app;
    /// <summary>
    /// Full names seen at the previous refresh, used as the baseline for the added and removed
    /// diff.
    /// </summary>
    private List<string> _documents = new List<string>();
    private readonly object _lock = new object();

    public async Task<WpsDocumentState> RefreshAppAsync(IntPtr hWnd, IntPtr windowHandle)
    {
      if (_app == null)
      {
        _app = await TryGetWppAppAsync().ConfigureAwait(false);
      }

      if (_app == null)
      {
        return null;
      }

      await CheckAttachProcess(hWnd).ConfigureAwait(false);
      // No matching process means the window is not a tracked WPS process, so no state is
      // reported.
      if (_appPid <= 0)
      {
        return null;
      }

      try
      {
        var ws = new WpsDocumentState(AppType.PowerPoint);
        var documentList =
          WpsHelper.GetValidDocuments<Presentation>(_app.Presentations, document => document.FullName);
        var documents = documentList.Select(document => document.FullName).ToList();
        // Example: the previous list is {a, b} and the current one is {b, c}, so c is reported as
        // added and a as removed.
        var addedDocuments = documentList.Where(d => !_documents.Contains(d.FullName)).ToList();
        var removedDocuments = _documents.Except(documents);
        _documents = documents.ToList();

        foreach (Presentation document in addedDocuments)
        {
          ws.AddedDocuments.Add(new PowerPointDocumentInterop(document, windowHandle));
        }

        foreach (var document in removedDocuments)
        {
          ws.RemovedDocuments.Add(document);
        }

        var anyDocument = _documents.Any();
        // The active presentation is only reported when something is open and a WPS presentation
        // window is active.
        if (anyDocument && WpsHelper.IsAnyWpsAppActive(hWnd, AppType.PowerPoint))
        {
          ws.CurrentActiveDocument = _app.ActivePresentation?.FullName ?? string.Empty;
        }

        return ws;
      }
      catch (Exception ex)
      {
        log.Warn("Get translated add-in failed.", ex);
        return null;
      }
    }

    private Task CheckAttachProcess(IntPtr hWnd)
    {
      return Task.Run((() =>
      {
        try
        {
          lock (_lock)
          {
            // Binds once; later calls return at once until BeginClose resets the pid to zero.
            if (_appPid > 0)
            {
              return;
            }
            foreach (var appProcessName in AppProcessNames)
            {
              var processByHandle = WpsHelper.GetWpsProcessByHandle(hWnd, appProcessName);
              if (processByHandle != null)
              {
                // Exited is only raised when EnableRaisingEvents is set.
                processByHandle.EnableRaisingEvents = true;
                processByHandle.Exited += (sender, args) =>
                {
                  BeginClose();
                };
                Interlocked.Exchange(ref _appPid, processByHandle.Id);
                return;
              }
            }
          }
        }
        catch (Exception e)
        {
          log?.Warn("Check attach process failed.", e);
        }
      }));
    }

    private void BeginClose()
    {
      if (log.IsDebugEnabled)
      {
        log.Debug("Wpp application process closed.");
      }

      Interlocked.Exchange(ref _appPid, 0);
      // Invoked before Clear so the callback still sees the names of the presentations that were
      // open.
      CloseAction?.Invoke(_documents);
      _documents.Clear();
      ComInterop.FinalReleaseComObject(_app);
      _app = null;
    }

    private Task<Application> TryGetWppAppAsync()
    {
      return Task.Run(() => TryGetApp<Application>(AppType.PowerPoint));
    }

    private void AppOnPresentationCloseEvent(Presentation pres, ref bool cancel)
    {
      if (_app != null)
      {
        if (_app.Presentations != null)
        {
          // A count of one means the presentation now closing is the last one, so the whole app
          // state is torn down.
          if (_app.Presentations.Count == 1)
          {
            BeginClose();
          }
        }
      }
      // The close is never cancelled.
      cancel = false;
    }
  }
}
