/*
 * Hosts a help assistant that first shows a language picker and, once a language is chosen,
 * switches to a chat view in the same area. Choosing a language loads that culture's help
 * knowledge, saves the choice to global config, relabels the chat controls and fills a topic list.
 * A typed question is matched against the local knowledge first. If nothing matches and an API URL
 * is configured, the question goes to a remote help service while input is disabled. Every message
 * passes through one formatter that writes a coloured author line and a plain body into a
 * read-only rich text box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core;
using renlaTra.Helper.Components;

namespace renlaTra.Helper.Views;

public class Main : UserControl
{
    /// <summary>
    /// Global config keys: the chosen language file name, plus the remote endpoint and secret read
    /// on each remote lookup.
    /// </summary>
    private const string LanguageConfigKey = "renlaTra.Helper.Language";
    private const string ApiUrlConfigKey = "renlaTra.Helper.ApiUrl";
    private const string ApiSecretConfigKey = "renlaTra.Helper.ApiSecret";
    /// <summary>
    /// Fallbacks returned by GlobalConfig.Get when the endpoint or secret key has no stored value.
    /// </summary>
    private const string DefaultApiUrl = "https://helper.example/api/helper/ask";
    private const string DefaultApiSecret = "YOUR_HELPER_API_SECRET";

    private static readonly Color SendButtonColor = Color.FromArgb(0, 120, 215);

    private Panel pnlChat = null!;
    private TableLayoutPanel tblLanguages = null!;
    private Panel pnlComposer = null!;
    private RichTextBox rtbMessages = null!;
    private TextBox txtPrompt = null!;
    private Button btnSend = null!;
    private Label lblTitle = null!;
    private Button btnChangeLanguage = null!;
    private Label lblTopics = null!;
    private ListBox lbTopics = null!;
    /// <summary>
    /// Bold font for author lines, owned by this control and released in Dispose.
    /// </summary>
    private Font? _messageFont;
    /// <summary>
    /// The logo is loaded once and shown by up to two picture boxes, one on the picker and one in
    /// the chat header, so it is disposed only with the control.
    /// </summary>
    private Image? _logoImage;
    private HelpKnowledge? _knowledge;
    private ResourceFile? _culture;
    /// <summary>
    /// Holds the visible topics in the same order as lbTopics.Items, so a list index maps straight
    /// to its entry.
    /// </summary>
    private readonly List<HelpEntry> _helpEntries = new List<HelpEntry>();

    /// <summary>
    /// The composer is built before both panels are added. Because both panels fill the control,
    /// visibility and BringToFront in ShowLanguagePicker and LoadKnowledge decide which one shows.
    /// </summary>
    public Main()
    {
        Name = "Main";
        Dock = DockStyle.Fill;
        _messageFont = new Font("Segoe UI", 9F, FontStyle.Bold);
        _logoImage = LoadEmbeddedLogo();
        InitializeComponent();
        BuildComposer();
        Controls.Add(pnlComposer);
        Controls.Add(pnlChat);
        ShowLanguagePicker();
    }

    /// <summary>
    /// Themed colours are read when a control is built, so existing controls keep the theme that
    /// was active at that moment.
    /// </summary>
    private static bool ContextDark => RenlaTraThemeManager.FormContext;

    private static Color BackgroundColor => 
        ContextDark 
        ? RenlaTraTheme.Colors(RenlaTraThemeManager.Dark).ContentBackground 
        : RenlaTraTheme.Colors(RenlaTraThemeManager.Light).ContentBackground;

    private static Color PanelColor => 
        ContextDark 
        ? RenlaTraTheme.Colors(RenlaTraThemeManager.Dark).PanelBackground 
        : RenlaTraTheme.Colors(RenlaTraThemeManager.Light).PanelBackground;

    private static Color BorderColor => 
        ContextDark
        ? RenlaTraTheme.Colors(RenlaTraThemeManager.Dark).Border
        : Color.FromArgb(228, 228, 228);

    /// <summary>
    /// Returns null when the resource is missing or cannot be decoded, and the layouts then leave
    /// the logo out. The image is cloned because an image from Image.FromStream needs its stream to
    /// stay open; the clone outlives the disposed stream.
    /// </summary>
    private static Image? LoadEmbeddedLogo()
    {
        string resourceName = ContextDark
            ? "renlaTra.Systems.UI.Pro.Images.renlatra_1263x160_light.png"
            : "renlaTra.Systems.UI.Pro.Images.renlatra_1263x160.png";

        try
        {
            using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                return null;
            }

            using var original = Image.FromStream(stream);
            return (Image)original.Clone();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the centred language picker: optional logo, two heading labels, then one button per
    /// culture whose Tag carries the culture's file name for HandleLanguage. The saved language
    /// only adds a "(selected)" marker and is read once, here; nothing is loaded until a button is
    /// clicked.
    /// </summary>
    private void InitializeComponent()
    {
        pnlChat = new Panel
        {
            Name = "pnlChat",
            Dock = DockStyle.Fill,
            AutoScroll = true,
            BackColor = BackgroundColor
        };

        tblLanguages = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            BackColor = PanelColor
        };
        tblLanguages.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        if (_logoImage != null)
        {
            var imgLogo = new PictureBox
            {
                Image = _logoImage,
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(190, 42),
                Margin = new Padding(0, 0, 0, 8),
                Anchor = AnchorStyles.None,
                BackColor = PanelColor
            };

            tblLanguages.Controls.Add(imgLogo);
        }

        var lblPickLanguage = new Label
        {
            Text = "Pick the language of new thread",
            Font = new Font("Segoe UI", 14F, FontStyle.Bold),
            ForeColor = SystemColors.ControlText,
            AutoSize = true,
            Anchor = AnchorStyles.None,
            Margin = new Padding(0),
            BackColor = PanelColor
        };

        tblLanguages.Controls.Add(lblPickLanguage);

        var lblPickLanguageHint = new Label
        {
            Text = "Válassz nyelvet az új menethez",
            Font = new Font("Segoe UI", 10F),
            ForeColor = SystemColors.GrayText,
            AutoSize = true,
            Anchor = AnchorStyles.None,
            Margin = new Padding(0, 2, 0, 16),
            BackColor = PanelColor
        };

        tblLanguages.Controls.Add(lblPickLanguageHint);

        string? savedLanguage = LoadSavedLanguage();
        ResourceFile[] cultures = HelpKnowledgeLoader.Cultures;

        foreach (ResourceFile culture in cultures)
        {
            bool isSelected = string.Equals(culture.FileName, savedLanguage, StringComparison.OrdinalIgnoreCase);
            var button = new Button
            {
                Text = isSelected ? culture.Name + " (selected)" : culture.Name,
                Tag = culture.FileName,
                Size = new Size(220, 36),
                Font = new Font("Segoe UI", 11F),
                Anchor = AnchorStyles.None,
                Margin = new Padding(0, 3, 0, 3),
                UseVisualStyleBackColor = true,
                FlatStyle = FlatStyle.System
            };
            button.Click += HandleLanguage;
            tblLanguages.Controls.Add(button);
        }

        pnlChat.Controls.Add(tblLanguages);
        pnlChat.Resize += HandleChatResize;
    }

    /// <summary>
    /// Centres the auto-sized picker table in the chat panel and clamps negative offsets to zero,
    /// so an oversized table starts at the top-left where AutoScroll can reach it. Example: a
    /// 800×600 panel with a 240×300 table gives left 280, top 150.
    /// </summary>
    private void RepositionCenteredLanguageLayout()
    {
        // Resize can fire before both controls exist.
        if (tblLanguages == null
            || pnlChat == null)
        {
            return;
        }

        int left = Math.Max(0, (pnlChat.ClientSize.Width - tblLanguages.Width) / 2);
        int top = Math.Max(0, (pnlChat.ClientSize.Height - tblLanguages.Height) / 2);

        tblLanguages.Location = new Point(left, top);
    }

    /// <summary>
    /// Any config failure is treated as "no saved language", so every button is shown unmarked.
    /// </summary>
    private static string? LoadSavedLanguage()
    {
        try
        {
            return GlobalConfig.Get<string>(LanguageConfigKey, string.Empty);
        }
        catch
        {
            return string.Empty;
        }
    }

    private void HandleLanguage(object? sender, EventArgs e)
    {
        if (sender is Button button && button.Tag is string fileName)
        {
            LoadKnowledge(fileName);
        }
    }

    /// <summary>
    /// Leaves the loaded knowledge and chat text in place. Choosing a language again reloads the
    /// knowledge and clears the chat.
    /// </summary>
    private void ShowLanguagePicker()
    {
        pnlComposer.Visible = false;
        pnlChat.Visible = true;
        pnlChat.BringToFront();
        RepositionCenteredLanguageLayout();
    }

    /// <summary>
    /// Builds the chat layout. WinForms docks the last added child first, and the order of the Add
    /// calls relies on this.
    /// </summary>
    private void BuildComposer()
    {
        pnlComposer = new Panel
        {
            Name = "pnlComposer",
            Dock = DockStyle.Fill,
            Visible = false,
            BackColor = BackgroundColor,
            Padding = new Padding(14)
        };

        rtbMessages = new RichTextBox
        {
            Name = "rtbMessages",
            Dock = DockStyle.Fill,
            ReadOnly = true,
            BorderStyle = BorderStyle.FixedSingle,
            DetectUrls = false,
            ScrollBars = RichTextBoxScrollBars.Vertical,
            Font = new Font("Segoe UI", 9F)
        };

        // Input row: the send button docks right, an 8-pixel spacer sits to its left, and the
        // prompt box fills the rest.
        var pnlInput = new Panel
        {
            Name = "pnlInput",
            Dock = DockStyle.Bottom,
            Height = 44,
            Padding = new Padding(0, 8, 0, 0),
            BackColor = PanelColor
        };

        txtPrompt = new TextBox
        {
            Name = "txtPrompt",
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 10.5F),
            BorderStyle = BorderStyle.FixedSingle
        };

        var pnlSpacer = new Panel
        {
            Dock = DockStyle.Right,
            Width = 8,
            BackColor = PanelColor
        };

        btnSend = new Button
        {
            Name = "btnSend",
            Dock = DockStyle.Right,
            Width = 100,
            Margin = new Padding(8, 0, 0, 0),
            FlatStyle = FlatStyle.Flat,
            BackColor = SendButtonColor,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10F, FontStyle.Bold)
        };
        btnSend.FlatAppearance.BorderSize = 0;

        // Topic side panel. The label is added after the list, so it takes the top strip and the
        // list fills below it.
        var pnlTopics = new Panel
        {
            Name = "pnlTopics",
            Dock = DockStyle.Right,
            Width = 220,
            Padding = new Padding(14, 0, 0, 0),
            BackColor = PanelColor
        };

        lblTopics = new Label
        {
            Name = "lblTopics",
            Dock = DockStyle.Top,
            Height = 24,
            TextAlign = ContentAlignment.MiddleLeft,
            Font = new Font("Segoe UI", 8.5F, FontStyle.Bold),
            ForeColor = SystemColors.GrayText,
            BackColor = PanelColor
        };

        lbTopics = new ListBox
        {
            Name = "lbTopics",
            Dock = DockStyle.Fill,
            IntegralHeight = false,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font("Segoe UI", 8.5F)
        };

        var pnlHeader = new Panel
        {
            Name = "pnlHeader",
            Dock = DockStyle.Top,
            Height = 44,
            Padding = new Padding(0, 0, 0, 8),
            BackColor = PanelColor
        };

        lblTitle = new Label
        {
            Name = "lblTitle",
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            Font = new Font("Segoe UI", 12F, FontStyle.Bold),
            ForeColor = SystemColors.ControlText,
            BackColor = PanelColor
        };

        btnChangeLanguage = new Button
        {
            Name = "btnChangeLanguage",
            Dock = DockStyle.Right,
            Width = 150,
            FlatStyle = FlatStyle.System,
            Font = new Font("Segoe UI", 8.5F)
        };

        txtPrompt.KeyDown += TxtPrompt_KeyDown;
        btnSend.Click += BtnSend_Click;
        btnChangeLanguage.Click += BtnChangeLanguage_Click;
        lbTopics.Click += LbTopics_Click;

        pnlInput.Controls.Add(txtPrompt);
        pnlInput.Controls.Add(pnlSpacer);
        pnlInput.Controls.Add(btnSend);
        pnlTopics.Controls.Add(lbTopics);
        pnlTopics.Controls.Add(lblTopics);

        // In the header the change-language button takes the right edge, the logo (if any) the
        // left edge, and the title fills the middle.
        if (_logoImage != null)
        {
            var imgLogo = new PictureBox
            {
                Image = _logoImage,
                SizeMode = PictureBoxSizeMode.Zoom,
                Dock = DockStyle.Left,
                Width = 158,
                Padding = new Padding(0, 4, 8, 4),
                BackColor = PanelColor
            };

            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(imgLogo);
            pnlHeader.Controls.Add(btnChangeLanguage);
        }
        else
        {
            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(btnChangeLanguage);
        }

        // The header is added last, so it takes the top first. The topics column then takes the
        // right edge and the input row the bottom of what remains; the input row therefore does
        // not run under the topics. The transcript fills the rest.
        pnlComposer.Controls.Add(rtbMessages);
        pnlComposer.Controls.Add(pnlInput);
        pnlComposer.Controls.Add(pnlTopics);
        pnlComposer.Controls.Add(pnlHeader);
    }

    /// <summary>
    /// A failed load shows an error and leaves the picker visible with the previous state
    /// unchanged. On success the culture falls back to the first listed one when the file name has
    /// no match. Config save failures are ignored, so the language still applies for this session.
    /// </summary>
    private void LoadKnowledge(string fileName)
    {
        HelpKnowledge knowledge;
        try
        {
            knowledge = HelpKnowledgeLoader.Load(fileName);
        }
        catch (Exception ex)
        {
            Debug.WriteLine("Failed to load help resource " + fileName + ": " + ex.Message);
            MessageBox.Show("The help content could not be loaded.", "renlaTra Helper", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        _knowledge = knowledge;
        _culture = HelpKnowledgeLoader.FindCulture(fileName) ?? HelpKnowledgeLoader.Cultures[0];
        try
        {
            GlobalConfig.Set<string>(LanguageConfigKey, fileName);
            GlobalConfig.Save();
        }
        catch
        {
        }

        // Labels and topics are refreshed before the panel is shown. The transcript is cleared so
        // each language choice starts a new thread with the welcome text, which is skipped if
        // blank.
        ApplyKnowledge();
        pnlChat.Visible = false;
        pnlComposer.Visible = true;
        pnlComposer.BringToFront();
        rtbMessages.Clear();
        AppendMessage(_knowledge.Texts.AssistantName, _knowledge.Texts.Welcome, false);
        txtPrompt.Focus();
    }

    /// <summary>
    /// Requires _knowledge and _culture to be set, which LoadKnowledge does first. Right-to-left
    /// cultures mirror the text controls. Hidden or untitled entries are skipped in both lbTopics
    /// and _helpEntries, so the two stay index-aligned.
    /// </summary>
    private void ApplyKnowledge()
    {
        var texts = _knowledge!.Texts;
        RightToLeft rightToLeft = _culture!.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;

        rtbMessages.RightToLeft = rightToLeft;
        txtPrompt.RightToLeft = rightToLeft;
        lbTopics.RightToLeft = rightToLeft;
        lblTopics.RightToLeft = rightToLeft;
        lblTitle.Text = texts.AssistantName + " — " + _culture.Name;
        btnSend.Text = texts.SendButton;
        btnChangeLanguage.Text = texts.ChangeLanguageButton;
        lblTopics.Text = texts.TopicsTitle;
        txtPrompt.PlaceholderText = texts.InputPlaceholder ?? string.Empty;

        lbTopics.BeginUpdate();
        lbTopics.Items.Clear();
        _helpEntries.Clear();
        foreach (HelpEntry entry in _knowledge.Entries)
        {
            if (entry.IsHidden || string.IsNullOrEmpty(entry.Title))
            {
                continue;
            }

            _helpEntries.Add(entry);
            lbTopics.Items.Add(entry.Title);
        }
        lbTopics.EndUpdate();
    }

    /// <summary>
    /// Any Enter press, with or without modifiers, sends. Marking the key handled and suppressed
    /// stops the single-line box from processing Enter itself.
    /// </summary>
    private void TxtPrompt_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter)
        {
            return;
        }

        e.SuppressKeyPress = true;
        e.Handled = true;
        SendAsync();
    }

    /// <summary>
    /// Clicking a topic replays it as a user question plus its stored answer. Clicks on empty list
    /// space give index -1 and are ignored.
    /// </summary>
    private void LbTopics_Click(object? sender, EventArgs e)
    {
        int selected = lbTopics.SelectedIndex;
        if (selected < 0 || selected >= _helpEntries.Count || _knowledge == null)
        {
            return;
        }

        HelpEntry entry = _helpEntries[selected];

        AppendMessage(_knowledge.Texts.UserName, entry.Title, true);
        AppendMessage(_knowledge.Texts.AssistantName, entry.Answer, false);
    }

    /// <summary>
    /// Whitespace-only input is ignored and left in the box. Otherwise the prompt is cleared and
    /// echoed before any lookup.
    /// </summary>
    private async void SendAsync()
    {
        if (_knowledge == null)
        {
            return;
        }

        string question = txtPrompt.Text.Trim();
        if (question.Length == 0)
        {
            return;
        }

        txtPrompt.Clear();
        AppendMessage(_knowledge.Texts.UserName, question, true);

        // The English alias table is passed for every culture except English, including when no
        // culture is set.
        Dictionary<string, List<string>>? aliases = string.Equals(_culture?.Code, "en", StringComparison.OrdinalIgnoreCase)
            ? null
            : HelpKnowledgeLoader.LoadEnglishAliases();
        // A local match answers at once with no network call and then lists its related topics.
        HelpNode node = _knowledge.Find(question, aliases);
        if (node.Match != null)
        {
            AppendMessage(_knowledge.Texts.AssistantName, node.Match.Answer, false);
            ShowRelatedTopics(node);
            return;
        }

        // An empty configured URL turns remote lookup off and gives the no-match reply straight
        // away.
        string? apiUrl = GlobalConfig.Get<string>(ApiUrlConfigKey, DefaultApiUrl);
        if (string.IsNullOrEmpty(apiUrl))
        {
            AppendMessage(_knowledge.Texts.AssistantName, _knowledge.Texts.NoMatchAnswer, false);
            ShowRelatedTopics(node);
            return;
        }

        string? apiSecret = GlobalConfig.Get<string>(ApiSecretConfigKey, DefaultApiSecret);
        // The user name falls back to the machine name when empty, and to "unknown" if either
        // lookup throws.
        string userName;
        try
        {
            userName = Environment.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                userName = Environment.MachineName;
            }
        }
        catch
        {
            userName = "unknown";
        }

        // The thinking notice is appended as a normal message and stays in the transcript after
        // the reply arrives.
        if (!string.IsNullOrWhiteSpace(_knowledge.Texts.Thinking))
        {
            AppendMessage(_knowledge.Texts.AssistantName, _knowledge.Texts.Thinking, false);
        }

        SetBusy(busy: true);

        // Input stays disabled for the whole request. The finally block re-enables it even if
        // AskAsync throws, unless the control was disposed while awaiting.
        LookupResult result;
        try
        {
            result = await HelpApiClient.AskAsync(apiUrl, apiSecret, question, _culture!.FileName, userName);
        }
        finally
        {
            if (!IsDisposed)
            {
                SetBusy(busy: false);
            }
        }

        // The control may have been closed during the await, so nothing is written to disposed
        // controls.
        if (IsDisposed || rtbMessages == null || rtbMessages.IsDisposed)
        {
            return;
        }

        // Only the fallback branch adds related topics. An Unavailable result shows the service
        // message alone.
        if (result.Kind == SlotKind.Answered)
        {
            AppendMessage(_knowledge.Texts.AssistantName, result.Answer, false);
        }
        else if (result.Kind == SlotKind.Unavailable)
        {
            AppendMessage(_knowledge.Texts.AssistantName, _knowledge.Texts.ServiceUnavailable, false);
        }
        else
        {
            AppendMessage(_knowledge.Texts.AssistantName, _knowledge.Texts.NoMatchAnswer, false);
            ShowRelatedTopics(node);
        }
    }

    /// <summary>
    /// Builds one message from the localized heading plus one bullet line per related entry. Two
    /// related entries give the heading followed by two lines, each starting with "•".
    /// </summary>
    private void ShowRelatedTopics(HelpNode node)
    {
        if (node.Related.Count == 0)
        {
            return;
        }

        string text = _knowledge!.Texts.RelatedTopics;
        foreach (HelpEntry entry in node.Related)
        {
            text = text + "\n• " + entry.Title;
        }

        AppendMessage(_knowledge.Texts.AssistantName, text, false);
    }

    /// <summary>
    /// Null checks let this run during teardown. Focus returns to the prompt only when re-enabling
    /// and only if its handle exists and it can take focus.
    /// </summary>
    private void SetBusy(bool busy)
    {
        if (txtPrompt != null)
        {
            txtPrompt.Enabled = !busy;
        }
        if (btnSend != null)
        {
            btnSend.Enabled = !busy;
        }
        if (!busy && txtPrompt != null && txtPrompt.IsHandleCreated && txtPrompt.CanFocus)
        {
            txtPrompt.Focus();
        }
    }

    /// <summary>
    /// Blank text drops the whole message, author line included. A blank line separates each
    /// message from the previous one.
    /// </summary>
    private void AppendMessage(string author, string text, bool fromUser)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // User and assistant authors get different colours; the dark theme uses fixed colours
        // instead of the light palette.
        var authorColor = fromUser
            ? (ContextDark ? Color.FromArgb(70, 167, 187) : RenlaTraTheme.Colors(RenlaTraThemeManager.Light).AccentStrong)
            : (ContextDark ? Color.FromArgb(51, 155, 181) : RenlaTraTheme.Colors(RenlaTraThemeManager.Light).Warning);

        if (rtbMessages.TextLength > 0)
        {
            rtbMessages.AppendText(Environment.NewLine + Environment.NewLine);
        }

        // Setting the selection at the end before each AppendText makes the font and colour apply
        // to the appended text. The second reset returns the body to the box's default style.
        rtbMessages.SelectionStart = rtbMessages.TextLength;
        rtbMessages.SelectionFont = _messageFont;
        rtbMessages.SelectionColor = authorColor;
        rtbMessages.AppendText((author ?? string.Empty) + Environment.NewLine);
        rtbMessages.SelectionStart = rtbMessages.TextLength;
        rtbMessages.SelectionFont = rtbMessages.Font;
        rtbMessages.SelectionColor = rtbMessages.ForeColor;
        rtbMessages.AppendText(text);
        rtbMessages.ScrollToCaret();
    }

    /// <summary>
    /// Releases only the author font and logo image held in fields. Both are nulled so later calls
    /// skip them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _messageFont?.Dispose();
            _messageFont = null;
            _logoImage?.Dispose();
            _logoImage = null;
        }
        base.Dispose(disposing);
    }

    private void HandleChatResize(object? sender, EventArgs e)
    {
        RepositionCenteredLanguageLayout();
    }

    private void BtnSend_Click(object? sender, EventArgs e)
    {
        SendAsync();
    }

    private void BtnChangeLanguage_Click(object? sender, EventArgs e)
    {
        ShowLanguagePicker();
    }
}
