/*
 * Acts as a drop target that accepts one existing folder and reports its path through
 * SelectCompleted. DragEnter checks the dragged data and sets the Link effect only when it holds a
 * single path that is an existing directory. Without that effect the drop is refused and DragDrop
 * never fires. SetSyncMode picks the background image for the given mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using Pri.LongPath;

namespace SolsaTec.GUI
{
    public class SyncFolderCreateControl : UserControl
    {
        public enum Mode
        {
            Private,
            Share,
            Resync
        }

        private IContainer components;

        public SyncFolderCreateControl()
        {
            InitializeComponent();
        }


        public event Action<string> SelectCompleted;


        /// <summary>
        /// A mode outside the three cases leaves image null, and the null check then keeps whatever
        /// background was already set.
        /// </summary>
        public void SetSyncMode(Mode mode)
        {
            Image image = null;

            switch (mode)
            {
                case Mode.Private:
                    image = LocalizedResources.drag_and_drop_private;
                    break;
                case Mode.Share:
                    image = LocalizedResources.drag_and_drop_share;
                    break;
                case Mode.Resync:
                    image = LocalizedResources.drag_and_drop_resync;
                    break;
            }

            if (image != null)
            {
                BackgroundImage = image;
            }
        }


        /// <summary>
        /// Takes only the first path, relying on OnDragEnter to allow only single-folder drops. The
        /// handler is copied to a local so that an unsubscribe between the null check and the call
        /// cannot make it null.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];

            if (files == null)
            {
                return;
            }

            var path = files[0];

            var handler = SelectCompleted;

            if (handler != null)
            {
                handler(path);
            }
        }


        /// <summary>
        /// Directory comes from Pri.LongPath here, so the existence check is long-path aware.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            var files = e.Data.GetData(DataFormats.FileDrop) as string[];

            if (files.Length != 1)
            {
                return;
            }

            if (!Directory.Exists(files[0]))
            {
                return;
            }

            e.Effect = DragDropEffects.Link;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SyncFolderCreateControl));

            SuspendLayout();

            AccessibleDescription = null;

            AccessibleName = null;

            AllowDrop = true;

            resources.ApplyResources(this, StringTable.DecodeString(80455));

            AutoScaleMode = AutoScaleMode.Font;

            BackgroundImage = null;

            Name = StringTable.DecodeString(100220);

            DragDrop += OnDragDrop;

            DragEnter += OnDragEnter;

            ResumeLayout(false);
        }
    }
}
