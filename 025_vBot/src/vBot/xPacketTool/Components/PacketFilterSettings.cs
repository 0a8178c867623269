/*
 * Holds the xPacketTool settings as static properties stored through PlayerConfig under
 * "xPacketTool." keys, so every read goes back to the config store instead of a cached field. The
 * three flags default to false when no key is set. The ignored-ID list is stored as strings.
 * Adding and removing IDs goes through EditModeForm's filter list rather than the IgnoredPacketIds
 * property, and SaveFilters persists only after the license check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using vBot.Core;
using vBot.xPacketTool.Views;

namespace vBot.xPacketTool.Components
{
    internal class PacketFilterSettings
    {
        public static bool LogClientPackets
        {
            get => PlayerConfig.Get<bool>("xPacketTool.LogClientPackets", false);
            set => PlayerConfig.Set("xPacketTool.LogClientPackets", value);
        }

        public static bool LogServerPackets
        {
            get => PlayerConfig.Get<bool>("xPacketTool.LogServerPackets", false);
            set => PlayerConfig.Set("xPacketTool.LogServerPackets", value);
        }

        public static bool AutoFilter
        {
            // AutoFilter reads and writes the "LoggingEnabled" key, not an "AutoFilter" key.
            get => PlayerConfig.Get<bool>("xPacketTool.LoggingEnabled", false);
            set => PlayerConfig.Set("xPacketTool.LoggingEnabled", value);
        }

        public static List<ushort> IgnoredPacketIds
        {
            get
            {
                var values = PlayerConfig.GetArray<string>("xPacketTool.PacketFilters");
                // An entry that fails to parse becomes 0 and is then dropped, so 0 never comes
                // back from the getter; for example, ["12","x","0"] yields [12].
                return values.Select(v => ushort.TryParse(v, out var n) ? n : (ushort)0)
                            .Where(n => n != 0).ToList();
            }
            set
            {
                // IDs are written as decimal strings, which is the form the getter parses back.
                var strings = value.Select(n => n.ToString()).ToList();
                PlayerConfig.Set("xPacketTool.PacketFilters", strings);
            }
        }

        public static void AddIgnoredPacket(ushort filter)
        {
            var list = EditModeForm.GetPacketFilters();
            // Returning early keeps each ID in the list at most once, and it also skips the save
            // when nothing changed.
            if (list.Contains(filter)) return; // duplicate guard
            list.Add(filter);
            EditModeForm.SaveFiltersSafely(list);
        }

        public static void RemoveIgnoredPacket(ushort filter)
        {
            var list = EditModeForm.GetPacketFilters();
            // Removing an ID that is not in the list leaves it unchanged, but the list is still
            // saved.
            list.Remove(filter);
            EditModeForm.SaveFiltersSafely(list);
        }

        public static void SaveFilters()
        {
            try
            {
                // When the license check fails, the method returns without saving or logging
                // anything.
                if (!VBot.Auth.License.CheckLicense()) return; // Lisans kontrolü
                EditModeForm.SaveFiltersToConfig();
            }
            catch (Exception ex)
            {
                // Exceptions from the license check or the save are logged and swallowed, so
                // callers never see a failure.
                Logger.Error("[xPacketTool] SaveFilters error: " + ex.Message);
            }
        }
    }
}
