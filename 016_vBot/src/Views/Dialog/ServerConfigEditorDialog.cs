/*
 * A small window listing the saved server profiles by name, with a Remove button that deletes the
 * selected profile and reloads the list. It is obtained only through CreateForManagement.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;

namespace vBot.Views.Dialog
{
    /// <summary>
    /// Manages the saved server profiles: lists them and removes the selected one.
    /// </summary>
    public class ServerConfigEditorDialog : Form
    {
        private readonly ListBox _profiles = new ListBox { Dock = DockStyle.Fill };
        private readonly Button _removeButton = new Button { Text = "Remove", Dock = DockStyle.Bottom };

        /// <summary>
        /// Private, so windows are created only through CreateForManagement.
        /// </summary>
        private ServerConfigEditorDialog()
        {
            Text = "Server Configurations";
            ClientSize = new Size(300, 220);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(_profiles);
            Controls.Add(_removeButton);
            _removeButton.Click += OnRemoveClick;
            // Fills the list once at creation, so profiles added while the window is open are not
            // shown until the next refresh.
            RefreshProfiles();
        }

        public static ServerConfigEditorDialog CreateForManagement() => new ServerConfigEditorDialog();

        private void RefreshProfiles()
        {
            _profiles.Items.Clear();
            _profiles.Items.AddRange(ServerConfig.GetConfigNames());
        }

        private void OnRemoveClick(object sender, EventArgs e)
        {
            // Nothing happens when no item is selected.
            if (_profiles.SelectedItem is string name)
            {
                ServerConfigManager.Remove(name);
                // Reloads from ServerConfig after removing, so the list shows what is stored and
                // the removed name disappears.
                RefreshProfiles();
            }
        }
    }
}
