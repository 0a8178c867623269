/*
 * Picks up an in-game quest from an NPC, either from script arguments or through a chain of
 * interactive dialogs, and then hands the quest to a tracking tab. With arguments, Execute parses
 * the NPC, position and quest code. TryPickupQuest then retries TryPickupQuestOnce, which walks to
 * the NPC if needed, selects it, reads its menu through TryGetNpcOptions and passes the matching
 * option to TryAcceptQuest. With no arguments, ExecuteCustomDialog shows a quest picker, a reward
 * picker and an auto-delivery prompt on the main form's UI thread, then writes an equivalent
 * script line. IsBusy is set for the whole of Execute and cleared in its finally block, so
 * overlapping calls are refused.
 */
#pragma warning disable CS0168

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Components.Scripting;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Spawn;

namespace vBot.Default.Components
{
    internal partial class CustomQuestCommand : IScriptCommand
    {
        public string Name => @"CustomQuest";

        public string Description => "Gets a quest by NPC name or quest code. Usage: CustomQuest \"Npc Name|QuestCode\" 123.45 678.90";

        private bool _isBusy;
        public bool IsBusy { get => _isBusy; private set => _isBusy = value; }

        /// <summary>
        /// Builds a new dictionary on every read, so callers can change their copy without
        /// affecting others.
        /// </summary>
        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { "Quest/Npc/Code", "Text required. Full quest name, NPC name or quest code." },
            { "X", "Number required. Quest NPC X coordinate." },
            { "Y", "Number required. Quest NPC Y coordinate." },
            { "CompletionQuestCode", "Text optional. Optional quest code to collect/deliver (will collect completed version of the quest). Example: CQ_PARTY8T_SEAWEEDPICKING1" },
            { "CollectUntilSlotUsage", "Optional<uint>. Slot by item, refreshes quest collection. Default: 0" },
            { "DeliverOnUse", "Optional<bool>. Delivers the quest on use. Default: false" }
        };

        /// <summary>
        /// Passed to the quest dialog's constructor as its first argument.
        /// </summary>
        private const float NpcDiscoveryRange = 25f;
        /// <summary>
        /// Serves as the pause between pickup attempts and as the elapsed time after which
        /// TryAcceptQuest resends its confirmation once.
        /// </summary>
        private const int NpcMoveRetryMs = 3000;
        /// <summary>
        /// Upper bound for each awaited packet reply, both for the option choice and for the NPC
        /// menu request.
        /// </summary>
        private const int NpcInteractStartTimeoutMs = 3000;
        /// <summary>
        /// Total polling window in TryAcceptQuest for a new quest to appear in the quest log.
        /// </summary>
        private const int NpcInteractWindowTimeoutMs = 7000;
        private const int NpcInteractRetryCount = 3;
        /// <summary>
        /// Used both as a settle pause after selecting an NPC or accepting a quest and as the poll
        /// interval of the acceptance loop.
        /// </summary>
        private const int QuestRefreshSettleMs = 500;
        /// <summary>
        /// Longest time TryPickupQuestOnce waits, in 500 ms steps, for the NPC to appear after it
        /// starts moving towards it.
        /// </summary>
        private const int NpcRadarRefreshSeconds = 5;

        /// <summary>
        /// A menu option is chosen by sending this base plus the option's index, and the base alone
        /// is sent as the follow-up confirmation. For example, option 2 sends 7, then 5.
        /// </summary>
        private const byte DialogChoiceBase = 5;
        /// <summary>
        /// Carries both outgoing dialog choices and the incoming menu and acknowledgement packets
        /// that the callbacks parse.
        /// </summary>
        private const ushort QuestTalkOpcode = 0x30D4;
        private const ushort NpcTalkOpcode = 0x7046;
        private const ushort NpcTalkReplyOpcode = 0xB046;

        /// <summary>
        /// Returns true when the quest was picked up, was already active, was already completed, or
        /// the dialog flow finished or was left without a selection. Returns false when the command
        /// is busy, on bad arguments, or on any failure.
        /// </summary>
        public bool Execute(string[] args = null)
        {
            // This early return happens outside the try block, so a refused call does not clear
            // the flag held by the running call.
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                // With no arguments, the interactive dialog flow runs instead of the scripted
                // pickup.
                if (args == null || args.Length == 0)
                    return ExecuteCustomDialog();

                // Arguments 0 to 3 are required: NPC code, X, Y and quest code. The ones after
                // that are positional and read only if present.
                if (args.Length < 4)
                {
                    Log.Warn($"[Script/CustomQuest] Usage: CustomQuest \"Npc Name|QuestCode\" 123.456 678.901 (omits no optional args).");
                    return false;
                }

                string npcCode = args[0];
                // Coordinates are parsed with the invariant culture, so "123.45" is accepted and
                // "123,45" is rejected whatever the machine locale is. ExecuteCustomDialog writes
                // them in the same format.
                if (!float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                    !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    Log.Warn($"[Script/CustomQuest] Invalid X or Y coordinate.");
                    return false;
                }

                string questCode = args[3];
                // A value of -1 means no reward index was given. The reward item id stays 0 until
                // it is parsed or resolved below.
                int rewardIndex = -1;
                uint rewardItemId = 0;
                bool deliverOnUse = true;
                if (args.Length >= 5)
                {
                    if (!int.TryParse(args[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out rewardIndex))
                    {
                        Log.Warn($"[Script/CustomQuest] Invalid reward index argument '{args[4]}'. Expected an integer.");
                        return false;
                    }
                }
                if (args.Length >= 6)
                {
                    if (!uint.TryParse(args[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out rewardItemId))
                    {
                        Log.Warn($"[Script/CustomQuest] Invalid reward item argument '{args[5]}'. Expected an integer.");
                        return false;
                    }
                }
                if (args.Length >= 7)
                {
                    // Any value other than the exact string "0" enables delivery on use, so
                    // "false" also counts as true.
                    deliverOnUse = args[6] != "0";
                }

                // TryPickupQuest has already made every retry by the time this returns false.
                if (!TryPickupQuest(npcCode, new Position(x, y), questCode, out uint questId))
                {
                    // A failed pickup still counts as success when the quest log already lists the
                    // quest as completed, so a script can rerun without stopping here.
                    if (IsQuestCompleted(questCode))
                    {
                        Log.Debug($"[Script/CustomQuest] Quest '{questCode}' was not picked up after {NpcInteractRetryCount} attempts, but it is already completed.");
                        return true;
                    }

                    return false;
                }

                // When only an index was given, the item id is looked up from the filtered reward
                // list. For example, index 1 gives the ID of the second reward that has a non-zero
                // item ID. If the index is out of range, the id stays 0.
                if (rewardItemId == 0 && rewardIndex >= 0)
                {
                    TryGetRefItemId(questId, rewardIndex, out rewardItemId);
                }

                // Tracking is skipped when no quest id was found.
                if (questId != 0)
                {
                    UiBridge.Invoke("CustomQuestTab.Track", questId, npcCode, x, y, rewardIndex, rewardItemId, deliverOnUse);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the command with false, and the finally block
                // still clears IsBusy.
                Log.Error($"{Name}, {ex.ToStringShortAndInner()}");
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears only the flag. A running Execute keeps going, and its own finally block clears
        /// the flag again.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
        }

        /// <summary>
        /// Every Form call below goes through owner.Invoke, which runs the local function on the UI
        /// thread and blocks until it returns. The locals it assigns (selection, rewardChoice,
        /// autoDeliver) are therefore read only after each dialog has closed.
        /// </summary>
        private bool ExecuteCustomDialog()
        {
            Form owner = null;
            foreach (Form form in Application.OpenForms)
            {
                // The first open form whose type name is exactly "Main" becomes the owner of every
                // dialog that follows.
                if (form.GetType().Name == "Main")
                {
                    owner = form;
                    break;
                }
            }

            if (owner == null)
            {
                Log.Warn($"[Script/CustomQuest] Main window not found.");
                return false;
            }

            var selection = new QuestSelection();
            try
            {
                owner.Invoke(new Action(ShowQuestDialog));
            }
            catch (Exception ex)
            {
                Log.Error($"[Script/CustomQuest] Quest dialog failed: {ex.ToStringShortAndInner()}");
                return false;
            }

            // Cancelling the dialog, a missing dialog type or an empty selection all leave
            // QuestCode empty. This is treated as a no-op that succeeds, not as an error.
            if (string.IsNullOrEmpty(selection.QuestCode))
            {
                Log.Debug($"[Script/CustomQuest] No quest selected.");
                return true;
            }

            // A quest that is already active reuses its id and skips talking to the NPC entirely.
            if (TryGetActiveQuestId(selection.QuestCode, out uint questId))
            {
                Log.Debug($"[Script/CustomQuest] Quest '{selection.QuestDisplay}' is already active.");
            }
            else if (!TryPickupQuestAtOption(selection.NpcCode, selection.OptionIndex, selection.QuestCode, out questId))
            {
                Log.Warn($"[Script/CustomQuest] Could not pick up the selected quest.");
                return false;
            }

            var rewardChoice = new RewardChoice { Index = -1, Cost = 0 };
            List<RefQuestRewardItem> rewardItems = GetOptionalRewardItems(questId);
            // The reward prompt appears only when the quest offers selectable item rewards.
            // Exceptions from this Invoke are not caught here and end up in Execute's catch.
            if (rewardItems.Count > 0)
            {
                owner.Invoke(new Action(SelectReward));
                // ShowRewardDialog returns Cost 0 only on cancel, because zero-ID items were
                // already filtered out of the list.
                if (rewardChoice.Cost == 0)
                {
                    Log.Warn($"[Script/CustomQuest] No reward selected for '{selection.QuestDisplay}'.");
                    return false;
                }
            }

            bool autoDeliver = true;
            owner.Invoke(new Action(AskAutoDelivery));

            // Writes the arguments in the order Execute parses them, using the invariant culture
            // so the coordinates round-trip. An example line is: CustomQuest "NpcCode" 123.5
            // 678.25 "QuestCode" 0 4567 1.
            string scriptLine = string.Format(CultureInfo.InvariantCulture, "CustomQuest \"{0}\" {1} {2} \"{3}\" {4} {5} {6}",
                selection.NpcCode, selection.NpcX, selection.NpcY, selection.QuestCode, rewardChoice.Index, rewardChoice.Cost, autoDeliver ? 1 : 0);
            UiBridge.Invoke("ScriptEditor.AppendLine", scriptLine);
            // Tracking starts here even though the quest was accepted interactively, using the
            // same arguments as the generated script line.
            UiBridge.Invoke("CustomQuestTab.Track", questId, selection.NpcCode, selection.NpcX, selection.NpcY, rewardChoice.Index, rewardChoice.Cost, autoDeliver);
            Log.Debug($"[Script/CustomQuest] Picked up '{selection.QuestDisplay}' from NPC '{selection.NpcCode}'.");
            return true;

            void ShowQuestDialog()
            {
                // The dialog type is looked up by name at runtime and created through reflection.
                Type dialogType = FindCustomQuestDialogType();
                if (dialogType == null)
                {
                    Log.Warn("[Script/CustomQuest] CustomQuestDialog type not found.");
                    return;
                }

                // The constructor gets the discovery range and GetCustomQuestMenuOptions wrapped
                // as a delegate. An NPC goes in, and a list of (code name, display text, level)
                // comes out.
                using (var dialogInstance = (Form)Activator.CreateInstance(dialogType, new object[] { NpcDiscoveryRange, new Func<SpawnedNpcNpc, List<(string, string, int)>>(GetCustomQuestMenuOptions) }))
                {
                    if (dialogInstance.ShowDialog(owner) != DialogResult.OK)
                        return;

                    // Reading the result also uses reflection. If any named field is missing,
                    // GetField returns null and the call throws, and that exception reaches the
                    // catch around the Invoke.
                    var selectionProp = dialogType.GetProperty("Selection");
                    var selectionValue = selectionProp == null ? null : selectionProp.GetValue(dialogInstance);
                    if (selectionValue == null)
                        return;

                    selection.NpcCode = (string)selectionValue.GetType().GetField("NpcCode").GetValue(selectionValue);
                    selection.NpcX = (float)selectionValue.GetType().GetField("NpcX").GetValue(selectionValue);
                    selection.NpcY = (float)selectionValue.GetType().GetField("NpcY").GetValue(selectionValue);
                    selection.QuestCode = (string)selectionValue.GetType().GetField("QuestCode").GetValue(selectionValue);
                    selection.QuestDisplay = (string)selectionValue.GetType().GetField("QuestDisplay").GetValue(selectionValue);
                    selection.OptionIndex = (int)selectionValue.GetType().GetField("OptionIndex").GetValue(selectionValue);
                }
            }

            void SelectReward()
            {
                rewardChoice = ShowRewardDialog(owner, selection.QuestDisplay, rewardItems);
            }

            void AskAutoDelivery()
            {
                // Only a Yes answer sets autoDeliver. Closing the box counts as No.
                autoDeliver = MessageBox.Show(owner,
                    "Auto-deliver '" + selection.QuestDisplay + "' when it is complete?\n\nYes = bot returns to the NPC and delivers automatically.\nNo = quest is tracked only; deliver it yourself from the Custom Quest tab.",
                    "Custom Quest Auto-Delivery",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes;
            }
        }

        /// <summary>
        /// Gives an empty list for quest id 0, for a missing reward, for a non-item reward or when
        /// SelectionCount is 0. Entries without a resolvable item ID are dropped, so every index
        /// into this list refers to the same filtered positions that ShowRewardDialog displays.
        /// </summary>
        private static List<RefQuestRewardItem> GetOptionalRewardItems(uint questId)
        {
            if (questId == 0)
                return new List<RefQuestRewardItem>();

            var reward = Game.ReferenceManager.GetQuestReward(questId);
            if (reward == null || !reward.IsItemReward || reward.SelectionCount == 0)
            {
                return new List<RefQuestRewardItem>();
            }

            return Game.ReferenceManager.GetAllItemQuestSelectionRewards(questId)
                .Where(x => GetRefItemId(x) != 0)
                .ToList();
        }

        /// <summary>
        /// Rebuilds the same filtered list so that a stored index points to the same item the
        /// reward dialog showed. It fails for an out-of-range index or an ID of 0.
        /// </summary>
        private static bool TryGetRefItemId(uint questId, int rewardIndex, out uint itemId)
        {
            itemId = 0;

            var items = GetOptionalRewardItems(questId);
            if (rewardIndex >= 0 && rewardIndex < items.Count)
            {
                itemId = GetRefItemId(items[rewardIndex]);
                return itemId > 0;
            }

            return false;
        }

        private static uint GetRefItemId(RefQuestRewardItem item)
        {
            // Uses the ID from GetRefItem first and falls back to GetRefItemData. Returns 0 when
            // the item is null or neither lookup succeeds.
            uint? id = item?.GetRefItem()?.ID ?? item?.GetRefItemData()?.ID;
            return id.GetValueOrDefault();
        }

        private static string GetItemOptionText(RefQuestRewardItem item)
        {
            // Falls back in order through the two display names, the optional item code and the
            // item code name, then the fixed text "Quest Reward".
            string displayName = item?.GetRefItem()?.GetDisplayName(true)
                ?? item?.GetRefItemData()?.GetDisplayName(true)
                ?? item?.OptionalItemCode
                ?? item?.ItemCodeName
                ?? "Quest Reward";

            return displayName;
        }

        /// <summary>
        /// Builds the form in code. The height grows 22 px per item, so 3 items give 186 px. Both
        /// buttons are placed relative to that size: the 400 px width puts OK at left 220 and
        /// Cancel at left 300, each 75 px above the bottom edge.
        /// </summary>
        private static RewardChoice ShowRewardDialog(Form owner, string questDisplay, List<RefQuestRewardItem> itemList)
        {
            using (var selectionDialog = new Form
            {
                Text = "Select Reward",
                Width = 400,
                Height = 120 + itemList.Count * 22,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent
            })
            {
                var label = new Label
                {
                    Text = $"'{questDisplay}' requires an item selection as reward.",
                    Left = 15,
                    Top = 20,
                    Width = 360,
                    Height = 20,
                    TabStop = false
                };
                selectionDialog.Controls.Add(label);

                var radioButtons = new RadioButton[itemList.Count];
                for (int i = 0; i < itemList.Count; ++i)
                {
                    string optionText = GetItemOptionText(itemList[i]);
                    radioButtons[i] = new RadioButton
                    {
                        Text = optionText,
                        Left = 30,
                        Top = 45 + i * 22,
                        Width = 340,
                        Checked = i == 0
                    };
                    selectionDialog.Controls.Add(radioButtons[i]);
                }

                var okBtn = new Button
                {
                    Text = "OK",
                    DialogResult = DialogResult.OK,
                    Left = selectionDialog.Width - 180,
                    Top = selectionDialog.Height - 75,
                    Width = 75
                };

                var cancelBtn = new Button
                {
                    Text = "Cancel",
                    DialogResult = DialogResult.Cancel,
                    Left = selectionDialog.Width - 100,
                    Top = selectionDialog.Height - 75,
                    Width = 75
                };

                selectionDialog.Controls.Add(okBtn);
                selectionDialog.Controls.Add(cancelBtn);
                selectionDialog.AcceptButton = okBtn;
                selectionDialog.CancelButton = cancelBtn;

                // Escape, Cancel or closing the window give Index -1 and Cost 0, which the caller
                // reads as no reward chosen.
                if (selectionDialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return new RewardChoice { Index = -1, Cost = 0 };
                }

                for (int i = 0; i < radioButtons.Length; ++i)
                {
                    if (radioButtons[i].Checked)
                    {
                        // Cost holds the reward's item ID, not a price.
                        return new RewardChoice { Index = i, Cost = GetRefItemId(itemList[i]) };
                    }
                }

                // Reached only if no radio button is checked, and then falls back to the first
                // item.
                return new RewardChoice { Index = 0, Cost = GetRefItemId(itemList[0]) };
            }
        }

        /// <summary>
        /// Matches the code name without regard to case. The quest log key is used as the quest id.
        /// Returns false when there is no player or quest log, or when the code is blank.
        /// </summary>
        private static bool TryGetActiveQuestId(string questCode, out uint questId)
        {
            questId = 0;

            var activeQuests = Game.Player?.GetComponent<QuestLog>()?.ActiveQuests;
            if (activeQuests == null || string.IsNullOrWhiteSpace(questCode))
                return false;

            foreach (var activeQuest in activeQuests)
            {
                var quest = activeQuest.Value.QuestDetails;
                if (quest != null && string.Equals(quest.CodeName, questCode, StringComparison.OrdinalIgnoreCase))
                {
                    questId = activeQuest.Key;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches every loaded assembly for the type name. Assemblies that throw are skipped, and
        /// null means the type is not loaded.
        /// </summary>
        private static Type FindCustomQuestDialogType()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // With throwOnError set to false, a missing type gives null instead of an
                    // exception.
                    var type = assembly.GetType("vBot.Components.UI.eQuest.CustomQuestDialog", false);
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Makes up to NpcInteractRetryCount attempts, pausing NpcMoveRetryMs between them but not
        /// after the last. Three failing attempts therefore include two 3000 ms waits.
        /// </summary>
        private bool TryPickupQuest(string npcCode, Position npcApproach, string questCode, out uint questId)
        {
            questId = 0;
            for (int attempt = 1; attempt <= NpcInteractRetryCount; attempt++)
            {
                if (TryPickupQuestOnce(npcCode, npcApproach, questCode, out questId))
                    return true;

                if (attempt >= NpcInteractRetryCount)
                    break;

                Log.Debug($"[Script/CustomQuest] Pickup attempt {attempt}/{NpcInteractRetryCount} failed for '{questCode}'. Retrying.");
                Delay.Wait(NpcMoveRetryMs);
            }

            return false;
        }

        /// <summary>
        /// Takes the first reference quest whose code name matches without regard to case and
        /// checks whether its ID is in the completed list. Any exception during the lookup gives
        /// false.
        /// </summary>
        private static bool IsQuestCompleted(string questCode)
        {
            if (string.IsNullOrWhiteSpace(questCode))
                return false;

            var questLog = Game.Player?.GetComponent<QuestLog>();
            if (questLog?.CompletedQuests == null)
                return false;

            try
            {
                foreach (var quest in Game.ReferenceManager.GetRefQuests().Values)
                {
                    if (string.Equals(quest.CodeName, questCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return Enumerable.Contains(questLog.CompletedQuests, quest.ID);
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns true right away, without moving, when the quest is already active.
        /// </summary>
        private bool TryPickupQuestOnce(string npcCode, Position npcApproach, string questCode, out uint questId)
        {
            questId = 0;
            if (string.IsNullOrEmpty(npcCode) || string.IsNullOrEmpty(questCode))
                return false;

            var activeQuests = Game.Player.GetComponent<QuestLog>()?.ActiveQuests;
            if (activeQuests != null)
            {
                foreach (var activeQuest in activeQuests)
                {
                    var quest = activeQuest.Value.QuestDetails;
                    if (quest != null && string.Equals(quest.CodeName, questCode, StringComparison.OrdinalIgnoreCase))
                    {
                        questId = activeQuest.Key;
                        Log.Debug($"[Script/CustomQuest] Quest '{questCode}' is already active (ID {questId}).");
                        return true;
                    }
                }
            }

            // The walk happens only when no NPC with this exact code name is known to the spawn
            // manager. The match here is case-sensitive, unlike the quest-code matching.
            if (!SpawnManager.TryGetEntity<SpawnedNpcNpc>(x => x.Details.CodeName == npcCode, out var _))
            {
                Log.Debug($"[Script/CustomQuest] Moving to npc '{npcCode}'.");
                Game.Player.MoveTo(npcApproach, true, false);
                var moveStarted = DateTime.Now;
                // Polls every 500 ms for up to NpcRadarRefreshSeconds. It stops early when the NPC
                // appears, or when the player has stopped more than 2 units from the approach
                // point. The loop does not wait for the player to arrive.
                while ((DateTime.Now - moveStarted).TotalSeconds < NpcRadarRefreshSeconds)
                {
                    if (SpawnManager.TryGetEntity<SpawnedNpcNpc>(x => x.Details.CodeName == npcCode, out var _) ||
                        (!Game.Player.Movement.Moving && npcApproach.DistanceToPlayer() > 2f))
                    {
                        break;
                    }

                    Delay.Wait(500);
                }
            }

            // A second lookup decides the result, since the loop above can end on its timeout
            // without finding the NPC.
            if (!SpawnManager.TryGetEntity<SpawnedNpcNpc>(x => x.Details.CodeName == npcCode, out var npc))
            {
                Log.Warn($"[Script/CustomQuest] '{npcCode}' not found nearby.");
                return false;
            }

            Delay.Wait(250);
            try
            {
                // Drops any existing selection before selecting again, ignoring errors. The short
                // waits space out these client actions.
                npc.TryToUnselectEntity();
            }
            catch
            {
            }

            Delay.Wait(350);
            if (!npc.TrySelectEntity())
            {
                Log.Warn($"[Script/CustomQuest] Could not select '{npcCode}'.");
                return false;
            }

            Delay.Wait(QuestRefreshSettleMs);
            // A failed menu read gets exactly one more try inside this attempt, with a longer 1000
            // ms pause between unselecting and selecting again.
            if (!TryGetNpcOptions(npc.UniqueId, out var menuChoices))
            {
                Log.Debug($"[Script/CustomQuest] Could not retrieve quest options for '{npcCode}'. Retrying.");
                try
                {
                    npc.TryToUnselectEntity();
                }
                catch
                {
                }

                Delay.Wait(1000);
                if (!npc.TrySelectEntity())
                {
                    Log.Warn($"[Script/CustomQuest] Could not select '{npcCode}'.");
                    return false;
                }

                Delay.Wait(350);
                if (!TryGetNpcOptions(npc.UniqueId, out menuChoices))
                {
                    Log.Warn($"[Script/CustomQuest] Could not retrieve quest options for '{npcCode}'.");
                    return false;
                }
            }

            int optionIndex = -1;
            // The first menu entry whose text contains the quest code, ignoring case, is chosen. A
            // code that is a substring of another quest's code can therefore match the earlier
            // entry.
            for (int i = 0; i < menuChoices.Length; i++)
            {
                if (menuChoices[i].IndexOf(questCode, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    optionIndex = i;
                    break;
                }
            }

            if (optionIndex < 0)
            {
                // The failure log lists the menu entries received, joined with "|".
                Log.Warn($"[Script/CustomQuest] Quest '{questCode}' not found at NPC '{npcCode}'. Options: {string.Join("|", menuChoices)}");
                return false;
            }

            return TryAcceptQuest(questCode, optionIndex, out questId, npcCode);
        }

        /// <summary>
        /// Used by the dialog flow. It never moves the player, so the NPC must already be in the
        /// spawn list.
        /// </summary>
        private bool TryPickupQuestAtOption(string npcCode, int optionIndex, string questCode, out uint questId)
        {
            questId = 0;

            if (!SpawnManager.TryGetEntity<SpawnedNpcNpc>(x => x.Details.CodeName == npcCode, out var npc))
            {
                Log.Warn($"[Script/CustomQuest] '{npcCode}' not found nearby.");
                return false;
            }

            try
            {
                npc.TryToUnselectEntity();
            }
            catch
            {
            }

            Delay.Wait(350);
            if (!npc.TrySelectEntity())
                return false;

            Delay.Wait(QuestRefreshSettleMs);
            if (!TryGetNpcOptions(npc.UniqueId, out var menuChoices))
            {
                Log.Warn($"[Script/CustomQuest] Could not retrieve quest options for '{npcCode}'.");
                return false;
            }

            // The stored index is kept only if it is still in range and its entry still contains
            // the quest code. Otherwise the menu is searched again, because the NPC's menu may
            // have changed since the dialog was open.
            if (optionIndex < 0 || optionIndex >= menuChoices.Length ||
                menuChoices[optionIndex].IndexOf(questCode, StringComparison.OrdinalIgnoreCase) < 0)
            {
                optionIndex = -1;
                for (int i = 0; i < menuChoices.Length; i++)
                {
                    if (menuChoices[i].IndexOf(questCode, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        optionIndex = i;
                        break;
                    }
                }
            }

            // This check catches a search that found nothing, which leaves optionIndex at -1.
            if (optionIndex < 0 || optionIndex >= menuChoices.Length)
            {
                Log.Warn($"[Script/CustomQuest] Quest '{questCode}' not found in the NPC menu.");
                return false;
            }

            return TryAcceptQuest(questCode, optionIndex, out questId, npcCode);
        }

        /// <summary>
        /// Works by comparing the quest log before and after. Only quest ids that were not active
        /// beforehand can be returned.
        /// </summary>
        private bool TryAcceptQuest(string questCode, int optionIndex, out uint questId, string npcCode)
        {
            questId = 0;

            var previousQuestIds = new HashSet<uint>(Game.Player.GetComponent<QuestLog>()?.ActiveQuests?.Keys ?? Enumerable.Empty<uint>());

            // The callback is registered before the choice is sent so that a fast reply is not
            // missed. Any packet with a readable first byte completes it.
            var optionCallback = new AwaitCallback(packet =>
            {
                try
                {
                    packet.ReadByte();
                    return AwaitCallbackResult.Success;
                }
                catch
                {
                    return AwaitCallbackResult.Fail;
                }
            }, QuestTalkOpcode);
            PacketManager.AddCallback(optionCallback);
            SendDialogChoice((byte)(DialogChoiceBase + optionIndex));
            optionCallback.AwaitResponse(NpcInteractStartTimeoutMs);
            // Without an acknowledgement the code only pauses, then goes on to send the
            // confirmation anyway.
            if (!optionCallback.IsCompleted)
            {
                Delay.Wait(QuestRefreshSettleMs);
            }
            SendDialogChoice(DialogChoiceBase);

            var timeoutStart = DateTime.Now;
            bool confirmResent = false;
            // Polls every QuestRefreshSettleMs for up to NpcInteractWindowTimeoutMs. A new quest
            // whose code matches is preferred.
            while ((DateTime.Now - timeoutStart).TotalMilliseconds < NpcInteractWindowTimeoutMs)
            {
                var activeQuests = Game.Player.GetComponent<QuestLog>()?.ActiveQuests;
                if (activeQuests != null)
                {
                    foreach (var activeQuest in activeQuests)
                    {
                        if (previousQuestIds.Contains(activeQuest.Key))
                            continue;

                        var quest = activeQuest.Value.QuestDetails;
                        if (quest != null && string.Equals(quest.CodeName, questCode, StringComparison.OrdinalIgnoreCase))
                        {
                            questId = activeQuest.Key;
                            Delay.Wait(QuestRefreshSettleMs);
                            try
                            {
                                // After acceptance one more confirmation byte is sent, and any
                                // errors from it are ignored.
                                SendDialogChoice(DialogChoiceBase);
                            }
                            catch
                            {
                            }

                            return true;
                        }
                    }

                    // If no new quest has a matching code, the first new quest found is accepted
                    // as the result. This covers a quest whose details are not loaded yet or whose
                    // code differs.
                    foreach (var activeQuest in activeQuests)
                    {
                        if (previousQuestIds.Contains(activeQuest.Key))
                            continue;

                        questId = activeQuest.Key;
                        Delay.Wait(QuestRefreshSettleMs);
                        try
                        {
                            SendDialogChoice(DialogChoiceBase);
                        }
                        catch
                        {
                        }

                        return true;
                    }
                }

                // Once NpcMoveRetryMs has passed, the confirmation is resent exactly once.
                if (!confirmResent && (DateTime.Now - timeoutStart).TotalMilliseconds > NpcMoveRetryMs)
                {
                    confirmResent = true;
                    try
                    {
                        SendDialogChoice(DialogChoiceBase);
                    }
                    catch
                    {
                    }
                }

                Delay.Wait(QuestRefreshSettleMs);
            }

            Log.Warn($"[Script/CustomQuest] Quest '{questCode}' did not appear within {NpcInteractWindowTimeoutMs} ms.");
            return false;
        }

        /// <summary>
        /// Registers a parser for the menu packet, then sends the talk request, and waits for both
        /// replies. Succeeds only when the menu packet was parsed; otherwise options stays an empty
        /// array.
        /// </summary>
        private bool TryGetNpcOptions(uint npcUniqueId, out string[] options)
        {
            string[] receivedOptions = null;
            options = Array.Empty<string>();

            var optionsCallback = new AwaitCallback(packet =>
            {
                try
                {
                    // Packets on this opcode whose first byte is not 4 are passed over as None
                    // instead of failing the wait.
                    if (packet.ReadByte() != 4)
                        return AwaitCallbackResult.None;

                    // The first string is read and discarded. After it come a one-byte entry
                    // count, so at most 255 entries, and that many strings.
                    packet.ReadString(1254);
                    byte menuSize = packet.ReadByte();
                    string[] menu = new string[menuSize];
                    for (int i = 0; i < menuSize; i++)
                    {
                        menu[i] = packet.ReadString(1254);
                    }

                    // Assigned through the captured local, since the lambda cannot set the out
                    // parameter directly.
                    receivedOptions = menu;
                    return AwaitCallbackResult.Success;
                }
                catch
                {
                    return AwaitCallbackResult.Fail;
                }
            }, QuestTalkOpcode);
            PacketManager.AddCallback(optionsCallback);

            var talkPacket = new Packet(NpcTalkOpcode);
            // The request carries the NPC's unique id followed by a byte of 2. The reply counts as
            // successful only when its first byte is 1.
            talkPacket.WriteUInt(npcUniqueId);
            talkPacket.WriteByte(2);
            var talkCallback = new AwaitCallback(reply => reply.ReadByte() != 1 ? AwaitCallbackResult.Fail : AwaitCallbackResult.Success, NpcTalkReplyOpcode);
            talkPacket.Send(PacketDestination.Remote, talkCallback);

            optionsCallback.AwaitResponse(NpcInteractStartTimeoutMs);
            talkCallback.AwaitResponse(NpcInteractStartTimeoutMs);
            // Only the menu callback decides the result. The outcome of the talk reply is not
            // checked.
            if (!optionsCallback.IsCompleted || receivedOptions == null)
                return false;

            options = receivedOptions;
            return true;
        }

        /// <summary>
        /// Serves the quest dialog's NPC callback. It selects the NPC, reads its menu and maps each
        /// entry to (code name, display text, level). The finally block always unselects the NPC
        /// and ignores errors. A failed select returns early, before the try block, and so skips
        /// that.
        /// </summary>
        private List<ValueTuple<string, string, int>> GetCustomQuestMenuOptions(SpawnedNpcNpc npc)
        {
            var entries = new List<ValueTuple<string, string, int>>();
            if (npc == null)
                return entries;

            if (!npc.TrySelectEntity())
                return entries;

            Delay.Wait(350);
            try
            {
                if (!TryGetNpcOptions(npc.UniqueId, out var menuChoices))
                    return entries;

                foreach (var menuChoice in menuChoices)
                {
                    var (codeName, questDisplay, level) = GetCustomQuestMenuDescriptionOption(menuChoice);
                    entries.Add((codeName, questDisplay, level));
                }

                return entries;
            }
            finally
            {
                try
                {
                    npc.TryToUnselectEntity();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// An empty entry becomes ("", "&lt;empty&gt;", 0). Otherwise the markup-stripped text is
        /// matched against every reference quest's name or code, ignoring case, and the first match
        /// supplies code, display name and level.
        /// </summary>
        private static (string CodeName, string QuestDisplay, int Level) GetCustomQuestMenuDescriptionOption(string menuContent)
        {
            if (string.IsNullOrEmpty(menuContent))
                return (string.Empty, @"<empty>", default);

            var text = StripQuestMenuMarkup(menuContent);

            try
            {
                foreach (var questPair in Game.ReferenceManager.GetRefQuests())
                {
                    var quest = questPair.Value;

                    if (!string.Equals(quest.NameString, text, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(quest.CodeName, text, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var displayName = GetQuestDisplayName(quest);
                    // When the display name is empty or just repeats the menu text, the code name
                    // is shown instead.
                    if (string.IsNullOrEmpty(displayName) || displayName == text)
                        displayName = quest.CodeName;

                    return (quest.CodeName, displayName, (int)quest.Level);
                }

                // Without a matching quest, a reverse name-to-code lookup is tried. Its result is
                // used only if it differs from the text.
                var codeName = Game.ReferenceManager.GetCodeNameFromNameString(text);
                if (!string.IsNullOrEmpty(codeName) && codeName != text)
                    return (codeName, text, default);
            }
            catch
            {
            }

            // This fallback, also used when an exception is thrown, returns the text as both code
            // and display name with level 0.
            return (text, text, default);
        }

        /// <summary>
        /// Sends a single choice byte with no reply callback. Callers that need an acknowledgement
        /// register their own.
        /// </summary>
        private static void SendDialogChoice(byte choice)
        {
            var pkt = new Packet(QuestTalkOpcode);
            pkt.WriteByte(choice);
            pkt.Send(PacketDestination.Remote);
        }

        /// <summary>
        /// Filled by reflection from the quest dialog's Selection object, whose field names must
        /// match these names exactly.
        /// </summary>
        internal class QuestSelection
        {
            public string NpcCode;
            public float NpcX;
            public float NpcY;
            public string QuestCode;
            public string QuestDisplay;
            public int OptionIndex;
        }

        /// <summary>
        /// Index -1 with Cost 0 means no reward was chosen. Cost holds the selected reward's item
        /// ID, and Index is its position in the filtered reward list.
        /// </summary>
        internal class RewardChoice
        {
            public int Index;
            public uint Cost;
        }
    }
}
