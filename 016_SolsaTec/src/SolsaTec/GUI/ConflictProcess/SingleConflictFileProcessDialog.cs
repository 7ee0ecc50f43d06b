using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Context;
using Pri.LongPath;

namespace SolsaTec.GUI.ConflictProcess
{
    /// <summary>
    /// Dialog for one conflicted file: the pair's key is the file's own path, its value lists the
    /// file and its conflict copies. The copy the user keeps takes the file's path; the others go
    /// to the recycle bin.
    /// </summary>
    public class SingleConflictFileProcessDialog : Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SingleConflictFileProcessDialog));

        private readonly string _originalPath;
        private readonly ConflictFileEntry _entry;
        private readonly bool _isFromBalloon;
        private readonly ListBox _filesListBox;

        public SingleConflictFileProcessDialog(KeyValuePair<string, ConflictFileEntry> pair, bool isFromBalloon)
        {
            _originalPath = pair.Key;
            _entry = pair.Value;
            _isFromBalloon = isFromBalloon;

            Text = LocalizedResources.RENLENIA;
            Icon = CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 240);

            var pathLabel = new Label { Text = _originalPath, AutoEllipsis = true, Location = new Point(12, 12), Size = new Size(436, 20) };
            _filesListBox = new ListBox { Location = new Point(12, 38), Size = new Size(436, 150) };
            foreach (var file in _entry.ConflictFiles)
            {
                _filesListBox.Items.Add(file);
            }
            if (_filesListBox.Items.Count > 0)
            {
                _filesListBox.SelectedIndex = 0;
            }
            var ok = new Button { Text = LocalizedResources.OK, Location = new Point(292, 203), Size = new Size(75, 25) };
            var cancel = new Button { Text = LocalizedResources.CANCEL, DialogResult = DialogResult.Cancel, Location = new Point(373, 203), Size = new Size(75, 25) };
            ok.Click += (s, e) => KeepSelectedFile();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { pathLabel, _filesListBox, ok, cancel });
        }

        private void KeepSelectedFile()
        {
            var kept = _filesListBox.SelectedItem as string;
            if (kept == null)
            {
                return;
            }
            var hasError = false;
            foreach (var file in _entry.ConflictFiles)
            {
                if (!file.Equals(kept, StringComparison.OrdinalIgnoreCase)
                    && !ConflictsProcessor.DeleteFileToRecycleBin(file))
                {
                    hasError = true;
                }
            }
            try
            {
                if (!hasError && !kept.Equals(_originalPath, StringComparison.OrdinalIgnoreCase))
                {
                    File.Move(kept, _originalPath);
                }
            }
            catch (System.IO.IOException ex)
            {
                log.Warn("Can not rename " + kept + " to " + _originalPath, ex);
                hasError = true;
            }
            if (hasError)
            {
                MessageBox.Show(LocalizedResources.MEETS_PROBLEM, LocalizedResources.TIPS_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
