// Stand-in for DOTween: the tween components (their tweened values are art the stand-in does not model)
// and DOText, which ends on the new text at once.
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public enum ScrambleMode { Numerals }

    public class DOTweenAnimation : MonoBehaviour
    {
        public void DORestart() { }
    }

    public class DOTweenPath : MonoBehaviour
    {
        public void DORestart() { }
    }

    public static class ShortcutExtensionsTMPro
    {
        public static void DOText(this TMP_Text target, string endValue, float duration, bool richTextEnabled, ScrambleMode scrambleMode)
        {
            target.text = endValue;
        }
    }
}
