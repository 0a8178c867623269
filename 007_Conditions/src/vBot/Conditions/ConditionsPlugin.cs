/*
 * Plugin that adds a Conditions tab to the host, available only in-game, and whose view is created
 * once when first requested.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;
using vBot.Conditions.Views;
using vBot.Core.Models;

namespace vBot.Conditions
{
    /// <summary>
    /// MEF finds this class through the IPlugin export and builds it with the parameterless
    /// importing constructor.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class ConditionsPlugin : IPlugin
    {
        private Main? _view;

        public string InternalName => "Conditions";
        public string DisplayName => "Conditions";
        public int Index => 0;
        public bool DisplayAsTab => true;
        public bool RequireIngame => true;

        public Control View
        {
            get
            {
                // The view is created on first access, and later reads return that same instance.
                if (_view == null)
                {
                    _view = new Main();
                }
                return _view;
            }
        }

        [ImportingConstructor]
        public ConditionsPlugin()
        {
        }

        /// <summary>
        /// Setup goes to the shared condition manager rather than to this plugin.
        /// </summary>
        public void Initialize()
        {
            Components.ConditionManager.Initialize();
        }

        public void Translate()
        {
            Utils.Translate(this, Language.Languages);
        }
    }
}
