/*
 * Keeps the quest sidebar in step with the tracked quest ids saved in the player config. Rows
 * whose ids left the saved list are removed. At most the first four saved ids become
 * TrackedQuests, and a row is added for each one that is not shown yet. Every control change and
 * the final DoResize go through InvokeSafe.
 */
using System.Linq;
using vBot.Core;

namespace vBot.Quest.Views
{
    internal sealed partial class QuestPanel
    {
        /// <summary>Shows the tracked quests saved in the player config.</summary>
        public void RefreshQuests()
        {
            var saved = PlayerConfig.GetArray<uint>("vBot.QuestLog.TrackedQuests", ',').ToList();
            foreach (var id in TrackedQuests.Except(saved).ToList())
                InvokeSafe(() => _QuestSidebar.Controls.RemoveByKey(id.ToString()));
            TrackedQuests = saved.Take(4).ToList();
            foreach (var id in TrackedQuests)
                InvokeSafe(() =>
                {
                    // Skips ids that already have a row, so repeated refreshes add no duplicates.
                    if (HasQuest(id)) return;
                    var item = new Sidebar.QuestItem(id) { Name = id.ToString(), Dock = System.Windows.Forms.DockStyle.Top, Tag = id };
                    _QuestSidebar.Controls.Add(item);
                    // Index 0 docks last among Top-docked controls, so each new row lands below
                    // the rows already there.
                    _QuestSidebar.Controls.SetChildIndex(item, 0);
                });
            InvokeSafe(DoResize);
        }
    }
}
