/*
 * Shows the loaded character's name, level, health, mana, experience, strength, intelligence, gold
 * and skill points. It updates them when EventManager raises the named events it subscribes to on
 * construction. Every handler first re-posts itself to the UI thread with BeginInvoke when called
 * from another thread, then reads fresh values from CharacterProvider.GetCharacter() instead of
 * event arguments. OnLoadCharacter fills everything at once by calling the individual updaters,
 * while Reset and ClearCharacterName restore placeholders on disconnect or character selection.
 * Subscriptions are removed when the window handle is destroyed while the control is not yet
 * disposed.
 */
using System.Windows.Forms;
using vBot.Core.Controls;

namespace vBot.Views.Controls
{
    public partial class CharacterSidebarControl : DoubleBufferedControl
    {
        /// <summary>
        /// Guards SetupSidebar and DetachSidebar so handlers are registered at most once and
        /// removed only while registered.
        /// </summary>
        private bool _isSubscribed;
        
        public CharacterSidebarControl()
        {
            InitializeComponent();
            SetupSidebar();
        }
        
        /// <summary>
        /// Raises max to at least 1 and clamps amount into 0..max, then sets Maximum before Value
        /// so the new value fits the range. For example, amount 150 with max 100 shows 100 of 100,
        /// and amount 5 with max 0 shows 1 of 1.
        /// </summary>
        private static void SetSplitValue(GaugeControl bar, int amount, int max)
        {
            if (bar == null) return;
            
            if (max < 1)
                max = 1;
            
            if (amount < 0)
                amount = 0;
            else if (amount > max)
                amount = max;
            
            bar.Maximum = max;
            bar.Value = amount;
        }
        
        private void SetupSidebar()
        {
            if (_isSubscribed) return;
            
            // Each handler is wrapped in a new delegate; DetachSidebar builds matching delegates
            // over the same methods to remove them again.
            EventManager.SubscribeEvent("OnLoadCharacter", new System.Action(OnLoadCharacter));
            EventManager.SubscribeEvent("OnUpdateHPMP", new System.Action(UpdateStatistics));
            EventManager.SubscribeEvent("OnLevelUp", new System.Action<byte>(UpdateLevel));
            EventManager.SubscribeEvent("OnUpdateExperience", new System.Action(UpdateExperience));
            EventManager.SubscribeEvent("OnUpdateStats", new System.Action(UpdateStatistics));
            EventManager.SubscribeEvent("OnUpdateGold", new System.Action(UpdateGold));
            EventManager.SubscribeEvent("OnUpdateSkillPoints", new System.Action(UpdateSkillPoints));
            EventManager.SubscribeEvent("OnDisconnected", new System.Action(Reset));
            EventManager.SubscribeEvent("OnCharacterSelection", new System.Action(ClearCharacterName));
            
            _isSubscribed = true;
        }
        
        private void DetachSidebar()
        {
            if (!_isSubscribed) return;
            
            EventManager.UnsubscribeEvent("OnLoadCharacter", new System.Action(OnLoadCharacter));
            EventManager.UnsubscribeEvent("OnUpdateHPMP", new System.Action(UpdateStatistics));
            EventManager.UnsubscribeEvent("OnLevelUp", new System.Action<byte>(UpdateLevel));
            EventManager.UnsubscribeEvent("OnUpdateExperience", new System.Action(UpdateExperience));
            EventManager.UnsubscribeEvent("OnUpdateStats", new System.Action(UpdateStatistics));
            EventManager.UnsubscribeEvent("OnUpdateGold", new System.Action(UpdateGold));
            EventManager.UnsubscribeEvent("OnUpdateSkillPoints", new System.Action(UpdateSkillPoints));
            EventManager.UnsubscribeEvent("OnDisconnected", new System.Action(Reset));
            EventManager.UnsubscribeEvent("OnCharacterSelection", new System.Action(ClearCharacterName));
            
            _isSubscribed = false;
        }
        
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            // Handlers are detached only when the handle goes away before disposal; after disposal
            // the call is skipped.
            if (!IsDisposed)
            {
                DetachSidebar();
            }
            base.OnHandleDestroyed(e);
        }
        
        private void UpdateLevel(byte level)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action<byte>(UpdateLevel), level);
                return;
            }
            
            // Shows the level read from CharacterProvider; the level argument only carries the
            // call across threads.
            lblLevel.Text = $"Lv {CharacterProvider.GetCharacter().Level}";
        }
        
        private static string FallbackTitle => LanguageManager.GetLang("CharacterSidebarControl", "NoCharacter", "None");

        private void ClearCharacterName()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(ClearCharacterName));
                return;
            }
            
            lblPlayerTitle.Text = FallbackTitle;
        }
        
        private void UpdateSkillPoints()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(UpdateSkillPoints));
                return;
            }
            
            // N0 adds group separators and drops decimals, so 12345 becomes 12,345 under an
            // English culture.
            lblDPValue.Text = CharacterProvider.GetCharacter().SkillPoints.ToString("N0");
        }
        
        private void UpdateGold()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(UpdateGold));
                return;
            }
            
            lblWeaponValue.Text = CharacterProvider.GetCharacter().Gold.ToString("N0");
        }
        
        private void UpdateStatistics()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(UpdateStatistics));
                return;
            }
            
            // The labels are set first so strength and intelligence still refresh when the checks
            // below skip the bars.
            lblAPValue.Text = CharacterProvider.GetCharacter().Intelligence.ToString();
            lblStamValue.Text = CharacterProvider.GetCharacter().Strength.ToString();
            
            // A zero maximum health or mana leaves both bars at their previous values instead of
            // drawing a bar with no range.
            if (CharacterProvider.GetCharacter().MaximumHealth == 0) return;
            if (CharacterProvider.GetCharacter().MaximumMana == 0) return;
            
            SetSplitValue(mapPositionBar, CharacterProvider.GetCharacter().Health, CharacterProvider.GetCharacter().MaximumHealth);
            SetSplitValue(coordinateBar, CharacterProvider.GetCharacter().Mana, CharacterProvider.GetCharacter().MaximumMana);
        }
        
        private void UpdateExperience()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(UpdateExperience));
                return;
            }
            
            // GetExperience fills both values through ref parameters; SetSplitValue then clamps
            // them, so a maximum of 0 still yields a bar range of 1.
            int current = 0, maximum = 0;
            CharacterProvider.GetCharacter().GetExperience(ref current, ref maximum);
            SetSplitValue(partnerCoordinateBar, current, maximum);
        }
        
        private void OnLoadCharacter()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(OnLoadCharacter));
                return;
            }
            
            var charInfo = CharacterProvider.GetCharacter();
            // Nothing changes when no character is loaded.
            if (charInfo == null) return;
            
            lblPlayerTitle.Text = charInfo.Name;
            
            // These calls already run on the UI thread, so none of them re-posts itself.
            UpdateGold();
            UpdateLevel(charInfo.Level);
            UpdateExperience();
            UpdateStatistics();
            UpdateSkillPoints();
        }
        
        private void Reset()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(Reset));
                return;
            }
            
            lblPlayerTitle.Text = FallbackTitle;
            
            // Placeholders remain until the next OnLoadCharacter refills the labels.
            lblLevel.Text = "-";
            lblStamValue.Text = "-";
            lblAPValue.Text = "-";
            lblWeaponValue.Text = "-";
            lblDPValue.Text = "-";
            
            // Bars are emptied with a range of 1 so none is left with a zero maximum.
            SetSplitValue(mapPositionBar, 0, 1);
            SetSplitValue(coordinateBar, 0, 1);
            SetSplitValue(partnerCoordinateBar, 0, 1);
        }
    }
}
