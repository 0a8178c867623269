using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using MasteryEntry = vBot.Core.Client.SkillIconCache.MasteryEntry;
using SkillEntry = vBot.Core.Client.SkillIconCache.SkillEntry;
using SkillLineEntry = vBot.Core.Client.SkillIconCache.SkillLineEntry;

namespace vBot.Skills.Views;

public partial class MasteriesTab
{
    /// <summary>
    /// Builds the tree of the character's race (mastery, then its skills and skill lines with
    /// their skills), with the checks SaveSkillSelections wrote; the saved choices also go to
    /// SkillSettings. False when there is no player or no mastery.
    /// </summary>
    private bool LoadMasteryTree()
    {
        Player player = Player.GetPlayer();
        if (player == null)
            return false;

        SkillIconCache.PreloadMasteryTree();
        HashSet<string> masteryIds = ReadSavedIds(21679);
        HashSet<string> upgradeAllIds = ReadSavedIds(27503);
        HashSet<string> skillIds = ReadSavedIds(27469);

        _tree.BeginUpdate();
        _suppressCheckEvents = true;
        _allowCheckChange = true;
        try
        {
            _tree.Nodes.Clear();
            foreach (MasteryEntry mastery in SkillIconCache.GetMasteryTree(player.Race))
            {
                bool enabled = masteryIds.Contains(mastery.Mastery.ID.ToString());
                TreeNode masteryNode = new TreeNode { Tag = mastery.Mastery, Checked = enabled };
                SkillSettings.SetMasteryEnabled(mastery.Mastery.ID, enabled, false);
                SkillSettings.SetMasteryUpgradeAll(mastery.Mastery.ID, enabled && upgradeAllIds.Contains(mastery.Mastery.ID.ToString()));

                foreach (SkillEntry skill in mastery.Skills ?? [])
                    masteryNode.Nodes.Add(CreateSkillNode(skill, skillIds));

                foreach (SkillLineEntry skillLine in mastery.SkillLines ?? [])
                {
                    TreeNode lineNode = new TreeNode { Tag = skillLine };
                    foreach (SkillEntry skill in skillLine.Skills ?? [])
                        lineNode.Nodes.Add(CreateSkillNode(skill, skillIds));
                    masteryNode.Nodes.Add(lineNode);
                }

                _tree.Nodes.Add(masteryNode);
                RefreshNodeRecursive(masteryNode);
            }
        }
        finally
        {
            _allowCheckChange = false;
            _suppressCheckEvents = false;
            _tree.EndUpdate();
        }

        return _tree.Nodes.Count > 0;
    }

    private static TreeNode CreateSkillNode(SkillEntry skill, HashSet<string> skillIds)
    {
        bool enabled = skillIds.Contains(skill.Skill.ID.ToString());
        SkillSettings.SetSkillEnabled(skill.Skill.ID, enabled, false);
        return new TreeNode(skill.DisplayName ?? string.Empty) { Tag = skill.Skill, Checked = enabled };
    }

    /// <summary>An id list as SaveSkillSelections writes it (an array).</summary>
    private static HashSet<string> ReadSavedIds(int keyId) => new(PlayerConfig.GetArray<string>(StringResources.GetString(keyId)));

    /// <summary>Text, tooltip, colour and weight of a node from its state.</summary>
    private void UpdateNodeAppearance(TreeNode node)
    {
        if (node == null)
            return;

        string text = GetNodeText(node);
        if (node.Text != text)
            node.Text = text;

        string toolTip = GetNodeToolTip(node);
        if (node.ToolTipText != toolTip)
            node.ToolTipText = toolTip;

        bool active = IsNodeActive(node);
        Color color = GetNodeForeColor(node, active);
        if (node.ForeColor != color)
            node.ForeColor = color;

        Font font = active ? _fontBold : _fontNormal;
        if (node.NodeFont != font)
            node.NodeFont = font;
    }
}
