using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Views.Settings;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views
{
	public partial class AddMultiWindow : Form
	{
		private ListView listView1;
		private TabControl tabControl;
		private TabPage generalTab;
		private TabPage blackListTab;
		private TabPage attributesTab;

		private NumericUpDown upgradeLevelNumeric;
		private ComboBox materialComboBox;

		private CheckBox slotsCheckBox;
		private CheckBox attributesCheckBox;
		private CheckBox upgradeCheckBox;
		private CheckBox singleEnhanceCheckBox;
		private CheckBox singleEnhanceSettings;
		private CheckBox magicOptionsCheckBox;
		private CheckBox gemListCheckBox;

		private bool _isInternalUpdate;

		private TextBox textBox1;
		private TextBox textBox2;
		private TextBox textBox3;
		private TextBox textBox4;
		private TextBox textBox5;

		private CheckBox blackListCheckbox;

		private ListView blacklistItemsListView;
		private ListView attributesListView;
		private Button okButton;
		private Button cancelButton;

		public List<QueueItem> QueueItems { get; private set; }

		private Dictionary<ListViewItem, ComboBox> attributesDic = new();

		/// <summary>
		/// Order matters. InitializeComponent creates listView1 before the tab pages, and the tab
		/// setup calls TakeCheckedItems on it. The list is still empty at that point, so the option
		/// and attribute lists start empty and fill only once items are ticked.
		/// </summary>
		public AddMultiWindow()
		{
			this.InitializeComponent();
			this.LoadInventoryItems();
			this.InitializeState();
		}

		/// <summary>
		/// Builds the whole dialog in code. The left list holds candidate items; the right has
		/// General, option and attribute tabs. OK and Cancel also serve as the form's Accept and
		/// Cancel buttons.
		/// </summary>
		private void InitializeComponent()
		{
			this.Text = StringTable.dsv(32087);
			this.ClientSize = new System.Drawing.Size(660, 580);
			this.StartPosition = FormStartPosition.CenterParent;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;

			ListView listView = new() { View = View.Details, FullRowSelect = true, GridLines = true, CheckBoxes = true };
			listView.Location = new System.Drawing.Point(12, 12);
			listView.Size = new System.Drawing.Size(280, 350);
			listView1 = listView;
			listView1.Columns.Add(StringTable.dsv(32000), 200);
			listView1.Columns.Add(StringTable.dsv(31938), 80);
			listView1.ItemChecked += listView1_ItemChecked;

			Controls.Add(listView1);

			Button selectAllButton = new() { Text = StringTable.dsv(31878) };
			selectAllButton.Location = new System.Drawing.Point(12, 368);
			selectAllButton.Size = new System.Drawing.Size(90, 28);
			selectAllButton.Click += selectAllButton_Click;
			Controls.Add(selectAllButton);

			Button deselectAllButton = new() { Text = StringTable.dsv(31885) };
			deselectAllButton.Location = new System.Drawing.Point(108, 368);
			deselectAllButton.Size = new System.Drawing.Size(90, 28);
			deselectAllButton.Click += deselectAllButton_Click;
			Controls.Add(deselectAllButton);

			TabControl tabControl = new TabControl();
			tabControl.Location = new System.Drawing.Point(300, 12);
			tabControl.Size = new System.Drawing.Size(342, 460);
			this.tabControl = tabControl;

			TabPage tabPage = new() { Text = StringTable.dsv(31933) };
			this.generalTab = tabPage;

			this.InitializeGeneral();

			tabControl.TabPages.Add(generalTab);

			TabPage tabPage1 = new() { Text = StringTable.dsv(31813) };
			this.blackListTab = tabPage1;

			this.InitializeBlackList();

			tabControl.TabPages.Add(blackListTab);

			TabPage tabPage2 = new() { Text = StringTable.dsv(31870) };
			this.attributesTab = tabPage2;

			this.InitializeAttributes();

			tabControl.TabPages.Add(attributesTab);

			Controls.Add(tabControl);

			Button okButton = new Button();
			okButton.Text = StringTable.dsv(31756);
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(452, 488);
			okButton.Size = new System.Drawing.Size(75, 30);
			this.okButton = okButton;
			okButton.Click += okButton_Click;
			Controls.Add(okButton);

			Button cancelButton = new Button();
			cancelButton.Text = StringTable.dsv(31755);
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(541, 488);
			cancelButton.Size = new System.Drawing.Size(75, 30);
			this.cancelButton = cancelButton;
			Controls.Add(cancelButton);

			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		private void InitializeGeneral()
		{
			int currY = ConstantProvider.dtb(2);

			Label titleLabel = new Label();
			titleLabel.Text = StringTable.dsv(32332);
			titleLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			titleLabel.AutoSize = true;
			this.generalTab.Controls.Add(titleLabel);
			currY += ConstantProvider.dtb(3);

			this.upgradeLevelNumeric = new NumericUpDown();
			this.upgradeLevelNumeric.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.upgradeLevelNumeric.Size = new System.Drawing.Size(ConstantProvider.dtb(4), ConstantProvider.dtb(5));
			this.upgradeLevelNumeric.Minimum = decimal.Zero;
			this.upgradeLevelNumeric.Maximum = new decimal(ConstantProvider.dtb(6));
			this.upgradeLevelNumeric.Value = decimal.Zero;
			this.generalTab.Controls.Add(this.upgradeLevelNumeric);
			currY += ConstantProvider.dtb(7);

			Label materialLabel = new Label();
			materialLabel.Text = StringTable.dsv(32547);
			materialLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY + 2);
			materialLabel.AutoSize = true;
			this.generalTab.Controls.Add(materialLabel);

			this.materialComboBox = new ComboBox();
			this.materialComboBox.Location = new System.Drawing.Point(ConstantProvider.dtb(9), currY);
			this.materialComboBox.Size = new System.Drawing.Size(ConstantProvider.dtb(10), ConstantProvider.dtb(5));
			this.materialComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.generalTab.Controls.Add(this.materialComboBox);
			currY += ConstantProvider.dtb(7);

			Label hintLabel = new Label();
			hintLabel.Text = StringTable.dsv(32677);
			hintLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY);
			hintLabel.AutoSize = true;
			hintLabel.Tag = string.Empty;
			this.generalTab.Controls.Add(hintLabel);
			currY += ConstantProvider.dtb(12);

			this.slotsCheckBox = new CheckBox();
			this.slotsCheckBox.Text = StringTable.dsv(32469);
			this.slotsCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.slotsCheckBox.AutoSize = true;
			this.slotsCheckBox.Checked = true;
			this.slotsCheckBox.CheckedChanged += CheckedChangedLabel;
			this.generalTab.Controls.Add(this.slotsCheckBox);

			Label slotsLabel = new Label();
			slotsLabel.Text = StringTable.dsv(32677);
			slotsLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY + 2);
			slotsLabel.AutoSize = true;
			this.generalTab.Controls.Add(slotsLabel);

			this.textBox1 = CreateTextBox(StringTable.dsv(32535));
			this.textBox1.Location = new System.Drawing.Point(ConstantProvider.dtb(13), currY);
			this.generalTab.Controls.Add(this.textBox1);
			currY += ConstantProvider.dtb(14);

			this.attributesCheckBox = new CheckBox();
			this.attributesCheckBox.Text = StringTable.dsv(31066);
			this.attributesCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.attributesCheckBox.AutoSize = true;
			this.generalTab.Controls.Add(this.attributesCheckBox);

			Label attributesLabel = new Label();
			attributesLabel.Text = StringTable.dsv(32677);
			attributesLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY + 2);
			attributesLabel.AutoSize = true;
			this.generalTab.Controls.Add(attributesLabel);

			this.textBox2 = CreateTextBox(StringTable.dsv(32622));
			this.textBox2.Location = new System.Drawing.Point(ConstantProvider.dtb(13), currY);
			this.generalTab.Controls.Add(this.textBox2);
			currY += ConstantProvider.dtb(14);

			this.singleEnhanceCheckBox = new CheckBox();
			this.singleEnhanceCheckBox.Text = StringTable.dsv(32689);
			this.singleEnhanceCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.singleEnhanceCheckBox.AutoSize = true;
			this.generalTab.Controls.Add(this.singleEnhanceCheckBox);

			Label singleEnhanceLabel = new Label();
			singleEnhanceLabel.Text = StringTable.dsv(32677);
			singleEnhanceLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY + 2);
			singleEnhanceLabel.AutoSize = true;
			this.generalTab.Controls.Add(singleEnhanceLabel);

			this.textBox4 = CreateTextBox(StringTable.dsv(32622));
			this.textBox4.Location = new System.Drawing.Point(ConstantProvider.dtb(13), currY);
			this.generalTab.Controls.Add(this.textBox4);
			currY += ConstantProvider.dtb(14);

			this.singleEnhanceSettings = new CheckBox();
			this.singleEnhanceSettings.Text = StringTable.dsv(32533);
			this.singleEnhanceSettings.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.singleEnhanceSettings.AutoSize = true;
			this.generalTab.Controls.Add(this.singleEnhanceSettings);

			Label singleSettingsLabel = new Label();
			singleSettingsLabel.Text = StringTable.dsv(32677);
			singleSettingsLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY + 2);
			singleSettingsLabel.AutoSize = true;
			this.generalTab.Controls.Add(singleSettingsLabel);

			this.textBox5 = CreateTextBox(StringTable.dsv(32622));
			this.textBox5.Location = new System.Drawing.Point(ConstantProvider.dtb(13), currY);
			this.generalTab.Controls.Add(this.textBox5);
			currY += ConstantProvider.dtb(14);

			this.upgradeCheckBox = new CheckBox();
			this.upgradeCheckBox.Text = StringTable.dsv(31148);
			this.upgradeCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.upgradeCheckBox.AutoSize = true;
			this.generalTab.Controls.Add(this.upgradeCheckBox);

			Label upgradeLabel = new Label();
			upgradeLabel.Text = StringTable.dsv(32677);
			upgradeLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(11), currY + 2);
			upgradeLabel.AutoSize = true;
			this.generalTab.Controls.Add(upgradeLabel);

			this.textBox3 = CreateTextBox(StringTable.dsv(32622));
			this.textBox3.Location = new System.Drawing.Point(ConstantProvider.dtb(13), currY);
			this.generalTab.Controls.Add(this.textBox3);
			currY += ConstantProvider.dtb(15);

			this.magicOptionsCheckBox = new CheckBox();
			this.magicOptionsCheckBox.Text = StringTable.dsv(31125);
			this.magicOptionsCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.magicOptionsCheckBox.AutoSize = true;
			this.magicOptionsCheckBox.Checked = true;
			this.magicOptionsCheckBox.CheckedChanged += CheckedChangedLabel;
			this.generalTab.Controls.Add(this.magicOptionsCheckBox);
			currY += ConstantProvider.dtb(14);

			this.gemListCheckBox = new CheckBox();
			this.gemListCheckBox.Text = StringTable.dsv(32589);
			this.gemListCheckBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), currY);
			this.gemListCheckBox.AutoSize = true;
			this.gemListCheckBox.Checked = false;
			this.generalTab.Controls.Add(this.gemListCheckBox);
		}

		private void InitializeBlackList()
		{
			Label itemsLabel = new Label();
			itemsLabel.Text = StringTable.dsv(31609);
			itemsLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(2));
			itemsLabel.AutoSize = true;
			this.blackListTab.Controls.Add(itemsLabel);

			this.blackListCheckbox = new CheckBox();
			this.blackListCheckbox.Text = StringTable.dsv(31513);
			this.blackListCheckbox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(16));
			this.blackListCheckbox.AutoSize = true;
			this.blackListCheckbox.Checked = false;
			this.blackListTab.Controls.Add(this.blackListCheckbox);

			ListView blacklistItemsListView = new ListView();
			blacklistItemsListView.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(17));
			blacklistItemsListView.Size = new System.Drawing.Size(ConstantProvider.dtb(10), ConstantProvider.dtb(10));
			blacklistItemsListView.FullRowSelect = true;
			blacklistItemsListView.CheckBoxes = true;
			blacklistItemsListView.View = View.Details;
			this.blacklistItemsListView = blacklistItemsListView;
			this.blacklistItemsListView.Columns.Add(StringTable.dsv(31465), ConstantProvider.dtb(18));
			this.blackListTab.Controls.Add(this.blacklistItemsListView);

			Button selectOptionsButton = new Button();
			selectOptionsButton.Text = StringTable.dsv(27906);
			selectOptionsButton.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(19));
			selectOptionsButton.Size = new System.Drawing.Size(ConstantProvider.dtb(20), ConstantProvider.dtb(21));
			selectOptionsButton.Click += selectOptionsButton_Click;
			this.blackListTab.Controls.Add(selectOptionsButton);

			Button clearOptionsButton = new Button();
			clearOptionsButton.Text = StringTable.dsv(31509);
			clearOptionsButton.Location = new System.Drawing.Point(ConstantProvider.dtb(22), ConstantProvider.dtb(19));
			clearOptionsButton.Size = new System.Drawing.Size(ConstantProvider.dtb(20), ConstantProvider.dtb(21));
			clearOptionsButton.Click += clearOptionsButton_Click;
			this.blackListTab.Controls.Add(clearOptionsButton);

			this.LoadMagicOptions();
		}

		private void InitializeAttributes()
		{
			Label attributesLabel = new Label();
			attributesLabel.Text = StringTable.dsv(28238);
			attributesLabel.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(2));
			attributesLabel.AutoSize = true;
			this.attributesTab.Controls.Add(attributesLabel);

			ListView attributesListView = new ListView();
			attributesListView.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(16));
			attributesListView.Size = new System.Drawing.Size(ConstantProvider.dtb(23), ConstantProvider.dtb(24));
			attributesListView.FullRowSelect = true;
			attributesListView.CheckBoxes = true;
			attributesListView.View = View.Details;
			this.attributesListView = attributesListView;
			this.attributesListView.Columns.Add(StringTable.dsv(26773), ConstantProvider.dtb(18));
			this.attributesListView.Columns.Add(StringTable.dsv(27800), ConstantProvider.dtb(25));
			this.attributesListView.ItemChecked += attributesListView_ItemChecked;
			this.attributesTab.Controls.Add(this.attributesListView);

			ComboBox valueComboBox = new ComboBox();
			valueComboBox.Location = new System.Drawing.Point(ConstantProvider.dtb(2), ConstantProvider.dtb(26));
			valueComboBox.Size = new System.Drawing.Size(ConstantProvider.dtb(27), ConstantProvider.dtb(5));
			valueComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			valueComboBox.Items.AddRange(new object[]
			{
				StringTable.dsv(27657), StringTable.dsv(28649), StringTable.dsv(28352), StringTable.dsv(28369),
				StringTable.dsv(28415)
			});
			valueComboBox.SelectedIndex = 0;
			this.attributesTab.Controls.Add(valueComboBox);

			Button applyButton = new Button();
			applyButton.Text = StringTable.dsv(22193);
			applyButton.Location = new System.Drawing.Point(ConstantProvider.dtb(31), ConstantProvider.dtb(32));
			applyButton.Size = new System.Drawing.Size(ConstantProvider.dtb(33), ConstantProvider.dtb(34));
			applyButton.Click += (sender, e) =>
			{
				// The shared combo starts at index 0, so the literal is used only if the selection
				// has been cleared.
				string value = valueComboBox.SelectedItem?.ToString() ?? "22%";
				foreach (ListViewItem row in this.attributesListView.CheckedItems)
				{
					if (row.SubItems.Count > 1)
					{
						row.SubItems[1].Text = value;
					}

					if (this.attributesDic.TryGetValue(row, out ComboBox rowComboBox))
					{
						// The row text is set directly as well, so the column updates even if the
						// combo does not take this value.
						rowComboBox.SelectedItem = value;
					}
				}
			};
			this.attributesTab.Controls.Add(applyButton);

			Button checkAllButton = new Button();
			checkAllButton.Text = StringTable.dsv(27829);
			checkAllButton.Location = new System.Drawing.Point(ConstantProvider.dtb(35), ConstantProvider.dtb(32));
			checkAllButton.Size = new System.Drawing.Size(ConstantProvider.dtb(27), ConstantProvider.dtb(34));
			checkAllButton.Click += (sender, e) =>
			{
				foreach (ListViewItem row in this.attributesListView.Items)
				{
					row.Checked = true;
				}
			};
			this.attributesTab.Controls.Add(checkAllButton);

			this.LoadAttributes();
		}

		private void attributesListView_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// Only rows built by LoadAttributes have a combo box; any other row is ignored.
			if (!attributesDic.ContainsKey(e.Item))
			{
				return;
			}

			ComboBox comboBox = attributesDic[e.Item];
			comboBox.Visible = e.Item.Checked;
			if (e.Item.Checked)
			{
				// GetItemRect is relative to the list. The X offset is the first column's width
				// (the same dtb(18) used for that column), so the box lands on the value column.
				// The Y offset matches the list's own top inside the tab.
				Rectangle bounds = attributesListView.GetItemRect(e.Item.Index);
				comboBox.Location = new System.Drawing.Point(bounds.X + ConstantProvider.dtb(18), bounds.Y + ConstantProvider.dtb(16));
				comboBox.BringToFront();
			}
		}

		private void CheckedChangedLabel(object sender, EventArgs e)
		{
			// Set while RestoreChecked re-ticks a box, so that programmatic change is not handled
			// as a user action.
			if (_isInternalUpdate) { return; }

			// Only unticking asks for confirmation. Declining re-ticks the box; ticking never
			// prompts.
			if (sender == slotsCheckBox && !slotsCheckBox.Checked && !Confirm(StringTable.dsv(22094)))
			{
				RestoreChecked(slotsCheckBox);
				return;
			}

			if (sender == magicOptionsCheckBox && !magicOptionsCheckBox.Checked && !Confirm(StringTable.dsv(22022)))
			{
				RestoreChecked(magicOptionsCheckBox);
			}
		}

		private bool Confirm(string message)
		{
			return MessageBox.Show(this, message, StringTable.dsv(20930), MessageBoxButtons.YesNo,
				(MessageBoxIcon)ConstantProvider.dtb(36)) == DialogResult.Yes;
		}

		private void RestoreChecked(CheckBox checkBox)
		{
			// try/finally makes sure the flag is cleared even if the Checked setter throws.
			// Otherwise every later toggle would be ignored.
			_isInternalUpdate = true;
			try
			{
				checkBox.Checked = true;
			}
			finally
			{
				_isInternalUpdate = false;
			}
		}

		private void LoadInventoryItems()
		{
			listView1.Items.Clear();
			Player player = vBot.Core.Game.Player;
			CharacterInventory characterInventory;
			if (player == null)
			{
				characterInventory = null;
			}
			else
			{
				characterInventory = player?.Inventory;
			}

			// No player or no inventory leaves the item list empty, and the dialog still opens.
			if (characterInventory == null)
			{
				return;
			}

			CharacterInventory inventory = vBot.Core.Game.Player?.Inventory;

			foreach (InventoryItem i in inventory
				         .Where(i => os.ert(i?.Record) &&
				                     !(i?.Record).IsJobEquip &&
				                     !(i?.Record).IsFellowEquip &&
				                     i.Slot > 12)
				         .ToList())
			{
				// Tag holds the InventoryItem; TakeCheckedItems and okButton_Click read it back
				// from here.
				ListViewItem row = new ListViewItem(i?.Record?.GetName(false));
				row.Tag = i;
				row.Checked = false;
				row.SubItems.Add($"{StringTable.dsv(20908)}{i.OptLevel}");
				listView1.Items.Add(row);
			}
		}

		private void LoadMagicOptions()
		{
			this.blacklistItemsListView.Items.Clear();
			List<InventoryItem> items = this.TakeCheckedItems();
			if (!items.Any())
			{
				return;
			}

			// A HashSet so an option shared by several ticked items is listed once. Rows are
			// sorted by display name.
			HashSet<RefMagicOpt> options = new HashSet<RefMagicOpt>();
			foreach (InventoryItem item in items)
			{
				RefObjCommon reference = (RefObjCommon)item?.Record;
				foreach (RefMagicOpt option in vBot.Core.Game.ReferenceManager?.GetMagicOptions(reference.TypeID3, reference.TypeID4) ?? Enumerable.Empty<RefMagicOpt>())
				{
					if (option != null)
					{
						options.Add(option);
					}
				}
			}

			foreach (RefMagicOpt option in options.OrderBy(o => o.GetDisplayName()))
			{
				ListViewItem row = new ListViewItem(option.GetDisplayName());
				// GetQueueSettings reads Tag as a string and falls back to the row text when it is
				// not one.
				row.Tag = option.Group;
				row.Checked = false;
				this.blacklistItemsListView.Items.Add(row);
			}
		}

		private void LoadAttributes()
		{
			this.attributesListView.Items.Clear();

			// Old combo boxes are children of the tab, not the list. They must be removed and
			// disposed before the map is cleared, or they would stay on the tab.
			foreach (ComboBox comboBox in this.attributesDic.Values)
			{
				this.attributesTab.Controls.Remove(comboBox);
				comboBox.Dispose();
			}

			this.attributesDic.Clear();

			List<InventoryItem> items = this.TakeCheckedItems();
			if (!items.Any())
			{
				return;
			}

			// Deduplicates attribute groups across all ticked items; rows are sorted by the
			// group's ToString.
			HashSet<ItemAttributeGroup> groups = new HashSet<ItemAttributeGroup>();
			foreach (InventoryItem item in items)
			{
				IEnumerable<ItemAttributeGroup> itemGroups = (item?.Record).GetAttributeGroups();
				if (itemGroups != null)
				{
					foreach (ItemAttributeGroup group in itemGroups)
					{
						groups.Add(group);
					}
				}
			}

			foreach (ItemAttributeGroup group in groups.OrderBy(g => g.ToString()))
			{
				ListViewItem row = new ListViewItem(group.ToString());
				row.Tag = group;
				row.Checked = false;
				row.SubItems.Add(StringTable.dsv(20626));

				ComboBox rowComboBox = new ComboBox();
				rowComboBox.Size = new System.Drawing.Size(ConstantProvider.dtb(25), ConstantProvider.dtb(5));
				rowComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				rowComboBox.Visible = false;
				rowComboBox.Items.AddRange(new object[]
				{
					StringTable.dsv(20626), StringTable.dsv(20644), StringTable.dsv(20565), StringTable.dsv(20575),
					StringTable.dsv(20480)
				});
				rowComboBox.SelectedIndex = 0;
				// The combo keeps its row in Tag so its handler can write the chosen value into
				// the row's second column.
				rowComboBox.Tag = row;
				rowComboBox.SelectedIndexChanged += (sender, e) =>
				{
					ListViewItem target = rowComboBox.Tag as ListViewItem;
					if (target != null && target.SubItems.Count > 1)
					{
						target.SubItems[1].Text = rowComboBox.SelectedItem.ToString();
					}
				};
				this.attributesTab.Controls.Add(rowComboBox);
				// The row is mapped before it is added to the list, so any ItemChecked raised for
				// it finds its combo box.
				this.attributesDic.Add(row, rowComboBox);
				this.attributesListView.Items.Add(row);
			}
		}

		/// <summary>
		/// True when the string equals one of four fixed table entries; null or empty gives false.
		/// selectOptionsButton_Click ticks only rows for which this is false.
		/// </summary>
		private static bool ComplexConditionalCheck(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}

			return string.Equals(str, StringTable.dsv(21230)) ||
			       string.Equals(str, StringTable.dsv(21063)) ||
			       string.Equals(str, StringTable.dsv(21099)) ||
			       string.Equals(str, StringTable.dsv(21116));
		}

		private List<InventoryItem> TakeCheckedItems()
		{
			List<InventoryItem> items = new List<InventoryItem>();
			foreach (ListViewItem row in listView1.Items)
			{
				if (row.Checked && row.Tag is InventoryItem item)
				{
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Any change to the item ticks rebuilds materials, options and attributes. The rebuilt
		/// rows start unticked, so earlier choices on those tabs are lost.
		/// </summary>
		private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			this.LoadMaterials();
			this.LoadMagicOptions();
			this.LoadAttributes();
		}

		private void LoadMaterials()
		{
			this.materialComboBox.Items.Clear();
			List<InventoryItem> items = this.TakeCheckedItems();
			if (!items.Any())
			{
				return;
			}

			// Materials depend only on the first ticked item, even when several are ticked.
			InventoryItem first = items.First();
			if (first.Record?.IsEquip ?? false)
			{
				// One combo entry per distinct ItemId. For example, five stacks
				// sharing two keys give two entries.
				foreach (IGrouping<uint, InventoryItem> group in mh.enb().GroupBy(i => i.ItemId))
				{
					this.materialComboBox.Items.Add(new EnhanceSettingsView.InventoryItemList(group.ToList()));
				}
			}
			else
			{
				foreach (IGrouping<uint, InventoryItem> group in ml.enj(mk.enh(first))
					         .Where(i => !(i.State == vBot.Core.Objects.Item.InventoryItemState.Locked))
					         .GroupBy(i => i.ItemId))
				{
					this.materialComboBox.Items.Add(new EnhanceSettingsView.InventoryItemList(group.ToList()));
				}
			}

			// With no entries, SelectedItem stays null and GetQueueSettings sets no material.
			if (this.materialComboBox.Items.Count > 0)
			{
				this.materialComboBox.SelectedIndex = 0;
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Rebuilt on every OK click. It stays null if the dialog is cancelled before OK is
			// pressed.
			this.QueueItems = new List<QueueItem>();
			foreach (ListViewItem row in listView1.Items)
			{
				if (!row.Checked)
				{
					continue;
				}

				InventoryItem item = row.Tag as InventoryItem;
				if (item == null)
				{
					continue;
				}

				QueueItem queueItem = new QueueItem();
				queueItem.Item = item;
				// GetQueueSettings is called once per item, so each job gets its own new
				// RecipeFilter.
				AlchemyJobScheduler.enz(queueItem, this.GetQueueSettings());
				this.QueueItems.Add(queueItem);
			}

			if (this.QueueItems.Count == 0)
			{
				MessageBox.Show(StringTable.dsv(21046), StringTable.dsv(19933), MessageBoxButtons.OK,
					(MessageBoxIcon)ConstantProvider.dtb(39));
				// The button's DialogResult is OK, so resetting it to None keeps the dialog open
				// when nothing was queued.
				this.DialogResult = DialogResult.None;
			}
		}

		private RecipeFilter GetQueueSettings()
		{
			RecipeFilter filter = new RecipeFilter();

			// decimal.ToByte throws above 255, so the numeric's Maximum must stay within byte
			// range. Zero means no target level is set.
			byte upgradeLevel = decimal.ToByte(upgradeLevelNumeric.Value);
			if (upgradeLevel > 0)
			{
				filter.MaxLevel = upgradeLevel;
			}

			filter.IsMinLevelSet = slotsCheckBox.Checked;
			filter.IsMinGradeSet = attributesCheckBox.Checked;
			filter.IsMaxLevelSet = upgradeCheckBox.Checked;
			filter.IsMaxGradeSet = singleEnhanceCheckBox.Checked;
			filter.IsMinRankSet = singleEnhanceSettings.Checked;
			filter.IsMaxRankSet = magicOptionsCheckBox.Checked;
			filter.Flag = gemListCheckBox.Checked;
			// Each limit comes from a three-character box. Text that is not a byte becomes 0:
			// "255" gives 255, "300" or "abc" gives 0.
			filter.MinLevel = ParseByte(textBox1);
			filter.MinGrade = ParseByte(textBox2);
			filter.MaxGrade = ParseByte(textBox4);
			filter.MinRank = ParseByte(textBox5);
			filter.MaxRank = ParseByte(textBox3);

			EnhanceSettingsView.InventoryItemList material = materialComboBox.SelectedItem as EnhanceSettingsView.InventoryItemList;
			if (material != null && material.Items.Any())
			{
				filter.Mask = material.Items.First().ItemId;
			}

			List<string> listOfSelectedOptions = blacklistItemsListView.CheckedItems.Cast<ListViewItem>()
				.Select(item => item.Tag as string ?? item.Text)
				.Where(item => !string.IsNullOrEmpty(item))
				.ToList();
			// The blacklist is written only when an option is ticked or the mode box is on.
			// Otherwise the filter keeps its defaults.
			if (listOfSelectedOptions.Count > 0 || blackListCheckbox.Checked)
			{
				filter.Enabled = blackListCheckbox.Checked;
				filter.ExcludedNames = listOfSelectedOptions;
			}

			List<string> listOfSelectedAttributes = attributesListView.CheckedItems.Cast<ListViewItem>()
				.Select(item => item.Tag is ItemAttributeGroup attributeGroup ? attributeGroup.ToString() : item.Text)
				.Where(item => !string.IsNullOrEmpty(item))
				.ToList();
			if (listOfSelectedAttributes.Count > 0)
			{
				filter.IncludedNames = listOfSelectedAttributes;
				// A new dictionary is assigned first. The loop then adds one entry per checked
				// group, keyed by the same group.ToString() used in the names list.
				filter.Counts = new Dictionary<string, int>();
				foreach (ListViewItem row in attributesListView.CheckedItems)
				{
					if (row.Tag is ItemAttributeGroup group)
					{
						// The table string is a fallback used only when the row has no second
						// column.
						string text = row.SubItems.Count > 1 ? row.SubItems[1].Text : StringTable.dsv(19723);
						int value = og.eqz(text.Replace(StringTable.dsv(18713), ""));
						filter.Counts[group.ToString()] = value;
					}
				}
			}

			return filter;
		}

		private void selectAllButton_Click(object sender, EventArgs e)
		{
			// Detached while rows are toggled so the three lists are rebuilt once, not three times
			// per row. With 40 rows that is 3 rebuilds instead of 120.
			listView1.ItemChecked -= listView1_ItemChecked;
			foreach (ListViewItem row in listView1.Items)
			{
				row.Checked = true;
			}

			listView1.ItemChecked += listView1_ItemChecked;
			this.LoadMaterials();
			this.LoadMagicOptions();
			this.LoadAttributes();
		}

		private void deselectAllButton_Click(object sender, EventArgs e)
		{
			listView1.ItemChecked -= listView1_ItemChecked;
			foreach (ListViewItem row in listView1.Items)
			{
				row.Checked = false;
			}

			listView1.ItemChecked += listView1_ItemChecked;
			this.LoadMaterials();
			this.LoadMagicOptions();
			this.LoadAttributes();
		}

		internal static TextBox CreateTextBox(string text)
		{
			TextBox textBox = new TextBox();
			textBox.Size = new System.Drawing.Size(ConstantProvider.dtb(40), ConstantProvider.dtb(5));
			// Three characters allow up to "999", but ParseByte turns anything above 255 into 0.
			textBox.MaxLength = 3;
			textBox.Text = text;
			return textBox;
		}

		private void selectOptionsButton_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem row in blacklistItemsListView.Items)
			{
				if (!ComplexConditionalCheck(row.Tag as string))
				{
					row.Checked = true;
				}
			}
		}

		private void clearOptionsButton_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem row in blacklistItemsListView.Items)
			{
				row.Checked = false;
			}
		}

		internal static byte ParseByte(TextBox textBox)
		{
			// Empty, non-numeric, negative or above-255 text all give 0 rather than throwing.
			if (!byte.TryParse(textBox.Text, out byte value))
			{
				return 0;
			}

			return value;
		}
	}
}
