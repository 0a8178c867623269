/*
 * Takes one snapshot of an inventory item and exposes it as a flat set of read-only properties,
 * grouped by category for a property browser. The constructor copies every value once from the
 * item, its reference record (RefItem) and its optional rental record into readonly fields. The
 * getters then return those fields unchanged. A few getters instead derive values from the stored
 * type IDs and first required level, using NumberTable.awx constants. StatusFlags also reads the
 * global server configuration each time it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;

namespace vBot.Inventory.Views
{
    /// <summary>
    /// Immutable view model: after construction no field changes, so later edits to the source
    /// InventoryItem are not reflected, apart from changes made inside the two shared option lists.
    /// </summary>
    class ItemDetails
    {
        /// <summary>
        /// Values copied from item.RefItem; the property that returns each one is named after the
        /// RefItem member it came from.
        /// </summary>
        private readonly int _refObjMaxStack;
        private readonly byte _refObjWeaponReqGender;
        private readonly int _refObjWeaponReqStr;
        private readonly int _refObjWeaponReqInt;
        private readonly byte _refObjWeaponItemClass;
        private readonly byte _refObjWeaponQuivered;
        private readonly byte _refObjWeaponSpeedClass;
        private readonly byte _refObjWeaponTwoHanded;
        private readonly short _refObjWeaponRange;
        private readonly int _refObjWeaponParam1;
        private readonly int _refObjWeaponParam2;
        private readonly int _refObjWeaponParam3;
        private readonly int _refObjWeaponParam4;
        private readonly string _refObjWeaponDesc1;
        private readonly string _refObjWeaponDesc2;
        private readonly string _refObjWeaponDesc3;
        private readonly string _refObjWeaponDesc4;
        private readonly byte _refObjCommonTypeID1;
        private readonly byte _refObjCommonTypeID2;
        private readonly byte _refObjCommonTypeID3;
        private readonly byte _refObjCommonTypeID4;
        /// <summary>
        /// Per-item values taken from the InventoryItem itself rather than from its reference
        /// record, so two items of the same kind can differ here.
        /// </summary>
        private readonly byte _OptLevel;
        private readonly ulong _AttrOptValue;
        private readonly uint _OptMagicParam;
        /// <summary>
        /// Holds the very list instance that item.MagicOptions returned; no copy is made here, so
        /// whoever owns that list and this view see the same contents.
        /// </summary>
        private readonly List<MagicOptionInfo> _magicOptions;
        private readonly List<BindingOption> _bindingOptions;
        private readonly ushort _socketAwakening;
        private readonly uint _durability;
        private readonly InventoryItemState _state;
        private readonly byte _refObjCommonService;
        private readonly uint _refObjCommonID;
        private readonly string _refObjCommonCodeName;
        private readonly string _refObjCommonObjName;
        private readonly string _refObjCommonNameStrID;
        private readonly byte _refObjCommonCashItem;
        private readonly byte _refObjCommonBionic;
        private readonly ObjectCountry _refObjCommonCountry;
        private readonly ObjectRarity _refObjCommonRarity;
        private readonly ObjectReqLevelType _refObjCommonReqLevelType1;
        private readonly byte _refObjCommonReqLevel1;
        private readonly ObjectReqLevelType _refObjCommonReqLevelType2;
        private readonly byte _refObjCommonReqLevel2;
        private readonly ObjectReqLevelType _refObjCommonReqLevelType3;
        private readonly byte _refObjCommonReqLevel3;
        private readonly ObjectReqLevelType _refObjCommonReqLevelType4;
        private readonly byte _refObjCommonReqLevel4;
        private readonly short _refObjCommonSpeed1;
        private readonly short _refObjCommonSpeed2;
        private readonly string _refObjCommonAssocFileIcon;
        /// <summary>
        /// Icon image fetched once in the constructor; the Icon property returns this same object
        /// every time.
        /// </summary>
        private readonly Image _image;
        /// <summary>
        /// Rental fields stay at their default of zero when the item has no RentInfo, because the
        /// constructor only assigns them inside its null check.
        /// </summary>
        private readonly uint _beginTime1;
        private readonly ushort _beginTime2;
        private readonly ulong _paymentTime1;
        private readonly ulong _paymentTime2;
        private readonly ushort _paymentIntervalMinute;
        private readonly ulong _endTime1;
        private readonly ulong _endTime2;
        /// <summary>
        /// True exactly when the item carried a RentInfo record; it is returned by IsRentalItem.
        /// </summary>
        private readonly bool _refObjCommonIsOldAccessory;

        /// <summary>
        /// Needs a non-null item whose RefItem is non-null, since both are dereferenced without
        /// checks; a null on either throws NullReferenceException before the object exists.
        /// </summary>
        public ItemDetails(InventoryItem item)
        {
            _refObjMaxStack = item.RefItem.MaxStack;
            _refObjWeaponReqGender = item.RefItem.ReqGender;
            _refObjWeaponReqStr = item.RefItem.ReqStr;
            _refObjWeaponReqInt = item.RefItem.ReqInt;
            _refObjWeaponItemClass = item.RefItem.ItemClass;
            _refObjWeaponQuivered = item.RefItem.Quivered;
            _refObjWeaponSpeedClass = item.RefItem.SpeedClass;
            _refObjWeaponTwoHanded = item.RefItem.TwoHanded;
            _refObjWeaponRange = item.RefItem.Range;
            _refObjWeaponParam1 = item.RefItem.Param1;
            _refObjWeaponParam2 = item.RefItem.Param2;
            _refObjWeaponParam3 = item.RefItem.Param3;
            _refObjWeaponParam4 = item.RefItem.Param4;
            _refObjWeaponDesc1 = item.RefItem.Desc1;
            _refObjWeaponDesc2 = item.RefItem.Desc2;
            _refObjWeaponDesc3 = item.RefItem.Desc3;
            _refObjWeaponDesc4 = item.RefItem.Desc4;

            // Upgrade level, attribute value, magic parameter, options, durability and state
            // describe this particular item instance, unlike the RefItem values around them.
            _OptLevel = item.ItemPlus;
            ItemAttributesInfo attributeMagicOption = item.AttributeMagicOption;
            _AttrOptValue = attributeMagicOption.Value;
            _OptMagicParam = item.OptMagicParam;
            // Both option lists are stored by reference, so a null list on the item leaves these
            // properties null too.
            _magicOptions = item.MagicOptions;
            _bindingOptions = item.BindingOptions;
            _socketAwakening = item.SocketAwakening;
            _durability = item.Durability;
            _state = item.State;

            _refObjCommonTypeID1 = item.RefItem.TypeID1;
            _refObjCommonTypeID2 = item.RefItem.TypeID2;
            _refObjCommonTypeID3 = item.RefItem.TypeID3;
            _refObjCommonTypeID4 = item.RefItem.TypeID4;
            _refObjCommonService = item.RefItem.Service;
            _refObjCommonID = item.RefItem.ID;
            _refObjCommonCodeName = item.RefItem.CodeName;
            _refObjCommonObjName = item.RefItem.ObjName;
            _refObjCommonNameStrID = item.RefItem.NameStrID;
            _refObjCommonCashItem = item.RefItem.CashItem;
            _refObjCommonBionic = item.RefItem.Bionic;
            _refObjCommonCountry = item.RefItem.Country;
            _refObjCommonRarity = item.RefItem.Rarity;
            _refObjCommonReqLevelType1 = item.RefItem.ReqLevelType1;
            _refObjCommonReqLevel1 = item.RefItem.ReqLevel1;
            _refObjCommonReqLevelType2 = item.RefItem.ReqLevelType2;
            _refObjCommonReqLevel2 = item.RefItem.ReqLevel2;
            _refObjCommonReqLevelType3 = item.RefItem.ReqLevelType3;
            _refObjCommonReqLevel3 = item.RefItem.ReqLevel3;
            _refObjCommonReqLevelType4 = item.RefItem.ReqLevelType4;
            _refObjCommonReqLevel4 = item.RefItem.ReqLevel4;
            // The explicit cast narrows Speed1 and Speed2 to short, so a source value outside
            // short's range would not come through unchanged.
            _refObjCommonSpeed1 = (short)item.RefItem.Speed1;
            _refObjCommonSpeed2 = (short)item.RefItem.Speed2;
            _refObjCommonAssocFileIcon = item.RefItem.AssocFileIcon;
            // GetIcon runs here, once, at construction time; building many ItemDetails objects
            // triggers one icon lookup each, even if Icon is never read.
            _image = item.RefItem.GetIcon();
            // The rental flag and the guarded block below use the same null test, so IsRentalItem
            // is true exactly when the rental fields were filled in.
            _refObjCommonIsOldAccessory = item.RentInfo != null;

            if (item.RentInfo != null)
            {
                _beginTime1 = item.RentInfo.BeginTime1;
                _beginTime2 = item.RentInfo.BeginTime2;
                _paymentTime1 = item.RentInfo.PaymentTime1;
                _paymentTime2 = item.RentInfo.PaymentTime2;
                _paymentIntervalMinute = item.RentInfo.PaymentIntervalMinute;
                _endTime1 = item.RentInfo.EndTime1;
                _endTime2 = item.RentInfo.EndTime2;
            }
        }

        /// <summary>
        /// Category groups properties under a heading in a PropertyGrid; since every property here
        /// has only a getter, the grid shows all of them as read-only.
        /// </summary>
        [Category("RefObjItem")]
        public int MaxStack
        {
            get
            {
                return _refObjMaxStack;
            }
        }

        [Category("RefObjItem")]
        public byte ReqGender
        {
            get
            {
                return _refObjWeaponReqGender;
            }
        }

        [Category("RefObjItem")]
        public int ReqStrength
        {
            get
            {
                return _refObjWeaponReqStr;
            }
        }

        [Category("RefObjItem")]
        public int ReqIntelligence
        {
            get
            {
                return _refObjWeaponReqInt;
            }
        }

        [Category("RefObjItem")]
        public byte ItemClass
        {
            get
            {
                return _refObjWeaponItemClass;
            }
        }

        [Category("RefObjItem")]
        public byte Quivered
        {
            get
            {
                return _refObjWeaponQuivered;
            }
        }

        [Category("RefObjItem")]
        public byte SpeedClass
        {
            get
            {
                return _refObjWeaponSpeedClass;
            }
        }

        [Category("RefObjItem")]
        public byte TwoHanded
        {
            get
            {
                return _refObjWeaponTwoHanded;
            }
        }

        [Category("RefObjItem")]
        public short Range
        {
            get
            {
                return _refObjWeaponRange;
            }
        }

        [Category("RefObjItem")]
        public int Param1
        {
            get
            {
                return _refObjWeaponParam1;
            }
        }

        [Category("RefObjItem")]
        public int Param2
        {
            get
            {
                return _refObjWeaponParam2;
            }
        }

        [Category("RefObjItem")]
        public int Param3
        {
            get
            {
                return _refObjWeaponParam3;
            }
        }

        [Category("RefObjItem")]
        public int Param4
        {
            get
            {
                return _refObjWeaponParam4;
            }
        }

        [Category("RefObjItem")]
        public string Desc1
        {
            get
            {
                return _refObjWeaponDesc1;
            }
        }

        [Category("RefObjItem")]
        public string Desc2
        {
            get
            {
                return _refObjWeaponDesc2;
            }
        }

        [Category("RefObjItem")]
        public string Desc3
        {
            get
            {
                return _refObjWeaponDesc3;
            }
        }

        [Category("RefObjItem")]
        public string Desc4
        {
            get
            {
                return _refObjWeaponDesc4;
            }
        }

        [Category("RefObjCommon")]
        public byte TypeId1
        {
            get
            {
                return _refObjCommonTypeID1;
            }
        }

        [Category("RefObjCommon")]
        public byte TypeId2
        {
            get
            {
                return _refObjCommonTypeID2;
            }
        }

        [Category("RefObjCommon")]
        public byte TypeId3
        {
            get
            {
                return _refObjCommonTypeID3;
            }
        }

        [Category("RefObjCommon")]
        public byte TypeId4
        {
            get
            {
                return _refObjCommonTypeID4;
            }
        }

        /// <summary>
        /// Derived only from TypeID2; several of the IsXxx checks below build on this result, so
        /// changing it changes them too.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsConsumable
        {
            get
            {
                return _refObjCommonTypeID2 == NumberTable.awx(0);
            }
        }

        /// <summary>
        /// True only when both TypeID2 and TypeID3 match their constants; TypeID4 is ignored.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsSpecialItem
        {
            get
            {
                return _refObjCommonTypeID2 == NumberTable.awx(0) && _refObjCommonTypeID3 == NumberTable.awx(7);
            }
        }

        /// <summary>
        /// A single TypeID2 comparison, tested against a different constant than IsConsumable uses.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsSealed
        {
            get
            {
                return _refObjCommonTypeID2 == NumberTable.awx(8);
            }
        }

        /// <summary>
        /// Requires IsConsumable to hold first, then checks TypeID3 and TypeID4, so an item with
        /// the right TypeID3 and TypeID4 but another TypeID2 returns false.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsOneHandedWeapon
        {
            get
            {
                return IsConsumable && _refObjCommonTypeID3 == NumberTable.awx(3) && _refObjCommonTypeID4 == NumberTable.awx(4);
            }
        }

        /// <summary>
        /// Like IsArmor, this checks IsConsumable plus TypeID3 only, so any TypeID4 value passes.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsShield
        {
            get
            {
                return IsConsumable && _refObjCommonTypeID3 == NumberTable.awx(9);
            }
        }

        [Category("RefObjItem")]
        public bool IsArmor
        {
            get
            {
                return IsConsumable && _refObjCommonTypeID3 == NumberTable.awx(10);
            }
        }

        /// <summary>
        /// Needs all three of TypeID2, TypeID3 and TypeID4 to match, through the IsConsumable test
        /// and two direct comparisons.
        /// </summary>
        [Category("RefObjItem")]
        public bool IsAccessory
        {
            get
            {
                return IsConsumable && _refObjCommonTypeID3 == NumberTable.awx(11) && _refObjCommonTypeID4 == NumberTable.awx(0);
            }
        }

        /// <summary>
        /// With offset a = awx(0) and divisor b = awx(8), this is (ReqLevel1 - a) / b + a. The byte
        /// is promoted to int, and C# integer division truncates toward zero, so for ReqLevel1 at
        /// or above a the result is the floored quotient shifted by a.
        /// </summary>
        [Category("RefObjItem")]
        public int TabIndex
        {
            get
            {
                return (_refObjCommonReqLevel1 - NumberTable.awx(0)) / NumberTable.awx(8) + NumberTable.awx(0);
            }
        }

        /// <summary>
        /// Same a and b as TabIndex: ReqLevel1 - b * ((ReqLevel1 - a) / b) - a simplifies to
        /// (ReqLevel1 - a) % b. For ReqLevel1 at or above a, it therefore runs from 0 to b - 1, and
        /// together with TabIndex it splits one number into quotient and remainder.
        /// </summary>
        [Category("RefObjItem")]
        public int SlotIndex
        {
            get
            {
                return _refObjCommonReqLevel1 - NumberTable.awx(8) * ((_refObjCommonReqLevel1 - NumberTable.awx(0)) / NumberTable.awx(8)) - NumberTable.awx(0);
            }
        }

        [Category("InventoryItem")]
        public byte UpgradeLevel
        {
            get
            {
                return _OptLevel;
            }
        }

        [Category("InventoryItem")]
        public ulong AttributeMask
        {
            get
            {
                return _AttrOptValue;
            }
        }

        [Category("InventoryItem")]
        public uint Flags
        {
            get
            {
                return _OptMagicParam;
            }
        }

        /// <summary>
        /// Returns the stored reference, so callers can change the shared list's contents even
        /// though the property has no setter.
        /// </summary>
        [Category("InventoryItem")]
        public List<MagicOptionInfo> MagicOptions
        {
            get
            {
                return _magicOptions;
            }
        }

        [Category("InventoryItem")]
        public List<BindingOption> BindingOptions
        {
            get
            {
                return _bindingOptions;
            }
        }

        /// <summary>
        /// Durability as it stood on the item when this view was built; it is not re-read later.
        /// </summary>
        [Category("InventoryItem")]
        public uint Durability
        {
            get
            {
                return _durability;
            }
        }

        [Category("InventoryItem")]
        public InventoryItemState ItemState
        {
            get
            {
                return _state;
            }
        }

        [Category("RefObjCommon")]
        public byte Service
        {
            get
            {
                return _refObjCommonService;
            }
        }

        [Category("RefObjCommon")]
        public uint Id
        {
            get
            {
                return _refObjCommonID;
            }
        }

        [Category("RefObjCommon")]
        public string CodeName
        {
            get
            {
                return _refObjCommonCodeName;
            }
        }

        [Category("RefObjCommon")]
        public string ObjectName
        {
            get
            {
                return _refObjCommonObjName;
            }
        }

        [Category("RefObjCommon")]
        public string NameStrId
        {
            get
            {
                return _refObjCommonNameStrID;
            }
        }

        [Category("RefObjCommon")]
        public byte CashItem
        {
            get
            {
                return _refObjCommonCashItem;
            }
        }

        [Category("RefObjCommon")]
        public byte Bionic
        {
            get
            {
                return _refObjCommonBionic;
            }
        }

        /// <summary>
        /// Unlike the other getters, this one reads the global ServerConfig on every call, so the
        /// same object can return different values if the configured service changes.
        /// </summary>
        [Category("RefObjCommon")]
        public int StatusFlags
        {
            get
            {
                // Chooses between two sets of shift amounts depending on how the service value
                // compares with awx(12).
                if ((int)ServerConfig.Instance.Service > NumberTable.awx(12))
                {
                    // In C#, << binds tighter than |, so ReqGender and ReqStr are ORed in
                    // unshifted while ReqInt and the three type IDs are each shifted first. Byte
                    // operands are promoted to int, and shift counts use only their low five bits.
                    return _refObjWeaponReqGender | _refObjWeaponReqStr | _refObjWeaponReqInt << NumberTable.awx(13) | _refObjCommonTypeID2 << NumberTable.awx(14) | _refObjCommonTypeID3 << NumberTable.awx(15) | _refObjCommonTypeID4 << NumberTable.awx(16);
                }
                // Same layout as the branch above but with other shift constants; ReqGender and
                // ReqStr again overlap in the low bits with no shift.
                return _refObjWeaponReqGender | _refObjWeaponReqStr | _refObjWeaponReqInt << NumberTable.awx(12) | _refObjCommonTypeID2 << NumberTable.awx(3) | _refObjCommonTypeID3 << NumberTable.awx(7) | _refObjCommonTypeID4 << NumberTable.awx(17);
            }
        }

        [Category("RefObjCommon")]
        public ObjectCountry Country
        {
            get
            {
                return _refObjCommonCountry;
            }
        }

        [Category("RefObjCommon")]
        public ObjectRarity Rarity
        {
            get
            {
                return _refObjCommonRarity;
            }
        }

        /// <summary>
        /// Each ReqLevelTypeN pairs with the ReqLevelN that follows it, four pairs copied straight
        /// from RefItem.
        /// </summary>
        [Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType1
        {
            get
            {
                return _refObjCommonReqLevelType1;
            }
        }

        [Category("RefObjCommon")]
        public byte ReqLevel1
        {
            get
            {
                return _refObjCommonReqLevel1;
            }
        }

        [Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType2
        {
            get
            {
                return _refObjCommonReqLevelType2;
            }
        }

        [Category("RefObjCommon")]
        public byte ReqLevel2
        {
            get
            {
                return _refObjCommonReqLevel2;
            }
        }

        [Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType3
        {
            get
            {
                return _refObjCommonReqLevelType3;
            }
        }

        [Category("RefObjCommon")]
        public byte ReqLevel3
        {
            get
            {
                return _refObjCommonReqLevel3;
            }
        }

        [Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType4
        {
            get
            {
                return _refObjCommonReqLevelType4;
            }
        }

        [Category("RefObjCommon")]
        public byte ReqLevel4
        {
            get
            {
                return _refObjCommonReqLevel4;
            }
        }

        /// <summary>
        /// Already narrowed to short in the constructor; this returns the stored value as is.
        /// </summary>
        [Category("RefObjCommon")]
        public short Speed1
        {
            get
            {
                return _refObjCommonSpeed1;
            }
        }

        [Category("RefObjCommon")]
        public short Speed2
        {
            get
            {
                return _refObjCommonSpeed2;
            }
        }

        [Category("RefObjCommon")]
        public string IconFileName
        {
            get
            {
                return _refObjCommonAssocFileIcon;
            }
        }

        /// <summary>
        /// The same Image instance on every read, obtained by the one GetIcon call in the
        /// constructor.
        /// </summary>
        [Category("RefObjCommon")]
        public Image Icon
        {
            get
            {
                return _image;
            }
        }

        /// <summary>
        /// Returns the rent info's BeginTime1, or zero for an item without rental data.
        /// </summary>
        [Category("RentalInfo")]
        public uint RentalDuration
        {
            get
            {
                return _beginTime1;
            }
        }

        /// <summary>
        /// Returns BeginTime2; zero when the item has no rental record.
        /// </summary>
        [Category("RentalInfo")]
        public ushort RentalPeriodType
        {
            get
            {
                return _beginTime2;
            }
        }

        /// <summary>
        /// Returns PaymentTime1 from the rent info.
        /// </summary>
        [Category("RentalInfo")]
        public ulong RentalExpiry
        {
            get
            {
                return _paymentTime1;
            }
        }

        /// <summary>
        /// Returns PaymentTime2 from the rent info.
        /// </summary>
        [Category("RentalInfo")]
        public ulong RentalBeginTime
        {
            get
            {
                return _paymentTime2;
            }
        }

        /// <summary>
        /// Returns PaymentIntervalMinute from the rent info.
        /// </summary>
        [Category("RentalInfo")]
        public ushort RentalLimit
        {
            get
            {
                return _paymentIntervalMinute;
            }
        }

        /// <summary>
        /// Returns EndTime1 from the rent info.
        /// </summary>
        [Category("RentalInfo")]
        public ulong RentalExtension
        {
            get
            {
                return _endTime1;
            }
        }

        /// <summary>
        /// Returns EndTime2 from the rent info.
        /// </summary>
        [Category("RentalInfo")]
        public ulong RentalPackTime
        {
            get
            {
                return _endTime2;
            }
        }

        /// <summary>
        /// Check this before trusting the Rental properties: when it is false, they all read zero
        /// because no rent info was present, not because the item's rental values were zero.
        /// </summary>
        [Category("InventoryItem")]
        public bool IsRentalItem
        {
            get
            {
                return _refObjCommonIsOldAccessory;
            }
        }

    }
}
