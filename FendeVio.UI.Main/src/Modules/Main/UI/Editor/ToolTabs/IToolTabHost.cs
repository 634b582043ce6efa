/*
 * Contract letting a tool tab host be activated and deactivated.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public interface IToolTabHost
{
    void Deactivate();
    void Activate();
}
