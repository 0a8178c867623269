/*
 * Describes the map as a plugin with fixed metadata, not shown as a tab and not requiring in-game
 * state; its view and translation are delegated.
 */
using System.Windows.Forms;
using vBot.Core.Plugins;

namespace vBot.Map;

public class MapPlugin : IPlugin
{
    public string InternalName => "map";
    public string DisplayName => "Map";
    public bool DisplayAsTab => false;
    public int Index => 1;
    public bool RequireIngame => false;

    public void Initialize() { }

    /// <summary>
    /// GetView runs on every read of View, and no control is cached here.
    /// </summary>
    public Control View => ViewProvider.GetView();

    public void Translate()
    {
        Translator.Translate(TranslationSource.GetSource(this), LanguageProvider.GetLanguage());
    }
}
