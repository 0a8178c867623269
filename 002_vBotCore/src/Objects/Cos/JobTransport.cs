/*
 * Job transport pet that adds nothing to the Cos base behaviour.
 */
using vBot.Core.Components;
using vBot.Core.Interfaces.Entities;
using vBot.Core.Objects.Trade;
using vBot.Core.Network;

namespace vBot.Core.Objects.Cos;

public class JobTransport : Cos
{
}
