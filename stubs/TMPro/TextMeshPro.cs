// Stand-in for TextMesh Pro's TMPro.TextMeshPro: a world-space label (see TMP_Text).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
