using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Office.Interop.Word;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.WpsOffice.Models;
using Application = Microsoft.Office.Interop.Word.Application;

namespace SolsaTec.Badge.Plugins.WpsOffice.Products
{
    /// <summary>
    /// WPS Writer: the documents it has open, compared with the last look, as the PowerPoint and
    /// Excel counterparts do.
    /// </summary>
    public class WpsWordApp
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WpsWordApp));
        private static readonly string[] AppProcessNames = { "wps", "wpspdf", "wpscloudsvr" };
        private readonly object _lock = new object();
        private int _appPid;
        private Application _app;
        private List<string> _documents = new List<string>();

        public WpsWordApp(Action<List<string>> action)
        {
            CloseAction = action;
        }

        public Action<List<string>> CloseAction { get; set; }

        public async Task<WpsDocumentState> RefreshAppAsync(IntPtr hWnd, IntPtr windowHandle)
        {
            if (_app == null)
            {
                _app = await Task.Run(() => WpsAppLookup.TryGetApp<Application>(AppType.Word)).ConfigureAwait(false);
            }
            if (_app == null) return null;
            await Task.Run(() => AttachProcess(hWnd)).ConfigureAwait(false);
            if (_appPid <= 0) return null;
            try
            {
                var ws = new WpsDocumentState(AppType.Word);
                var documentList = WpsHelper.GetValidDocuments<Document>(_app.Documents, document => document.FullName);
                var documents = documentList.Select(document => document.FullName).ToList();
                foreach (var document in documentList.Where(d => !_documents.Contains(d.FullName)))
                {
                    ws.AddedDocuments.Add(new WordDocumentInterop(document, windowHandle));
                }
                ws.RemovedDocuments.AddRange(_documents.Except(documents));
                _documents = documents;
                if (_documents.Any() && WpsHelper.IsAnyWpsAppActive(hWnd, AppType.Word))
                {
                    ws.CurrentActiveDocument = _app.ActiveDocument?.FullName ?? string.Empty;
                }
                return ws;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to read the WPS Writer documents.", ex);
                return null;
            }
        }

        private void AttachProcess(IntPtr hWnd)
        {
            try
            {
                lock (_lock)
                {
                    if (_appPid > 0) return;
                    foreach (var name in AppProcessNames)
                    {
                        var process = WpsHelper.GetWpsProcessByHandle(hWnd, name);
                        if (process == null) continue;
                        process.EnableRaisingEvents = true;
                        process.Exited += (sender, args) => BeginClose();
                        Interlocked.Exchange(ref _appPid, process.Id);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Check attach process failed.", e);
            }
        }

        private void BeginClose()
        {
            Interlocked.Exchange(ref _appPid, 0);
            CloseAction?.Invoke(_documents);
            _documents = new List<string>();
            ComInterop.FinalReleaseComObject(_app);
            _app = null;
        }
    }
}
