/*
 * Starts the protection part by handing the plugin's Initialize call to PotionProtection.
 */
using vBot.Protection.Components.Core;

namespace vBot.Protection;

public partial class ProtectionPlugin
{
    public void Initialize() => PotionProtection.Initialize();
}
