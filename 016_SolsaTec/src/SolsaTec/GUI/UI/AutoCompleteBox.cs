/*
 * A drop-down list box placed under a parent control, in the parent's own container, with its
 * width and position taken from the parent. Down in the parent moves focus into the list. Up at
 * the top returns focus to the parent, and Enter, Tab or a click raise ItemSelected. Escape hides
 * the list. When focus leaves the parent and the list for somewhere else, LeaveAll is raised and
 * the list hides. SetData raises DataChanged and then replaces the items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using SyvoNor.Utils;
namespace SolsaTec.GUI.UI
{
    internal class AutoCompleteBox : ListBox
    {
        /// <summary>
        /// This nested Action hides System.Action inside the class, and DataChanged uses it with no
        /// arguments.
        /// </summary>
        public delegate void Action();
        public event Action DataChanged;

        /// <summary>
        /// ItemSelected uses this nested two-argument delegate, while LeaveAll names System.Action
        /// explicitly.
        /// </summary>
        public delegate void Action<T1, T2>(T1 t1, T2 t2);
        public event System.Action<Control> LeaveAll;
        public event Action<int, Boolean> ItemSelected;

        /// <summary>
        /// Set only by the public constructor. The handlers added in the private constructor read
        /// it when they fire, after it has been assigned.
        /// </summary>
        private readonly Control parent;
        /// <summary>
        /// With a parent 200 wide at (10,30) and 20 high, the list is 196 wide and placed at
        /// (12,50).
        /// </summary>
        private int margin = 2;

        private Boolean isAutoWidth = false;
        private Boolean isAutoLocation = false;

        private AutoCompleteBox()
        {
            Hide();
            this.BorderStyle = BorderStyle.FixedSingle;

            // The list box should raise leave event when tabbing
            this.Leave += delegate(object o, EventArgs e)
            {
                if (!parent.Focused)
                {
                    OnLeaveAll(this);
                }
            };

            // Marking Tab as an input key lets KeyDown see it instead of moving focus.
            this.PreviewKeyDown += delegate(Object sender, PreviewKeyDownEventArgs e)
            {
                if (e.KeyCode == Keys.Tab)
                {
                    e.IsInputKey = true;
                }
            };
            this.KeyDown += new KeyEventHandler(autoCompleteBox_KeyDown);

            MouseClick += new MouseEventHandler(AutoCompleteBox_MouseClick);
         }

        /// <summary>
        /// parent.Parent must be non-null. Adding the list to that same container makes the
        /// parent's Location usable as coordinates, and BringToFront draws the list over its
        /// siblings.
        /// </summary>
        public AutoCompleteBox(Control parent) : this()
        {
            this.parent = parent;

            parent.Parent.Controls.Add(this);
            this.BringToFront();
            updateWidth();
            updateLocation();

            // Down is marked as an input key so that parent_KeyDown receives it.
            parent.PreviewKeyDown += delegate(Object sender, PreviewKeyDownEventArgs e)
            {
                if (e.KeyCode == Keys.Down)
                {
                    e.IsInputKey = true;
                }
            };

            parent.Leave += delegate(object o, EventArgs e)
            {
                if (!this.Focused)
                {
                    OnLeaveAll(parent);
                }
            };

            parent.KeyDown += new KeyEventHandler(parent_KeyDown);
        }

        /// <summary>
        /// Setting true subscribes to the parent's SizeChanged and setting false unsubscribes. The
        /// constructor sizes the list once either way.
        /// </summary>
        public Boolean AutoWidth
        {
            get
            {
                return isAutoWidth;
            }
            set
            {
                isAutoWidth = value;
                if (value)
                {
                    parent.SizeChanged += new System.EventHandler(parent_SizeChanged);
                }
                else
                {
                    parent.SizeChanged -= new System.EventHandler(parent_SizeChanged);
                }
            }
        }
             
        public Boolean AutoLocation
        {
            get
            {
                return isAutoLocation;
            }
            set
            {
                isAutoLocation = value;
                if (value)
                {
                    parent.LocationChanged += new System.EventHandler(parent_LocationChanged);
                }
                else
                {
                    parent.LocationChanged -= new System.EventHandler(parent_LocationChanged);
                }
            }
        }

        /// <summary>
        /// This hides the base Show, so a call through a Control reference skips the item check.
        /// Through this class, an empty list is never shown.
        /// </summary>
        public new void Show()
        {
            if (Items.Count > 0)
            {
                base.Show();
            }
        }

        /// <summary>
        /// Clears the selection first, so the next Down from the parent starts fresh.
        /// </summary>
        public new void Hide()
        {
            ClearSelected();
            base.Hide();
        }

        /// <summary>
        /// A null array is rejected. DataChanged handlers run before the items are replaced, so
        /// they still see the old Items.
        /// </summary>
        public void SetData(Object[] objs)
        {
            Preconditions.CheckNotNull(objs);
            OnDataChanged(objs);
        }

        private void updateWidth()
        {
            Width = parent.Width - margin * 2;
        }

        private void updateLocation()
        {
            Point p = parent.Location;
            p.Offset(margin, parent.Height);
            this.Location = p;
        }

        private void updateItems(Object[] objs)
        {
            ClearSelected();
            // BeginUpdate and EndUpdate suppress repainting while the list is cleared and
            // refilled.
            BeginUpdate();
            Items.Clear();
            Items.AddRange(objs);
            EndUpdate();
        }

        private void AutoCompleteBox_MouseClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 when the click lands below the last item.
            int i = this.IndexFromPoint(e.Location);
            if (i == -1)
            {
                return;
            }
            OnItemSelected(i, true);
        }

        private void autoCompleteBox_KeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            switch (key)
            {
                case Keys.Return:
                case Keys.Tab:
                    // SelectedIndex can be -1 here when nothing is selected, and that value is
                    // passed on as is.
                    OnItemSelected(SelectedIndex, false);
                    e.Handled = true;
                    break;
                case Keys.Up:
                    // At index 0 or with no selection, focus goes back to the parent without
                    // hiding the list.
                    if (SelectedIndex <= 0)
                    {
                        parent.Focus();
                    }
                    else
                    {
                        SelectedIndex -= 1;
                    }
                    e.Handled = true;
                    break;
                case Keys.Down:
                    if (SelectedIndex != Items.Count - 1)
                    {
                        SelectedIndex += 1;
                    }
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    parent.Focus();
                    Hide();
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        private void parent_SizeChanged(object sender, EventArgs e)
        {
            updateWidth();
        }

        private void parent_LocationChanged(object sender, EventArgs e)
        {
            updateLocation();
        }

        /// <summary>
        /// Ignored while the list is hidden. Down selects the first item, if any, and moves focus
        /// to the list, and Escape hides it. Other keys return before e.Handled, so typing in the
        /// parent goes through.
        /// </summary>
        private void parent_KeyDown(object sender, KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            if (!Visible)
            {
                return;
            }
            switch (key)
            {
                case Keys.Down:
                    if (Items.Count > 0)
                    {
                        this.SelectedIndex = 0;
                    }
                    this.Focus();
                    break;
                case Keys.Escape:
                    Hide();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        protected virtual void OnDataChanged(Object[] objs)
        {
            if (DataChanged != null)
            {
                DataChanged();
            }
            updateItems(objs);
        }

        /// <summary>
        /// Handlers receive the control that lost focus, and the list then hides.
        /// </summary>
        protected virtual void OnLeaveAll(Control c)
        {
            if (LeaveAll != null)
            {
                LeaveAll(c);
            }
            Hide();
        }

        /// <summary>
        /// Raising the event does not hide the list. selectByMouse is true only for clicks.
        /// </summary>
        protected virtual void OnItemSelected(int index, Boolean selectByMouse)
        {
            if (ItemSelected != null)
            {
                ItemSelected(index, selectByMouse);
            }
        }

    }
}
