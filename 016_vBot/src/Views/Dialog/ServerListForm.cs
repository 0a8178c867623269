/*
 * Shows the game's servers in three columns, name, players out of maximum, and Online or Offline,
 * fetched when the window loads from the gateway of the active server profile. A missing profile
 * leaves the list empty, and a failed fetch is logged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Views.Dialog;

namespace vBot.Views
{
    /// <summary>
    /// The game's server list from the profile's gateway: name, load and state of each server.
    /// </summary>
    public class ServerListForm : Form
    {
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public ServerListForm()
        {
            Text = "Servers";
            ClientSize = new Size(360, 240);
            _list.Columns.Add("Name", 180);
            _list.Columns.Add("Players", 90);
            _list.Columns.Add("State", 80);
            Controls.Add(_list);
            Load += OnLoad;
        }

        /// <summary>
        /// Without an active profile the list simply stays empty.
        /// </summary>
        private async void OnLoad(object sender, EventArgs e)
        {
            ServerConfig config = Kernel.ServerConfig;
            if (config == null)
                return;

            try
            {
                // The await resumes on the UI thread, so the list can be filled directly after it.
                var servers = await ServerListFetcher.FetchServerListAsync(config.GatewayAddress, config.Port, config.Version);
                foreach (var server in servers)
                    _list.Items.Add(new ListViewItem(new[] { server.Name, $"{server.PlayerCount}/{server.MaxPlayers}", server.IsOnline ? "Online" : "Offline" }));
            }
            catch (Exception ex)
            {
                // Any failure is logged with a "[ServerList]" prefix; rows already added stay in
                // the list.
                Core.Log.Error("[ServerList] " + ex.Message);
            }
        }
    }
}
