/*
 * Shows a list of suggestions just below a host control, added to the host's parent so it can draw
 * over neighbouring controls. Callers fill it with SetItems, which raises ItemsChanged before
 * replacing the contents, and reveal it with ShowIfAny. Focus moves between host and list with the
 * keyboard: Down in the host enters the list, Up from the top returns, and Escape hides it. Enter,
 * Tab or a click only raise IndexSelected, and subscribers act on the choice. When focus leaves
 * both host and list, HostLost fires and the list hides.
 */
using System;
using System.Windows.Forms;
using SyvoNor.Utils;

namespace App.Resources
{
    class SuggestionListBox : ListBox
    {
        private readonly Control _parentControl;
        private bool _trackParentSize;
        private bool _trackParentLocation;
        /// <summary>
        /// Pixel inset on each side of the host and the left offset, so a host 200 wide gives a
        /// list 196 wide starting 2 px in.
        /// </summary>
        private int _padding = 2;

        /// <summary>
        /// Starts hidden, so the list appears only after ShowIfAny; the public constructor chains
        /// here.
        /// </summary>
        private SuggestionListBox()
        {
            HideList();

            BorderStyle = BorderStyle.FixedSingle;

            Leave += OnLeave;
            // Marking Tab as an input key stops it from moving focus to the next control, so
            // OnKeyDown can use it to confirm the selection.
            PreviewKeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Tab)
                {
                    e.IsInputKey = true;
                }
            };
            KeyDown += OnKeyDown;
            MouseClick += OnMouseClick;
        }

        public SuggestionListBox(Control parentControl) : this()
        {
            _parentControl = parentControl;
            // The host must already have a Parent; sharing that container lets the host's Location
            // be used directly as the list's coordinates.
            _parentControl.Parent.Controls.Add(this);
            BringToFront();

            // Size and position are set once here and follow later host changes only if
            // TrackHostSize or TrackHostLocation is turned on.
            UpdatePos();
            UpdateWidth();

            // Down is marked as an input key so the host's KeyDown sees it and OnParentKeyDown can
            // pass focus into the list.
            _parentControl.PreviewKeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Down)
                {
                    e.IsInputKey = true;
                }
            };
            _parentControl.Leave += OnParentLeave;
            _parentControl.KeyDown += OnParentKeyDown;
        }

        public delegate void ItemActionHandler<T1, T2>(T1 t1, T2 t2);

        public delegate void ItemsChangedHandler();

        public event ItemsChangedHandler ItemsChanged;
        public event Action<Control> HostLost;
        public event ItemActionHandler<int, bool> IndexSelected;

        public bool TrackHostSize
        {
            get
            {
                return _trackParentSize;
            }
            set
            {
                _trackParentSize = value;
                if (value)
                {
                    _parentControl.SizeChanged += ParentSizeChanged;
                }
                else
                {
                    _parentControl.SizeChanged -= ParentSizeChanged;
                }
            }
        }

        public bool TrackHostLocation
        {
            get
            {
                return _trackParentLocation;
            }
            set
            {
                _trackParentLocation = value;
                if (value)
                {
                    _parentControl.LocationChanged += ParentLocationChanged;
                }
                else
                {
                    _parentControl.LocationChanged -= ParentLocationChanged;
                }
            }
        }

        public void ShowIfAny()
        {
            if (Items.Count > 0)
            {
                Show();
            }
        }

        public void HideList()
        {
            // Clearing the selection means no stale item is highlighted when the list reopens.
            ClearSelected();
            base.Hide();
        }

        public void SetItems(object[] items)
        {
            Preconditions.CheckNotNull(items);
            OnItemsChanged(items);
        }

        private void UpdateWidth()
        {
            Width = _parentControl.Width - 2 * _padding;
        }

        private void UpdatePos()
        {
            var pos = _parentControl.Location;
            // Shifts right by the padding and down by the host's height, so the host at (10,20)
            // with height 24 puts the list at (12,44).
            pos.Offset(_padding, _parentControl.Height);
            Location = pos;
        }


        private void OnSetItems(object[] items)
        {
            ClearSelected();

            // Redraw is suspended while the whole item set is swapped.
            BeginUpdate();
            Items.Clear();
            Items.AddRange(items);
            EndUpdate();
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            var i = IndexFromPoint(e.Location);
            if (i == ListBox.NoMatches)
            {
                return;
            }
            SelectIndex(i, true);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                case Keys.Tab:
                    // SelectedIndex may be -1 when nothing is highlighted, and it is passed on
                    // unchanged.
                    SelectIndex(SelectedIndex, false);
                    e.Handled = true;
                    break;
                case Keys.Up:
                {
                    // At the first item or with no selection, Up hands focus back to the host
                    // instead of wrapping.
                    if (SelectedIndex <= 0)
                    {
                        _parentControl.Focus();
                    }
                    else
                    {
                        SelectedIndex -= 1;
                    }
                    e.Handled = true;
                    break;
                }
                case Keys.Down:
                    // Stops at the last item; with no items both sides are -1, so nothing moves.
                    if (SelectedIndex != Items.Count - 1)
                    {
                        SelectedIndex += 1;
                    }
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    _parentControl.Focus();
                    HideList();
                    e.Handled = true;
                    break;
            }
        }

        private void ParentSizeChanged(object sender, EventArgs e)
        {
            UpdateWidth();
        }

        private void ParentLocationChanged(object sender, EventArgs e)
        {
            UpdatePos();
        }

        private void OnParentKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.KeyCode;
            // While hidden, the host's keys keep their normal behaviour.
            if (!Visible)
            {
                return;
            }

            if (key == Keys.Down)
            {
                if (Items.Count > 0)
                {
                    // With no items, focus still moves into the list but nothing is selected.
                    SelectedIndex = 0;
                }
                Focus();
            }
            else if (key == Keys.Escape)
            {
                HideList();
            }
            else
            {
                return;
            }
            // Reached only for Down and Escape; other keys return early so the host still handles
            // them.
            e.Handled = true;
        }

        protected virtual void OnItemsChanged(object[] items)
        {
            // Fires before the items are replaced, so handlers still see the old contents.
            ItemsChanged?.Invoke();
            OnSetItems(items);
        }

        protected virtual void OnHostLost(Control c)
        {
            HostLost?.Invoke(c);
            HideList();
        }

        protected virtual void SelectIndex(int i, bool isMouseEvent)
        {
            // isMouseEvent is true for a click and false for Enter or Tab.
            IndexSelected?.Invoke(i, isMouseEvent);
        }


        private void OnLeave(object sender, EventArgs e)
        {
            // Focus moving from list to host is not a loss; HostLost fires only when neither holds
            // focus, and it receives the control that was left.
            if (!_parentControl.Focused)
            {
                OnHostLost(this);
            }
        }

        private void OnParentLeave(object sender, EventArgs e)
        {
            if (!Focused)
            {
                OnHostLost(_parentControl);
            }
        }
    }
}
