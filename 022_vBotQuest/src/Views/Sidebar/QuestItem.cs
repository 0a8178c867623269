/*
 * A one-line label for a tracked quest that fixes its text when built and keeps the quest id.
 */
using System.Drawing;
using System.Windows.Forms;
using vBot.Core;
using vBot.Quest.Data;

namespace vBot.Quest.Views.Sidebar
{
    /// <summary>One tracked quest in the tracking panel: its name, one row high.</summary>
    internal sealed class QuestItem : Label
    {
        public QuestItem(uint id)
        {
            QuestId = id;
            Height = 24;
            ForeColor = Color.White;
            TextAlign = ContentAlignment.MiddleLeft;
            Padding = new Padding(8, 0, 0, 0);
            // Takes the name from QuestStore first, then the reference quest's NameString, then
            // the id's digits. The null-conditionals let a missing store or manager fall through
            // to the next choice instead of throwing.
            Text = QuestStore.Instance?.FindById(id)?.Name ?? Game.ReferenceManager?.GetRefQuest(id)?.NameString ?? id.ToString();
        }

        public uint QuestId { get; }
    }
}
