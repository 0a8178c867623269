/*
 * Enumerations that select the game client's regional variant and the server family, backed by
 * byte or int with consecutive values from zero.
 */
namespace vBot.Core
{
    public enum GameClientType : byte
    {
        /// <summary>
        /// As the zero value, Japanese_Old is what an unassigned GameClientType field holds by
        /// default.
        /// </summary>
        Japanese_Old = 0,
        Thailand = 1,
        Vietnam = 2,
        Taiwan = 3,
        Vietnam193 = 4,
        Vietnam274 = 5,
        Chinese = 6,
        Global = 7,
        Turkey = 8,
        VTC_Game = 9,
        Korean = 10,
        RuSro = 11,
        Rigid = 12
    }
    
    public enum ServerType : int
    {
        VSRO188 = 0,
        BlackRogue = 1,
        ThSRO = 2,
        VSRO193 = 3,
        VSRO274 = 4,
        CSROSilkroadR = 5,
        JSRO = 6,
        ECSRO = 7,
        V1065 = 8,
        SilkroadR = 9
    }
    
    public enum SilkroadServerType : byte
    {
        VSRO = 0,
        RigidFiles = 1
    }
}
