/*
 * Holds one item row from the client's reference data and answers questions about it. Load lets
 * the base class read the shared columns through LoadCommon, then reads the item columns by key
 * from the parser; if LoadCommon fails, the item columns are left as they were. The Is* properties
 * classify the item by walking TypeID2, then TypeID3, then TypeID4, and many build on IsEquip,
 * IsStackable or IsPotion. Some go further with Param1, Param2, Desc1 or an exact CodeName match.
 * ItemClass feeds Degree and DegreeOffset, which GetRarityName and then GetRealName use to add a
 * rarity suffix to the display name.
 */
namespace vBot.Core.Client.ReferenceObjects;

public class RefObjItem : RefObjCommon
{
	/// <summary>
	/// IsSpeedDrug compares Desc1; Desc2 to Desc4 are only read and stored in this class.
	/// </summary>
	public string Desc1;

	public string Desc2;

	public string Desc3;

	public string Desc4;

	/// <summary>
	/// ItemClass drives Degree, DegreeOffset and the fixed-text window in GetRarityName.
	/// </summary>
	public byte ItemClass;

	public ushort MaxStack;

	/// <summary>
	/// Param1 splits the TypeID4 group that IsHgpPotion and IsPet2SatietyPotion share; Param2
	/// splits the group shared by IsCosHpPotion and IsFellowHpPotion.
	/// </summary>
	public int Param1;

	public int Param2;

	public int Param3;

	public int Param4;

	public byte Quivered;

	public short Range;

	public byte ReqGender;

	public short ReqInt;

	public short ReqStr;

	public byte SpeedClass;

	public byte TwoHanded;

	// Shown by the Skills plug-in's perk properties; not columns of the data file, so they keep their defaults.
	public int Classification, ClassRequirement, JobRequirement;

	/// <summary>
	/// Load assigns none of these flags, so after loading they keep their previous values, which
	/// are false for a new object.
	/// </summary>
	public bool IsSellable, IsDroppable, IsStorable, IsUsable, IsUpgradable, IsRepairable, IsTradable;

	/// <summary>
	/// Load never assigns this field, and GetIcon returns a new image instead of filling it.
	/// </summary>
	public Image Icon;

	public bool IsGold
	{
		get
		{
			// The outer guard narrows by TypeID2 and TypeID3, and TypeID4 picks the final type.
			// Any item that fails the guard gets the fixed FieldKeyTable fallback, the same
			// pattern the other classification properties use.
			if (IsStackable && TypeID3 == FieldKeyTable.ned(9))
			{
				return TypeID4 == FieldKeyTable.ned(1);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	/// <summary>
	/// This is the root test that most equipment properties guard on, and it reads only TypeID2.
	/// </summary>
	public bool IsEquip => TypeID2 == FieldKeyTable.ned(0);

	public bool IsAvatar
	{
		get
		{
			bool result = IsEquip;
			if (result)
			{
				// Subtracting the lower bound and comparing as uint tests a window in one step.
				// Values below FieldKeyTable.ned(17) wrap to large unsigned numbers and fail, so
				// only TypeID3 from ned(17) up to ned(17) plus ned(0) matches.
				result = (uint)(TypeID3 - FieldKeyTable.ned(17)) <= (uint)FieldKeyTable.ned(0) ? FieldKeyTable.ned(0) != 0 : FieldKeyTable.ned(1) != 0;
			}
			return result;
		}
	}

	public bool IsDevilSpirit
	{
		get
		{
			if (IsEquip && TypeID3 == FieldKeyTable.ned(18))
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	/// <summary>
	/// Like IsEquip, these two test TypeID2 only, each against its own FieldKeyTable value.
	/// </summary>
	public bool IsJobEquip => TypeID2 == FieldKeyTable.ned(8);

	public bool IsFellowEquip => TypeID2 == FieldKeyTable.ned(9);

	public bool IsJobOutfit
	{
		get
		{
			bool result = IsEquip ? TypeID3 == FieldKeyTable.ned(11) : FieldKeyTable.ned(1) != 0;
			if (result)
			{
				// This uses the same one-compare window as IsAvatar, here applied to TypeID4
				// starting at FieldKeyTable.ned(8).
				bool inRange = (uint)(TypeID4 - FieldKeyTable.ned(8)) <= (uint)FieldKeyTable.ned(0) ? FieldKeyTable.ned(0) != 0 : FieldKeyTable.ned(1) != 0;
				// The window result is turned into 0 or 1 and matched against
				// FieldKeyTable.ned(1). Whether items inside or outside the window count as
				// outfits therefore follows that value.
				result = (inRange ? 1 : 0) == FieldKeyTable.ned(1);
			}
			return result;
		}
	}

	public bool IsStackable => TypeID2 == FieldKeyTable.ned(7);

	/// <summary>
	/// An alias of IsStackable that gives the same answer.
	/// </summary>
	public bool Stackable => IsStackable;

	public bool IsTrading
	{
		get
		{
			if (IsStackable)
			{
				return TypeID3 == FieldKeyTable.ned(12);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsSpecialtyGoodBox
	{
		get
		{
			// This narrows IsTrading, which itself narrows IsStackable, so the TypeID2, TypeID3
			// and TypeID4 tests must all hold.
			if (IsTrading)
			{
				return TypeID4 == FieldKeyTable.ned(7);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsQuest
	{
		get
		{
			if (IsStackable)
			{
				return TypeID3 == FieldKeyTable.ned(13);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAmmunition
	{
		get
		{
			if (IsStackable)
			{
				return TypeID3 == FieldKeyTable.ned(8);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsPet
	{
		get
		{
			// Pets, transmonsters and magic cubes share this TypeID2 test and are told apart by
			// TypeID3.
			if (TypeID2 == FieldKeyTable.ned(6))
			{
				return TypeID3 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsGrowthPet
	{
		get
		{
			// The pet subtypes all require IsPet and differ only in the TypeID4 value they
			// compare.
			if (IsPet)
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsGrabPet
	{
		get
		{
			if (IsPet)
			{
				return TypeID4 == FieldKeyTable.ned(6);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsFellowPet
	{
		get
		{
			if (IsPet)
			{
				return TypeID4 == FieldKeyTable.ned(7);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsTransmonster
	{
		get
		{
			if (TypeID2 == FieldKeyTable.ned(6))
			{
				return TypeID3 == FieldKeyTable.ned(6);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsMagicCube
	{
		get
		{
			if (TypeID2 == FieldKeyTable.ned(6))
			{
				return TypeID3 == FieldKeyTable.ned(7);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsSkill
	{
		get
		{
			// IsSkill and IsRepairHammer share this stackable TypeID3 test and differ only in
			// TypeID4.
			if (IsStackable && TypeID3 == FieldKeyTable.ned(17))
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsSpeedDrug
	{
		get
		{
			// The string.IsNullOrEmpty test runs first, so Desc1 is only compared when that check
			// lets it through.
			if (IsStackable && !string.IsNullOrEmpty(Desc1))
			{
				// string.Equals with two strings is ordinal and case-sensitive, so Desc1 must
				// match the pooled text exactly.
				return string.Equals(Desc1, StringPool.ndx(127976));
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsPotion
	{
		get
		{
			if (IsStackable)
			{
				return TypeID3 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsHpPotion
	{
		get
		{
			// IsHpGrain makes the same TypeID4 test and then adds a CodeName match, so every HP
			// grain also passes IsHpPotion. MP grains relate to IsMpPotion in the same way.
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsMpPotion
	{
		get
		{
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(6);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAllPotion
	{
		get
		{
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(7);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsHpGrain
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(0))
			{
				// Only an exact, case-sensitive CodeName match counts; TypeID4 alone is not
				// enough.
				return string.Equals(CodeName, StringPool.ndx(129400));
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsMpGrain
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(6))
			{
				return string.Equals(CodeName, StringPool.ndx(129467));
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsUniversalPill
	{
		get
		{
			// The universal, purification and abnormal pills share this TypeID3 test and differ
			// only in TypeID4.
			if (IsStackable && TypeID3 == FieldKeyTable.ned(6))
			{
				return TypeID4 == FieldKeyTable.ned(10);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsPurificationPill
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(6))
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAbnormalPotion
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(6))
			{
				return TypeID4 == FieldKeyTable.ned(13);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsCosHpPotion
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(8))
			{
				// Param2 divides this TypeID4 group. Equality with FieldKeyTable.ned(1) makes a
				// COS potion, while IsFellowHpPotion takes values strictly greater, so no item is
				// both.
				return Param2 == FieldKeyTable.ned(1);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsFellowHpPotion
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(8))
			{
				// Both sides are cast to uint, so a negative Param2 compares as a very large
				// number and passes this test.
				return (uint)Param2 > (uint)FieldKeyTable.ned(1);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsCosRevivalPotion
	{
		get
		{
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(10);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	/// <summary>Another name of IsHgpPotion (the growth pet's hunger potion).</summary>
	public bool IsHungerPotion => IsHgpPotion;

	public bool IsHwanPotion
	{
		get
		{
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(12);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsHgpPotion
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(13))
			{
				// Param1 divides this TypeID4 group: equality here, and a strictly greater signed
				// value in IsPet2SatietyPotion, so the two never both hold.
				return Param1 == FieldKeyTable.ned(14);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsPet2SatietyPotion
	{
		get
		{
			if (IsPotion && TypeID4 == FieldKeyTable.ned(13))
			{
				return Param1 > FieldKeyTable.ned(14);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsRepairKit
	{
		get
		{
			if (IsPotion)
			{
				return TypeID4 == FieldKeyTable.ned(14);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsRepairHammer
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(17))
			{
				return TypeID4 == FieldKeyTable.ned(11);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAlchemyElement
	{
		get
		{
			// Element, tablet, magic stone, attribute stone and destroyer rondo share this TypeID3
			// test and differ only in TypeID4.
			if (IsStackable && TypeID3 == FieldKeyTable.ned(15))
			{
				return TypeID4 == FieldKeyTable.ned(9);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAlchemyTablet
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(15))
			{
				return TypeID4 == FieldKeyTable.ned(7);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsMagicStone
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(15))
			{
				return TypeID4 == FieldKeyTable.ned(0);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAttributeStone
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(15))
			{
				return TypeID4 == FieldKeyTable.ned(6);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsElixir
	{
		get
		{
			if (IsStackable)
			{
				return TypeID3 == FieldKeyTable.ned(14);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsDestroyerRondo
	{
		get
		{
			if (IsStackable && TypeID3 == FieldKeyTable.ned(15))
			{
				return TypeID4 == FieldKeyTable.ned(10);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool CanDismantle
	{
		get
		{
			// All three checks must agree, so a change to any of them changes which items
			// count as dismantlable.
			if (IsEquip && !IsAvatar)
			{
				return (IsJobOutfit ? 1 : 0) == FieldKeyTable.ned(1);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public int ElementType
	{
		get
		{
			// Non-elements and elements whose CodeName matches none of the four pooled names
			// return the same fallback, so callers cannot tell the two cases apart. The first
			// matching name wins.
			if (!IsAlchemyElement)
			{
				return FieldKeyTable.ned(1);
			}
			if (string.Equals(CodeName, StringPool.ndx(129411)))
			{
				return FieldKeyTable.ned(0);
			}
			if (string.Equals(CodeName, StringPool.ndx(129419)))
			{
				return FieldKeyTable.ned(6);
			}
			if (string.Equals(CodeName, StringPool.ndx(129064)))
			{
				return FieldKeyTable.ned(7);
			}
			if (string.Equals(CodeName, StringPool.ndx(129095)))
			{
				return FieldKeyTable.ned(8);
			}
			return FieldKeyTable.ned(1);
		}
	}

	public int AlchemyDegree
	{
		get
		{
			if (!IsAlchemyElement && !IsAlchemyTablet && !IsMagicStone && !IsAttributeStone)
			{
				return FieldKeyTable.ned(1);
			}
			int degree = 0;
			// The degree is read from the last FieldKeyTable.ned(6) characters of CodeName. A
			// shorter CodeName, or a tail that int.TryParse rejects, falls through to the
			// fallback.
			if ((CodeName?.Length ?? 0) >= FieldKeyTable.ned(6) && int.TryParse(CodeName.Substring((CodeName?.Length ?? 0) - FieldKeyTable.ned(6)), out degree))
			{
				return degree;
			}
			return FieldKeyTable.ned(1);
		}
	}

	public bool IsArmor
	{
		get
		{
			// Only this first test depends on IsEquip.
			bool flag = IsEquip ? TypeID3 == FieldKeyTable.ned(0) : FieldKeyTable.ned(1) != 0;
			if (!flag)
			{
				// When the first test fails, these TypeID3 ranges are checked without IsEquip, so
				// they can also match items outside that group.
				flag = (uint)(TypeID3 - FieldKeyTable.ned(6)) <= (uint)FieldKeyTable.ned(0) || (uint)(TypeID3 - FieldKeyTable.ned(13)) <= (uint)FieldKeyTable.ned(6) ? FieldKeyTable.ned(0) != 0 : FieldKeyTable.ned(1) != 0;
			}
			return flag;
		}
	}

	public bool IsShield
	{
		get
		{
			if (IsEquip)
			{
				return TypeID3 == FieldKeyTable.ned(8);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	public bool IsAccessory
	{
		get
		{
			bool matches = IsEquip;
			if (matches)
			{
				matches = TypeID3 == FieldKeyTable.ned(9);
			}
			if (matches)
			{
				return FieldKeyTable.ned(0) != 0;
			}
			// This second TypeID3 comparison is reached whenever the IsEquip branch fails, and it
			// does not require IsEquip.
			return TypeID3 == FieldKeyTable.ned(16);
		}
	}

	public bool IsWeapon
	{
		get
		{
			if (IsEquip)
			{
				return TypeID3 == FieldKeyTable.ned(10);
			}
			return FieldKeyTable.ned(1) != 0;
		}
	}

	/// <summary>
	/// With a = FieldKeyTable.ned(0) and b = FieldKeyTable.ned(7), this computes (ItemClass − a) /
	/// b + a using integer division. Every run of b consecutive ItemClass values starting at a
	/// shares one Degree.
	/// </summary>
	public int Degree => (ItemClass - FieldKeyTable.ned(0)) / FieldKeyTable.ned(7) + FieldKeyTable.ned(0);

	/// <summary>
	/// With the same a and b, this is ItemClass − a minus b times the whole quotient, which is the
	/// remainder of (ItemClass − a) by b. For ItemClass at or above a it runs from 0 to b − 1
	/// within each Degree. Below a, C# truncating division makes it negative.
	/// </summary>
	public int DegreeOffset => ItemClass - FieldKeyTable.ned(7) * ((ItemClass - FieldKeyTable.ned(0)) / FieldKeyTable.ned(7)) - FieldKeyTable.ned(0);

	public override bool Load(ReferenceParser parser)
	{
		// If LoadCommon fails, none of the item columns below are read.
		if (!LoadCommon(parser))
		{
			return FieldKeyTable.ned(1) != 0;
		}
		// The results of parser.Read are not checked, so Load reports success whenever LoadCommon
		// succeeds.
		parser.Read(FieldKeyTable.ned(61), out MaxStack);
		parser.Read(FieldKeyTable.ned(62), out ReqGender);
		parser.Read(FieldKeyTable.ned(63), out ReqStr);
		parser.Read(FieldKeyTable.ned(64), out ReqInt);
		parser.Read(FieldKeyTable.ned(65), out ItemClass);
		parser.Read(FieldKeyTable.ned(267), out Quivered);
		parser.Read(FieldKeyTable.ned(199), out SpeedClass);
		parser.Read(FieldKeyTable.ned(350), out TwoHanded);
		parser.Read(FieldKeyTable.ned(574), out Range);
		parser.Read(FieldKeyTable.ned(616), out Param1);
		parser.Read(FieldKeyTable.ned(617), out Desc1);
		parser.Read(FieldKeyTable.ned(100), out Param2);
		parser.Read(FieldKeyTable.ned(69), out Desc2);
		parser.Read(FieldKeyTable.ned(618), out Param3);
		parser.Read(FieldKeyTable.ned(80), out Desc3);
		parser.Read(FieldKeyTable.ned(139), out Param4);
		parser.Read(FieldKeyTable.ned(81), out Desc4);
		return FieldKeyTable.ned(0) != 0;
	}

	public string GetRarityName()
	{
		// Below this rarity threshold the method returns an empty string, and GetRealName then
		// adds no suffix.
		if ((byte)Rarity < FieldKeyTable.ned(6))
		{
			return string.Empty;
		}
		// This ItemClass range always gets one fixed text, whatever DegreeOffset is.
		if (ItemClass >= FieldKeyTable.ned(35) && ItemClass <= FieldKeyTable.ned(38))
		{
			// The text is looked up through StringTable.zmh, which is given the shared
			// ReferenceManager instance and a pooled key.
			return StringTable.zmh(ReferenceManager.ReferenceManagerInstance, StringPool.ndx(66198));
		}
		// Only offsets 0, 1 and 2 have text. Any other offset returns null, which GetRealName
		// treats the same as empty.
		switch (DegreeOffset)
		{
		case 0:
			return StringTable.zmh(ReferenceManager.ReferenceManagerInstance, StringPool.ndx(129177));
		case 1:
			return StringTable.zmh(ReferenceManager.ReferenceManagerInstance, StringPool.ndx(65935));
		case 2:
			return StringTable.zmh(ReferenceManager.ReferenceManagerInstance, StringPool.ndx(66216));
		default:
			return null;
		}
	}

	public override string GetRealName(bool displayRarity = false)
	{
		// The base name is always built first. The rarity suffix is added only when displayRarity
		// is set and GetRarityName returns text that is not null or empty.
		string realName = GetNameText();
		if (!displayRarity)
		{
			return realName;
		}
		string name = GetRarityName();
		if (string.IsNullOrEmpty(name))
		{
			return realName;
		}
		// The rarity text is placed between two pooled strings and appended after the base name.
		return string.Concat(realName, StringPool.ndx(66249), name, StringPool.ndx(68905));
	}

	/// <summary>
	/// An alias that passes displayRarity through to GetRealName unchanged.
	/// </summary>
	public string GetName(bool displayRarity = false) => GetRealName(displayRarity);

	/// <summary>A copy of the item's icon from the client's files (a blank one when the file is missing): its caller owns it (the shop and storage dialogs dispose theirs).</summary>
	public Image GetIcon() => vBot.Core.Client.SkillIconCache.GetIconByFile(AssocFileIcon) is { } icon ? new Bitmap(icon) : null;

	public override string ToString()
	{
		// Joins CodeName and TypeID1 through TypeID4 with pooled separator strings.
		return string.Concat(CodeName, StringPool.ndx(67913), TypeID1, StringPool.ndx(67910), TypeID2, StringPool.ndx(68971), TypeID3, StringPool.ndx(67882), TypeID4);
	}
}
