/*
 * A WinForms view that lists each attribute group of the selected inventory item as a checkable
 * AttributeInfoPanel row and keeps BotSession.Current.Candidate matched to the checked rows. Once
 * the "OnLoadCharacter" event fires, it listens to Main for selection changes and finished runs,
 * and both lead to RefreshAttributePanels. That method rebuilds the rows only when the item's key
 * has changed, and restores checks and weapon types from the saved candidate. Row changes, "Select
 * all" and "Apply" each rebuild the candidate through CollectedAttributes, which reads the shared
 * _panels list.
 */
using Timer = System.Windows.Forms.Timer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Attribute;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Utils;

namespace vBot.Alchemy.Views.Settings;

[ToolboxItem(false)]
public class AttributesSettingsView : DoubleBufferedControl
{
    /// <summary>
    /// Rows in display order. The list is replaced with a new one on each refresh that gets past
    /// the key check, so it is empty for null or non-equipment items.
    /// </summary>
    private List<AttributeInfoPanel> _panels;
    private Timer _refreshTimer;
    /// <summary>
    /// Key of the item the rows were last built for. A refresh stops early when the new key equals
    /// it.
    /// </summary>
    private string _itemKey;
    private Panel chooseItemPanel;
    private Button chooseItemButton;
    private Label label1;
    private ComboBox comboBox1;
    private Button onlyMyButton;
    private Panel panel1;
    private IContainer components;

    /// <summary>
    /// Builds a new candidate on every read. It takes one entry per row that is checked and has at
    /// least one attribute, using only the row's first attribute as the entry's Item. Unchecked or
    /// empty rows are left out.
    /// </summary>
    internal AlchemyCandidate CollectedAttributes
    {
        get
        {
            var candidate = new AlchemyCandidate();
            candidate.Item = currentItem;

            List<AlchemyCandidate.AttributeEntry> list = new List<AlchemyCandidate.AttributeEntry>();
            foreach (var attributePanel in _panels)
            {
                if (attributePanel.Checked &&
                    attributePanel.Attributes != null &&
                    attributePanel.Attributes.Any())
                {
                    list.Add(new AlchemyCandidate.AttributeEntry
                    {
                        AttributeGroup = attributePanel.Type,
                        WeaponType = attributePanel.WeaponTypes,
                        Item = attributePanel.Attributes.First()
                    });
                }
            }

            candidate.Required = list;
            return candidate;
        }
    }

    /// <summary>
    /// Set only from the SelectedItemChanged event, while the refresh reads
    /// Main.Instance.SelectedItem directly.
    /// </summary>
    private InventoryItem currentItem { get; set; }

    public AttributesSettingsView()
    {
        InitializeComponents();
        InitializeLayout();
        // This is a static Control property, so cross-thread checks are turned off for every
        // control in the process, not just this view.
        CheckForIllegalCrossThreadCalls = false;
        // The hooks into Main are made only when this event fires. If Main.Instance is still null
        // then, no handlers are attached.
        EventManager.SubscribeEvent("OnLoadCharacter", SubscribeToMainView);
    }

    private void SubscribeToMainView()
    {
        if (Main.Instance != null)
        {
            Main.Instance.SelectedItemChanged += OnSelectedItemChanged;
            Main.Instance.ItemStateChanged += OnItemStateChanged;
        }
    }

    /// <summary>
    /// Only a finished run triggers a refresh. The key check still decides whether the rows are
    /// rebuilt, for example when a finished run changed OptLevel.
    /// </summary>
    private void OnItemStateChanged(InventoryItem item, BotState state)
    {
        if (state != BotState.Finished)
            return;

        RefreshAttributePanels();
    }

    private void OnSelectedItemChanged(InventoryItem item)
    {
        currentItem = item;
        RefreshAttributePanels();
    }

    public void RefreshAttributePanels()
    {
        try
        {
            // Marshals to the UI thread, because Main's events may be raised from other threads.
            if (InvokeRequired)
            {
                Invoke(new Action(RefreshAttributePanels));
                return;
            }

            // A null item gives the key "--", so a second null selection stops here.
            var key = ItemKey(Main.Instance.SelectedItem);
            if (string.Equals(key, _itemKey))
                return;

            _itemKey = key;
            _panels = new List<AttributeInfoPanel>();

            var item = Main.Instance.SelectedItem;
            if (item == null)
            {
                chooseItemPanel.Controls.Clear();
                return;
            }

            if (Tools.IsNotAnEquipment(item))
            {
                chooseItemPanel.Controls.Clear();
                return;
            }

            var attributes = Tools.GetEquipmentAttributes(Tools.GetEquipmentInfo(item));
            if (attributes == null)
            {
                Log.Debug($"No attribute groups could be read for the selected item {item.ItemId}, the attribute list stays empty.");
                chooseItemPanel.Controls.Clear();
                return;
            }

            // Seeding happens while _panels is still empty, so Required is an empty list and the
            // saved-entry lookup below finds nothing instead of failing on a null candidate.
            if (BotSession.Current.Candidate == null)
            {
                BotSession.Current.Candidate = CollectedAttributes;
            }

            foreach (var attribute in attributes)
            {
                var group = attribute;
                IEnumerable<InventoryItem> items = Tools.GetEquipmentsFeaturingAttribute(item, group);
                // Matched by attribute group. Its WeaponType is passed to the new row, or 0 when
                // nothing was saved.
                AlchemyCandidate.AttributeEntry savedEntry = BotSession.Current.Candidate.Required
                    .FirstOrDefault(entry => entry.AttributeGroup == group);

                AttributeInfoPanel attributeInfo =
                    new AttributeInfoPanel(group, items, item, savedEntry == null ? 0 : savedEntry.WeaponType);
                attributeInfo.Dock = DockStyle.Top;
                attributeInfo.Margin = new Padding(0);
                _panels.Add(attributeInfo);
                // A row is checked again only when it was saved and items for it exist. In both
                // branches the handler is registered after Checked is set.
                if (savedEntry == null || !items.Any())
                {
                    attributeInfo.WhenChanged(AttributesChanged);
                }
                else
                {
                    attributeInfo.Checked = true;
                    attributeInfo.WhenChanged(AttributesChanged);
                }
            }

            // Layout is suspended while the old rows are swapped for the new ones, and each row is
            // sized to the container's width.
            chooseItemPanel.SuspendLayout();
            chooseItemPanel.Controls.Clear();
            foreach (AttributeInfoPanel attributeInfoPanel in _panels)
            {
                attributeInfoPanel.Width = chooseItemPanel.Size.Width;
                chooseItemPanel.Controls.Add(attributeInfoPanel);
            }

            chooseItemPanel.ResumeLayout();

            // Rebuilt from the new rows, so saved entries for groups that were not restored drop
            // out.
            BotSession.Current.Candidate = CollectedAttributes;
        }
        catch (Exception ex)
        {
            // Only the message is logged. _itemKey may already hold the new key, so the same item
            // is not loaded again until its key changes.
            Log.Error("Failed to load the item attributes: " + ex.Message);
        }
    }

    /// <summary>
    /// Both arguments are ignored, and any row change rebuilds the whole candidate.
    /// </summary>
    private void AttributesChanged(bool disabled, int prevHashCode)
    {
        BotSession.Current.Candidate = CollectedAttributes;
    }

    /// <summary>
    /// Debounces: each call restarts a 300 ms timer, so a burst of calls gives one tick 300 ms
    /// after the last call. The timer is created lazily on the UI thread.
    /// </summary>
    private void ScheduleRefresh()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(ScheduleRefresh));
            return;
        }

        if (_refreshTimer == null)
        {
            _refreshTimer = new Timer();
            _refreshTimer.Interval = 300;
            _refreshTimer.Tick += RefreshTimer_Tick;
        }

        _refreshTimer.Stop();
        _refreshTimer.Start();
    }

    private static string ItemKey(InventoryItem item)
    {
        return
            $"{item?.Id}-{item?.OptLevel}-{item?.AttributesInfo}";
    }

    /// <summary>
    /// The child controls are added before panel1. WinForms docks the last-added control first, so
    /// panel1 takes its 96 px at the top and chooseItemPanel fills the rest.
    /// </summary>
    private void InitializeComponents()
    {
        panel1 = new Panel();
        panel1.Dock = DockStyle.Top;
        panel1.Height = 96;

        chooseItemButton = new Button();
        this.chooseItemButton.Name = "chooseItemButton";
        this.chooseItemButton.Text = "Select all";
        this.chooseItemButton.Location = new System.Drawing.Point(83, 4);
        this.chooseItemButton.Size = new System.Drawing.Size(31, 97);
        this.chooseItemButton.Click += new EventHandler(ChooseItemButton_Click);

        this.label1 = new Label();
        this.label1.Name = "label1";
        this.label1.Text = "Use only:";
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(98, 99);

        this.comboBox1 = new ComboBox();
        this.comboBox1.Name = "comboBox1";
        this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBox1.Location = new System.Drawing.Point(100, 37);
        this.comboBox1.Size = new System.Drawing.Size(48, 5);
        
        // Order matters: when parsing fails, GetSelectedWeaponType returns the item's index, so
        // "Off"=0, "Rod"=1, "Wand"=2, "Sword"=3 and "Blade"=4.
        this.comboBox1.Items.AddRange(new object[]
        {
            "Off",
            "Rod",
            "Wand",
            "Sword",
            "Blade",
        });
        
        this.comboBox1.SelectedIndex = 0;

        this.onlyMyButton = new Button();
        this.onlyMyButton.Name = "onlyMyButton";
        this.onlyMyButton.Text = "Apply";
        this.onlyMyButton.Location = new System.Drawing.Point(101, 5);
        this.onlyMyButton.Size = new System.Drawing.Size(102, 97);
        this.onlyMyButton.Click += new EventHandler(OnlyMyButton_Click);

        this.chooseItemPanel = new Panel() { Dock = DockStyle.Fill, AutoSize = true };

        panel1.Controls.Add(this.chooseItemButton);
        panel1.Controls.Add(this.label1);
        panel1.Controls.Add(this.comboBox1);
        panel1.Controls.Add(this.onlyMyButton);

        this.Controls.Add(this.chooseItemPanel);
        this.Controls.Add(panel1);
        this.chooseItemPanel.SizeChanged += new EventHandler(ChooseItemPanel_SizeChanged);
    }

    private void InitializeLayout()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.Name = "AttributesSettingsView";
        this.Size = new System.Drawing.Size(438, 306);
        this.ResumeLayout(false);
    }

    private void RefreshTimer_Tick(object sender, EventArgs e)
    {
        // Stopping first makes each restart fire once. Refresh here is Control.Refresh, a repaint.
        _refreshTimer.Stop();
        Refresh();
    }

    private void ChooseItemPanel_SizeChanged(object sender, EventArgs e)
    {
        ResizePanels();
    }

    private void ResizePanels()
    {
        // Nothing to size before the first rows exist.
        if (_panels == null || !_panels.Any())
        {
            return;
        }

        int num;
        Size size = chooseItemPanel.Size;
        num = size.Width;
        foreach (var attributeInfoPanel in _panels)
        {
            attributeInfoPanel.Width = num;
        }
    }

    private void ChooseItemButton_Click(object sender, EventArgs e)
    {
        if (_panels == null || !_panels.Any())
        {
            return;
        }

        // Only rows with attributes are checked, and the candidate is rebuilt once after the loop.
        foreach (var attributeInfoPanel in _panels.Where((AttributeInfoPanel p) => p.HasAttributes))
        {
            attributeInfoPanel.Checked = true;
        }

        BotSession.Current.Candidate = CollectedAttributes;
    }

    private void OnlyMyButton_Click(object sender, EventArgs e)
    {
        if (_panels == null || !_panels.Any())
        {
            return;
        }

        // For example, choosing "Sword" gives 3, and that value goes to every row with attributes.
        int uniqueFlags = GetSelectedWeaponType();
        
        foreach (var attributeInfoPanel in _panels.Where((AttributeInfoPanel p) => p.HasAttributes))
        {
            attributeInfoPanel.SetWeaponTypes(uniqueFlags, true);
        }

        BotSession.Current.Candidate = CollectedAttributes;
    }

    private int GetSelectedWeaponType()
    {
        // A missing combo box or selection is read as "Off". A weapon's name, which does not parse
        // as an integer, gives its place in the list ("Off" is 0).
        var selectedText = (comboBox1?.SelectedItem?.ToString() ?? "Off");
        // When the text contains "|" anywhere, its last character is dropped, so "12|" becomes
        // "12" and parses to 12.
        if (selectedText.Contains("|"))
        {
            selectedText = selectedText.Substring(0, selectedText.Length - 1);
        }

        int flags;
        if (int.TryParse(selectedText, out flags))
        {
            return flags;
        }

        // A SelectedIndex of -1 (no selection) is raised to 0, which means "Off".
        return Math.Max(comboBox1?.SelectedIndex ?? 0, 0);
    }

    protected override void Dispose(bool disposing)
    {
        // components is disposed only on a managed dispose, and before the base class runs.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
}
