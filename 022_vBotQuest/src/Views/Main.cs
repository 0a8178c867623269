using System.Linq;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Quest.Data;
using vBot.Quest.Engine;

namespace vBot.Quest.Views
{
    /// <summary>
    /// The quest tab: the catalogue and the character's active and completed quests, find by id or
    /// name, tracking (the QuestPanel window), details (QuestForm) and auto quest.
    /// </summary>
    internal sealed class Main : DoubleBufferedControl
    {
        private readonly TextBox _findBox = new() { Width = 160 };
        private readonly Label _status = new() { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        internal readonly ListView QuestList = new() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private AutoQuestController _controller;
        private QuestDeliveryEngine _engine;

        public Main()
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            bar.Controls.Add(_findBox);
            bar.Controls.AddRange(new Control[] { Button("Find", (_, _) => Find(_findBox.Text)), Button("Refresh", (_, _) => RefreshList()),
                Button("Track", (_, _) => Track(true)), Button("Untrack", (_, _) => Track(false)), Button("Details", (_, _) => ShowDetails()),
                Button("Auto quest", (_, _) => StartAutoQuest()), Button("Stop", (_, _) => EventManager.FireEvent("OnQuestAutomationStop")),
                Button("Reset", (_, _) => { EventManager.FireEvent("OnQuestAutomationReset"); EventManager.FireEvent("OnQuestTrackingReset"); }), _status });
            QuestList.Columns.Add("Id", 60);
            QuestList.Columns.Add("Name", 240);
            QuestList.Columns.Add("Level", 50);
            QuestList.Columns.Add("Status", 90);
            QuestList.DoubleClick += (_, _) => ShowDetails();
            Controls.Add(QuestList);
            Controls.Add(bar);
            VisibleChanged += (_, _) => { if (Visible) RefreshList(); };
            // The core's quest update handler fires these when the server adds, completes or drops a quest.
            EventManager.SubscribeEvent("AddQuest", new Action(() => OnUi(RefreshList)));
            EventManager.SubscribeEvent("CompleteQuest", new Action(() => OnUi(RefreshList)));
            EventManager.SubscribeEvent("RemoveQuest", new Action(() => OnUi(RefreshList)));
            EventManager.SubscribeEvent("OnEnterGame", new Action(() => OnUi(ShowSavedTracker)));
        }

        /// <summary>The character's saved tracked quests come back in the tracking window when it enters the game.</summary>
        private void ShowSavedTracker()
        {
            if (PlayerConfig.GetArray<uint>("vBot.QuestLog.TrackedQuests", ',').Length == 0)
                return;
            var tracker = (QuestPanel)Tracker;
            tracker.RefreshQuests();
            tracker.Show();
        }

        /// <summary>Runs on the window's thread once the tab sits in a window (its page's handle comes later, when it is shown).</summary>
        private void OnUi(Action action)
        {
            if (FindForm() is { IsHandleCreated: true })
                BeginInvoke(action);
            else if (!IsDisposed)
                action();
        }

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        public void AttachController(AutoQuestController controller) => _controller = controller;

        public void AttachEngine(QuestDeliveryEngine engine) => _engine = engine;

        /// <summary>The tracking window; created on first use.</summary>
        internal IQuestView Tracker => MainProvider.ActiveView ??= new QuestPanel();

        /// <summary>Lists the catalogue, then the world's quests it lacks; the status comes from the quest log.</summary>
        public void RefreshList()
        {
            var (active, completed) = AutoQuestController.QuestLogIds();
            var quests = QuestStore.Instance?.Quests.ToList() ?? new List<QuestDefinition>();
            foreach (var id in active.Concat(completed).Where(id => quests.All(q => q.Id != id)))
            {
                var refQuest = Game.ReferenceManager?.GetRefQuest(id);
                quests.Add(new QuestDefinition { Id = id, Key = refQuest?.CodeName, Name = refQuest?.NameString ?? id.ToString(), MinLevel = refQuest?.Level ?? 0 });
            }

            QuestList.BeginUpdate();
            QuestList.Items.Clear();
            foreach (var quest in quests)
            {
                var status = active.Contains(quest.Id) ? "Active" : completed.Contains(quest.Id) ? "Completed" : "";
                var row = new ListViewItem(quest.Id.ToString()) { Tag = quest, Name = quest.Id.ToString() };
                row.SubItems.Add(quest.Name ?? quest.Key);
                row.SubItems.Add(quest.MinLevel.ToString());
                row.SubItems.Add(status);
                QuestList.Items.Add(row);
            }
            QuestList.EndUpdate();
        }

        internal QuestDefinition SelectedQuest => QuestList.SelectedItems.Count > 0 ? QuestList.SelectedItems[0].Tag as QuestDefinition : null;

        /// <summary>Selects the quest with this id, or else the one with this key or name.</summary>
        public QuestDefinition Find(string text)
        {
            var store = QuestStore.Instance;
            var quest = uint.TryParse(text, out var id) ? store?.FindById(id) : store?.FindByName(text)
                ?? store?.Quests.FirstOrDefault(q => string.Equals(q.Name, text, StringComparison.OrdinalIgnoreCase));
            foreach (ListViewItem row in QuestList.Items)
                row.Selected = quest != null && row.Tag is QuestDefinition q && q.Id == quest.Id;
            _status.Text = quest == null ? "Not found." : quest.Name;
            return quest;
        }

        private void Track(bool track)
        {
            if (SelectedQuest is not { } quest)
                return;
            if (track)
                Tracker.AddQuest(quest.Id);
            else
                Tracker.RemoveQuest(quest.Id);
        }

        private void ShowDetails()
        {
            if (SelectedQuest is { } quest)
                new QuestForm(quest).Show(this);
        }

        private void StartAutoQuest()
        {
            if (_controller == null)
                return;
            _engine?.SetListening(true);
            _status.Text = _controller.Start(_engine) ? "Auto quest: " + _controller.State.Title : "No quest available.";
        }
    }
}
