// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions is not available here): a UI line with a
// colour; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
    }
}
