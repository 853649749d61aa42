// Stand-in for TextMesh Pro's TMPro.TMP_Text: a plain holder of a label's text.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [UnityEngine.SerializeField] string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public void SetText(string value) { text = value; }
    }
}
