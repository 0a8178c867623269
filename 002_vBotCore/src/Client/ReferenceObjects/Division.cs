using System.Collections.Generic;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// One division of DIVISIONINFO.TXT with the gateway servers it lists.
/// </summary>
public class Division
{
    public string Name { get; set; }
    public List<string> GatewayServers { get; set; }
}
