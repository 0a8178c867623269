using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    /// <summary>
    /// TextBox.PlaceholderText, which net48 lacks: on Windows the text becomes the box's cue banner
    /// (EM_SETCUEBANNER, drawn while the box is empty); elsewhere it is only kept.
    /// </summary>
    public static class TextBoxPlaceholder
    {
        private const int EM_SETCUEBANNER = 0x1501;
        private static readonly ConditionalWeakTable<TextBox, string> texts = new();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        extension(TextBox textBox)
        {
            public string PlaceholderText
            {
                get => texts.TryGetValue(textBox, out var text) ? text : string.Empty;
                set
                {
                    texts.Remove(textBox);
                    texts.Add(textBox, value ?? string.Empty);
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                        return;
                    if (textBox.IsHandleCreated)
                        SendMessage(textBox.Handle, EM_SETCUEBANNER, IntPtr.Zero, value ?? string.Empty);
                    else
                        textBox.HandleCreated += (_, _) => SendMessage(textBox.Handle, EM_SETCUEBANNER, IntPtr.Zero, textBox.PlaceholderText);
                }
            }
        }
    }
}
