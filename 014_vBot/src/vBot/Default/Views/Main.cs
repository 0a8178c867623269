namespace vBot.Default.Views
{
    /// <summary>
    /// The Default botbase's tab: a split view whose left panel the main window fills with the
    /// character sidebar.
    /// </summary>
    public class Main : UserControl
    {
        private readonly SplitContainer splitContainer;

        public Main()
        {
            splitContainer = new SplitContainer
            {
                Name = "splitContainer",
                Dock = DockStyle.Fill,
                Size = new Size(800, 500),
                FixedPanel = FixedPanel.Panel1,
                SplitterDistance = 570 // the character sidebar (560) and the panel's padding
            };
            Controls.Add(splitContainer);
        }
    }
}
