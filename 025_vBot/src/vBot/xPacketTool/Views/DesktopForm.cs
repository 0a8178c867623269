/*
 * Shows the packet logger's lines, edits its direction, byte and opcode-list settings, and sends
 * hand-typed packets. DesktopForm is kept as one instance and rebuilt only after disposal. It
 * fills its boxes from PacketFilterSettings and PacketLogger before wiring handlers; after that,
 * each box writes straight back to them. OnLineLogged marshals each line to the UI thread when
 * needed and caps the list. EditModeForm copies the opcode list and its mode between the stored
 * settings and the logger in either direction.
 */
using System.Globalization;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.xPacketTool.Components;

namespace vBot.xPacketTool.Views
{
    /// <summary>
    /// The packet tool's panel: the packets PacketLogger reports, the filters (directions, bytes,
    /// opcode list and its mode, kept in PacketFilterSettings) and a box that sends a packet.
    /// </summary>
    internal sealed class DesktopForm : UserControl
    {
        /// <summary>
        /// The oldest lines are dropped once the log holds more than this many.
        /// </summary>
        private const int MaxLines = 1000;

        private readonly CheckBox checkClient = new() { Text = "Client → Server", AutoSize = true };
        private readonly CheckBox checkServer = new() { Text = "Server → Client", AutoSize = true };
        private readonly CheckBox checkBytes = new() { Text = "Show bytes", AutoSize = true };
        private readonly CheckBox checkExclude = new() { Text = "Listed opcodes are hidden (else only they show)", AutoSize = true };
        private readonly TextBox textFilterOpcode = new() { Width = 60 };
        private readonly Button buttonAddFilter = new() { Text = "Add", AutoSize = true };
        private readonly Button buttonRemoveFilter = new() { Text = "Remove", AutoSize = true };
        private readonly ListBox listFilters = new() { Dock = DockStyle.Right, Width = 90 };
        private readonly ListBox listLog = new() { Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };
        private readonly TextBox textOpcode = new() { Width = 60 };
        private readonly TextBox textBytes = new() { Width = 300 };
        private readonly CheckBox checkEncrypted = new() { Text = "Encrypted", AutoSize = true };
        private readonly ComboBox comboDestination = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly Button buttonSend = new() { Text = "Send", AutoSize = true };
        private readonly Button buttonClear = new() { Text = "Clear", AutoSize = true };

        private static DesktopForm instance;

        internal static Control Instance()
        {
            // A disposed panel is replaced, so callers always get a live control.
            if (instance == null || instance.IsDisposed)
                instance = new DesktopForm();
            return instance;
        }

        private DesktopForm()
        {
            Name = "xPacketTool";
            Dock = DockStyle.Fill;
            comboDestination.Items.AddRange(new object[] { "Server", "Client" });
            comboDestination.SelectedIndex = 0;

            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            filters.Controls.AddRange(new Control[] { checkClient, checkServer, checkBytes, checkExclude, new Label { Text = "Opcode", AutoSize = true }, textFilterOpcode, buttonAddFilter, buttonRemoveFilter, buttonClear });
            var send = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            send.Controls.AddRange(new Control[] { new Label { Text = "Opcode", AutoSize = true }, textOpcode, new Label { Text = "Bytes", AutoSize = true }, textBytes, checkEncrypted, comboDestination, buttonSend });
            // The first control added docks last, so listLog fills the space left by the
            // right-hand filter list and the top and bottom rows; changing this order changes the
            // layout.
            Controls.Add(listLog);
            Controls.Add(listFilters);
            Controls.Add(send);
            Controls.Add(filters);

            // Runs before the handlers below are attached, so filling the boxes writes nothing
            // back. Later reloads from OnLoadCharacter do fire them, writing the same values back.
            LoadSettings();

            checkClient.CheckedChanged += (_, _) => PacketFilterSettings.LogClientPackets = checkClient.Checked;
            checkServer.CheckedChanged += (_, _) => PacketFilterSettings.LogServerPackets = checkServer.Checked;
            checkBytes.CheckedChanged += (_, _) => PacketLogger.ShowBytes = checkBytes.Checked;
            // This one box sets both the stored AutoFilter and the logger's LogEnabled, keeping
            // the two equal.
            checkExclude.CheckedChanged += (_, _) => PacketFilterSettings.AutoFilter = PacketLogger.LogEnabled = checkExclude.Checked;
            buttonAddFilter.Click += (_, _) => ChangeFilter(PacketFilterSettings.AddIgnoredPacket);
            buttonRemoveFilter.Click += (_, _) => ChangeFilter(PacketFilterSettings.RemoveIgnoredPacket);
            buttonClear.Click += (_, _) => listLog.Items.Clear();
            buttonSend.Click += (_, _) => SendPacket();

            PacketLogger.LineLogged += OnLineLogged;
            // Detaches on dispose so the logger stops calling this panel.
            Disposed += (_, _) => PacketLogger.LineLogged -= OnLineLogged;
            PacketLogger.Start();
            // The view is built while the character loads, before its config does: it reads it again then.
            EventManager.SubscribeEvent("OnLoadCharacter", new Action(OnLoadCharacter));
            Disposed += (_, _) => EventManager.UnsubscribeEvent("OnLoadCharacter", new Action(OnLoadCharacter));
        }

        private void OnLoadCharacter()
        {
            // Calls from another thread are queued onto the UI thread, because the boxes may only
            // be changed there.
            if (InvokeRequired)
                BeginInvoke(new Action(LoadSettings));
            else
                LoadSettings();
        }

        /// <summary>The boxes, the list's mode and the list from the character's config, into the logger too.</summary>
        private void LoadSettings()
        {
            // The logger gets the stored mode and list first, so the box below that reads
            // PacketLogger.LogEnabled sees the stored AutoFilter.
            EditModeForm.LoadFiltersFromConfig();
            checkClient.Checked = PacketFilterSettings.LogClientPackets;
            checkServer.Checked = PacketFilterSettings.LogServerPackets;
            checkBytes.Checked = PacketLogger.ShowBytes;
            checkExclude.Checked = PacketLogger.LogEnabled;
            RefreshFilterList();
        }

        /// <summary>Hex opcode, with or without "0x"; null when it is not one.</summary>
        internal static ushort? ParseOpcode(string text)
        {
            // Null becomes empty and then fails to parse. HexNumber accepts no prefix, hence the
            // strip: "0x00FF" becomes "00FF", which is 255. Anything over FFFF fails.
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);
            return ushort.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var opcode) ? opcode : null;
        }

        /// <summary>Hex bytes separated by spaces ("0A FF 01"); null when one is not a byte.</summary>
        internal static byte[] ParseBytes(string text)
        {
            // Spaces and commas both separate, and empty parts are dropped, so "0A, FF 1" gives
            // {0x0A, 0xFF, 0x01}. Empty text gives an empty array rather than null, so a packet
            // without data passes.
            var parts = (text ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var data = new byte[parts.Length];
            for (var i = 0; i < parts.Length; i++)
                if (!byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                    return null;
            return data;
        }

        private void ChangeFilter(Action<ushort> change)
        {
            // A typed opcode wins; otherwise the selected entry, stored as "0x00FF", is parsed
            // back. With neither, nothing changes.
            var opcode = ParseOpcode(textFilterOpcode.Text) ?? (listFilters.SelectedItem is string item ? ParseOpcode(item) : null);
            if (opcode == null)
                return;
            change(opcode.Value);
            RefreshFilterList();
        }

        private void RefreshFilterList()
        {
            listFilters.Items.Clear();
            // X4 pads to four digits (10 shows as 0x000A), a form that ParseOpcode reads back.
            foreach (var opcode in PacketLogger.FilteredIds)
                listFilters.Items.Add($"0x{opcode:X4}");
        }

        private void SendPacket()
        {
            var opcode = ParseOpcode(textOpcode.Text);
            var data = ParseBytes(textBytes.Text);
            if (opcode == null || data == null)
            {
                // Bad input is reported as a line in the log rather than in a dialog.
                OnLineLogged("Send error: the opcode and bytes are hex, e.g. 7025 and 0A FF");
                return;
            }
            // Destination index 0 is Server and index 1 is Client, matching the order the items
            // were added in the constructor.
            PacketLogger.LogPacket(opcode.Value, data, checkEncrypted.Checked, comboDestination.SelectedIndex == 0 ? PacketDestination.Server : PacketDestination.Client);
        }

        private void OnLineLogged(string line)
        {
            // Lines that arrive after disposal are dropped instead of touching a dead control.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Re-enters itself on the UI thread with the same line.
                BeginInvoke(new Action<string>(OnLineLogged), line);
                return;
            }
            listLog.Items.Add(line);
            // With the cap at 1000, the 1001st line removes the first, so the count never exceeds
            // 1000; TopIndex then scrolls to the newest line.
            if (listLog.Items.Count > MaxLines)
                listLog.Items.RemoveAt(0);
            listLog.TopIndex = listLog.Items.Count - 1;
        }
    }

    /// <summary>The opcode list and its mode, between PacketFilterSettings and PacketLogger.</summary>
    internal static class EditModeForm
    {
        /// <summary>
        /// Returns the stored list from PacketFilterSettings as is.
        /// </summary>
        internal static List<ushort> GetPacketFilters() => PacketFilterSettings.IgnoredPacketIds;

        /// <summary>Stores the list and hands it to the logger; a failure is logged.</summary>
        internal static void SaveFiltersSafely(List<ushort> filters)
        {
            try
            {
                // Settings are written before the logger, so if storing throws, the logger keeps
                // its old list and only the error is logged.
                PacketFilterSettings.IgnoredPacketIds = filters;
                PacketLogger.FilteredIds = filters;
            }
            catch (Exception ex)
            {
                Logger.Error("[xPacketTool] Saving filters failed: " + ex.Message);
            }
        }

        internal static void LoadFiltersFromConfig()
        {
            // Copies the config into the logger; SaveFiltersToConfig below does the reverse.
            PacketLogger.LogEnabled = PacketFilterSettings.AutoFilter;
            PacketLogger.FilteredIds = PacketFilterSettings.IgnoredPacketIds;
        }

        internal static void SaveFiltersToConfig()
        {
            PacketFilterSettings.AutoFilter = PacketLogger.LogEnabled;
            PacketFilterSettings.IgnoredPacketIds = PacketLogger.FilteredIds;
        }
    }
}
