namespace vBot.Protection.Views;

using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;

/// <summary>
/// The Protection tab's controls, laid out plainly. A control's config key is its group's prefix
/// plus its Tag, so each Tag names the option it holds.
/// </summary>
public partial class Main
{
    private GroupBox GeneralGroup, GroupBuff, GroupGeneral, ChestGroup, GroupPotion, GroupFilter, GroupFooter;
    /// <summary>Optional groups; this view has no expiry options, so they stay null.</summary>
    private GroupBox ExpiryGroup;
    private DateTimePicker ExpiryPicker;
    private CheckBox CheckSkillOption, AutoLootBox, AutoRepeatBox, BossBox;
    private CheckBox CheckFilterThree, CheckFilterFour, CheckFilterFive, CheckFilterSix, CheckFilterSeven, CheckFilterEight, CheckFilterNine, CheckFilterEleven, CheckFilterTwelve;
    private ListView ItemList, MonsterList;
    private ComboBox PrimaryCombo, SecondaryCombo, ThirdCombo;
    private bool _loading;

    public Main()
    {
        InitializeComponent();
        LoadAll();
        EventManager.SubscribeEvent("OnLoadCharacter", new Action(OnLoadCharacter));
        Disposed += (_, _) => EventManager.UnsubscribeEvent("OnLoadCharacter", new Action(OnLoadCharacter));
    }

    private bool HasSkills => Game.Player?.Skills?.KnownSkills?.Count > 0;
    private SkillInfo PrimarySkill => PrimaryCombo.SelectedItem as SkillInfo;
    private SkillInfo SecondarySkill => SecondaryCombo.SelectedItem as SkillInfo;
    private SkillInfo SkillThird => ThirdCombo.SelectedItem as SkillInfo;

    private void OnLoadCharacter()
    {
        if (InvokeRequired)
            BeginInvoke(new Action(LoadAll));
        else
            LoadAll();
    }

    /// <summary>Reads every option, the skill slots and the two lists from the character's config.</summary>
    private void LoadAll()
    {
        _loading = true;
        try
        {
            LoadSettings();
            var skills = Game.Player?.Skills?.KnownSkills?.Cast<object>().ToArray() ?? System.Array.Empty<object>();
            string[] slotKeys = { LocalText.bnn(48323), LocalText.bnn(48171), LocalText.bnn(48179) };
            ComboBox[] slots = { PrimaryCombo, SecondaryCombo, ThirdCombo };
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].Items.Clear();
                slots[i].Items.AddRange(skills);
                uint id = PlayerConfig.Get<uint>(slotKeys[i], 0);
                slots[i].SelectedItem = skills.OfType<SkillInfo>().FirstOrDefault(s => s.Id == id);
            }

            ItemList.Items.Clear();
            foreach (string name in PlayerConfig.GetArray<string>(LocalText.bnn(48146)))
                ItemList.Items.Add(new ListViewItem(name) { Tag = name });

            MonsterList.Items.Clear();
            foreach (string code in PlayerConfig.GetArray<string>(MonstersKey))
                MonsterList.Items.Add(new ListViewItem(code) { Tag = code });
            foreach (MonsterRarity rarity in PlayerConfig.GetEnums<MonsterRarity>(MonsterTypesKey))
                MonsterList.Items.Add(new ListViewItem(rarity.ToString()) { Tag = rarity });
        }
        finally
        {
            _loading = false;
        }
    }

    private void OnOptionChanged(object sender, EventArgs e)
    {
        if (!_loading)
            SaveSettings();
    }

    private const string MonstersKey = "vBot.Protection.Monsters";
    private const string MonsterTypesKey = "vBot.Protection.MonsterTypes";

    private void SaveMonsterList()
    {
        PlayerConfig.SetArray(MonstersKey, MonsterList.Items.Cast<ListViewItem>().Select(i => i.Tag).OfType<string>());
        PlayerConfig.SetArray(MonsterTypesKey, MonsterList.Items.Cast<ListViewItem>().Select(i => i.Tag).OfType<MonsterRarity>());
    }

    private void OnAddMonsterClick(object sender, EventArgs e)
    {
        using var dialog = new AddMonsterDialog();
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        foreach (var monster in dialog.AllMonsters)
            MonsterList.Items.Add(new ListViewItem(monster.CodeName) { Tag = monster.CodeName });
        SaveMonsterList();
    }

    private void OnAddTypeClick(object sender, EventArgs e)
    {
        using var dialog = new AddTypeDialog();
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        MonsterList.Items.Add(new ListViewItem(dialog.SelectedRarity.ToString()) { Tag = dialog.SelectedRarity });
        SaveMonsterList();
    }

    private void OnRemoveMonsterClick(object sender, EventArgs e)
    {
        foreach (ListViewItem item in MonsterList.SelectedItems.Cast<ListViewItem>().ToList())
            MonsterList.Items.Remove(item);
        SaveMonsterList();
    }

    private void OnAddPlayerClick(object sender, EventArgs e)
    {
        using var dialog = new InputDialog("Add player", "Player name:");
        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.Value))
            return;
        ItemList.Items.Add(new ListViewItem(dialog.Value.Trim()) { Tag = dialog.Value.Trim() });
        SaveItemList();
    }

    private void OnRemovePlayerClick(object sender, EventArgs e)
    {
        foreach (ListViewItem item in ItemList.SelectedItems.Cast<ListViewItem>().ToList())
            ItemList.Items.Remove(item);
        SaveItemList();
    }

    /// <summary>A rarity box shows the name of the rarity it stands for in LoadSettings/SaveSettings.</summary>
    private static string RarityText(int id) => ((MonsterRarity)ConstantProvider.bnu(id)).ToString();

    private static GroupBox Group(string text, int x, int y, int width, int height) =>
        new GroupBox { Text = text, Location = new Point(x, y), Size = new Size(width, height) };

    private CheckBox Box(Control parent, string text, string tag, int x, int y)
    {
        var box = new CheckBox { Text = text, Tag = tag, AutoSize = true, Location = new Point(x, y) };
        box.CheckedChanged += OnOptionChanged;
        parent.Controls.Add(box);
        return box;
    }

    private TextBox Field(Control parent, string tag, string text, int x, int y)
    {
        var field = new TextBox { Tag = tag, Text = text, Location = new Point(x, y), Width = 50 };
        field.TextChanged += OnOptionChanged;
        parent.Controls.Add(field);
        return field;
    }

    private static Button AddButton(Control parent, string text, int x, int y, EventHandler click)
    {
        var button = new Button { Text = text, Location = new Point(x, y), Size = new Size(90, 24) };
        button.Click += click;
        parent.Controls.Add(button);
        return button;
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        GroupPotion = Group("Potions", 8, 8, 300, 110);
        Box(GroupPotion, "Use HP potion under HP %", "UseHP", 10, 20);
        Field(GroupPotion, "HPPercent", "50", 230, 18);
        Box(GroupPotion, "Use MP potion under MP %", "UseMP", 10, 48);
        Field(GroupPotion, "MPPercent", "50", 230, 46);
        Box(GroupPotion, "Use universal pills", "UseUniversal", 10, 76);

        GeneralGroup = Group("Return to town", 8, 122, 300, 110);
        Box(GeneralGroup, "Return when dead", "ReturnOnDead", 10, 20);
        Box(GeneralGroup, "Return under HP %", "ReturnOnLowHP", 10, 48);
        Field(GeneralGroup, "ReturnHPPercent", "10", 230, 46);
        Box(GeneralGroup, "Return when out of potions", "ReturnNoPotions", 10, 76);

        GroupBuff = Group("Buffs", 8, 236, 300, 80);
        Box(GroupBuff, "Keep buffs up", "KeepBuffs", 10, 20);
        Box(GroupBuff, "Cure bad status", "CureBadStatus", 10, 48);

        GroupGeneral = Group("Player pickup", 316, 8, 300, 250);
        Box(GroupGeneral, "Pick up the listed players", "PlayerPickup", 10, 20);
        GroupGeneral.Controls.Add(new Label { Text = "Radius:", AutoSize = true, Location = new Point(10, 50) });
        Field(GroupGeneral, "PickupRadius", "30", 80, 46);
        ItemList = new ListView { View = View.List, Location = new Point(10, 76), Size = new Size(180, 160), FullRowSelect = true };
        GroupGeneral.Controls.Add(ItemList);
        AddButton(GroupGeneral, "Add player", 200, 76, OnAddPlayerClick);
        AddButton(GroupGeneral, "Remove", 200, 104, OnRemovePlayerClick);

        ChestGroup = Group("Room", 8, 320, 300, 80);
        Box(ChestGroup, "Leave when a player enters", "LeaveOnPlayer", 10, 20);
        Field(ChestGroup, "LeaveDelay", "5", 230, 18);

        GroupFilter = Group("Monster filter", 316, 262, 460, 230);
        Box(GroupFilter, "Avoid the listed monsters", "AvoidListed", 10, 20);
        MonsterList = new ListView { View = View.List, Location = new Point(10, 46), Size = new Size(180, 170), FullRowSelect = true };
        GroupFilter.Controls.Add(MonsterList);
        AddButton(GroupFilter, "Add monster", 200, 46, OnAddMonsterClick);
        AddButton(GroupFilter, "Add type", 200, 74, OnAddTypeClick);
        AddButton(GroupFilter, "Remove", 200, 102, OnRemoveMonsterClick);
        var rarities = new Panel { Location = new Point(300, 14), Size = new Size(150, 210) };
        GroupFilter.Controls.Add(rarities);
        CheckFilterThree = Box(rarities, RarityText(3), null, 0, 0);
        CheckFilterFour = Box(rarities, RarityText(0), null, 0, 19);
        CheckFilterFive = Box(rarities, RarityText(13), null, 0, 38);
        CheckFilterSix = Box(rarities, RarityText(23), null, 0, 57);
        CheckFilterSeven = Box(rarities, RarityText(46), null, 0, 76);
        CheckFilterEight = Box(rarities, RarityText(14), null, 0, 95);
        CheckFilterNine = Box(rarities, RarityText(1) + "/" + RarityText(20), null, 0, 114);
        BossBox = Box(rarities, RarityText(18), null, 0, 133);
        CheckFilterEleven = Box(rarities, RarityText(47), null, 0, 152);
        CheckFilterTwelve = Box(rarities, RarityText(48), null, 0, 171);
        AutoLootBox = Box(rarities, "Auto loot", "AutoLoot", 0, 190);

        GroupFooter = Group("Protection", 8, 404, 300, 88);
        Box(GroupFooter, "Protection on", "Enabled", 10, 20);
        CheckSkillOption = Box(GroupFooter, "Use the skill slots", "UseSkills", 10, 44);
        AutoRepeatBox = Box(GroupFooter, "Repeat", "AutoRepeat", 160, 20);

        var slots = Group("Skill slots", 624, 8, 200, 250);
        PrimaryCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 24), Width = 180 };
        SecondaryCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 54), Width = 180 };
        ThirdCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 84), Width = 180 };
        foreach (var combo in new[] { PrimaryCombo, SecondaryCombo, ThirdCombo })
        {
            combo.SelectedIndexChanged += OnOptionChanged;
            slots.Controls.Add(combo);
        }

        Controls.AddRange(new Control[] { GroupPotion, GeneralGroup, GroupBuff, GroupGeneral, ChestGroup, GroupFilter, GroupFooter, slots });
        Name = "Main";
        Size = new Size(830, 500);
        ResumeLayout(false);
    }
}

/// <summary>The tab the plug-in shows: the Protection view.</summary>
public class MainView : Main
{
}
