/*
 * Builds a fixed-size dialog that shows one quest's details, location, objectives and rewards,
 * with optional callback buttons. The constructor stores the quest and callbacks, then stacks a
 * 72-pixel header, a scrollable 400-pixel content area and a 52-pixel button strip at y 0, 72 and
 * 472, filling the 524-pixel client height. Content sections are laid out top to bottom with a
 * running y offset: each Add method takes the current top, adds its rows to contentPanel and
 * returns the next free offset. Code names are turned into display names through
 * Game.ReferenceManager, falling back to the raw code.
 */
#pragma warning disable
using System.Globalization;
using vBot.Core;
using vBot.Quest.Data;

namespace vBot.Quest.Views;

/// <summary>
/// Quest detail popup.
/// </summary>
internal sealed class QuestForm : Form
{
    /// <summary>
    /// Shared palette for every control in the dialog; the header background and the section titles
    /// use the same color value.
    /// </summary>
    private static readonly Color HeaderBackColor = Color.FromArgb(111, 112, 113);

    private static readonly Color TitleColor = Color.White;

    private static readonly Color SubtitleColor = Color.FromArgb(88, 66, 50);

    private static readonly Color BodyBackColor = Color.FromArgb(38, 41, 42);

    private static readonly Color AccentColor = Color.FromArgb(114, 115, 8);

    private static readonly Color SectionColor = Color.FromArgb(111, 112, 113);

    private static readonly Color LabelColor = Color.FromArgb(73, 116, 117);

    private static readonly Color ValueColor = Color.FromArgb(16, 65, 90);

    private static readonly Color ObjectiveColor = Color.FromArgb(16, 118, 90);

    private static readonly Color GoldColor = Color.FromArgb(47, 119, 66);

    private static readonly Color ExperienceColor = Color.FromArgb(120, 15, 5);

    private static readonly Color SkillColor = Color.FromArgb(118, 14, 88);

    private static readonly Color ItemColor = Color.FromArgb(48, 119, 39);

    private readonly QuestDefinition quest;

    /// <summary>
    /// When null, no accept button is created; onDecline works the same way for its button.
    /// </summary>
    private readonly Action<QuestDefinition>? onAccept;

    private readonly Action<QuestDefinition>? onDecline;

    /// <summary>
    /// Assigned in BuildContent before any row is added, because every section and row panel takes
    /// this as its width.
    /// </summary>
    private int contentWidth;

    /// <summary>
    /// Holds null until BuildContent assigns it, so the Add methods that put rows into it must only
    /// run after that assignment.
    /// </summary>
    private Panel contentPanel = null!;

    internal QuestForm(QuestDefinition quest, Action<QuestDefinition>? onAccept = null, Action<QuestDefinition>? onDecline = null)
    {
        this.quest = quest;
        this.onAccept = onAccept;
        this.onDecline = onDecline;
        // Layout is suspended while the builders add many controls, then resumed without a layout
        // pass and laid out once at the end.
        SuspendLayout();
        InitializeWindow();
        BuildHeader();
        BuildContent();
        BuildButtons();
        ResumeLayout(false);
        PerformLayout();
    }

    private void InitializeWindow()
    {
        Text = "Quests";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(460, 524);
        Font = new Font("Segoe UI", 8.0F);
        ShowIcon = false;
        BackColor = BodyBackColor;
    }

    private void BuildHeader()
    {
        Panel header = new()
        {
            Bounds = new Rectangle(0, 0, 460, 72),
            BackColor = HeaderBackColor
        };
        // Falls back to Name only when Title is null; an empty Title is still shown as an empty
        // caption.
        Label label = new()
        {
            Text = quest.Title ?? quest.Name,
            ForeColor = TitleColor,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            Location = new Point(16, 10),
            Size = new Size(340, 26),
            TextAlign = ContentAlignment.MiddleLeft
        };
        // The level label exists only for a positive level, so a quest with level 0 shows no level
        // text.
        Label? levelLabel = null;
        if (quest.Level > 0)
        {
            levelLabel = new Label
            {
                Text = $"Lv.{quest.Level}",
                ForeColor = SubtitleColor,
                Font = new Font("Segoe UI", 9f),
                AutoSize = true
            };
            // Right-aligns the level text by its measured width: a 40-pixel label lands at 460 -
            // 40 - 16 = 404, leaving the same 16-pixel margin the title has on the left.
            levelLabel.Location = new Point(460 - levelLabel.PreferredWidth - 16, 16);
        }
        // GetChallengeText always returns text, so the subtitle is never empty, e.g. "Duration:
        // 1-3d  •  Kill Monster  •  hunt".
        List<string> parts = [];
        if (quest.DurationMax > 0)
        {
            parts.Add($"Duration: {quest.DurationMin}-{quest.DurationMax}d");
        }
        parts.Add(GetChallengeText(quest));
        if (!string.IsNullOrEmpty(quest.Type))
        {
            // The type is shown here as stored; the details section shows the same value
            // title-cased.
            parts.Add(quest.Type);
        }
        Label label2 = new()
        {
            Text = string.Join("  •  ", parts),
            ForeColor = SubtitleColor,
            Font = new Font("Segoe UI", 9f),
            Location = new Point(16, 40),
            Size = new Size(380, 20),
            TextAlign = ContentAlignment.MiddleLeft
        };
        header.Controls.Add(label);
        if (levelLabel != null)
        {
            header.Controls.Add(levelLabel);
        }
        header.Controls.Add(label2);
        Controls.Add(header);
    }

    private void BuildContent()
    {
        Panel content = new()
        {
            Bounds = new Rectangle(0, 72, 460, 400),
            AutoScroll = true,
            BackColor = BodyBackColor,
            Padding = new Padding(0)
        };
        // 428 is the 460-pixel width minus two 16-pixel margins; the scroll bar width is
        // subtracted as well so rows still fit when the vertical scroll bar is shown.
        contentWidth = 428 - SystemInformation.VerticalScrollBarWidth;
        contentPanel = new Panel
        {
            Location = new Point(16, 8),
            Width = contentWidth,
            BackColor = BodyBackColor
        };
        // Each section returns top unchanged when it has nothing to show, so an empty section
        // takes no space.
        int top = 0;
        top = AddQuestDetails(top);
        top = AddQuestFocus(top);
        top = AddRequiredItems(top);
        top = AddRewards(top);
        // Adds a 16-pixel bottom margin; when this height plus the 8-pixel top offset exceeds 400,
        // the AutoScroll panel shows a scroll bar.
        contentPanel.Height = top + 16;
        content.Controls.Add(contentPanel);
        Controls.Add(content);
    }

    private void BuildButtons()
    {
        Panel buttonPanel = new()
        {
            Bounds = new Rectangle(0, 472, 460, 52),
            BackColor = Color.White
        };
        // Draws a one-pixel accent line along the top edge as a separator from the content area.
        buttonPanel.Paint += (sender, e) =>
        {
            using Pen pen = new(AccentColor);
            e.Graphics.DrawLine(pen, 0, 0, buttonPanel.Width, 0);
        };
        // Tracks the x position for the next left-aligned button: without an accept callback the
        // decline button starts at 16, otherwise 8 pixels right of the accept button.
        int left = 16;
        if (onAccept != null)
        {
            Button acceptButton = CreateQuestButton("Query");
            acceptButton.Location = new Point(left, 11);
            acceptButton.Click += (sender, e) =>
            {
                // The callback runs before Close, so if it throws, the dialog stays open.
                onAccept(quest);
                Close();
            };
            buttonPanel.Controls.Add(acceptButton);
            left = acceptButton.Right + 8;
        }
        if (onDecline != null)
        {
            Button declineButton = CreateQuestButton("Abandon");
            declineButton.Location = new Point(left, 11);
            declineButton.Click += (sender, e) =>
            {
                onDecline(quest);
                Close();
            };
            buttonPanel.Controls.Add(declineButton);
        }
        Button closeButton = CreateQuestButton("Start");
        // Right-aligned with a 16-pixel margin; this button always exists and only closes the
        // dialog.
        closeButton.Location = new Point(460 - closeButton.Width - 16, 11);
        closeButton.Click += (sender, e) => Close();
        buttonPanel.Controls.Add(closeButton);
        Controls.Add(buttonPanel);
    }

    private int AddQuestDetails(int top)
    {
        // The DETAILS header is always added, even when none of the rows below apply.
        top = AddSectionHeader("DETAILS", top);
        if (!string.IsNullOrEmpty(quest.Type))
        {
            top = AddInfoRow("Type", ToTitle(quest.Type), top);
        }
        if (!string.IsNullOrEmpty(quest.Category))
        {
            top = AddInfoRow("Category", GetCategoryLabel(quest.Category), top);
        }
        // A repeat count of 0 or 1 shows no row.
        if (quest.RepeatCount > 1)
        {
            top = AddInfoRow("Repeatable", $"x{quest.RepeatCount}", top);
        }
        return top + 8;
    }

    private int AddQuestFocus(int top)
    {
        // The whole section, header included, is skipped when neither area is set.
        if (quest.StartArea == null && quest.EndArea == null)
        {
            return top;
        }
        top = AddSectionHeader("LOCATION", top);
        if (quest.StartArea != null)
        {
            top = AddInfoRow("Start", GetAreaText(quest.StartArea), top);
        }
        if (quest.EndArea != null)
        {
            top = AddInfoRow("Finish", GetAreaText(quest.EndArea), top);
        }
        return top + 8;
    }

    private int AddRequiredItems(int top)
    {
        List<QuestObjective> objectives = quest.RequiredQuestItems;
        // A null or empty objective list adds nothing, not even the header.
        if (objectives == null || objectives.Count <= 0)
        {
            return top;
        }
        top = AddSectionHeader("OBJECTIVES", top);
        foreach (QuestObjective objective in quest.RequiredQuestItems)
        {
            top = AddBulletRow(GetRequiredItemText(objective), ObjectiveColor, top);
        }
        return top + 8;
    }

    private int AddRewards(int top)
    {
        // The reward data is read from the quest's Kind property.
        QuestReward reward = quest.Kind;
        if (reward == null)
        {
            return top;
        }
        // Mirrors the row conditions below, so the REWARD header appears only when at least one
        // badge row will follow.
        bool hasReward = reward.Gold > 0
            || reward.Experience > 0
            || reward.SkillPoints > 0
            || reward.SkillExperience > 0
            || (reward.Items != null && reward.Items.Count > 0);
        if (!hasReward)
        {
            return top;
        }
        top = AddSectionHeader("REWARD", top);
        if (reward.Gold > 0)
        {
            // N0 adds group separators and drops decimals in the current culture, e.g. 1234567
            // becomes "1,234,567" under en-US.
            top = AddBadgeRow("Gold", $"{reward.Gold:N0}", GoldColor, top);
        }
        if (reward.Experience > 0)
        {
            top = AddBadgeRow("EXP", $"{reward.Experience:N0}", ExperienceColor, top);
        }
        if (reward.SkillPoints > 0)
        {
            top = AddBadgeRow("SP", $"{reward.SkillPoints:N0}", SkillColor, top);
        }
        if (reward.SkillExperience > 0)
        {
            top = AddBadgeRow("Skill EXP", $"{reward.SkillExperience:N0}", SkillColor, top);
        }
        if (reward.Items != null)
        {
            foreach (string item in reward.Items)
            {
                top = AddBadgeRow("Item", GetItemName(item), ItemColor, top);
            }
        }
        return top + 8;
    }

    private int AddSectionHeader(string title, int top)
    {
        // Every section header is 26 pixels tall, with the title label at y 5 and a painted rule
        // after it.
        Panel sectionPanel = new()
        {
            Location = new Point(0, top),
            Size = new Size(contentWidth, 26),
            BackColor = BodyBackColor
        };
        Label titleLabel = new()
        {
            Text = title.ToUpperInvariant(),
            ForeColor = SectionColor,
            Font = new Font("Segoe UI", 8f, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(0, 5)
        };
        sectionPanel.Controls.Add(titleLabel);
        // The rule runs from 6 pixels past the title to the right edge at height 26 / 2 + 1 = 14,
        // so it lines up with the middle of the text.
        sectionPanel.Paint += (sender, e) =>
        {
            int x = titleLabel.Right + 6;
            int y = sectionPanel.Height / 2 + 1;
            using Pen pen = new(AccentColor);
            e.Graphics.DrawLine(pen, x, y, sectionPanel.Width - 1, y);
        };
        contentPanel.Controls.Add(sectionPanel);
        // Advances by the 26-pixel header plus a 2-pixel gap.
        return top + 28;
    }

    private int AddInfoRow(string label, string value, int top)
    {
        Panel row = new()
        {
            Location = new Point(0, top),
            Size = new Size(contentWidth, 22),
            BackColor = BodyBackColor
        };
        row.Controls.Add(new Label
        {
            Text = label + ":",
            ForeColor = LabelColor,
            Font = new Font("Segoe UI", 9f),
            Bounds = new Rectangle(0, 2, 110, 20),
            TextAlign = ContentAlignment.TopLeft
        });
        // The value column starts at x 110, after the fixed label column, and AutoEllipsis cuts
        // long values off with an ellipsis.
        row.Controls.Add(new Label
        {
            Text = value,
            ForeColor = ValueColor,
            Font = new Font("Segoe UI", 9f),
            Bounds = new Rectangle(110, 2, contentWidth - 110, 20),
            TextAlign = ContentAlignment.TopLeft,
            AutoEllipsis = true
        });
        contentPanel.Controls.Add(row);
        // Each info or bullet row advances 24 pixels: 22 for the row and 2 for the gap.
        return top + 22 + 2;
    }

    private int AddBulletRow(string text, Color bulletColor, int top)
    {
        Panel row = new()
        {
            Location = new Point(0, top),
            Size = new Size(contentWidth, 22),
            BackColor = BodyBackColor
        };
        row.Controls.Add(new Label
        {
            Text = "•",
            ForeColor = bulletColor,
            Font = new Font("Segoe UI", 12f),
            Bounds = new Rectangle(2, 0, 16, 22),
            TextAlign = ContentAlignment.TopCenter
        });
        row.Controls.Add(new Label
        {
            Text = text,
            ForeColor = ValueColor,
            Font = new Font("Segoe UI", 9f),
            Bounds = new Rectangle(20, 2, contentWidth - 20, 20),
            AutoEllipsis = true
        });
        contentPanel.Controls.Add(row);
        return top + 22 + 2;
    }

    private int AddBadgeRow(string label, string value, Color badgeColor, int top)
    {
        Panel row = new()
        {
            Location = new Point(0, top),
            Size = new Size(contentWidth, 26),
            BackColor = BodyBackColor
        };
        row.Controls.Add(new Label
        {
            Text = label,
            ForeColor = Color.White,
            BackColor = badgeColor,
            Font = new Font("Segoe UI", 8f, FontStyle.Bold),
            Bounds = new Rectangle(0, 3, 64, 20),
            TextAlign = ContentAlignment.MiddleCenter
        });
        // The value starts at x 72 and is contentWidth - 72 wide, so it ends exactly at the row's
        // right edge.
        row.Controls.Add(new Label
        {
            Text = value,
            ForeColor = ValueColor,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            Bounds = new Rectangle(72, 3, contentWidth - 64 - 8, 20)
        });
        contentPanel.Controls.Add(row);
        return top + 26 + 2;
    }

    private static string GetChallengeText(QuestDefinition quest)
    {
        List<QuestObjective> objectives = quest.RequiredQuestItems;
        if (objectives == null || objectives.Count <= 0)
        {
            return "Unknown";
        }
        // Only objectives of the two monster types count; a quest with only other objective types
        // also reports "Unknown".
        if (!quest.RequiredQuestItems.Any(r => r.Type == "kill_monster" || r.Type == "gather_from_monster"))
        {
            return "Unknown";
        }
        return "Kill Monster";
    }

    private static string GetAreaText(QuestArea area)
    {
        if (!string.IsNullOrEmpty(area.Name))
        {
            return area.Name;
        }
        // An area without a name is labelled by its NPC code, looked up through the character
        // reference.
        return GetMonsterName(area.NpcCode);
    }

    private static string GetRequiredItemText(QuestObjective item)
    {
        switch (item.Type)
        {
            case "kill_monster":
                // Only the first monster is named; a null or empty list gives a null code, which
                // GetMonsterName turns into "Unknown".
                return $"Kill {GetMonsterName(item.Monsters?.FirstOrDefault())} x{item.MonsterCount}";
            case "gather_from_monster":
                // Uses MonsterCount when positive, otherwise ItemCount, e.g. MonsterCount 0 and
                // ItemCount 5 give "x5".
                return $"Gather {GetMonsterName(item.Monsters?.FirstOrDefault())} x{(item.MonsterCount > 0 ? item.MonsterCount : item.ItemCount)}";
            case "gather_from_place":
                return $"Gather {GetItemName(item.Items?.FirstOrDefault())} x{item.ItemCount}";
            case "job":
                // The NPC code is resolved through the same character lookup used for monsters.
                return "Talk to " + GetMonsterName(item.Npcs?.FirstOrDefault());
            default:
                bool hasMonsters = item.Monsters != null && item.Monsters.Count > 0;
                // Unrecognised types are humanized, with the first monster added when present,
                // e.g. "escort_npc" becomes "Escort Npc".
                return Humanize(item.Type) + (hasMonsters ? ": " + GetMonsterName(item.Monsters[0]) : "");
        }
    }

    private static string ToTitle(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        // Lowercases first because ToTitleCase leaves words that are entirely upper case
        // unchanged, so "MAIN" becomes "Main" only after this step.
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
    }

    private static string GetCategoryLabel(string code)
    {
        // Matching is case-sensitive, so "Main" or any unlisted code falls through to "Other".
        switch (code)
        {
            case "main":
                return "Main";
            case "side":
                return "Side";
            case "daily":
                return "Daily";
            case "weekly":
                return "Weekly";
            case "event":
                return "Event";
            case "guild":
                return "Guild";
            case "party":
                return "Party";
            case "hunt":
                return "Hunting";
            case "trade":
                return "Trade";
            default:
                return "Other";
        }
    }

    private static string Humanize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "-";
        }
        // Strips spaces and underscores from both ends, then turns the inner underscores into
        // spaces: "_kill_boss_" becomes "kill boss", then "Kill Boss".
        string words = text.Trim(' ', '_').Replace('_', ' ');
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(words);
    }

    private static string GetMonsterName(string codeName)
    {
        // Empty or whitespace-only codes give "Unknown" without a lookup.
        if (string.IsNullOrWhiteSpace(codeName))
        {
            return "Unknown";
        }
        try
        {
            var referenceManager = Game.ReferenceManager;
            // A missing manager or an unknown code makes the chain return null, and the code name
            // is shown instead; any exception is caught as well, so building the dialog never
            // fails on a lookup.
            string name = referenceManager?.GetRefObjChar(codeName)?.GetRealName(false);
            return name ?? codeName;
        }
        catch
        {
            return codeName;
        }
    }

    private static string GetItemName(string codeName)
    {
        if (string.IsNullOrWhiteSpace(codeName))
        {
            return "Unknown";
        }
        try
        {
            var referenceManager = Game.ReferenceManager;
            // Items are looked up in the item reference instead of the character reference, with
            // the same fallback to the code name.
            string name = referenceManager?.GetRefItem(codeName)?.GetRealName(true);
            return name ?? codeName;
        }
        catch
        {
            return codeName;
        }
    }

    private static Button CreateQuestButton(string text)
    {
        Button button = new()
        {
            Text = text,
            Height = 30,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.White,
            ForeColor = Color.FromArgb(16, 65, 90),
            Font = new Font("Segoe UI", 8f, FontStyle.Bold),
            Cursor = Cursors.Hand,
            AutoSize = false
        };
        button.FlatAppearance.BorderColor = Color.FromArgb(59, 59, 59);
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(43, 43, 43);
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.MouseDownBackColor = Color.FromArgb(56, 57, 58);
        // Sizes the button to its text plus 26 pixels of padding, e.g. text measured at 50 pixels
        // gives a 76-pixel button.
        Size textSize = TextRenderer.MeasureText(text, button.Font);
        button.Width = textSize.Width + 26;
        return button;
    }
}
