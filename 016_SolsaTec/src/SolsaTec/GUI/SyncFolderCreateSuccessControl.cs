/*
 * Shows a confirmation view after a sync folder is created, revealing one of three designer-built
 * panels chosen by the mode passed to Init. ShareUrl reads and writes the read-only text box on
 * the link-share panel. The copy button copies that URL to the clipboard and shows a copied notice
 * only if the copy succeeds.
 */
using System;
using System.Windows.Forms;
using log4net;
using Renlenia.Common.Exceptions;
using Debug = System.Diagnostics.Debug;

namespace SolsaTec.GUI
{
    public partial class SyncFolderCreateSuccessControl : UserControl
    {
        public SyncFolderCreateSuccessControl()
        {
            InitializeComponent();
        }

        private static ILog _log = LogManager.GetLogger(typeof (SyncFolderCreateSuccessControl));

        public enum Mode
        {
            Private,
            EmailShare,
            LinkShare
        };

        /// <summary>
        /// Each mode only sets one panel to visible and never hides any, so calling this twice with
        /// different modes leaves both panels visible.
        /// </summary>
        public void Init(Mode mode)
        {
            switch (mode)
            {
                case Mode.Private:
                {
                    this._emptyNotifyPanel.Visible = true;
                    break;
                }
                case Mode.EmailShare:
                {
                    this._emailNotifyPanel.Visible = true;
                    break;
                }
                case Mode.LinkShare:
                {
                    this._privateNotifyPanel.Visible = true;
                    break;
                }
                default:
                    // Reached only for an integer cast to Mode outside the three named values.
                    throw new FatalException("Unknown mode " + mode.ToString());
            }
        }

        private void _copyPrivateShareClick(object sender, EventArgs e)
        {
            try
            {
                Debug.Assert(null != this._privateShareUrlTextBox);

                Clipboard.SetText(this._privateShareUrlTextBox.Text);
            }
            catch (System.Runtime.InteropServices.ExternalException exception)
            {

                if (_log.IsInfoEnabled)
                {
                    _log.Info("Cannot write to clipboard, skipping", exception);
                }

                // Returning here skips showing the copied notice when the clipboard write fails.
                return;
            }
            this._privateCopiedLabel.Show();
        }

        /// <summary>
        /// The value lives only in the text box, so the copy button copies whatever was last set
        /// here.
        /// </summary>
        public String ShareUrl
        {
            get
            {
                Debug.Assert(null != this._privateShareUrlTextBox);
                return this._privateShareUrlTextBox.Text;
            }
            set
            {
                Debug.Assert(null != this._privateShareUrlTextBox);
                this._privateShareUrlTextBox.Text = value;
            }
        }
    }
}
