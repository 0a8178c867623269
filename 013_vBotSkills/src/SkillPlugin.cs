/*
 * Exposes the skill-buff plugin to the host through IPlugin. It returns fixed names and flags and
 * reads its index from ArrayData. Startup and the view come from helper classes, and translation
 * is applied to the plugin's resolved owner using the current catalog.
 */
using System.Windows.Forms;
using vBot.Core.Plugins;

namespace vBot.Skills;

public class SkillPlugin : IPlugin
{
    public string InternalName => "SkillBuff";

    public string DisplayName => "Skill Buff";

    public bool DisplayAsTab => false;

    public int Index => ArrayData.GetInt32(1);

    public bool RequireIngame => false;

    public void Initialize()
    {
        PluginStartup.Run();
    }

    public Control View => PluginViewProvider.GetView();

    public void Translate()
    {
        PluginTranslationRunner.Translate(PluginOwnerResolver.Resolve(this), TranslationCatalog.GetCurrent());
    }
}
