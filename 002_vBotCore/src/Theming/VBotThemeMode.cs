/*
 * Light is 0, so it is what an unset VBotThemeMode holds.
 */
namespace vBot.Core.Theming;

public enum VBotThemeMode
{
    Light,
    Dark,
}
