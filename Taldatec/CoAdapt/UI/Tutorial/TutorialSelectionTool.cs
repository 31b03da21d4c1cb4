using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI.Tutorial
{
    /// <summary>
    /// the selection tool of the tutorial scene
    /// </summary>
    public class TutorialSelectionTool : SelectionTool
    {
    }
}
