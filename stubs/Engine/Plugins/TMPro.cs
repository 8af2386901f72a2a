// Stand-in for TextMesh Pro (TMPro): text components and the input field keep what is set on them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public override Material material
        {
            get { if (m_Material == null) m_Material = new Material("TMP"); return m_Material; }
            set { m_Material = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text = "";
        public Graphic placeholder;
    }
}
