// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro is not available here): the UI text component.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
