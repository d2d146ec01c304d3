// Stand-in for TextMesh Pro: text components holding their text, colour and font.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset
    {
        internal static readonly TMP_FontAsset Default = new TMP_FontAsset();

        // The default font holds printable ASCII and Latin-1.
        public bool HasCharacters(string text)
        {
            foreach (char c in text)
                if (c < ' ' || (c > '~' && c < '\u00A0') || c > '\u00FF')
                    return false;
            return true;
        }
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
        public TMP_FontAsset font { get; set; } = TMP_FontAsset.Default;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
