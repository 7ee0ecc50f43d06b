using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Modal "please wait" window around a background job: Run starts the job and shows the
    /// window, which closes itself before the caller's completion handlers run.
    /// </summary>
    public class LoadingForm : Form
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly Label tipLabel;

        public event DoWorkEventHandler DoWork
        {
            add { worker.DoWork += value; }
            remove { worker.DoWork -= value; }
        }

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public LoadingForm() : this(LocalizedResources.EXECUTING_PLEASE_WAIT)
        {
        }

        public LoadingForm(string tip)
        {
            Text = LocalizedResources.RENLENIA;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 90);
            tipLabel = new Label { Text = tip, AutoSize = false, Location = new Point(12, 12), Size = new Size(296, 36) };
            var progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 54), Size = new Size(296, 20) };
            Controls.Add(tipLabel);
            Controls.Add(progress);
            worker.RunWorkerCompleted += OnWorkerCompleted;
        }

        public void Run()
        {
            Run(null);
        }

        public void Run(object argument)
        {
            worker.RunWorkerAsync(argument);
            if (worker.IsBusy)
            {
                ShowDialog();
            }
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
            RunWorkerCompleted?.Invoke(this, e);
        }
    }
}
