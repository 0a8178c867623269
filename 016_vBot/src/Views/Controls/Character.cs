/*
 * Shows the current character's stats in a HUD strip. The constructor subscribes handlers to
 * dispatcher events, and each handler reads CharacterProvider.Current and writes to one label or
 * gauge. The language-change event runs OnLoadCharacter, which refreshes every field at once.
 * Logout resets everything to zeros. Subscriptions are removed when the handle is destroyed,
 * except during handle recreation. Only OnStatusChanged marshals itself onto the UI thread.
 */
using vBot.Core.Controls;
using System;

namespace vBot.Views.Controls
{
    public partial class Character : DoubleBufferedControl
    {
        /// <summary>
        /// True between SubscribeEvents and UnsubscribeEvents, so neither registers or removes the
        /// handlers twice.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Clamps the inputs before assigning them: maximum is raised to at least 1, and value is
        /// kept in 0..maximum. For example, value 150 with maximum 100 gives 100/100; value 5 with
        /// maximum 0 gives 1/1. Maximum is set before Value, so the value is applied against the
        /// new range.
        /// </summary>
        private static void UpdateGauge(GaugeControl gauge, int value, int maximum)
        {
            if (gauge == null)
                return;

            if (maximum < 1)
                maximum = 1;

            if (value < 0)
                value = 0;
            else if (value > maximum)
                value = maximum;

            gauge.Maximum = maximum;
            gauge.Value = value;
        }

        public Character()
        {
            InitializeComponent();
            // No refresh happens here, so the designer's sample texts stay visible until the first
            // event arrives.
            SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            if (_initialized)
                return;

            DispatcherManager.Manager.Subscribe(LanguageManager.STRINGS_CHANGED, new Action(OnLoadCharacter));
            DispatcherManager.Manager.Subscribe("Character.LoggingIn", new Action(OnLoggingIn));
            DispatcherManager.Manager.Subscribe("Character.LoggedOut", new Action(OnLoggedOut));
            DispatcherManager.Manager.Subscribe("Character.HealthChanged", new Action(OnStatusChanged));
            DispatcherManager.Manager.Subscribe("Character.CapacityChanged", new Action(OnCapacityChanged));
            DispatcherManager.Manager.Subscribe("Character.ManaChanged", new Action(OnStatusChanged));
            DispatcherManager.Manager.Subscribe("Character.ExperienceChanged", new Action(OnExperienceUpdated));
            DispatcherManager.Manager.Subscribe<byte>("Character.MagicLevelChanged", new Action<byte>(OnMagicLevelChanged));
            DispatcherManager.Manager.Subscribe("Character.SoulChanged", new Action(OnSoulChanged));

            _initialized = true;
        }
        private void UnsubscribeEvents()
        {
            if (!_initialized)
                return;

            DispatcherManager.Manager.Unsubscribe(LanguageManager.STRINGS_CHANGED, new Action(OnLoadCharacter));
            DispatcherManager.Manager.Unsubscribe("Character.HealthChanged", new Action(OnStatusChanged));
            DispatcherManager.Manager.Unsubscribe("Character.ExperienceChanged", new Action(OnExperienceUpdated));
            DispatcherManager.Manager.Unsubscribe("Character.CapacityChanged", new Action(OnCapacityChanged));
            DispatcherManager.Manager.Unsubscribe("Character.ManaChanged", new Action(OnStatusChanged));
            DispatcherManager.Manager.Unsubscribe("Character.LoggedOut", new Action(OnLoggedOut));
            DispatcherManager.Manager.Unsubscribe("Character.LoggingIn", new Action(OnLoggingIn));
            DispatcherManager.Manager.Unsubscribe("Character.SoulChanged", new Action(OnSoulChanged));
            DispatcherManager.Manager.Unsubscribe<byte>("Character.MagicLevelChanged", new Action<byte>(OnMagicLevelChanged));

            _initialized = false;
        }
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // RecreatingHandle is true when the handle is torn down only to be rebuilt, so
            // subscriptions are kept in that case and dropped only on real teardown.
            if (!RecreatingHandle)
                UnsubscribeEvents();

            base.OnHandleDestroyed(e);
        }

        private void OnMagicLevelChanged(byte magicLevel)
        {
            // The parameter is ignored and the level is read from the current character; a level
            // of 42 shows as "/42".
            labelNumberMana.Text = $"/{CharacterProvider.Current.MagicLevel}";
        }
        private void OnLoggingIn()
        {
            labelNumberMagic.Text = LanguageManager.Get("HUD.LOGGING_IN");
        }
        private void OnSoulChanged()
        {
            uint soul = CharacterProvider.Current.Soul;
            // "#,0" adds culture-specific thousands grouping, so 1234 shows as "1,234" under
            // en-US.
            labelCap.Text = soul.ToString("#,0");
        }
        private void OnCapacityChanged()
        {
            ulong capacity = CharacterProvider.Current.Cap;
            labelNumberSpeed.Text = capacity.ToString("#,0");
        }
        private void OnStatusChanged()
        {
            // Without a handle there is nothing to Invoke onto, so the update is dropped.
            if (!IsHandleCreated)
                return;

            if (InvokeRequired)
            {
                try
                {
                    // Re-runs this method on the UI thread; any exception from Invoke is swallowed
                    // and that update is skipped.
                    Invoke(new Action(OnStatusChanged));
                }
                catch
                {
                }
                return;
            }

            labelNumberHp.Text = CharacterProvider.Current.Speed.ToString();
            labelNumberExp.Text = CharacterProvider.Current.Stamina.ToString();

            // The speed and stamina labels above are updated regardless; the gauges wait until
            // both maxima are nonzero.
            if (CharacterProvider.Current.MaxHP == 0)
                return;

            if (CharacterProvider.Current.MaxMana == 0)
                return;

            // HP is drawn in progressBarLevel and mana in progressBarHealth.
            UpdateGauge(progressBarLevel, CharacterProvider.Current.HP, CharacterProvider.Current.MaxHP);
            UpdateGauge(progressBarHealth, CharacterProvider.Current.Mana, CharacterProvider.Current.MaxMana);
        }
        private void OnExperienceUpdated()
        {
            int current = 0, max = 0;
            // Both values start at 0 and are filled by reference; UpdateGauge turns a max of 0
            // into 1.
            CharacterProvider.Current.GetExperienceProgress(ref current, ref max);

            UpdateGauge(progressBarMana, current, max);
        }
        private void OnLoadCharacter()
        {
            // With no current character, the display is left unchanged.
            if (CharacterProvider.Current is null)
                return;

            labelNumberMagic.Text = CharacterProvider.Current.Name;

            // Runs every per-field handler so the whole strip matches the current character.
            OnStatusChanged();
            OnSoulChanged();
            OnMagicLevelChanged(CharacterProvider.Current.MagicLevel);
            OnExperienceUpdated();
            OnCapacityChanged();
        }
        private void OnLoggedOut()
        {
            labelNumberMagic.Text = LanguageManager.Get("HUD.NOT_LOGGED_IN");

            labelNumberSpeed.Text = "0";
            labelNumberExp.Text = "0";
            labelNumberMana.Text = "0";
            labelCap.Text = "0";
            labelNumberHp.Text = "0";

            // Values are zeroed before the maxima drop to 1, so no value is ever above its
            // maximum.
            progressBarLevel.Value = 0;
            progressBarMana.Value = 0;
            progressBarHealth.Value = 0;

            progressBarLevel.Maximum = 1;
            progressBarMana.Maximum = 1;
            progressBarHealth.Maximum = 1;
        }
    }
}
