/*
 * Shows a read-only property grid for either a skill or an item perk. Each constructor builds the
 * grid through InitializeComponent, wraps its argument in a descriptor, sets that descriptor as
 * the grid's SelectedObject and then registers the form with FormHandlerRegistrar. Each descriptor
 * copies its values into readonly fields when it is built. It exposes them through get-only
 * properties tagged with Category attributes, so the categorized grid groups them into named
 * sections. Because the values are copied once, the grid shows a snapshot taken when the form was
 * created, not live data.
 */
using System.Windows.Forms;
using System.ComponentModel;
using vBot.Core.Objects;
using vBot.Core.Client.ReferenceObjects;
using System.Drawing;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Views;

/// <summary>
/// The form's only child is a PropertyGrid that fills the client area; the constructor used decides
/// which descriptor, and therefore which rows, it shows.
/// </summary>
public class BuffProperties : global::System.Windows.Forms.Form
{
    private global::System.ComponentModel.IContainer components;
    private global::System.Windows.Forms.PropertyGrid propertyGrid;
    /// <summary>
    /// The descriptor reads skillInfo at once, including skillInfo.Data in its base call, so a null
    /// argument throws before the grid has any object to show.
    /// </summary>
    public BuffProperties(vBot.Core.Objects.Skill.SkillInfo skillInfo)
    {
        InitializeComponent();
        // Assigning SelectedObject makes the grid reflect over the descriptor's public properties;
        // InitializeComponent must run first or propertyGrid is still null here.
        propertyGrid.SelectedObject = new SkillInfoDescriptor(skillInfo);
        // Registration comes last, after the grid already holds its descriptor.
        FormHandlerRegistrar.Register(this);
    }

    /// <summary>
    /// Same sequence as the skill overload. A perk whose RefObjItem is null is still accepted and
    /// only leaves the item rows at their defaults.
    /// </summary>
    public BuffProperties(ItemPerk itemPerk)
    {
        InitializeComponent();
        propertyGrid.SelectedObject = new ItemPerkDescriptor(itemPerk);
        FormHandlerRegistrar.Register(this);
    }

    /// <summary>
    /// Owned components are released only on explicit disposal (disposing true), not on the
    /// finalizer path; the base call always runs so the form's own resources are freed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Configures the grid and form between SuspendLayout and ResumeLayout(false), so the Dock,
    /// Size and Location changes cause no layout pass midway and no forced pass at the end.
    /// </summary>
    private void InitializeComponent()
    {
        propertyGrid = new global::System.Windows.Forms.PropertyGrid();
        base.SuspendLayout();
        propertyGrid.BackColor = global::System.Drawing.SystemColors.Window;
        typeof(PropertyGrid).GetProperty(nameof(PropertyGrid.DisabledItemForeColor))?.SetValue(propertyGrid, global::System.Drawing.Color.FromArgb(127, 255, 255, 255)); // Mono's PropertyGrid lacks it
        propertyGrid.Dock = global::System.Windows.Forms.DockStyle.Fill;
        propertyGrid.Font = new global::System.Drawing.Font(StringResources.GetString(19212), 9f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point);
        propertyGrid.ForeColor = global::System.Drawing.SystemColors.WindowText;
        propertyGrid.HelpVisible = false;
        propertyGrid.LineColor = global::System.Drawing.SystemColors.ScrollBar;
        propertyGrid.Location = new global::System.Drawing.Point(0, 0);
        propertyGrid.Margin = new global::System.Windows.Forms.Padding(1);
        propertyGrid.Name = StringResources.GetString(19039);
        propertyGrid.PropertySort = global::System.Windows.Forms.PropertySort.Categorized;
        propertyGrid.Size = new global::System.Drawing.Size(435, 450);
        propertyGrid.TabIndex = 1;
        propertyGrid.ViewBackColor = global::System.Drawing.SystemColors.Window;
        propertyGrid.ViewForeColor = global::System.Drawing.SystemColors.WindowText;
        base.AutoScaleDimensions = new global::System.Drawing.SizeF(7f, 15f);
        base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new global::System.Drawing.Size(435, 450);
        base.Controls.Add(propertyGrid);
        base.Name = StringResources.GetString(19012);
        base.Text = StringResources.GetString(19063);
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Grid view of a SkillInfo. It passes skillInfo.Data to the SkillData base and copies nine
    /// values from skillInfo itself. The grid also lists any public properties the SkillData base
    /// exposes, next to these and under whatever categories the base declares.
    /// </summary>
    internal class SkillInfoDescriptor : SkillData
    {
        private readonly uint skillId;
        private readonly bool enabled;
        private readonly bool hasCooldown;
        private readonly bool hasRange;
        private readonly bool isPassive;
        private readonly bool isToggle;
        private readonly uint cooldown;
        private readonly bool isTargeted;
        private readonly bool isAura;
        /// <summary>
        /// The base constructor receives skillInfo.Data before this body runs. Later changes to
        /// skillInfo never reach these fields, because each one is assigned only here.
        /// </summary>
        public SkillInfoDescriptor(SkillInfo skillInfo)
            : base(skillInfo.Data)
        {
            skillId = skillInfo.Id;
            enabled = skillInfo.Enabled;
            hasCooldown = skillInfo.HasCooldown;
            hasRange = skillInfo.HasRange;
            isPassive = skillInfo.IsPassive;
            isToggle = skillInfo.IsToggle;
            cooldown = skillInfo.Cooldown;
            isTargeted = skillInfo.IsTargeted;
            isAura = skillInfo.IsAura;
        }

        /// <summary>
        /// Every SkillInfo property here has only a getter, so the grid renders it read-only. All
        /// of them share the SkillInfo category and appear as one group.
        /// </summary>
        [global::System.ComponentModel.Category("SkillInfo")]
        public uint SkillId
        {
            get
            {
                return skillId;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool HasCooldown
        {
            get
            {
                return hasCooldown;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool HasRange
        {
            get
            {
                return hasRange;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool IsPassive
        {
            get
            {
                return isPassive;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool IsToggle
        {
            get
            {
                return isToggle;
            }
        }

        /// <summary>
        /// The raw uint from skillInfo.Cooldown, shown as is with no unit conversion.
        /// </summary>
        [global::System.ComponentModel.Category("SkillInfo")]
        public uint Cooldown
        {
            get
            {
                return cooldown;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool IsTargeted
        {
            get
            {
                return isTargeted;
            }
        }

        [global::System.ComponentModel.Category("SkillInfo")]
        public bool IsAura
        {
            get
            {
                return isAura;
            }
        }
    }

    /// <summary>
    /// Flattens an ItemPerk and its referenced item record into read-only grid rows. Four perk
    /// values go under ItemPerk and the rest under RefObjItem and RefObjCommon. It has no base
    /// class, so the grid shows only the properties declared here.
    /// </summary>
    internal class ItemPerkDescriptor
    {
        private readonly uint perkId;
        private readonly uint perkGroup;
        private readonly uint value;
        private readonly uint perkLevel;
        private readonly int maxStack;
        private readonly byte reqGender;
        private readonly int reqStrength;
        private readonly int reqIntelligence;
        private readonly byte itemClass;
        private readonly byte quivered;
        private readonly byte speedClass;
        private readonly byte twoHanded;
        private readonly short range;
        private readonly int param1;
        private readonly int param2;
        private readonly int param3;
        private readonly int param4;
        private readonly string desc1;
        private readonly string desc2;
        private readonly string desc3;
        private readonly string desc4;
        private readonly byte typeId1;
        private readonly byte typeId2;
        private readonly byte typeId3;
        private readonly byte typeId4;
        private readonly bool isSellable;
        private readonly bool isDroppable;
        private readonly bool isStorable;
        private readonly bool isUsable;
        private readonly bool isUpgradable;
        private readonly bool isRepairable;
        private readonly bool isTradable;
        private readonly int classRequirement;
        private readonly int jobRequirement;
        private readonly byte service;
        private readonly uint objectId;
        private readonly string codeName;
        private readonly string objName;
        private readonly string nameStrId;
        private readonly byte cashItem;
        private readonly byte bionic;
        private readonly int classification;
        /// <summary>
        /// Enum-typed fields are shown by the grid through their enum converter, as member names
        /// where the value has one.
        /// </summary>
        private readonly ObjectCountry country;
        private readonly ObjectRarity rarity;
        private readonly ObjectReqLevelType reqLevelType1;
        private readonly byte reqLevel1;
        private readonly ObjectReqLevelType reqLevelType2;
        private readonly byte reqLevel2;
        private readonly ObjectReqLevelType reqLevelType3;
        private readonly byte reqLevel3;
        private readonly ObjectReqLevelType reqLevelType4;
        private readonly byte reqLevel4;
        private readonly short speed1;
        private readonly short speed2;
        private readonly string assocFileIcon;
        /// <summary>
        /// Holds whatever Image instance item.Icon returned; the descriptor does not clone or
        /// dispose it.
        /// </summary>
        private readonly Image icon;
        public ItemPerkDescriptor(ItemPerk perk)
        {
            // The perk's own values are copied before the null check, so they are set even when
            // the perk has no item.
            perkId = perk.Id;
            perkGroup = perk.Group;
            value = perk.OptData;
            perkLevel = perk.OptLevel;
            var item = perk.RefObjItem;
            // With no referenced item the constructor stops here. Every RefObjItem and
            // RefObjCommon row then shows its default: 0 or false for numbers and flags, null for
            // strings and Icon, and the zero value for the enums.
            if (item is null)
            {
                return;
            }
            // The type IDs, service, names, cash and bionic flags, country, rarity, level
            // requirements, speeds and icon path are read through this RefObjCommon view of the
            // same item. Item-specific values are read from item directly.
            var refObjCommon = (RefObjCommon)item;
            // Read from the item, but listed under the RefObjCommon category by its property's
            // attribute.
            classification = item.Classification;
            maxStack = item.MaxStack;
            reqGender = item.ReqGender;
            reqStrength = item.ReqStr;
            reqIntelligence = item.ReqInt;
            itemClass = item.ItemClass;
            quivered = item.Quivered;
            speedClass = item.SpeedClass;
            twoHanded = item.TwoHanded;
            range = item.Range;
            param1 = item.Param1;
            param2 = item.Param2;
            param3 = item.Param3;
            param4 = item.Param4;
            desc1 = item.Desc1;
            desc2 = item.Desc2;
            desc3 = item.Desc3;
            desc4 = item.Desc4;
            typeId1 = refObjCommon.TypeID1;
            typeId2 = refObjCommon.TypeID2;
            typeId3 = refObjCommon.TypeID3;
            typeId4 = refObjCommon.TypeID4;
            isSellable = item.IsSellable;
            isDroppable = item.IsDroppable;
            isStorable = item.IsStorable;
            isUsable = item.IsUsable;
            isUpgradable = item.IsUpgradable;
            isRepairable = item.IsRepairable;
            isTradable = item.IsTradable;
            classRequirement = item.ClassRequirement;
            jobRequirement = item.JobRequirement;
            service = refObjCommon.Service;
            objectId = refObjCommon.ID;
            codeName = refObjCommon.CodeName;
            objName = refObjCommon.ObjName;
            nameStrId = refObjCommon.NameStrID;
            cashItem = refObjCommon.CashItem;
            bionic = refObjCommon.Bionic;
            country = refObjCommon.Country;
            rarity = refObjCommon.Rarity;
            reqLevelType1 = refObjCommon.ReqLevelType1;
            reqLevel1 = refObjCommon.ReqLevel1;
            reqLevelType2 = refObjCommon.ReqLevelType2;
            reqLevel2 = refObjCommon.ReqLevel2;
            reqLevelType3 = refObjCommon.ReqLevelType3;
            reqLevel3 = refObjCommon.ReqLevel3;
            reqLevelType4 = refObjCommon.ReqLevelType4;
            reqLevel4 = refObjCommon.ReqLevel4;
            // Narrowed to short in the default unchecked context. If the source is wider than 16
            // bits, values outside -32768 to 32767 wrap; for example, 40000 would show as -25536.
            speed1 = (short)refObjCommon.Speed1;
            speed2 = (short)refObjCommon.Speed2;
            assocFileIcon = refObjCommon.AssocFileIcon;
            icon = item.Icon;
        }

        /// <summary>
        /// The ItemPerk rows come from the perk itself, so they are filled even when RefObjItem is
        /// null.
        /// </summary>
        [global::System.ComponentModel.Category("ItemPerk")]
        public uint PerkId
        {
            get
            {
                return perkId;
            }
        }

        [global::System.ComponentModel.Category("ItemPerk")]
        public uint PerkGroup
        {
            get
            {
                return perkGroup;
            }
        }

        /// <summary>
        /// Shows perk.OptData; PerkLevel below shows perk.OptLevel.
        /// </summary>
        [global::System.ComponentModel.Category("ItemPerk")]
        public uint Value
        {
            get
            {
                return value;
            }
        }

        [global::System.ComponentModel.Category("ItemPerk")]
        public uint PerkLevel
        {
            get
            {
                return perkLevel;
            }
        }

        /// <summary>
        /// RefObjItem rows all come from item and stay at their defaults when the perk has no item.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjItem")]
        public int MaxStack
        {
            get
            {
                return maxStack;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public byte ReqGender
        {
            get
            {
                return reqGender;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int ReqStrength
        {
            get
            {
                return reqStrength;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int ReqIntelligence
        {
            get
            {
                return reqIntelligence;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public byte ItemClass
        {
            get
            {
                return itemClass;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public byte Quivered
        {
            get
            {
                return quivered;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public byte SpeedClass
        {
            get
            {
                return speedClass;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public byte TwoHanded
        {
            get
            {
                return twoHanded;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public short Range
        {
            get
            {
                return range;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int Param1
        {
            get
            {
                return param1;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int Param2
        {
            get
            {
                return param2;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int Param3
        {
            get
            {
                return param3;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int Param4
        {
            get
            {
                return param4;
            }
        }

        /// <summary>
        /// The four description strings may be null, both when the perk has no item and when the
        /// item holds none.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjItem")]
        public string Desc1
        {
            get
            {
                return desc1;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public string Desc2
        {
            get
            {
                return desc2;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public string Desc3
        {
            get
            {
                return desc3;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public string Desc4
        {
            get
            {
                return desc4;
            }
        }

        /// <summary>
        /// The type ID rows are read through the RefObjCommon view, so they sit in that category
        /// rather than among the item fields.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte TypeId1
        {
            get
            {
                return typeId1;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte TypeId2
        {
            get
            {
                return typeId2;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte TypeId3
        {
            get
            {
                return typeId3;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte TypeId4
        {
            get
            {
                return typeId4;
            }
        }

        /// <summary>
        /// Each item flag is copied once as a bool; the grid shows the value from the moment the
        /// descriptor was built.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsSellable
        {
            get
            {
                return isSellable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsDroppable
        {
            get
            {
                return isDroppable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsStorable
        {
            get
            {
                return isStorable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsUsable
        {
            get
            {
                return isUsable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsUpgradable
        {
            get
            {
                return isUpgradable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsRepairable
        {
            get
            {
                return isRepairable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public bool IsTradable
        {
            get
            {
                return isTradable;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int ClassRequirement
        {
            get
            {
                return classRequirement;
            }
        }

        [global::System.ComponentModel.Category("RefObjItem")]
        public int JobRequirement
        {
            get
            {
                return jobRequirement;
            }
        }

        /// <summary>
        /// The RefObjCommon rows show the shared object fields read through the cast in the
        /// constructor.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte Service
        {
            get
            {
                return service;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public uint ObjectId
        {
            get
            {
                return objectId;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public string CodeName
        {
            get
            {
                return codeName;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public string ObjName
        {
            get
            {
                return objName;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public string NameStrId
        {
            get
            {
                return nameStrId;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte CashItem
        {
            get
            {
                return cashItem;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte Bionic
        {
            get
            {
                return bionic;
            }
        }

        /// <summary>
        /// Sits under RefObjCommon although its value was read from item; the grid groups by the
        /// attribute, not by where the value came from.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public int Classification
        {
            get
            {
                return classification;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectCountry Country
        {
            get
            {
                return country;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectRarity Rarity
        {
            get
            {
                return rarity;
            }
        }

        /// <summary>
        /// Level requirements are stored as four type-and-level pairs numbered 1 to 4; each type is
        /// read together with the level of the same number.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType1
        {
            get
            {
                return reqLevelType1;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte ReqLevel1
        {
            get
            {
                return reqLevel1;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType2
        {
            get
            {
                return reqLevelType2;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte ReqLevel2
        {
            get
            {
                return reqLevel2;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType3
        {
            get
            {
                return reqLevelType3;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte ReqLevel3
        {
            get
            {
                return reqLevel3;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public ObjectReqLevelType ReqLevelType4
        {
            get
            {
                return reqLevelType4;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public byte ReqLevel4
        {
            get
            {
                return reqLevel4;
            }
        }

        /// <summary>
        /// Shows the narrowed short value, so any wrapping from the constructor cast appears here.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public short Speed1
        {
            get
            {
                return speed1;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public short Speed2
        {
            get
            {
                return speed2;
            }
        }

        [global::System.ComponentModel.Category("RefObjCommon")]
        public string AssocFileIcon
        {
            get
            {
                return assocFileIcon;
            }
        }

        /// <summary>
        /// Null when the perk has no item or when item.Icon returned null.
        /// </summary>
        [global::System.ComponentModel.Category("RefObjCommon")]
        public Image Icon
        {
            get
            {
                return icon;
            }
        }
    }
}
