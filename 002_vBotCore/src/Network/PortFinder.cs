/*
 * Returns the first port, stepping from start, that no active TCP listener uses, or 0 when every
 * candidate is taken.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;


// ReSharper disable All

namespace vBot.Core.Network;

internal class PortFinder
{
    public static ushort GetFreePort(ushort start, ushort end, ushort step)
    {
        ushort freePort = 0;

        var porty = 
            IPGlobalProperties
                .GetIPGlobalProperties()
                .GetActiveTcpListeners()
                .Select<IPEndPoint, int>(static a => a.Port)
            .ToList();

        // end is exclusive: with start 5000, end 5010 and step 5, only 5000 and 5005 are checked.
        for (var i = start; i < end; i += step)
            if (!porty.Contains(i))
            {
                freePort = i;
                break;
            }

        return freePort;
    }
}
