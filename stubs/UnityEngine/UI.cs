// Stand-in for the Unity engine: Canvas, UnityEngine.UI (Graphic, Image, Text, Button, ScrollRect) and UnityEngine.EventSystems.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Text : MaskableGraphic
    {
        public string text;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    // The content is taken to be one screen larger than the view each way: a drag across the
    // whole screen scrolls from one end to the other.
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public Vector2 normalizedPosition;
        Vector2 pointerStart, scrollStart;

        public void OnBeginDrag(PointerEventData eventData)
        {
            pointerStart = eventData.position;
            scrollStart = normalizedPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            var d = eventData.position - pointerStart;
            // Clamped to 0..1. Unity's default elastic movement lets the content be pulled past
            // its ends and spring back.
            normalizedPosition = new Vector2(Mathf.Clamp01(scrollStart.x - d.x / Screen.width), Mathf.Clamp01(scrollStart.y - d.y / Screen.height));
        }

        /// <summary>
        /// Does nothing here, whereas Unity's default inertia keeps the content moving after
        /// release.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
