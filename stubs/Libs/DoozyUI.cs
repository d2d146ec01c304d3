// Stand-in for DoozyUI: game events raising the triggers that listen for them, UI elements shown and hidden
// with their Canvas, UI buttons and the UI canvas.
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public static class UIManager
    {
        public static void SendGameEvent(string gameEvent)
        {
            System.Console.WriteLine("GameEvent " + gameEvent);
            foreach (UITrigger trigger in Object.FindObjectsOfType<UITrigger>())
                if (trigger.gameEvent == gameEvent)
                    trigger.onTriggerEvent.Invoke();
        }
    }

    public class UITrigger : MonoBehaviour
    {
        public string gameEvent;
        public UnityEvent onTriggerEvent;
    }

    public class UIElement : MonoBehaviour
    {
        public Canvas Canvas { get { return GetComponent<Canvas>(); } }

        public void Show(bool instantAction)
        {
            gameObject.SetActive(true);
            Canvas.enabled = true;
        }

        public void Hide(bool instantAction)
        {
            gameObject.SetActive(false);
            Canvas.enabled = false;
        }
    }

    public class UIButton : MonoBehaviour
    {
        public UnityEvent OnClick;
    }

    public class UICanvas : MonoBehaviour { }
}
