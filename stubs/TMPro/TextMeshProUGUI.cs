// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: a UI label (see TMP_Text).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
