/*
 * Same command as MoveToNpcCommand, exposed under a different name.
 */
namespace vBot.Default.Components
{
    internal class MoveToNpcVariantCommand : MoveToNpcCommand
    {
        public override string Name => LocalizedStrings.cwo(18731);
    }
}
