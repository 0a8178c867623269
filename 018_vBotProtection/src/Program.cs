/*
 * Registers the protection view as a plugin tab that is shown only when in game. The View property
 * builds a new MainView on every read.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Plugins;
using vBot.Protection.Components.Core;
using vBot.Protection.Views;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Language;
using vBot.Protection.Components.Core;

namespace vBot.Protection
{
    public partial class ProtectionPlugin : IPlugin
    {
        public string InternalName => "vBot.Protection";
        public string DisplayName => "Protection && Player pickup";
        public bool DisplayAsTab => true;
        public int Index => 1;
        public bool RequireIngame => true;

        public Control View => new MainView();

        public void Translate()
        {
            // Both arguments are separate new MainView instances, because each read of View
            // constructs one.
            Lang.TranslateDirectory(View, new Views.MainView());
        }
    }
}
