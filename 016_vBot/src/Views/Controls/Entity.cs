/*
 * Shows the current target in a small panel with its name, a health bar and a line for monster
 * dialog or an open NPC conversation. The constructor subscribes one handler per named EventHub
 * event, and those handlers drive the labels and bar. The subscriptions are dropped when the
 * window handle is destroyed for good. Every health change goes through UpdateHealthBar, which
 * clamps values so the ProgressBar never receives an out-of-range value.
 */
using System;
using System.Windows.Forms;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Views.Controls
{
    public partial class Entity : Core.Controls.DoubleBufferedControl
    {
        /// <summary>
        /// Subscribe and unsubscribe both use these constants, so each pair of calls names the same
        /// event.
        /// </summary>
        private const string TargetChangedEvent = "TargetChanged";
        private const string CreatureUpdatedEvent = "CreatureUpdated";
        private const string TargetClearedEvent = "TargetCleared";
        private const string TargetRemovedEvent = "TargetRemoved";
        private const string SessionEndedEvent = "SessionEnded";
        private const string TargetPendingEvent = "TargetPending";

        /// <summary>
        /// Keeps subscriptions from being added twice or removed when none exist.
        /// </summary>
        private bool isSubscribed;

        public Entity()
        {
            InitializeComponent();
            SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            if (this.isSubscribed)
                return;

            EventHub.Subscribe(TargetChangedEvent, new Action<SpawnedBionic>(this.Entity_ShowAppearance));
            this.isSubscribed = true;
            EventHub.Subscribe(TargetRemovedEvent, new Action(this.Entity_TargetRemoved));
            EventHub.Subscribe(SessionEndedEvent, new Action(this.Entity_SessionEnded));
            EventHub.Subscribe(TargetClearedEvent, new Action(this.Entity_TargetCleared));
            EventHub.Subscribe(TargetPendingEvent, new Action(this.Entity_TargetPending));
            EventHub.Subscribe(CreatureUpdatedEvent, new Action<SpawnedBionic>(this.Entity_UpdateHealth));
        }

        private void UnsubscribeEvents()
        {
            if (!this.isSubscribed)
                return;

            EventHub.Unsubscribe(TargetChangedEvent, new Action<SpawnedBionic>(this.Entity_ShowAppearance));
            EventHub.Unsubscribe(TargetClearedEvent, new Action(this.Entity_TargetCleared));
            this.isSubscribed = false;
            EventHub.Unsubscribe(SessionEndedEvent, new Action(this.Entity_SessionEnded));
            EventHub.Unsubscribe(CreatureUpdatedEvent, new Action<SpawnedBionic>(this.Entity_UpdateHealth));
            EventHub.Unsubscribe(TargetRemovedEvent, new Action(this.Entity_TargetRemoved));
            EventHub.Unsubscribe(TargetPendingEvent, new Action(this.Entity_TargetPending));
        }

        /// <summary>
        /// WinForms can destroy and recreate the handle while the control stays alive. In that case
        /// the handlers are kept, because the constructor is the only place that subscribes again.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (!this.RecreatingHandle)
                this.UnsubscribeEvents();

            base.OnHandleDestroyed(e);
        }

        private void Entity_TargetPending()
        {
            this.nameLabel.Text = SlotHolder160.Translate("<status>");
        }

        /// <summary>
        /// For a player, the name uses the player formatter. Monsters get their dialog text and
        /// real health. Any other creature gets an empty bar, plus "&lt;dialog&gt;" when an NPC
        /// conversation is open and not closed.
        /// </summary>
        private void Entity_ShowAppearance(SpawnedBionic mockup)
        {
            this.eastEntityLabel.Text = string.Empty;
            SpawnedPlayer player = (mockup as SpawnedPlayer);
            if (player != null)
            {
                this.nameLabel.Text = Bionic.NameHelper.FormatPlayerName(player);
            }
            else
            {
                this.nameLabel.Text = ColorOTFormatter.Default.Format(mockup.Name, true);
            }
            SpawnedMonster monster = (mockup as SpawnedMonster);
            if (monster != null)
            {
                this.eastEntityLabel.Text = Monster.GetDialog(monster);
                this.UpdateHealthBar(monster.Health, monster.MaxHealth);
            }
            else
            {
                this.UpdateHealthBar(0, 0);
                DialogState state = CharacterProvider.Current.NpcTalk.CurrentDialogState;
                if (state != null)
                {
                    if (!state.IsClosed)
                    {
                        this.eastEntityLabel.Text = "<dialog>";
                    }
                }
            }
        }

        private void Entity_UpdateHealth(SpawnedBionic bionic)
        {
            // With no target, targetId is null, and the lifted comparison below treats null as
            // unequal, so the update is ignored.
            SpawnedBionic target = Bionic.BattleList.Target;
            uint? targetId = (target != null) ? new uint?(target.Id) : null;
            if (targetId != bionic.Id)
                return;

            // A dead creature empties the bar. A living creature that is not a monster leaves the
            // bar unchanged.
            if (!bionic.IsAlive)
            {
                this.UpdateHealthBar(0, 0);
                return;
            }

            SpawnedMonster monster = bionic as SpawnedMonster;
            if (monster != null)
            {
                this.UpdateHealthBar(monster.Health, monster.MaxHealth);
            }
        }

        private void Entity_TargetCleared()
        {
            this.Entity_RemoveAppearance();
        }

        private void Entity_TargetRemoved()
        {
            this.Entity_RemoveAppearance();
        }

        private void Entity_SessionEnded()
        {
            this.Entity_RemoveAppearance();
        }

        /// <summary>
        /// Clearing, removing the target and ending the session all reset the control to this same
        /// empty state.
        /// </summary>
        private void Entity_RemoveAppearance()
        {
            this.nameLabel.Text = SlotHolder160.Translate("Mockup");
            this.UpdateHealthBar(0, 0);
            this.eastEntityLabel.Text = "";
        }

        private void UpdateHealthBar(int health, int maxHealth)
        {
            // Maximum is at least 1, so (0, 0) gives Maximum 1 and Value 0, an empty bar. Value is
            // clamped into 0..maximum: health 150 with max 100 gives 100, and health -5 gives 0.
            int maximum = Math.Max(1, maxHealth);
            int value = Math.Min(Math.Max(0, health), maximum);
            // Maximum is set before Value, because ProgressBar rejects a Value above its current
            // Maximum.
            if (this.hpProgressBar.Maximum != maximum)
                this.hpProgressBar.Maximum = maximum;
            this.hpProgressBar.Value = value;
        }
    }
}
