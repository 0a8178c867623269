/*
 * Named skill stages; Idle is zero, so a default-initialised stage reads as Idle.
 */
namespace vBot.Skills.Components
{
    internal enum SkillStage
    {
        Idle,

        Ready,

        Charging,

        Casting,

        Recovering,

        Interrupted,

        Finished,
    }
}
