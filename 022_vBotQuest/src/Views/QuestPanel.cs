/*
 * Shows up to four tracked quests as QuestItem rows in a borderless, draggable window that hides
 * itself on close. AddQuest and RemoveQuest first update the comma-separated id list stored in
 * PlayerConfig. They then change the sidebar rows through InvokeSafe, so that the UI work runs on
 * a thread able to touch it, and they resize the window by row count. While linked, the window
 * snaps to the right of an open form named "Alchemy". Dragging the header unlinks it. The
 * "AddQuest" and "RemoveQuest" events both re-run RefreshQuests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Event;
using vBot.Quest.Views.Sidebar;

namespace vBot.Quest.Views
{
    internal sealed partial class QuestPanel : Form, IQuestView
    {
        /// <summary>
        /// Working copy of the tracked ids; AddQuest and RemoveQuest reload it from PlayerConfig
        /// before changing it, so the stored list wins over this copy.
        /// </summary>
        private List<uint> TrackedQuests;
        private static readonly Color _backgroundColor = Color.FromArgb(24, 26, 27);
        private static readonly Color _sidebarColor = Color.FromArgb(29, 29, 29);
        private static readonly Color _headerColor = Color.FromArgb(42, 42, 42);
        private static readonly Color _headerTextColor = Color.White;
        /// <summary>
        /// Form this window docks beside; found by name in FindNextQuestWindow and looked up again
        /// once it is disposed.
        /// </summary>
        private Form _lastForm;
        private Panel _QuestSidebar;
        private bool _FormMoving;
        /// <summary>
        /// Screen position of the mouse at the last drag step, used to turn each move into a delta.
        /// </summary>
        private Point _LastFormPosition;
        /// <summary>
        /// True while the window follows _lastForm; dragging clears it, and every successful snap
        /// sets it again.
        /// </summary>
        private bool _linked;
        private bool _collapsed;
        private int _pLastHeight;
        private Label _btnSidebar;
        /// <summary>
        /// Lets InvokeSafe tell whether a call comes from the creating thread before a window
        /// handle exists.
        /// </summary>
        private readonly int _ownerThreadId;

        internal QuestPanel()
        {
            TrackedQuests = new List<uint>(4);
            _linked = true;
            _ownerThreadId = Thread.CurrentThread.ManagedThreadId;

            InitializeComponent();
            InitializeControls();
            SubscribeEvents();
            RefreshQuests();
        }

        private void InitializeComponent()
        {
            // Form properties
            Text = "Quest Log";
            StartPosition = FormStartPosition.Manual;
            Margin = new Padding(1);
            BackColor = _backgroundColor;
            Width = 220;
            Height = 44;
            Location = new Point(Screen.PrimaryScreen.Bounds.Width - Width - 12, 14);
            FormBorderStyle = FormBorderStyle.None;
            Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
            DoubleBuffered = true;
            ShowInTaskbar = false;
            MaximizeBox = false;
        }

        private void InitializeControls()
        {
            // Quest list
            _QuestSidebar = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = _sidebarColor,
                AutoScroll = true
            };
            // Added before the header so that, under WinForms docking order, the header takes the
            // top 44 pixels and the Fill panel gets the rest.
            Controls.Add(_QuestSidebar);

            // Header panel
            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 44,
                BackColor = _headerColor,
                Cursor = Cursors.SizeAll
            };

            // Drag handle
            var lblGrip = new Label
            {
                Text = "≡",
                ForeColor = Color.FromArgb(120, 217, 216),
                Font = new Font("Segoe UI", 11f, FontStyle.Regular, GraphicsUnit.Point),
                Bounds = new Rectangle(0, 0, 44, 44),
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.SizeAll
            };

            // Header title
            var LeftSidebarHeader = new Label
            {
                Text = "Quests",
                ForeColor = _headerTextColor,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold, GraphicsUnit.Point),
                Bounds = new Rectangle(44, 0, 120, 44),
                TextAlign = ContentAlignment.MiddleLeft,
                Cursor = Cursors.SizeAll
            };

            // Collapse / expand button
            _btnSidebar = new Label
            {
                Text = "«",
                ForeColor = Color.FromArgb(217, 216, 216),
                Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point),
                Bounds = new Rectangle(Width - 1 - 48, 12, 20, 20),
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand
            };

            // Exit button
            var lblExit = new Label
            {
                Text = "x",
                ForeColor = Color.FromArgb(217, 216, 216),
                Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point),
                Bounds = new Rectangle(Width - 1 - 24, 12, 20, 20),
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand
            };

            // Events region
            headerPanel.MouseDown += LeftSidebarHeaderOnMouseDown;
            headerPanel.MouseMove += LeftSidebarHeaderOnMouseMove;
            headerPanel.MouseUp += LeftSidebarHeaderOnMouseUp;
            // The labels cover the header panel and take their own mouse events, so each one needs
            // the drag handlers for a press on the grip or title to move the window.
            lblGrip.MouseDown += LeftSidebarHeaderOnMouseDown;
            lblGrip.MouseMove += LeftSidebarHeaderOnMouseMove;
            lblGrip.MouseUp += LeftSidebarHeaderOnMouseUp;
            LeftSidebarHeader.MouseDown += LeftSidebarHeaderOnMouseDown;
            LeftSidebarHeader.MouseMove += LeftSidebarHeaderOnMouseMove;
            LeftSidebarHeader.MouseUp += LeftSidebarHeaderOnMouseUp;
            _btnSidebar.Click += (o, args) => ToggleSidebar();
            _btnSidebar.MouseLeave += BtnSidebarOnMouseLeave;
            _btnSidebar.MouseEnter += BtnSidebarOnMouseEnter;
            // Exit only hides, so the form and its quest rows stay alive for the next Show.
            lblExit.Click += delegate { Hide(); };
            lblExit.MouseLeave += LblExitOnMouseLeave;
            lblExit.MouseEnter += LblExitOnMouseEnter;

            // Header controls
            headerPanel.Controls.AddRange(new Control[] { lblGrip, LeftSidebarHeader, _btnSidebar, lblExit });
            Controls.Add(headerPanel);
        }

        private void SubscribeEvents()
        {
            EventManager.SubscribeEvent("AddQuest", new Action(RefreshQuests));
            EventManager.SubscribeEvent("RemoveQuest", new Action(RefreshQuests));
        }

        private void FindNextQuestWindow()
        {
            // Searches the open forms only when there is no cached target or the cached one is
            // disposed; the first form other than this one whose Name is exactly "Alchemy" is
            // taken.
            if (_lastForm == null || this._lastForm.IsDisposed)
            {
                _lastForm = null;

                var frms = Application.OpenForms.GetEnumerator();
                while (frms.MoveNext())
                {
                    var f = (Form)frms.Current;
                    if (f == this || !f.Name.Equals("Alchemy")) continue;

                    _lastForm = f;
                    break;
                }
            }

            if (_lastForm != null)
            {
                // Example: with the target at (100, 50) and 300 wide, this window moves to (404,
                // 50).
                Location = new Point(_lastForm.Location.X + _lastForm.Width + 4, (_lastForm.Location.Y));
                _linked = true;
            }
        }

        private void OnLinkedFormLocationChanged(object sender, EventArgs e)
        {
            // Moves of the target are ignored once the user has dragged this window or while it is
            // hidden.
            if (_linked && Visible)
            {
                FindNextQuestWindow();
            }
        }

        private void LeftSidebarHeaderOnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _FormMoving = true;
                // Screen coordinates are used because e.Location is relative to whichever child
                // raised the event, and that child moves with the form.
                _LastFormPosition = Control.MousePosition;
            }
        }

        private void LeftSidebarHeaderOnMouseMove(object sender, MouseEventArgs e)
        {
            if (_FormMoving)
            {
                Point currMousePosition = Control.MousePosition;
                // Example: the mouse goes from (500, 300) to (510, 295), so the window shifts by
                // +10, -5.
                Location = new Point((Location.X + currMousePosition.X - _LastFormPosition.X),
                    Location.Y + currMousePosition.Y - _LastFormPosition.Y);
                _LastFormPosition = currMousePosition;
                _linked = false;
            }
        }

        private void LeftSidebarHeaderOnMouseUp(object sender, MouseEventArgs e)
        {
            _FormMoving = false;
        }

        private void BtnSidebarOnMouseLeave(object sender, EventArgs e)
        {
            _btnSidebar.ForeColor = Color.White;
        }

        private void BtnSidebarOnMouseEnter(object sender, EventArgs e)
        {
            _btnSidebar.ForeColor = Color.FromArgb(200, 220, 255);
        }

        // Collapse or expand the quest list.
        private void ToggleSidebar()
        {
            _collapsed = !_collapsed;
            if (_collapsed)
            {
                // The current height is saved so that expanding can restore it.
                _pLastHeight = Height;
                Height = 44;
                _QuestSidebar.Visible = false;
                _btnSidebar.Text = "»";

                return;
            }

            _QuestSidebar.Visible = true;
            Height = _pLastHeight;
            _btnSidebar.Text = "«";
        }

        private void LblExitOnMouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).ForeColor = Color.White;
        }

        private void LblExitOnMouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).ForeColor = Color.FromArgb(200, 220, 255);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                // The LocationChanged handler is attached only on the show that first finds a
                // target; later shows just snap again if still linked.
                if (_lastForm == null)
                {
                    FindNextQuestWindow();
                    if (_lastForm != null)
                    {
                        _lastForm.LocationChanged += OnLinkedFormLocationChanged;
                    }
                }
                else if (_linked)
                {
                    FindNextQuestWindow();
                }
            }
        }

        public void AddQuest(uint id)
        {
            // Presence is judged by the sidebar rows, not by the stored config list.
            if (HasQuest(id)) return;

            // The limit is checked against the working list before it is reloaded from config.
            if (TrackedQuests.Count >= 4)
            {
                MessageBox.Show("You cannot track more than 4 quests.", "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TrackedQuests = PlayerConfig.GetArray<uint>("vBot.QuestLog.TrackedQuests", ',').ToList();

            // The Contains check keeps the stored list free of duplicates when config already
            // holds the id.
            if (!TrackedQuests.Contains(id)) TrackedQuests.Add(id);
            PlayerConfig.SetArray<uint>("vBot.QuestLog.TrackedQuests", TrackedQuests, ",");

            InvokeSafe(() =>
            {
                // Checked again inside the action because it may run later through BeginInvoke,
                // after another add of the same id.
                if (HasQuest(id)) return;

                // Add the quest item.
                var item = new QuestItem(id)
                {
                    Name = id.ToString(),
                    Dock = DockStyle.Top,
                    Tag = id
                };

                _QuestSidebar.Controls.Add(item);
                // Index 0 docks last among the Top-docked rows, so quests appear in the order they
                // were added, newest at the bottom.
                _QuestSidebar.Controls.SetChildIndex(item, 0);

                DoResize();
                // Adding a quest shows a hidden window.
                if (!Visible) Show();
            });
        }

        public void RemoveQuest(uint id)
        {
            TrackedQuests = PlayerConfig.GetArray<uint>("vBot.QuestLog.TrackedQuests", ',').ToList();
            // Remove does nothing if the id is not in the stored list, and the list is written
            // back either way.
            TrackedQuests.Remove(id);
            PlayerConfig.SetArray<uint>("vBot.QuestLog.TrackedQuests", TrackedQuests, ",");

            InvokeSafe(() =>
            {
                // Rows are keyed by Name, which is the id as a string; a missing key leaves the
                // rows unchanged.
                _QuestSidebar.Controls.RemoveByKey(id.ToString());

                DoResize();
                // Removing the last row hides the window.
                if (_QuestSidebar.Controls.Count == 0) Hide();
            });
        }

        public bool HasQuest(uint id)
        {
            try
            {
                // Only direct children of the sidebar are searched; any exception from the lookup
                // counts as not tracked.
                return _QuestSidebar.Controls.Find(id.ToString(), false).Length > 0;
            }
            catch
            {
                return false;
            }
        }

        // Fit the window height to the number of quest items.
        private void DoResize()
        {
            // Example: 3 rows give 44 + 72 = 116, so the height is 118; with 12 rows the row part
            // is capped at 240, giving 286; with 0 rows it is 46.
            int count = _QuestSidebar.Controls.Count;
            int height = 44 + Math.Min(count * 24, 240);
            Height = Math.Max(44, height) + 2;
        }

        private void InvokeSafe(Action action)
        {
            if (IsDisposed) return;

            // Without a handle this form cannot marshal calls. The action runs directly on the
            // creating thread. From any other thread it is queued on Main's thread through
            // BeginInvoke, which returns before it runs. If Main has no handle either, it runs on
            // the caller's thread.
            if (!IsHandleCreated)
            {
                if (Thread.CurrentThread.ManagedThreadId == _ownerThreadId)
                {
                    action();
                    return;
                }

                var host = MainProvider.Current;
                if (host.IsHandleCreated)
                {
                    host.BeginInvoke(action);
                    return;
                }

                action();
                return;
            }

            if (InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the action.
                Invoke(action);
                return;
            }

            action();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A user close is turned into a hide so the instance and its rows survive; other close
            // reasons proceed normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
                return;
            }

            base.OnFormClosing(e);
        }
    }
}
