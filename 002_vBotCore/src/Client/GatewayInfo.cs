/*
 * Loads the gateway port from the first line of the port file in the server folder, leaving Port
 * at 0 when the path, file or number is missing.
 */
using System.IO;
using vBot.FileSystem;

namespace vBot.Core.Client;

public class GatewayInfo
{
    internal const string Filename = "GATEPORT.TXT";

    public ushort Port { get; set; }

    internal static GatewayInfo Load()
    {
        var gateInfo = new GatewayInfo();

        if (Kernel.ServerPath is null)
        {
            Logger.Trace(LogCategory.FileSystem, "Server path is not set, gate info cannot be loaded!");
            return gateInfo;
        }
        
        if (!FileManager.GetFile(Kernel.ServerPath, Filename, out var gateFile))
        {
            FileManager.Trace("Failed to load gate info");
            return gateInfo;
        }

        // An empty file gives a null line and fails the parse. Text such as "70000" fails because
        // it is out of ushort range, while " 15779 " parses to 15779.
        if (!ushort.TryParse(new StreamReader(gateFile!.GetData(), System.Text.Encoding.Default).ReadLine(), out var port))
        {
            FileManager.Trace("Failed to parse gate info port");
            return gateInfo;
        }

        gateInfo.Port = port;
        
        Logger.Debug("Successfully loaded gate info: {gateInfo}", gateInfo);
        return gateInfo;
    }
}
