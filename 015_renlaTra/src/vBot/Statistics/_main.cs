/*
 * Gives the host the plugin's fixed name, tab settings and view, and keeps one static PluginState
 * that the ingame hooks share. Initialize creates that state, so until it runs the load, unload
 * and main-event hooks skip their calls to Variables and Methods. Calculators are registered only
 * while the registry is empty.
 */
using System.Windows.Forms;
using System;
using System.ComponentModel;
using vBot.Core.UI;
using vBot.Core.Plugins;
using vBot.Statistics.Forms;
using vBot.Statistics.Objects;
using vBot.Statistics.Properties;
namespace vBot.Statistics
{
    public class StatisticsPlugin : IPlugin
    {
        /// <summary>
        /// Static, so every plugin instance and the static hooks see the same state.
        /// </summary>
        private static PluginState _ucStatisticsForm;
        public string InternalName
        {
            get
            {
                return "6D620676-DF44-4DFE-BF74-15CDD7BB80EE";
            }
        }
        public string DisplayName
        {
            get
            {
                return "Statistics";
            }
        }
        public bool DisplayAsTab { get => true; }
        public int Index
        {
            get { return 0; }
        }
        public bool RequireIngame { get => true; }
        private static void vBot_Ingame_PluginLoad()
        {
            var form = _ucStatisticsForm;
            if (form != null)
            {
                Variables.Start(form);
            }
            // Runs even when the state is null, so loading always writes one log entry.
            Log.Write("");
        }
        private static void vBot_Ingame_PluginUnload()
        {
            var form = _ucStatisticsForm;
            if (form == null) return;
            Variables.Stop(form);
        }
        private static void Ingame_MainEventFire()
        {
            var form = _ucStatisticsForm;
            if (form == null) return;
            Methods.INGAME_MAIN_EVENT_FIRE(form);
        }
        public Control View { get => Ingame.UC_PluginLoader(); }
        /// <summary>Registers the calculators once; the host calls this on every rebuild of its tabs.</summary>
        public void Initialize()
        {
            // ??= keeps the existing state, so a rebuild of the tabs does not reset it.
            _ucStatisticsForm ??= new PluginState();
            // Checking the count stops a second registration of the calculators on each rebuild.
            if (Stats.CalculatorRegistry.Calculators.Count == 0)
                Stats.CalculatorRegistry.RegisterAll();
        }
        public void Translate()
        {
            Language.SetValue(Translation.TranslateView(this), vBot.Statistics.Language.Default());
        }
    }
    internal sealed class PluginState
    {
        private bool _translated;
        public PluginState()
        {
            _translated = true;
        }
        public void LoadSettings()
        {
            _translated = true;
        }
        /// <summary>
        /// Hands this instance to Designer.Init_Components.
        /// </summary>
        public void Publish()
        {
            Designer.Init_Components(this);
        }
        public void ClearState()
        {
        }
    }
}
