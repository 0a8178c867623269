namespace vBot.Quest.Views
{
    /// <summary>A view that shows the tracked quests.</summary>
    internal interface IQuestView
    {
        void AddQuest(uint id);
        void RemoveQuest(uint id);
        bool HasQuest(uint id);
    }
}
