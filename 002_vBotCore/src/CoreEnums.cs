namespace vBot.Core
{
    /// <summary>
    /// Byte-backed, so every member value must stay within 0 to 255.
    /// </summary>
    public enum GameClientType : byte
    {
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
    
    /// <summary>
    /// Explicit values keep each member's number fixed if members are added or reordered.
    /// </summary>
    public enum LogCategory : int
    {
        General = 0,
        System = 1,
        Login = 2,
        Status = 3,
        Combat = 4,
        Skills = 5,
        Loot = 6,
        Inventory = 7,
        Quests = 8,
        Trade = 9,
        Party = 10,
        Alchemy = 11,
        Chat = 12,
        Script = 13,
        Attack = 14,
        Gold = 15,
        Exp = 16,
        CustomScript = 17
    }
    
    /// <summary>
    /// Notify is 0, so a default LogLevel is Notify.
    /// </summary>
    public enum LogLevel : int
    {
        Notify = 0,
        Debug = 1,
        Error = 2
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
