using System;
using System.IO;
using System.Text;
using System.Threading;
using App.Resources;
using Client.Tests.Engine;
using Downstream;
using SolsaTec.Context;
using SolsaTec.WebEdit;
using SyvoNor.Utils;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// Web edit round trip as the client's WebEditForm and WebEditUploadDlg run it: the edit link's info,
    /// download into the web-edit folder, the file registered with WebEditFiles (its watcher reports the
    /// change), and the new content uploaded back to the file's URL. The form and the dialog also wrap
    /// the streams in AccountApi.CreateCopyStream (traffic meter): that needs the signed-in RuntimeContext,
    /// whose properties are read with hidden SQL (PropertyDAO), so the streams go unwrapped here.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class WebEditTests
    {
        private static string Download(string url)
        {
            using (var remote = AccountApi.DownloadFile(url))
            using (var reader = new StreamReader(remote))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void EditedFileIsDownloadedWatchedAndUploadedBack()
        {
            SignedInClient.Current.UseServer();
            var server = new ServerStandIn("http://" + ProxyEndpoints.Instance.AppServer.HostName, RuntimeContext.GetContext().SessionToken);
            {
                var query = server.PutFile("/notes.txt", Encoding.UTF8.GetBytes("first"));
                var editUrl = (string)server.Call("/cmd/officeEditLink" + query + "&path=/notes.txt", null)["url"];

                var info = AccountApi.GetInfo(editUrl);
                Directory.CreateDirectory(DirectoryUtils.PATH_WEB_EDIT_DIR);
                var local = Path.Combine(DirectoryUtils.PATH_WEB_EDIT_DIR, Path.GetRandomFileName(), "notes.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllText(local, Download(info.Url));
                Assert.Equal("first", File.ReadAllText(local));

                var changed = new ManualResetEventSlim();
                WebEditFiles.Instance.Changed += f => { if (f.LocalPath == local) changed.Set(); };
                WebEditFiles.Instance.Add(local, File.GetLastWriteTimeUtc(local).Ticks, info);
                File.WriteAllText(local, "second");
                Assert.True(changed.Wait(TimeSpan.FromSeconds(15)), "the web-edit watcher did not report the change");

                using (var stream = File.OpenRead(local))
                {
                    AccountApi.UploadFileToServerWithProgress(info.Url, stream, stream.Length);
                }
                Assert.Equal("second", Download(info.Url));
                Assert.True(AccountApi.GetInfo(editUrl).Version > info.Version);
            }
        }
    }
}
