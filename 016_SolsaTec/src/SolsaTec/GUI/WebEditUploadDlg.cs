using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.WebEdit;
using Pri.LongPath;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Asks whether a file edited from the web goes back to the server. The upload sends the
    /// snapshot taken by the web-edit worker; closing the dialog either way lets that worker go
    /// on to the next file.
    /// </summary>
    public class WebEditUploadDlg : Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(WebEditUploadDlg));

        private readonly WebEditFileInfo fileInfo;
        private readonly string dataPath;

        public WebEditUploadDlg(RenleniaGUI owner, WebEditFileInfo fileInfo, string dataPath)
        {
            this.fileInfo = fileInfo;
            this.dataPath = dataPath;
            Text = LocalizedResources.ONLINE_EDIT;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 110);

            var infoLabel = new Label
            {
                Text = string.Format(LocalizedResources.UPLOADING_FILE, Path.GetFileName(fileInfo.LocalPath)),
                AutoEllipsis = true,
                Location = new Point(12, 12),
                Size = new Size(376, 50)
            };
            var upload = new Button { Text = LocalizedResources.OK, Location = new Point(232, 74), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(313, 74), Size = new Size(75, 25) };
            upload.Click += (s, e) => Upload();
            AcceptButton = upload;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { infoLabel, upload, cancel });
            FormClosed += (s, e) => WebEditFiles.Instance.MarkFileUploadFinish();
        }

        private void Upload()
        {
            var loading = new LoadingForm(LocalizedResources.UPLOADING);
            loading.DoWork += (s, e) =>
            {
                using (var stream = File.OpenRead(dataPath))
                {
                    AccountApi.UploadFileToServerWithProgress(fileInfo.Info.Url,
                        AccountApi.CreateCopyStream(stream), stream.Length);
                }
            };
            loading.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    log.Warn("Upload of web-edited file failed: " + fileInfo.LocalPath, e.Error);
                    MessageBox.Show(LocalizedResources.UPLOAD_FAILED + "\n" + e.Error.Message,
                        LocalizedResources.ONLINE_EDIT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                DialogResult = DialogResult.OK;
                Close();
            };
            loading.Run();
        }
    }
}
