/*
 * Byte-, short- and int-backed enums name the codes used for alchemy requests, item reference
 * attributes, level requirements and skill parameters, and four of them are marked as flags types.
 */
namespace vBot.Core.Client.ReferenceObjects
{
    public enum AlchemyAction : byte
    {
        Cancel = 1,
        Fuse = 2,
        SocketCreate = 3,
        SocketRemove = 4
    }

    public enum AlchemyType : byte
    {
        Disjoin = 1,
        Manufacture = 2,
        Elixir = 3,
        MagicStone = 4,
        AttributeStone = 5,
        AdvancedElixirOrSocketCreate = 8,
        SocketInsert = 9,
        SocketRemove = 10,
        EnhancerElixir = 19
    }
    
    /// <summary>
    /// Storage, GuildStorage and PetInventory each take one high bit, and Bit4 to Bit0 name the
    /// five low bits. Exchange shares value 0 with No, so both name the empty set, and HasFlag with
    /// either is true for any value.
    /// </summary>
    [System.Flags]
    public enum ObjectBorrowType : byte
    {
        No = 0,
        Storage = 128,
        GuildStorage = 64,
        PetInventory = 32,
        Exchange = 0,
        Bit4 = 16,
        Bit3 = 8,
        Bit2 = 4,
        Bit1 = 2,
        Bit0 = 1
    }
    
    public enum ObjectCountry : byte
    {
        Chinese = 0,
        Europe = 1,
        Islam = 2,
        Unassigned = 3
    }
    
    [System.Flags]
    public enum ObjectDropType : byte
    {
        No = 0,
        Death = 1,
        Player = 2
    }
    
    public enum ObjectGender : byte
    {
        Female = 0,
        Male = 1,
        Neutral = 2,
        /// <summary>
        /// Both is an alias of Neutral, so value 2 may print or parse as either name.
        /// </summary>
        Both = Neutral
    }
    
    [System.Flags]
    public enum ObjectRarity : byte
    {
        ClassA = 0,
        ClassB = 1,
        ClassC = 2,
        ClassD = 3,
        ClassE = 4,
        ClassF = 5,
        ClassG = 6,
        ClassH = 7,
        ClassI = 8,
        // The pickup's names of a dropped item's grade: a blue (magic) item, then a rare one.
        Blue = ClassB,
        AccessoryRare = ClassC
    }

    /// <summary>
    /// The enum is short-backed so that None can be -1. The last six mastery requirements use
    /// values from 513 upward.
    /// </summary>
    public enum ObjectReqLevelType : short
    {
        None = -1,
        Character = 1,
        MasteryTrader = 2,
        MasteryTief = 3,
        MasteryHunter = 4,
        Pet2System = 5,
        GuildLevel = 10,
        MasteryWarrior = 513,
        MasteryRogue = 515,
        MasteryWizard = 514,
        MasteryWarlock = 516,
        MasteryBard = 517,
        MasteryCleric = 518
    }

    [System.Flags]
    public enum ObjectUseType : byte
    {
        No = 0,
        Yes = 1,
        Unknown = 126,
        Ask = 128
    }

    public enum PrimarySkillParam : int
    {
        Meele = 0,
        Ranged = 1,
        Reserved = 2,
        Buff = 3,
        Passive = 4
    }
}
