using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Attribute;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Bundle.Magic;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Views.Dialogs;
using vBot.Alchemy.Views.Settings;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Theming;

namespace vBot.Alchemy.Views
{
    public partial class Main : DoubleBufferedControl
    {
		private RecipeFilter BuildActionQueue()
		{
			RecipeFilter alchemyQueue = new RecipeFilter();
			EnhanceSettingsView enhanceSettingsView = this.enhanceSettings;
			EnhanceOptions property = enhanceSettingsView?.Bundle;
			if (property != null && property.Priority > 0)
			{
				alchemyQueue.Priority = property.Priority;
				alchemyQueue.IsEnabled = property.IsActive;
				alchemyQueue.GreenConjuringActivationValue = property.GreenConjuringActivationValue;
				alchemyQueue.UseGreenConjuring = property.UseGreenConjuring;
				alchemyQueue.MediumHealingFluidActivationValue = property.MediumHealingFluidActivationValue;
				alchemyQueue.UseMediumHealingFluid = property.UseMediumHealingFluid;
				alchemyQueue.StrongHealingFluidActivationValue = property.StrongHealingFluidActivationValue;
				alchemyQueue.UseStrongHealingFluid = property.UseStrongHealingFluid;
				alchemyQueue.WeakHealingFluidActivationValue = property.WeakHealingFluidActivationValue;
				alchemyQueue.UseWeakHealingFluid = property.UseWeakHealingFluid;
				alchemyQueue.RedEssentialActivationValue = property.RedEssentialActivationValue;
				alchemyQueue.UseRedEssential = property.UseRedEssential;
				alchemyQueue.GreenConjuringMaxLevel = property.GreenConjuringMaxLevel;
			}
			AlchemyBotState bot = Vars.Bot;
			MagicContext magic = bot?.Brewing;
			if (magic?.Capsules != null && magic.OptionsChannels.Count > 0)
			{
				alchemyQueue.CapsulesEnabled = true;
				alchemyQueue.CapsuleChannels = (from q in magic.OptionsChannels.Values
					select q.Group).ToList<string>();
			}
			AttributesSettingsView attributesSettingsView = this.attributeSettings;
			AlchemyCandidate attributes = attributesSettingsView?.Bundle;
			if (attributes == null)
			{
				AlchemyBotState attributesBot = Vars.Bot;
				attributes = attributesBot?.Attributes;
			}
			if (attributes?.Items != null)
			{
				if (attributes.Sorting.Any<AlchemyCandidate.AttributeEntry>())
				{
					alchemyQueue.SortOrder = (from q in attributes.Sorting
						select q.Name).ToList<string>();
					alchemyQueue.SortNumbers = attributes.Sorting.ToDictionary((AlchemyCandidate.AttributeEntry q) => q.Label, (AlchemyCandidate.AttributeEntry q) => q.Value);
				}
			}
			return alchemyQueue;
		}

		private void ScheduleUpdate()
		{
            Task.Run(new Action(RefreshView));
		}

		private void OnEnabledCheckedChanged(object sender, EventArgs e)
		{
			Ex.AutoSell = this.autoSellCheckBox.Checked;
			Ex.SaveSettings();
			if (!this.autoSellCheckBox.Checked)
			{
				Ex.Stop();
			}
			this.UpdateStatusLabels();
		}

		private void OnRefreshCheckedChanged(object sender, EventArgs e)
		{
			Ex.UseAgility = this.agilityCheck.Checked;
			Ex.SaveSettings();
		}

		private void OnAutoCheckedChanged(object sender, EventArgs e)
		{
			Ex.AutoMode = this.autoCheckBox.Checked;
			Ex.SaveSettings();
			this.itemsListView.Enabled = this.autoCheckBox.Checked;
			this.queueAddButton.Enabled = this.autoCheckBox.Checked;
			this.queueRemoveButton.Enabled = this.autoCheckBox.Checked;
			this.addItemButton.Enabled = this.autoCheckBox.Checked;
			this.optionsGroup.Invalidate();
		}

		private void OnStackCheckedChanged(object sender, EventArgs e)
		{
			Ex.AutoRepeat = this.autoRepeatCheck.Checked;
			Ex.SaveSettings();
		}

		private void OnThresholdChanged(object sender, EventArgs e)
		{
			Ex.MaximumValue = (int)this.maximumValueUpDown.Value;
			Ex.SaveSettings();
		}

		private void OnAmountChanged(object sender, EventArgs e)
		{
			Ex.Amount = (int)this.amountUpDown.Value;
			Ex.SaveSettings();
		}

		private void OnRunClick(object sender, EventArgs e)
		{
			if (!this.autoSellCheckBox.Checked)
			{
				ToastMessage.Show(StringTable.Get(15810));
				return;
			}
			int num = Ex.CalculateDismantleBottles();
			if (num == 0)
			{
				MessageBox.Show(StringTable.Get(15704), StringTable.Get(15677), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (MessageBox.Show($"{StringTable.Get(15589)}{num}{StringTable.Get(15535)}" + StringTable.Get(15404), StringTable.Get(16334), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			Ex.StartDismantle();
			this.UpdateStatusLabels();
			Logger.Write(LogCategory.Alchemy, $"{StringTable.Get(16348)}{num}{StringTable.Get(16381)}");
		}

		private void OnOpenSettingsClick(object sender, EventArgs e)
		{
			Ex.Stop();
			this.UpdateStatusLabels();
			Logger.Write(LogCategory.Alchemy, StringTable.Get(16201));
		}

		private void UpdateStatusLabels()
		{
			bool isRunning = Ex.IsRunning;
			this.progressLabel.Text = isRunning ? StringTable.Get(16068) : StringTable.Get(16129);
			this.progressLabel.ForeColor = isRunning
				? (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.SuccessColor : Color.FromArgb(0, 128, 0))
				: (VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.ForeColor : Color.FromArgb(0, 0, 0));
			this.pauseButton.Enabled = !isRunning;
			this.cancelButton.Enabled = isRunning;
			this.itemCountLabel.Text = $"{StringTable.Get(16020)}{Ex.TotalBottles}";
			this.percentLabel.Text = $"{StringTable.Get(16035)}{Ex.BottlesPerHour}";
			this.progressGroup.Invalidate();
		}

		private void OnAddItemClick(object sender, EventArgs e)
		{
			using AddDismantleItemDialog addDismantleItemDialog = new AddDismantleItemDialog();
			if (addDismantleItemDialog.ShowDialog() != DialogResult.OK)
			{
                return;
			}
			Ex.AddDismantleItem(addDismantleItemDialog.SelectedIds);
			this.RefreshItemList();
		}

		private void OnUseItemClick(object sender, EventArgs e)
		{
			if (this.itemsListView.SelectedItems.Count == 0)
			{
                ToastMessage.Show(StringTable.Get(15992));
				return;
			}
			if (this.itemsListView.SelectedItems[0].Tag is byte slot)
			{
				Ex.RemoveDismantleItem(slot);
			}
			this.RefreshItemList();
			Logger.Write(LogCategory.Alchemy, StringTable.Get(15122));
		}

		private void OnInfoClick(object sender, EventArgs e)
		{
			ToastMessage.Show(StringTable.Get(15161));
		}

		private void RefreshItemList()
		{
			ListViewItem listViewItem;
			this.itemsListView.Items.Clear();
			List<byte> dismantleItems = Ex.GetDismantleItems();
			Player player = Vars.Player;
			CharacterInventory characterInventory = player?.Inventory;
			if (characterInventory == null)
			{
				return;
			}
			foreach (byte num in dismantleItems)
			{
				InventoryItem inventoryItem = characterInventory.GetItemAt(num);
				if (inventoryItem?.Record != null)
				{
					listViewItem = new ListViewItem($"{inventoryItem.Reference.GetName(false)}{StringTable.Get(15020)}{num}{StringTable.Get(14960)}");
					listViewItem.Tag = num;
					if (VBotThemeManager.IsDarkMode)
					{
						listViewItem.BackColor = VBotThemeManager.Dark.BackColor;
						listViewItem.ForeColor = VBotThemeManager.Dark.ForeColor;
					}
					this.itemsListView.Items.Add(listViewItem);
				}
			}
			this.itemsListView.Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
