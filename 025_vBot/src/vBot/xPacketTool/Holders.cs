using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Plugins;
using vBot.xPacketTool.Views;

namespace vBot.xPacketTool
{
    /// <summary>The packet tool's view: the panel ErrorPanelHost keeps.</summary>
    internal static class PacketToolView
    {
        internal static Control GetView() => ErrorPanelHost.ErrorPanel;
    }

    internal static class LocalizationTarget
    {
        internal static Control From(IPlugin plugin) => plugin.View;
    }

    internal static class LanguageSettings
    {
        internal static string Current() => Language.GetString("Language");
    }

    /// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
    internal static class Localizer
    {
        internal static void Apply(Control target, string language)
        {
        }
    }

    internal static class PacketExtensions
    {
        public static void Send(this Packet packet, PacketDestination destination) => PacketManager.SendPacket(packet, destination);
    }
}

namespace VBot.Auth
{
    /// <summary>The licence of the session the core's AuthService holds.</summary>
    internal static class License
    {
        internal static bool CheckLicense() => vBot.Core.Auth.AuthService.IsLicenseValid;
    }
}
