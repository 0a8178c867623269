/*
 * Shows a character's masteries as a tree and lets the user choose which masteries and skills are
 * enabled or marked for upgrade. Top-level nodes are masteries; below them sit skills and skill
 * lines, with skills again under each skill line. Checkbox clicks are blocked by the BeforeCheck
 * and AfterCheck handlers. Instead, the right-click menu handlers raise _allowCheckChange and
 * _suppressCheckEvents, write each change to SkillSettings, update checks and node appearance, and
 * then call SaveSkillSelections to store the checked IDs in PlayerConfig. OnLoadCharacter
 * refreshes the existing tree when the server-and-name key matches the last load and otherwise
 * rebuilds it, while a timer repaints every node on each tick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Theming;
using MasteryEntry = vBot.Core.Client.SkillIconCache.MasteryEntry;
using MasteryInfo = vBot.Core.Objects.Skill.MasteryInfo;
using SkillEntry = vBot.Core.Client.SkillIconCache.SkillEntry;
using SkillLineEntry = vBot.Core.Client.SkillIconCache.SkillLineEntry;

namespace vBot.Skills.Views;

public partial class MasteriesTab : UserControl
{
    /// <summary>
    /// Mastery-node states as computed by GetNodeState: Upgrading when the upgrade-all flag is set
    /// or any skill below is checked, Available when only the mastery node itself is checked, and
    /// Locked otherwise or for any node that is not a mastery.
    /// </summary>
    internal enum NodeState
    {
        Locked,
        Available,
        Upgrading
    }

    private TreeView _tree = null!;

    private Label _lblStatus = null!;

    private ContextMenuStrip _contextMenu = null!;

    /// <summary>
    /// Holds the node icons; its image size is set once in InitializeGraphicsIcons and it is
    /// disposed with the control.
    /// </summary>
    private ImageList? _imageList;

    private const string RecommendedMasteriesResourcePrefix = "vBot.Skills.AutoMastery_";

    private const string RecommendedSkillsResourcePrefix = "vBot.Skills.AutoSkill_";

    private const string UpgradingSuffix = " (Upgrading)";

    private const string UpgradingAllSuffix = " (Upgrading All)";

    private const string MasteryBadge = " [M]";

    private const string MasteryAndSkillBadge = " [M+S]";

    private const string SkillBadge = " [S]";
    /// <summary>
    /// Fonts created in code and released in Dispose; _fontNormal and _fontBold are swapped onto
    /// menu items to highlight the action that matches the node's current state.
    /// </summary>
    private Font? _treeFont;
    private Font? _fontNormal;
    private Font? _fontBold;
    private Timer? _refreshTimer;

    private ToolStripMenuItem _enableMasteryItem = null!;
    private ToolStripMenuItem _upgradeMasteryItem = null!;
    private ToolStripMenuItem _disableMasteryItem = null!;
    private ToolStripMenuItem _enableMasteryWithSkillsItem = null!;
    private ToolStripMenuItem _disableMasteryAndSkillsItem = null!;
    private ToolStripMenuItem _enableSkillLineItem = null!;
    private ToolStripMenuItem _disableSkillLineItem = null!;
    private ToolStripMenuItem _enableSkillItem = null!;
    private ToolStripMenuItem _disableSkillItem = null!;

    /// <summary>
    /// Handler attached to VisibleChanged elsewhere; CancelPendingReload detaches it and clears the
    /// field so a stale reload cannot fire after a reset.
    /// </summary>
    private EventHandler? _pendingReloadHandler;

    /// <summary>
    /// Image list waiting to be applied; CancelPendingReload disposes it when a pending reload is
    /// abandoned.
    /// </summary>
    private ImageList? _pendingImageList;

    /// <summary>
    /// While true, TreeView_AfterCheck returns before cascading, so code that sets Checked itself
    /// is not re-entered by the cascade.
    /// </summary>
    private bool _suppressCheckEvents;

    /// <summary>
    /// Gate for every check change: TreeView_BeforeCheck cancels changes and TreeView_AfterCheck
    /// reverts them unless this is true, so only code paths that raise it can change checkboxes.
    /// </summary>
    private bool _allowCheckChange;

    /// <summary>
    /// Server-and-name key of the character whose tree was last built; setting it to empty forces
    /// the next OnLoadCharacter to rebuild instead of refreshing.
    /// </summary>
    private string _lastLoadedCharacterKey = string.Empty;

    /// <summary>
    /// Build order matters: the tree must exist before the icon list and context menu are attached
    /// to it, and the refresh timer starts last, once everything it refreshes is in place.
    /// </summary>
    public MasteriesTab()
    {
        InitializeComponent();
        InitializeGraphicsIcons();
        InitializeContextMenu();
        InitializeRefreshTimer();
    }

    /// <summary>
    /// Creates the tree and the status label, which both fill the control, so ShowStatus shows one
    /// and hides the other.
    /// </summary>
    private void InitializeComponent()
    {
        _tree = new TreeView();
        _lblStatus = new Label();
        _treeFont = new Font(Font.FontFamily, 9f, FontStyle.Regular);
        SuspendLayout();
        _tree.HideSelection = false;
        _tree.Dock = DockStyle.Fill;
        _tree.Font = _treeFont;
        _tree.ItemHeight = 26;
        _tree.Location = new Point(0, 0);
        _tree.Name = StringResources.GetString(19414);
        _tree.ShowNodeToolTips = true;
        _tree.Size = new Size(600, 500);
        _tree.BorderStyle = BorderStyle.None;
        _tree.ShowLines = false;
        _tree.TabIndex = 0;
        _tree.AfterCheck += TreeView_AfterCheck;
        _tree.BeforeCheck += TreeView_BeforeCheck;
        _lblStatus.Dock = DockStyle.Fill;
        _lblStatus.TextAlign = ContentAlignment.MiddleCenter;
        _lblStatus.ForeColor = SystemColors.GrayText;
        _lblStatus.Text = StringResources.GetString(19047);
        _lblStatus.Visible = false;
        Controls.Add(_tree);
        Controls.Add(_lblStatus);
        Name = StringResources.GetString(23797);
        Size = new Size(600, 500);
        ResumeLayout(false);
        UpdateStatusVisibility();
    }

    /// <summary>
    /// The icons are square, with the side length read from a table value, and 32-bit color keeps
    /// their alpha channel.
    /// </summary>
    private void InitializeGraphicsIcons()
    {
        _imageList = new ImageList();
        _imageList.ImageSize = new Size(ArrayData.GetInt32(39), ArrayData.GetInt32(39));
        _imageList.ColorDepth = ColorDepth.Depth32Bit;
        _tree.ImageList = _imageList;
    }

    /// <summary>
    /// Builds one shared menu whose items are all created up front; ContextMenu_Opening later shows
    /// only the items that fit the selected node's type and state.
    /// </summary>
    private void InitializeContextMenu()
    {
        _contextMenu = new ContextMenuStrip();
        // Both fonts derive from the menu's own font, falling back to the control's font when the
        // menu has none.
        _fontNormal = new Font(_contextMenu.Font ?? Font, FontStyle.Regular);
        _fontBold = new Font(_contextMenu.Font ?? Font, FontStyle.Bold);
        _enableMasteryItem = new ToolStripMenuItem(StringResources.GetString(23782), null, EnableMasteryOnly_Click);
        _upgradeMasteryItem = new ToolStripMenuItem(StringResources.GetString(23683), null, UpgradeMastery_Click);
        _disableMasteryItem = new ToolStripMenuItem(StringResources.GetString(23742), null, DisableMastery_Click);
        _enableMasteryWithSkillsItem = new ToolStripMenuItem(StringResources.GetString(21328), null, EnableMasteryWithSkills_Click);
        _disableMasteryAndSkillsItem = new ToolStripMenuItem(StringResources.GetString(21368), null, DisableMasteryAndSkills_Click);
        _enableSkillLineItem = new ToolStripMenuItem(StringResources.GetString(21358), null, EnableSkillLine_Click);
        _disableSkillLineItem = new ToolStripMenuItem(StringResources.GetString(21249), null, DisableSkillLine_Click);
        // The skill items reuse the skill-line item texts; the two pairs are never visible
        // together, because ContextMenu_Opening shows one pair or the other by node type.
        _enableSkillItem = new ToolStripMenuItem(StringResources.GetString(21358), null, EnableSkill_Click);
        _disableSkillItem = new ToolStripMenuItem(StringResources.GetString(21249), null, DisableSkill_Click);
        _contextMenu.Items.Add(_enableMasteryItem);
        _contextMenu.Items.Add(_upgradeMasteryItem);
        _contextMenu.Items.Add(_disableMasteryItem);
        _contextMenu.Items.Add(new ToolStripSeparator());
        _contextMenu.Items.Add(_enableMasteryWithSkillsItem);
        _contextMenu.Items.Add(_disableMasteryAndSkillsItem);
        _contextMenu.Items.Add(new ToolStripSeparator());
        _contextMenu.Items.Add(_enableSkillLineItem);
        _contextMenu.Items.Add(_disableSkillLineItem);
        _contextMenu.Items.Add(_enableSkillItem);
        _contextMenu.Items.Add(_disableSkillItem);
        // All menu handlers act on _tree.SelectedNode, so right-click selection and selection
        // filtering are wired here together with the menu.
        _contextMenu.Opening += ContextMenu_Opening;
        _tree.ContextMenuStrip = _contextMenu;
        _tree.NodeMouseClick += Tree_MouseClick;
        _tree.BeforeSelect += Tree_BeforeSelect;
        _tree.MouseDown += Tree_MouseDown;
    }

    /// <summary>
    /// A right-click selects the clicked node, so the menu handlers, which read SelectedNode, act
    /// on that node and not on the one selected earlier.
    /// </summary>
    private void Tree_MouseClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        try
        {
            if (e.Button == MouseButtons.Right)
            {
                _tree.SelectedNode = e.Node;
            }
        }
        catch (Exception ex)
        {
            LogError(StringResources.GetString(21469), ex);
        }
    }

    /// <summary>
    /// Selection of nodes without a Tag is cancelled, which keeps SelectedNode either null or a
    /// node that carries a mastery, skill line or skill.
    /// </summary>
    private void Tree_BeforeSelect(object? sender, TreeViewCancelEventArgs e)
    {
        try
        {
            if (e.Node == null || e.Node.Tag == null)
            {
                e.Cancel = true;
            }
        }
        catch (Exception ex)
        {
            LogError(StringResources.GetString(21077), ex);
            e.Cancel = true;
        }
    }

    /// <summary>
    /// The hit test runs inside a try block so that a failure is logged rather than thrown out of
    /// the mouse event; the handler takes no further action.
    /// </summary>
    private void Tree_MouseDown(object? sender, MouseEventArgs e)
    {
        try
        {
            TreeViewHitTestInfo hit = _tree.HitTest(e.Location);
            if (hit.Node == null || e.Button != MouseButtons.Right)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            LogError(StringResources.GetString(21022), ex);
        }
    }

    private void TreeView_BeforeCheck(object? sender, TreeViewCancelEventArgs e)
    {
        try
        {
            // Any check change made while _allowCheckChange is false is cancelled, and so are
            // changes when the handler itself throws.
            if (!_allowCheckChange)
            {
                e.Cancel = true;
            }
        }
        catch (Exception ex)
        {
            LogError(StringResources.GetString(21050), ex);
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Writes a single log line made of a fixed prefix, the caller's message, a separator and the
    /// exception's message text.
    /// </summary>
    private void LogError(string message, Exception ex)
    {
        Logger.LogError(string.Concat(StringResources.GetString(21221), message, StringResources.GetString(20550), ex.Message));
    }

    /// <summary>
    /// Applies the state with skills included to whatever tagged node is selected; for a node that
    /// is not a mastery, ApplyMasteryState skips the mastery settings and only cascades checks.
    /// </summary>
    private void ApplySelectedMasteryState(bool enable)
    {
        try
        {
            TreeNode node = _tree.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            ApplyMasteryState(node, enable, true);
        }
        catch (Exception ex)
        {
            Logger.LogError($"{StringResources.GetString(20559)}{ex}");
        }
    }

    /// <summary>
    /// Unchecks a mastery that is only enabled; a mastery in the Upgrading state is left alone, and
    /// DisableMasteryAndSkills handles that case.
    /// </summary>
    private void DisableMastery(TreeNode node, uint masteryId)
    {
        if (GetNodeState(node) != NodeState.Available)
        {
            return;
        }
        // The setting changes before the checkbox does, and the flags go up only around the tree
        // edit so the check is allowed but does not start the AfterCheck cascade.
        SkillSettings.SetMasteryEnabled(masteryId, false, true);
        _allowCheckChange = true;
        _suppressCheckEvents = true;
        try
        {
            _tree.BeginUpdate();
            node.Checked = false;
            UpdateNodeAppearance(node);
            _tree.EndUpdate();
        }
        finally
        {
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        // Saving happens only after the tree edit has finished without throwing, because an
        // exception skips this line.
        SaveSkillSelections();
    }

    /// <summary>
    /// Turns off a mastery that is Upgrading: it clears the mastery's settings, then unchecks and
    /// disables every checked skill directly under it and inside its skill lines.
    /// </summary>
    private void DisableMasteryAndSkills(TreeNode node, uint masteryId)
    {
        if (GetNodeState(node) != NodeState.Upgrading)
        {
            return;
        }
        SkillSettings.ClearMastery(masteryId);
        _allowCheckChange = true;
        _suppressCheckEvents = true;
        try
        {
            _tree.BeginUpdate();
            node.Checked = false;
            // Only checked children are changed and written to SkillSettings, so skills that are
            // already off are not written again.
            foreach (TreeNode child in node.Nodes)
            {
                if (child.Checked)
                {
                    child.Checked = false;
                    UpdateNodeAppearance(child);
                    RefSkill? skill = child.Tag as RefSkill;
                    if (skill != null)
                    {
                        SkillSettings.SetSkillEnabled(skill.ID, false, true);
                    }
                }
                // Skill lines are searched even when the line node itself is unchecked, because a
                // line is checked only when all of its skills are, yet it may still hold some
                // checked skills.
                if (child.Tag is SkillLineEntry)
                {
                    foreach (TreeNode skillNode in child.Nodes)
                    {
                        if (skillNode.Checked)
                        {
                            skillNode.Checked = false;
                            UpdateNodeAppearance(skillNode);
                            RefSkill? lineSkill = skillNode.Tag as RefSkill;
                            if (lineSkill != null)
                            {
                                SkillSettings.SetSkillEnabled(lineSkill.ID, false, true);
                            }
                        }
                    }
                    UpdateNodeAppearance(child);
                }
            }
            UpdateNodeAppearance(node);
            // Ancestors are repainted because their appearance depends on whether any skill below
            // them is checked.
            RefreshParentNodes(node);
            _tree.EndUpdate();
        }
        finally
        {
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        SaveSkillSelections();
    }

    /// <summary>
    /// Sets a skill line and every skill under it to the same state and stores each skill's
    /// setting; disabling also clears the upgrade-all flag of the line's mastery.
    /// </summary>
    private void SetSkillLineEnabled(TreeNode node, bool enable)
    {
        if (!(node?.Tag is SkillLineEntry))
        {
            return;
        }
        _allowCheckChange = true;
        _suppressCheckEvents = true;
        try
        {
            _tree.BeginUpdate();
            node.Checked = enable;
            UpdateNodeAppearance(node);
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = enable;
                UpdateNodeAppearance(child);
                RefSkill? skill = child.Tag as RefSkill;
                if (skill != null)
                {
                    SkillSettings.SetSkillEnabled(skill.ID, enable, true);
                }
            }
            // Clears the mastery's upgrade-all flag on disable, so the mastery is not shown as
            // upgrading everything once part of its skills is off.
            ClearParentUpgradeAll(node, enable);
            UpdateNodeAppearance(node);
            RefreshParentNodes(node);
            _tree.EndUpdate();
        }
        finally
        {
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        SaveSkillSelections();
    }

    /// <summary>
    /// Toggles a single skill, stores it, and then recalculates the state of its parent skill line.
    /// </summary>
    private void SetSkillEnabled(TreeNode node, bool enable)
    {
        RefSkill? skill = node?.Tag as RefSkill;
        if (skill == null)
        {
            return;
        }
        _allowCheckChange = true;
        _suppressCheckEvents = true;
        try
        {
            _tree.BeginUpdate();
            node!.Checked = enable;
            UpdateNodeAppearance(node);
            SkillSettings.SetSkillEnabled(skill.ID, enable, true);
            ClearParentUpgradeAll(node, enable);
            TreeNode parent = node.Parent;
            if (parent?.Tag is SkillLineEntry)
            {
                // The parent line is checked only when every skill in it is checked: in a line of
                // three skills with two checked, enabling the third checks the line, and disabling
                // any one unchecks it.
                bool allChecked = parent.Nodes.Cast<TreeNode>().All(n => n.Checked);
                parent.Checked = allChecked;
                UpdateNodeAppearance(parent);
            }
            RefreshParentNodes(node);
            _tree.EndUpdate();
        }
        finally
        {
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        SaveSkillSelections();
    }

    /// <summary>
    /// Walks upward only on disable and stops at the first mastery ancestor it finds, so exactly
    /// one mastery at most loses its upgrade-all flag.
    /// </summary>
    private void ClearParentUpgradeAll(TreeNode node, bool enabled)
    {
        if (enabled)
        {
            return;
        }
        for (TreeNode parent = node?.Parent; parent != null; parent = parent.Parent)
        {
            RefSkillMastery? mastery = parent.Tag as RefSkillMastery;
            if (mastery != null)
            {
                SkillSettings.SetMasteryUpgradeAll(mastery.ID, false);
                UpdateNodeAppearance(parent);
                return;
            }
        }
    }

    /// <summary>
    /// Sets a node's check state and, for a mastery, its enabled and upgrade-all settings;
    /// includeSkills decides whether the skills below follow the mastery or are cleared.
    /// </summary>
    private void ApplyMasteryState(TreeNode node, bool enable, bool includeSkills = true)
    {
        if (node == null)
        {
            return;
        }
        _allowCheckChange = true;
        _suppressCheckEvents = true;
        try
        {
            _tree.BeginUpdate();
            node.Checked = enable;
            UpdateNodeAppearance(node);
            RefSkillMastery? mastery = node.Tag as RefSkillMastery;
            if (mastery != null)
            {
                SkillSettings.SetMasteryEnabled(mastery.ID, enable, true);
            }
            RefSkillMastery? upgradeMastery = node.Tag as RefSkillMastery;
            if (upgradeMastery != null)
            {
                // Upgrade-all becomes true only when enabling with skills; enabling the mastery
                // alone or disabling stores false, so Enable mastery only turns an Upgrading
                // mastery into Available.
                SkillSettings.SetMasteryUpgradeAll(upgradeMastery.ID, enable & includeSkills);
                UpdateNodeAppearance(node);
            }
            // With skills included, every direct child and every skill inside a skill line
            // receives the same state, whether enabling or disabling.
            if (includeSkills && node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    child.Checked = enable;
                    UpdateNodeAppearance(child);
                    RefSkill? skill = child.Tag as RefSkill;
                    if (skill != null)
                    {
                        SkillSettings.SetSkillEnabled(skill.ID, enable, true);
                    }
                    if (child.Tag is SkillLineEntry)
                    {
                        foreach (TreeNode skillNode in child.Nodes)
                        {
                            skillNode.Checked = enable;
                            UpdateNodeAppearance(skillNode);
                            RefSkill? lineSkill = skillNode.Tag as RefSkill;
                            if (lineSkill != null)
                            {
                                SkillSettings.SetSkillEnabled(lineSkill.ID, enable, true);
                            }
                        }
                        UpdateNodeAppearance(child);
                    }
                }
            }
            else if (!includeSkills && enable && node.Nodes.Count > 0)
            {
                // Enabling the mastery alone unchecks and disables any checked skill below it; for
                // example, a mastery with two checked skills ends with none checked, and
                // GetNodeState then reports Available.
                foreach (TreeNode child in node.Nodes)
                {
                    if (child.Checked)
                    {
                        child.Checked = false;
                        UpdateNodeAppearance(child);
                        RefSkill? skill = child.Tag as RefSkill;
                        if (skill != null)
                        {
                            SkillSettings.SetSkillEnabled(skill.ID, false, true);
                        }
                    }
                    if (child.Tag is SkillLineEntry)
                    {
                        foreach (TreeNode skillNode in child.Nodes)
                        {
                            if (skillNode.Checked)
                            {
                                skillNode.Checked = false;
                                UpdateNodeAppearance(skillNode);
                                RefSkill? lineSkill = skillNode.Tag as RefSkill;
                                if (lineSkill != null)
                                {
                                    SkillSettings.SetSkillEnabled(lineSkill.ID, false, true);
                                }
                            }
                        }
                        UpdateNodeAppearance(child);
                    }
                }
            }
            // Ancestors are repainted before EndUpdate in the finally block lets the tree draw
            // again.
            RefreshParentNodes(node);
        }
        finally
        {
            _tree.EndUpdate();
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        SaveSkillSelections();
    }

    /// <summary>
    /// Returns false and shows the status label when no player exists; otherwise returns true on a
    /// refresh, or the result of LoadMasteryTree on a rebuild.
    /// </summary>
    public bool OnLoadCharacter()
    {
        if (Player.GetPlayer() == null)
        {
            UpdateStatusVisibility();
            return false;
        }
        string characterKey = BuildCharacterKey();
        // A populated tree for the same server and character, compared without regard to case, is
        // refreshed in place, which keeps expanded nodes and selection instead of rebuilding.
        if (_tree.Nodes.Count > 0)
        {
            if (string.Equals(_lastLoadedCharacterKey, characterKey, StringComparison.OrdinalIgnoreCase))
            {
                RefreshAllNodes();
                RefreshMasteryTexts();
                ShowStatus(false);
                return true;
            }
        }
        // The key is stored before the rebuild, so a later call for the same character takes the
        // refresh path.
        _lastLoadedCharacterKey = characterKey;
        bool result = LoadMasteryTree();
        ShowStatus(false);
        return result;
    }

    /// <summary>
    /// Builds the key as server name, separator and player name; a missing server falls back to a
    /// resource name and a missing player name becomes empty, so a server "S1" and a player "Bob"
    /// give "S1", the separator and then "Bob".
    /// </summary>
    private static string BuildCharacterKey()
    {
        ServerConfig serverConfig = ServerConfig.Current;
        string? server;
        if (serverConfig == null)
        {
            server = null;
        }
        else
        {
            server = serverConfig.Name;
        }
        if (server == null)
        {
            server = StringResources.GetString(20617);
        }
        Player player = Player.GetPlayer();
        string? name;
        if (player == null)
        {
            name = null;
        }
        else
        {
            name = player.Name;
        }
        if (name == null)
        {
            name = string.Empty;
        }
        return string.Concat(server, StringResources.GetString(20657), name);
    }

    /// <summary>
    /// Clears and rebuilds the tree on the UI thread for the current player, whether or not the
    /// character key has changed.
    /// </summary>
    public void ForceReload()
    {
        // A call from another thread is passed to the UI thread and runs again there, since
        // WinForms controls may only be changed on the thread that created them.
        if (InvokeRequired)
        {
            Invoke(new Action(ForceReload));
            return;
        }
        if (IsDisposed || !IsHandleCreated)
        {
            return;
        }
        if (Player.GetPlayer() == null)
        {
            return;
        }
        // Clearing the key makes the next OnLoadCharacter rebuild as well; the refresh timer is
        // stopped here, and this method does not restart it.
        _lastLoadedCharacterKey = string.Empty;
        Timer? refreshTimer = _refreshTimer;
        if (refreshTimer != null)
        {
            refreshTimer.Stop();
        }
        try
        {
            // Check events are held off while nodes are removed, so their removal cannot start
            // check handling.
            _suppressCheckEvents = true;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            _tree.EndUpdate();
        }
        finally
        {
            _suppressCheckEvents = false;
        }
        LoadMasteryTree();
        ShowStatus(false);
    }

    /// <summary>
    /// Empties the tree and forgets the character when the player changes, and cancels any pending
    /// reload so that nothing from the previous character is applied later.
    /// </summary>
    public void ResetForCharacterLifecycle()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(ResetForCharacterLifecycle));
            return;
        }
        Timer? refreshTimer = _refreshTimer;
        if (refreshTimer != null)
        {
            refreshTimer.Stop();
        }
        _lastLoadedCharacterKey = string.Empty;
        CancelPendingReload();
        try
        {
            _suppressCheckEvents = true;
            _tree.BeginUpdate();
            // SelectedNode is cleared before the nodes are removed, so the menu handlers cannot
            // act on a node that is no longer in the tree.
            _tree.SelectedNode = null;
            _tree.Nodes.Clear();
            _tree.EndUpdate();
        }
        catch (Exception ex)
        {
            Logger.LogError(string.Concat(StringResources.GetString(21657), ex.Message));
        }
        finally
        {
            _suppressCheckEvents = false;
            _allowCheckChange = false;
        }
        // With no player loaded, this shows the status label in place of the empty tree.
        UpdateStatusVisibility();
    }

    /// <summary>
    /// Stores the IDs of checked masteries, of checked masteries that have upgrade-all set, and of
    /// all checked skills, as decimal strings in three PlayerConfig arrays, and then saves the
    /// config.
    /// </summary>
    public void SaveSkillSelections()
    {
        // An empty tree writes nothing, so previously saved selections are not replaced by empty
        // lists before the tree has loaded.
        if (_tree.Nodes.Count == 0)
        {
            return;
        }
        List<string> masteryIds = new List<string>();
        List<string> upgradeAllIds = new List<string>();
        List<string> skillIds = new List<string>();
        foreach (TreeNode masteryNode in _tree.Nodes)
        {
            RefSkillMastery? mastery = masteryNode.Tag as RefSkillMastery;
            // An unchecked mastery is left out of both mastery lists, even when its upgrade-all
            // flag is still set.
            if (mastery != null && masteryNode.Checked)
            {
                masteryIds.Add(mastery.ID.ToString());
                if (SkillSettings.IsMasteryUpgradeAll(mastery.ID))
                {
                    upgradeAllIds.Add(mastery.ID.ToString());
                }
            }
            // Skills are collected at two depths only: directly under the mastery and inside its
            // skill lines, matching the shape of the tree.
            foreach (TreeNode child in masteryNode.Nodes)
            {
                RefSkill? skill = child.Tag as RefSkill;
                if (skill != null && child.Checked)
                {
                    skillIds.Add(skill.ID.ToString());
                }
                if (child.Tag is SkillLineEntry)
                {
                    foreach (TreeNode skillNode in child.Nodes)
                    {
                        RefSkill? lineSkill = skillNode.Tag as RefSkill;
                        if (lineSkill != null && skillNode.Checked)
                        {
                            skillIds.Add(lineSkill.ID.ToString());
                        }
                    }
                }
            }
        }
        PlayerConfig.SetArray<string>(StringResources.GetString(21679), masteryIds, StringResources.GetString(27471));
        PlayerConfig.SetArray<string>(StringResources.GetString(27503), upgradeAllIds, StringResources.GetString(27471));
        PlayerConfig.SetArray<string>(StringResources.GetString(27469), skillIds, StringResources.GetString(27471));
        PlayerConfig.Save();
    }

    /// <summary>
    /// Detaches a pending VisibleChanged reload and disposes its waiting image list; errors from
    /// Dispose are swallowed so a reset or Dispose can continue.
    /// </summary>
    private void CancelPendingReload()
    {
        if (_pendingReloadHandler != null)
        {
            VisibleChanged -= _pendingReloadHandler;
            _pendingReloadHandler = null;
        }
        try
        {
            ImageList? pendingImageList = _pendingImageList;
            if (pendingImageList != null)
            {
                pendingImageList.Dispose();
            }
        }
        catch
        {
        }
        _pendingImageList = null;
    }

    private void UpdateStatusVisibility()
    {
        ShowStatus(Player.GetPlayer() == null);
    }

    /// <summary>
    /// Exactly one of the label and the tree is visible; both fill the control, so the label is
    /// also brought to the front when shown.
    /// </summary>
    private void ShowStatus(bool show)
    {
        _lblStatus.Visible = show;
        _tree.Visible = !show;
        if (show)
        {
            _lblStatus.BringToFront();
        }
    }

    /// <summary>
    /// Reverts a change made while _allowCheckChange is false; when the change is allowed and not
    /// suppressed, it copies the node's state to its children and skill-line grandchildren and
    /// stores the settings.
    /// </summary>
    private void TreeView_AfterCheck(object? sender, TreeViewEventArgs e)
    {
        if (!_allowCheckChange)
        {
            try
            {
                _suppressCheckEvents = true;
                // The node is flipped back inside a suppressed block so that this revert does not
                // start the cascade below.
                e.Node!.Checked = !e.Node.Checked;
            }
            finally
            {
                _suppressCheckEvents = false;
            }
            return;
        }
        // All shown menu paths set this flag while changing checks, so they do their own cascading
        // and this handler stops here.
        if (_suppressCheckEvents)
        {
            return;
        }
        _suppressCheckEvents = true;
        try
        {
            TreeNode? node = e.Node;
            if (node == null || node.Tag == null)
            {
                return;
            }
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    child.Checked = node.Checked;
                    UpdateNodeAppearance(child);
                    RefSkill? skill = child.Tag as RefSkill;
                    if (skill != null)
                    {
                        SkillSettings.SetSkillEnabled(skill.ID, node.Checked, true);
                    }
                    if (child.Tag is SkillLineEntry)
                    {
                        foreach (TreeNode skillNode in child.Nodes)
                        {
                            skillNode.Checked = node.Checked;
                            UpdateNodeAppearance(skillNode);
                            RefSkill? lineSkill = skillNode.Tag as RefSkill;
                            if (lineSkill != null)
                            {
                                SkillSettings.SetSkillEnabled(lineSkill.ID, node.Checked, true);
                            }
                        }
                    }
                }
            }
            UpdateNodeAppearance(node);
            // The mastery setting is written after the children, using the node's new check state;
            // this path does not call SaveSkillSelections.
            RefSkillMastery? mastery = node.Tag as RefSkillMastery;
            if (mastery != null)
            {
                SkillSettings.SetMasteryEnabled(mastery.ID, node.Checked, true);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(string.Concat(StringResources.GetString(28492), ex.Message));
        }
        finally
        {
            _suppressCheckEvents = false;
        }
    }

    /// <summary>
    /// Repaints every node under BeginUpdate; a disposed or empty tree is skipped, and an error
    /// from EndUpdate is swallowed so a timer tick cannot throw.
    /// </summary>
    private void RefreshAllNodes()
    {
        if (_tree == null || _tree.IsDisposed || _tree.Nodes.Count == 0)
        {
            return;
        }
        try
        {
            _tree.BeginUpdate();
            foreach (TreeNode node in _tree.Nodes)
            {
                RefreshNodeRecursive(node);
            }
        }
        finally
        {
            try
            {
                _tree.EndUpdate();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Updates a node first and then its children, depth first, down to any depth.
    /// </summary>
    private void RefreshNodeRecursive(TreeNode node)
    {
        UpdateNodeAppearance(node);
        foreach (TreeNode child in node.Nodes)
        {
            RefreshNodeRecursive(child);
        }
    }

    /// <summary>
    /// Mastery nodes and nodes with any other tag use the tree's text color, or the control's when
    /// there is no tree; skill lines and skills use the primary state color, or the secondary one
    /// when highlighted.
    /// </summary>
    private Color GetNodeForeColor(TreeNode node, bool highlighted)
    {
        object? tag = node?.Tag;
        if (!(tag is SkillLineEntry) && !(tag is RefSkill))
        {
            TreeView tree = _tree;
            if (tree == null)
            {
                return ForeColor;
            }
            return tree.ForeColor;
        }
        if (!highlighted)
        {
            return GetPrimaryStateColor();
        }
        return GetSecondaryStateColor();
    }

    private static Color GetPrimaryStateColor()
    {
        if (!VBotThemeManager.IsDarkMode)
        {
            // In light mode the color has zero red and blue components and a green component read
            // from a table value; dark mode uses the theme's success color.
            return Color.FromArgb(0, ArrayData.GetInt32(53), 0);
        }
        return VBotThemeManager.Dark.SuccessColor;
    }

    private static Color GetSecondaryStateColor()
    {
        if (!VBotThemeManager.IsDarkMode)
        {
            // In light mode all three components come from table values; dark mode uses the
            // theme's warning color.
            return Color.FromArgb(ArrayData.GetInt32(54), ArrayData.GetInt32(16), ArrayData.GetInt32(23));
        }
        return VBotThemeManager.Dark.WarningColor;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Exceptions while releasing resources are swallowed, so base.Dispose runs in every
            // case and the control is still torn down.
            try
            {
                _refreshTimer?.Stop();
                _refreshTimer?.Dispose();
                _treeFont?.Dispose();
                _fontNormal?.Dispose();
                _fontBold?.Dispose();
                _contextMenu?.Dispose();
                _imageList?.Dispose();
                CancelPendingReload();
            }
            catch
            {
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The timer starts at construction and calls RefreshAllNodes on each tick, so node appearance
    /// follows changes made outside this control; its interval is read from a table value.
    /// </summary>
    private void InitializeRefreshTimer()
    {
        _refreshTimer = new Timer();
        _refreshTimer.Interval = ArrayData.GetInt32(55);
        _refreshTimer.Tick += RefreshTimer_Tick;
        _refreshTimer.Start();
    }

    /// <summary>
    /// A name is usable only if it is not blank, does not start with a fixed resource prefix, and
    /// contains at least one letter or digit. For example, "Blade 2" and "Blade's Edge" are both
    /// accepted.
    /// char.IsLetterOrDigit also counts non-Latin letters as letters.
    /// </summary>
    private static bool IsUsableName(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        if (value.StartsWith(StringResources.GetString(28282), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        if (!value.Any(c => char.IsLetterOrDigit(c)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Picks a display name: a usable Name first, then a fixed name chosen by looking for known
    /// substrings in NameCode, then the raw Name, and finally a resource prefix followed by the ID.
    /// </summary>
    private static string GetMasteryDisplayName(RefSkillMastery mastery)
    {
        if (IsUsableName(mastery.Name))
        {
            return mastery.Name;
        }
        // A null NameCode becomes empty, so none of the substring checks below can match it and
        // the method falls through to the last steps.
        string nameCode = mastery.NameCode ?? "";
        // The first group of name codes is tested only for masteries whose ID reaches a
        // table-defined threshold; the tests run in order, so the first match wins when a code
        // contains more than one pattern.
        if (mastery.ID >= (uint)ArrayData.GetInt32(56))
        {
            if (nameCode.IndexOf(StringResources.GetString(28257), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28265);
            }
            if (nameCode.IndexOf(StringResources.GetString(28177), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28184);
            }
            if (nameCode.IndexOf(StringResources.GetString(28163), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28165);
            }
            if (nameCode.IndexOf(StringResources.GetString(28175), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28215);
            }
            if (nameCode.IndexOf(StringResources.GetString(28223), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28192);
            }
            if (nameCode.IndexOf(StringResources.GetString(28197), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return StringResources.GetString(28204);
            }
        }
        if (nameCode.IndexOf(StringResources.GetString(28375), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28377);
        }
        if (nameCode.IndexOf(StringResources.GetString(28406), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28305);
        }
        if (nameCode.IndexOf(StringResources.GetString(28315), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28317);
        }
        if (nameCode.IndexOf(StringResources.GetString(28295), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28302);
        }
        if (nameCode.IndexOf(StringResources.GetString(28337), StringComparison.OrdinalIgnoreCase) >= 0 || nameCode.IndexOf(StringResources.GetString(28346), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28323);
        }
        if (nameCode.IndexOf(StringResources.GetString(28328), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28332);
        }
        if (nameCode.IndexOf(StringResources.GetString(27984), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(27989);
        }
        if (nameCode.IndexOf(StringResources.GetString(27998), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(27971);
        }
        if (nameCode.IndexOf(StringResources.GetString(27972), StringComparison.OrdinalIgnoreCase) >= 0 || nameCode.IndexOf(StringResources.GetString(27977), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28023);
        }
        if (nameCode.IndexOf(StringResources.GetString(28029), StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return StringResources.GetString(28007);
        }
        // Reached with a Name that IsUsableName rejected, such as one starting with the excluded
        // prefix or without letters or digits; such a name is still preferred over the generated
        // ID name.
        if (!string.IsNullOrWhiteSpace(mastery.Name))
        {
            return mastery.Name;
        }
        // Example: a mastery with an empty Name, a NameCode that matches nothing, and ID 5 gives
        // the resource prefix followed by "5".
        return $"{StringResources.GetString(28009)}{mastery.ID}";
    }

    /// <summary>
    /// Removes every occurrence of five fixed resource strings and trims the result; null or
    /// whitespace input gives an empty string.
    /// </summary>
    private static string StripStateSuffixes(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }
        return text.Replace(StringResources.GetString(28151), string.Empty)
            .Replace(StringResources.GetString(28132), string.Empty)
            .Replace(StringResources.GetString(28049), string.Empty)
            .Replace(StringResources.GetString(28056), string.Empty)
            .Replace(StringResources.GetString(28061), string.Empty)
            .Trim();
    }

    /// <summary>
    /// Appends a fixed resource string to the text; an empty or null input stays empty.
    /// </summary>
    private static string WithSpacer(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return string.Concat(text, StringResources.GetString(28038));
    }

    /// <summary>
    /// A null line gives a fixed resource text, and a line whose name is unusable is shown by its
    /// Code.
    /// </summary>
    private static string GetSkillLineDisplayName(SkillLineEntry skillLine)
    {
        if (skillLine == null)
        {
            return StringResources.GetString(28036);
        }
        if (!IsUsableName(skillLine.Name))
        {
            return skillLine.Code;
        }
        return skillLine.Name;
    }

    /// <summary>
    /// Falls back from the skill's usable name to the current node text without state suffixes,
    /// then to Basic_Code, and finally to a fixed resource text when Basic_Code is null.
    /// </summary>
    private static string GetSkillDisplayName(RefSkill skill, string nodeText)
    {
        string? name = skill != null ? skill.Name : null;
        if (IsUsableName(name))
        {
            return name!;
        }
        // Reusing the node text lets an existing label survive when the skill has no usable name;
        // the suffixes are stripped first so they do not pile up.
        string stripped = StripStateSuffixes(nodeText);
        if (!string.IsNullOrWhiteSpace(stripped))
        {
            return stripped;
        }
        string? basicCode = skill != null ? skill.Basic_Code : null;
        if (basicCode == null)
        {
            basicCode = StringResources.GetString(28084);
        }
        return basicCode;
    }

    /// <summary>
    /// Searches all depths but counts only checked RefSkill nodes, so a checked skill-line node
    /// without checked skills does not count.
    /// </summary>
    private static bool HasCheckedSkill(TreeNode node)
    {
        if (node == null)
        {
            return false;
        }
        foreach (TreeNode child in node.Nodes)
        {
            if (child.Tag is RefSkill && child.Checked)
            {
                return true;
            }
            if (child.Nodes.Count > 0 && HasCheckedSkill(child))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares IDs as decimal strings, the same form SaveSkillSelections writes, so the set can
    /// come straight from saved config; the mastery's own skills are checked first, then those in
    /// its skill lines.
    /// </summary>
    private static bool MasteryContainsAnySkill(MasteryEntry mastery, HashSet<string> skillIds)
    {
        foreach (SkillEntry skillEntry in mastery.Skills)
        {
            if (skillIds.Contains(skillEntry.Skill.ID.ToString()))
            {
                return true;
            }
        }
        if (mastery.SkillLines == null)
        {
            return false;
        }
        foreach (SkillLineEntry skillLine in mastery.SkillLines)
        {
            foreach (SkillEntry skillEntry in skillLine.Skills)
            {
                if (skillIds.Contains(skillEntry.Skill.ID.ToString()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A non-mastery node is Locked; Upgrading wins over Available, so a checked mastery with any
    /// checked skill, or with upgrade-all set, is Upgrading.
    /// </summary>
    private NodeState GetNodeState(TreeNode node)
    {
        RefSkillMastery? mastery = node?.Tag as RefSkillMastery;
        if (mastery == null)
        {
            return NodeState.Locked;
        }
        // Example: with upgrade-all off and the mastery unchecked, a single checked skill inside
        // one of its skill lines still makes the mastery Upgrading.
        if (SkillSettings.IsMasteryUpgradeAll(mastery.ID) || HasCheckedSkill(node!))
        {
            return NodeState.Upgrading;
        }
        if (node!.Checked)
        {
            return NodeState.Available;
        }
        return NodeState.Locked;
    }

    /// <summary>
    /// Repaints every ancestor up to the root, as their text, tooltip and color depend on what is
    /// checked below them.
    /// </summary>
    private void RefreshParentNodes(TreeNode node)
    {
        for (TreeNode parent = node?.Parent; parent != null; parent = parent.Parent)
        {
            UpdateNodeAppearance(parent);
        }
    }

    /// <summary>
    /// A mastery is active unless Locked, a skill line when any skill below it is checked, and a
    /// skill or untagged node when it is checked; null gives false.
    /// </summary>
    private bool IsNodeActive(TreeNode node)
    {
        object? tag = node?.Tag;
        if (tag is RefSkillMastery)
        {
            return GetNodeState(node!) != NodeState.Locked;
        }
        if (tag is SkillLineEntry)
        {
            return HasCheckedSkill(node!);
        }
        if (tag is RefSkill)
        {
            return node!.Checked;
        }
        if (node == null)
        {
            return false;
        }
        return node.Checked;
    }

    /// <summary>
    /// A null item is ignored; otherwise the item gets the bold or the normal font created in
    /// InitializeContextMenu.
    /// </summary>
    private void SetMenuItemFont(ToolStripMenuItem item, bool bold)
    {
        if (item == null)
        {
            return;
        }
        item.Font = bold ? _fontBold : _fontNormal;
    }

    /// <summary>
    /// Converts the flags into a state with the same priority as GetNodeState: having skills gives
    /// Upgrading, otherwise being checked gives Available.
    /// </summary>
    private string GetMasteryText(RefSkillMastery mastery, int level, bool isChecked, bool hasSkills)
    {
        NodeState state = hasSkills ? NodeState.Upgrading : isChecked ? NodeState.Available : NodeState.Locked;
        return GetMasteryText(mastery, level, state);
    }

    /// <summary>
    /// The label is the display name and level between two fixed resource strings, followed by the
    /// spacer; the state does not change the label text.
    /// </summary>
    private string GetMasteryText(RefSkillMastery mastery, int level, NodeState state)
    {
        return WithSpacer($"{GetMasteryDisplayName(mastery)}{StringResources.GetString(27741)}{level}{StringResources.GetString(27727)}");
    }

    private string GetMasteryToolTip(RefSkillMastery mastery, int level, bool isChecked, bool hasSkills)
    {
        NodeState state = hasSkills ? NodeState.Upgrading : isChecked ? NodeState.Available : NodeState.Locked;
        return GetMasteryToolTip(mastery, level, state);
    }

    /// <summary>
    /// Builds the same name-and-level text and appends a state-specific resource text for Available
    /// and for Upgrading; Locked gets no suffix.
    /// </summary>
    private string GetMasteryToolTip(RefSkillMastery mastery, int level, NodeState state)
    {
        string text = $"{GetMasteryDisplayName(mastery)}{StringResources.GetString(27767)}{level}{StringResources.GetString(27772)}";
        if (state == NodeState.Available)
        {
            return string.Concat(text, StringResources.GetString(27746));
        }
        if (state == NodeState.Upgrading)
        {
            return string.Concat(text, StringResources.GetString(27651));
        }
        return text;
    }

    /// <summary>
    /// The text is the display name followed by the spacer; whether any skill is checked only
    /// affects the tooltip.
    /// </summary>
    private string GetSkillLineText(SkillLineEntry skillLine, bool hasCheckedSkill)
    {
        return WithSpacer(GetSkillLineDisplayName(skillLine));
    }

    /// <summary>
    /// A resource suffix is appended only when at least one skill under the line is checked.
    /// </summary>
    private string GetSkillLineToolTip(SkillLineEntry skillLine, bool hasCheckedSkill)
    {
        string text = GetSkillLineDisplayName(skillLine);
        if (!hasCheckedSkill)
        {
            return text;
        }
        return string.Concat(text, StringResources.GetString(27689));
    }

    private string GetSkillText(RefSkill skill, bool isChecked, string nodeText)
    {
        return WithSpacer(GetSkillDisplayName(skill, nodeText));
    }

    /// <summary>
    /// A resource suffix is appended only when the skill node is checked.
    /// </summary>
    private string GetSkillToolTip(RefSkill skill, bool isChecked, string nodeText)
    {
        string text = GetSkillDisplayName(skill, nodeText);
        if (!isChecked)
        {
            return text;
        }
        return string.Concat(text, StringResources.GetString(27851));
    }

    /// <summary>
    /// Chooses the text by tag type: masteries use the player's level and the computed state, skill
    /// lines and skills use their display names, and any other node keeps its text without
    /// suffixes.
    /// </summary>
    private string GetNodeText(TreeNode node)
    {
        object tag = node.Tag;
        RefSkillMastery? mastery = tag as RefSkillMastery;
        if (mastery != null)
        {
            Player player = Player.GetPlayer();
            // The level is 0 when there is no player or the player has not learned this mastery,
            // because GetValueOrDefault turns the missing value into 0.
            byte? level = player == null
                ? null
                : player.Skills.Masteries.FirstOrDefault(m => m.Mastery != null && m.Mastery.ID == mastery.ID)?.Level;
            return GetMasteryText(mastery, level.GetValueOrDefault(), GetNodeState(node));
        }
        SkillLineEntry? skillLine = tag as SkillLineEntry;
        if (skillLine != null)
        {
            return GetSkillLineText(skillLine, HasCheckedSkill(node));
        }
        RefSkill? skill = tag as RefSkill;
        if (skill != null)
        {
            return GetSkillText(skill, node.Checked, node.Text);
        }
        return WithSpacer(StripStateSuffixes(node.Text));
    }

    /// <summary>
    /// Chooses the tooltip by tag type in the same way as GetNodeText, but without the spacer.
    /// </summary>
    private string GetNodeToolTip(TreeNode node)
    {
        object tag = node.Tag;
        RefSkillMastery? mastery = tag as RefSkillMastery;
        if (mastery != null)
        {
            Player player = Player.GetPlayer();
            byte? level = player == null
                ? null
                : player.Skills.Masteries.FirstOrDefault(m => m.Mastery != null && m.Mastery.ID == mastery.ID)?.Level;
            return GetMasteryToolTip(mastery, level.GetValueOrDefault(), GetNodeState(node));
        }
        SkillLineEntry? skillLine = tag as SkillLineEntry;
        if (skillLine != null)
        {
            return GetSkillLineToolTip(skillLine, HasCheckedSkill(node));
        }
        RefSkill? skill = tag as RefSkill;
        if (skill != null)
        {
            return GetSkillToolTip(skill, node.Checked, node.Text);
        }
        return StripStateSuffixes(node.Text);
    }

    /// <summary>
    /// Updates only top-level mastery nodes with the current level and state; any exception is
    /// swallowed, so a failure leaves the old texts in place.
    /// </summary>
    private void RefreshMasteryTexts()
    {
        if (Player.GetPlayer() == null || _tree.Nodes.Count == 0)
        {
            return;
        }
        // Without a TopNode there is nothing on screen to update, so the method returns before
        // starting an update.
        if (_tree.TopNode == null)
        {
            return;
        }
        try
        {
            _tree.BeginUpdate();
            try
            {
                foreach (TreeNode node in _tree.Nodes)
                {
                    RefSkillMastery? mastery = node.Tag as RefSkillMastery;
                    if (mastery == null)
                    {
                        continue;
                    }
                    MasteryInfo? info = Player.GetPlayer().Skills.Masteries.FirstOrDefault(m => m.Mastery != null && m.Mastery.ID == mastery.ID);
                    byte level = (byte)(info == null ? 0 : info.Level);
                    NodeState state = GetNodeState(node);
                    string text = GetMasteryText(mastery, level, state);
                    string toolTip = GetMasteryToolTip(mastery, level, state);
                    // Text and tooltip are assigned only when they differ, so nodes whose values
                    // have not changed are not touched.
                    if (node.Text != text)
                    {
                        node.Text = text;
                    }
                    if (node.ToolTipText != toolTip)
                    {
                        node.ToolTipText = toolTip;
                    }
                }
            }
            finally
            {
                try
                {
                    _tree.EndUpdate();
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Enables only the mastery and unchecks any skills below it; see ApplyMasteryState with
    /// includeSkills false.
    /// </summary>
    private void EnableMasteryOnly_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node != null)
        {
            ApplyMasteryState(node, true, false);
        }
    }

    /// <summary>
    /// Logs the mastery, its current level or a placeholder when it is not learned, and the
    /// player's level and skill points, then asks SkillSettings for a level-up; the tree and saved
    /// selections are left unchanged.
    /// </summary>
    private void UpgradeMastery_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node == null)
        {
            return;
        }
        RefSkillMastery? mastery = node.Tag as RefSkillMastery;
        if (mastery == null)
        {
            return;
        }
        Player player = Player.GetPlayer();
        MasteryInfo? info = player?.Skills?.GetMastery(mastery.ID);
        string levelText = info == null ? StringResources.GetString(25460) : info.Level.ToString();
        Logger.Debug($"{StringResources.GetString(27877)}{mastery.Name}{StringResources.GetString(27839)}{mastery.ID}{StringResources.GetString(27809)}{levelText}{StringResources.GetString(25351)}{player?.Level}{StringResources.GetString(25394)}{player?.SkillPoints}");
        SkillSettings.RequestMasteryLevelUp(mastery.ID);
    }

    /// <summary>
    /// Only a selected mastery node is passed on; DisableMastery then acts only when that mastery
    /// is Available.
    /// </summary>
    private void DisableMastery_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        RefSkillMastery? mastery = node?.Tag as RefSkillMastery;
        if (mastery != null)
        {
            DisableMastery(node!, mastery.ID);
        }
    }

    /// <summary>
    /// Enables the selected node together with all skills below it and sets upgrade-all.
    /// </summary>
    private void EnableMasteryWithSkills_Click(object? sender, EventArgs e)
    {
        ApplySelectedMasteryState(true);
    }

    /// <summary>
    /// Only a selected mastery node is passed on; DisableMasteryAndSkills then acts only when that
    /// mastery is Upgrading.
    /// </summary>
    private void DisableMasteryAndSkills_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        RefSkillMastery? mastery = node?.Tag as RefSkillMastery;
        if (mastery != null)
        {
            DisableMasteryAndSkills(node!, mastery.ID);
        }
    }

    /// <summary>
    /// Each skill-line and skill handler repeats the type check, so a selection that changed after
    /// the menu opened does nothing rather than acting on the wrong node type.
    /// </summary>
    private void EnableSkillLine_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node?.Tag is SkillLineEntry)
        {
            SetSkillLineEnabled(node, true);
        }
    }

    private void DisableSkillLine_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node?.Tag is SkillLineEntry)
        {
            SetSkillLineEnabled(node, false);
        }
    }

    private void EnableSkill_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node?.Tag is RefSkill)
        {
            SetSkillEnabled(node, true);
        }
    }

    private void DisableSkill_Click(object? sender, EventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node?.Tag is RefSkill)
        {
            SetSkillEnabled(node, false);
        }
    }

    /// <summary>
    /// Every item is hidden and unbolded first; then only the items for the selected node's type
    /// are shown, and the menu is cancelled when nothing is selected or the tag is of no known
    /// type.
    /// </summary>
    private void ContextMenu_Opening(object? sender, CancelEventArgs e)
    {
        TreeNode node = _tree.SelectedNode;
        if (node == null)
        {
            e.Cancel = true;
            return;
        }
        _enableMasteryItem.Visible = false;
        _upgradeMasteryItem.Visible = false;
        _disableMasteryItem.Visible = false;
        _enableMasteryWithSkillsItem.Visible = false;
        _disableMasteryAndSkillsItem.Visible = false;
        _enableSkillLineItem.Visible = false;
        _disableSkillLineItem.Visible = false;
        _enableSkillItem.Visible = false;
        _disableSkillItem.Visible = false;
        SetMenuItemFont(_enableMasteryItem, false);
        SetMenuItemFont(_upgradeMasteryItem, false);
        SetMenuItemFont(_enableMasteryWithSkillsItem, false);
        SetMenuItemFont(_enableSkillLineItem, false);
        SetMenuItemFont(_disableSkillLineItem, false);
        SetMenuItemFont(_enableSkillItem, false);
        SetMenuItemFont(_disableSkillItem, false);
        if (node.Tag is RefSkillMastery)
        {
            NodeState state = GetNodeState(node);
            _enableMasteryItem.Visible = true;
            _upgradeMasteryItem.Visible = true;
            _enableMasteryWithSkillsItem.Visible = true;
            // Disable is offered only when the mastery is Available and Disable with skills only
            // when it is Upgrading, matching the state checks inside DisableMastery and
            // DisableMasteryAndSkills.
            _disableMasteryItem.Visible = state == NodeState.Available;
            _disableMasteryAndSkillsItem.Visible = state == NodeState.Upgrading;
            // Bold marks the actions tied to the current state: Enable and Upgrade for Available,
            // Enable with skills for Upgrading; nothing is bolded for Locked.
            SetMenuItemFont(_enableMasteryItem, state == NodeState.Available);
            SetMenuItemFont(_upgradeMasteryItem, state == NodeState.Available);
            SetMenuItemFont(_enableMasteryWithSkillsItem, state == NodeState.Upgrading);
            return;
        }
        // Both skill-line items are always shown, and they turn bold together once any skill below
        // the line is checked.
        if (node.Tag is SkillLineEntry)
        {
            bool hasCheckedSkill = HasCheckedSkill(node);
            _enableSkillLineItem.Visible = true;
            _disableSkillLineItem.Visible = true;
            SetMenuItemFont(_enableSkillLineItem, hasCheckedSkill);
            SetMenuItemFont(_disableSkillLineItem, hasCheckedSkill);
            return;
        }
        // Both skill items are shown, and they turn bold together when the skill is checked.
        if (node.Tag is RefSkill)
        {
            bool isChecked = node.Checked;
            _enableSkillItem.Visible = true;
            _disableSkillItem.Visible = true;
            SetMenuItemFont(_enableSkillItem, isChecked);
            SetMenuItemFont(_disableSkillItem, isChecked);
            return;
        }
        e.Cancel = true;
    }

    /// <summary>
    /// Each tick repaints every node, so changes to SkillSettings made outside this control appear
    /// without a reload.
    /// </summary>
    private void RefreshTimer_Tick(object? sender, EventArgs e)
    {
        RefreshAllNodes();
    }
}
