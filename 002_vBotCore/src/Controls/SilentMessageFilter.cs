/*
 * Application-wide message filter that swallows keyboard input aimed at read-only rich text boxes
 * while letting navigation keys and modifier shortcuts through. Returning true from
 * PreFilterMessage drops the message before it is dispatched, and false lets it continue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WinFormsMessage = System.Windows.Forms.Message;

namespace vBot.Core.Controls
{
    public sealed class SilentMessageFilter : IMessageFilter
    {
        private const int WM_CHAR = 0x0102;
        private const int WM_IME_CHAR = 0x0286;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        // Keys suppressed in read-only rich text boxes when no modifier is held
        private static readonly HashSet<int> _silencedKeys = new HashSet<int>
        {
            50,
            12, // Clear
            36,
            17, // Ctrl
            49
        };

        /// <summary>
        /// Single shared instance. The private constructor means callers register this object
        /// rather than creating their own.
        /// </summary>
        public static readonly SilentMessageFilter Instance = new();

        private SilentMessageFilter() { }

        public bool PreFilterMessage(ref WinFormsMessage m)
        {
            if (m.Msg != WM_CHAR && m.Msg != WM_IME_CHAR && m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
                return false;

            // The message is directed at whatever control currently has native focus
            var control = Control.FromHandle(m.HWnd);
            // FromHandle yields null for windows that are not managed controls, which fails the
            // pattern and passes the message on.
            if (control is not RichTextBox rtb || !rtb.ReadOnly) return false;
            
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
            {
                int key = (int)m.WParam;
                // When Ctrl or Alt is held, the key goes through, so shortcuts still reach the
                // box.
                if ((Control.ModifierKeys & (Keys.Control | Keys.Alt)) != Keys.None) return false;
                
                if (key == (int)Keys.Tab ||
                    key == (int)Keys.Left ||
                    key == (int)Keys.Right ||
                    key == (int)Keys.Down ||
                    key == (int)Keys.Up ||
                    key == (int)Keys.ShiftKey ||
                    key == (int)Keys.ControlKey ||
                    key == (int)Keys.Menu)
                    return false;

                // Suppress ONLY strict candidates
                return _silencedKeys.Contains(key);
            }
                
            // Character messages to a read-only box are always dropped, whatever key produced
            // them.
            return true;
        }
    }
}
