/*
 * Holds an immutable set of UI colors plus a dark-mode flag, all set once through object
 * initializers. Many properties are second names for the same storage, so code using different
 * vocabularies reads the same values.
 */
using System.Drawing;

namespace vBot.Core.Theming;

public sealed class VBotThemePalette
{
    public Color Background { get; init; }
    public Color Surface { get; init; }
    public Color MenuBackground { get; init; }
    public Color TreeBackground { get; init; }
    public Color ListHeaderBackground { get; init; }
    public Color ButtonBackground { get; init; }
    public Color InputBackground { get; init; }
    public Color Border { get; init; }
    public Color ButtonBorder { get; init; }
    public Color Foreground { get; init; }
    public Color MutedForeground { get; init; }
    public Color Accent { get; init; }
    public Color SelectionBackground { get; init; }
    public Color Danger { get; init; }
    public Color Success { get; init; }
    /// <summary>
    /// SuccessColor and WarningColor are read-only views of Success and Accent; no separate warning
    /// color is stored.
    /// </summary>
    public Color SuccessColor => Success;
    public Color WarningColor => Accent;
    public bool IsDark { get; init; }
    public Color PanelBackground { get; init; }
    public Color CardSurface { get; init; }
    public Color BorderStrong { get; init; }
    /// <summary>
    /// These aliases read and write the primary property, so an initializer that sets both
    /// WindowBackground and Background keeps whichever is assigned last.
    /// </summary>
    public Color WindowBackground { get => Background; init => Background = value; }
    public Color PrimaryText { get => Foreground; init => Foreground = value; }
    public Color MutedText { get => MutedForeground; init => MutedForeground = value; }
    public Color DangerText { get => Danger; init => Danger = value; }
    public Color SuccessText { get => Success; init => Success = value; }
    public Color GlassAccent { get => Accent; init => Accent = value; }
    public bool IsDarkTheme { get => IsDark; init => IsDark = value; }
    /// <summary>
    /// Read-only aliases that follow Foreground, Background and MutedForeground.
    /// </summary>
    public Color ForeColor => Foreground;
    public Color BackColor => Background;
    public Color TextSecondary => MutedForeground;
    public Color SecondaryText => MutedForeground;
}
