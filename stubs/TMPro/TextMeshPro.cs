// Stand-in for TextMesh Pro: text components and input fields that keep their text; nothing is
// drawn.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = string.Empty;

        public void SetText(string sourceText) { text = sourceText; }
    }

    public class TMP_InputField : Selectable
    {
        public string text = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
