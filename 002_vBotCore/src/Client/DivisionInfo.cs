/*
 * Reads the division list file from the server folder into a locale byte and a list of divisions,
 * each holding a name and its gateway server names. Load always returns an object; if the server
 * path is unset or the file cannot be found, it returns one with locale 0 and no divisions.
 */
using System.Collections.Generic;
using System.IO;
using vBot.Core.Client.ReferenceObjects;
using vBot.FileSystem;

namespace vBot.Core.Client;

public class DivisionInfo
{
    internal const string FileName = "DIVISIONINFO.TXT";

    public List<Division> Divisions { get; set; }
    public byte           Locale    { get; set; }
    
    internal static DivisionInfo Load()
    {
        var divInfo = new DivisionInfo()
        {
            Divisions = [],
            Locale    = 0,
        };

        if (Kernel.ServerPath is null)
        {
            Logger.Trace(LogCategory.FileSystem, "Server path is not set, div info cannot be loaded!");
            return divInfo;
        }
        
        if (!FileManager.GetFile(Kernel.ServerPath, FileName, out var divInfoFile))
        {
            FileManager.Trace("Failed to load div info");
            return divInfo;
        }

        using var reader = new BinaryReader(divInfoFile!.GetData());
        divInfo.Locale = reader.ReadByte();
        
        // The layout is a locale byte followed by a one-byte division count, so at most 255
        // divisions are read. Names are BinaryReader length-prefixed strings.
        var divCount = reader.ReadByte();
        for (var i = 0; i < divCount; i++)
        {
            var div = new Division()
            {
                Name           = reader.ReadString(),
                GatewayServers = [],
            };
            
            // A byte follows each division name and is read and discarded so the reader lands on
            // the gateway count.
            reader.ReadByte();

            var gwCount = reader.ReadByte();
            for (var j = 0; j < gwCount; j++)
            {
                var serverName = reader.ReadString();
                div.GatewayServers.Add(serverName);
                // The byte after each gateway name is skipped in the same way to reach the next
                // name.
                reader.ReadByte();
            }
            
            divInfo.Divisions.Add(div);
        }
        
        Logger.Debug("Successfully loaded div info: {divInfo}", divInfo);
        return divInfo;
    }
}
