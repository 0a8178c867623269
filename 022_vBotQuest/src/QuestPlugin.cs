/*
 * Sets up a tabbed plugin for tracking and automating quests. Initialize loads the bundled quest
 * data, builds its index, creates an AutoQuestController and a QuestDeliveryEngine, and attaches
 * both to the shared QuestPanel view. Event subscriptions then route manual tracking commands,
 * tracking resets, automation reset or stop requests, and quest-accept notifications to those two
 * objects.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Plugins;
using vBot.Quest.Data;
using vBot.Quest.Engine;
using vBot.Quest.Diagnostics;
using vBot.Quest.UI;

namespace vBot.Quest
{
    public class QuestPlugin : IPlugin
    {
        public string InternalName => LanguageResources.TAB_NAME;
        public string DisplayName => LocalizationManager.T(LanguageResources.TAB_NAME);
        public bool DisplayAsTab => true;
        public int Index => 0;
        public bool RequireIngame => false;

        /// <summary>
        /// Both stay null until Initialize assigns them, and every handler checks for null, so an
        /// event that arrives earlier does nothing.
        /// </summary>
        private AutoQuestController? _autoQuest;
        private QuestDeliveryEngine? _runtime;

        public void Initialize()
        {
            LocalizationManager.LoadLanguage(LocalizationManager.DefaultLanguage);

            QuestStore store = QuestDatabaseLoader.LoadBundled();
            store.BuildIndex();

            _autoQuest = new AutoQuestController(store);
            QuestPanel.View.AttachController(_autoQuest);

            _runtime = new QuestDeliveryEngine();
            QuestPanel.View.AttachEngine(_runtime);

            // The Default botbase's CustomQuest script command hands its quest (id, NPC, place,
            // reward, deliver) to the quest tab under this name.
            EventManager.SubscribeEvent("CustomQuestTab.Track",
                new Action<uint, string, float, float, int, uint, bool>(HandleManualCommand));
            EventManager.SubscribeEvent("OnQuestTrackingReset", new Action(SetAutomaticTrackingState));

            // Chapters counts every loaded entry, while missions counts only the regular ones, so
            // 120 entries with 100 regular missions log as "120 chapters, 100 missions".
            BotLog.WriteLine(LogCategory.System,
                $"Quest Tracker loaded {store.AllMissions.Count} chapters, " +
                $"{store.AllMissions.Count(m => m.IsRegularMission)}" +
                " missions.");

            EventManager.SubscribeEvent("OnQuestAutomationReset", new Action(ResetAutomation));
            EventManager.SubscribeEvent("OnQuestAutomationStop", new Action(StopAutomation));
            // A quest taken at its NPC is handed in on the next talk.
            EventManager.SubscribeEvent("AddQuest", new Action(() => System.Threading.Tasks.Task.Run(() => _runtime?.TryDeliver())));
        }

        /// <summary>
        /// The mission key is the reference quest's CodeName when the lookup finds one, and
        /// otherwise the decimal id, so an unknown id 5021 becomes "5021".
        /// </summary>
        private void HandleManualCommand(uint missionId, string command, float x, float y, int mapId, uint objectId, bool on)
        {
            if (_runtime is null)
                return;

            RefQuest? refQuest = DatabaseBridge.GetReferenceObject<RefQuest>(missionId);
            string missionKey = refQuest?.CodeName ?? missionId.ToString();

            _runtime.ApplyManualCommand(missionId, missionKey, command, x, y, mapId, objectId, on);
        }

        /// <summary>
        /// Pending work is cleared before listening is switched off.
        /// </summary>
        private void SetAutomaticTrackingState()
        {
            _runtime?.ResetPending();
            if (_runtime is not null)
            {
                _runtime.SetListening(false);
            }
        }

        private void ResetAutomation()
        {
            _autoQuest?.Reset();
            _runtime?.Clear();
        }

        /// <summary>
        /// The controller is stopped, disabled and cleared only while it is running, but the engine
        /// is cancelled either way.
        /// </summary>
        private void StopAutomation()
        {
            if (_autoQuest is not null && _autoQuest.IsRunning)
            {
                _autoQuest.Stop();
                _autoQuest.SetEnabled(false);
                _autoQuest.ClearState();
            }

            _runtime?.Cancel();
        }

        /// <summary>
        /// Translate works on this same static panel, which already has the controller and the
        /// engine attached.
        /// </summary>
        public System.Windows.Forms.Control View => QuestPanel.View;

        public void Translate()
        {
            LocalizationManager.TranslateObject(View, LocalizationManager.CurrentLanguage);
        }
    }
}
