// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// pointer event interfaces and their data, EventTrigger, and the event system's part for the keys file's mouse
// (Input.cs): a click sends pointer exit to the object the pointer leaves, enter to the one it moves onto, then
// down, up and click, each to the first object up the hierarchy that handles it; an input field clicked takes
// the typed text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public int clickCount { get; set; }
    }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    // Calls its entries' callbacks for the pointer events its object receives.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data); }
        public void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }

    // The event system's pointer: Input hands it each click of the keys file and the typed texts, frame by frame.
    internal static class Pointer
    {
        static GameObject over, lastClicked;
        static Component focused;
        static float clickTime;
        static readonly PointerEventData data = new PointerEventData();

        internal static void Reset() { over = lastClicked = null; focused = null; }

        // The pointer moves onto the object (null: off every object), as it does before a press.
        internal static void MoveTo(GameObject target)
        {
            if (target == over) return;
            if (over != null) Send<IPointerExitHandler>(over, h => h.OnPointerExit(data));
            over = target;
            if (over != null) Send<IPointerEnterHandler>(over, h => h.OnPointerEnter(data));
        }

        internal static void Down()
        {
            var press = Handler<IPointerClickHandler>(over);
            data.clickCount = press != null && press == lastClicked && Time.unscaledTime - clickTime < 0.3f ? data.clickCount + 1 : 1;
            clickTime = Time.unscaledTime;
            lastClicked = press;
            focused = over == null ? null : (Component)over.GetComponentInParent<UI.InputField>() ?? over.GetComponentInParent<TMPro.TMP_InputField>();
            if (over != null) Send<IPointerDownHandler>(over, h => h.OnPointerDown(data));
        }

        internal static void Up()
        {
            if (over == null) return;
            Send<IPointerUpHandler>(over, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(over, h => h.OnPointerClick(data));
        }

        internal static void Type(string text)
        {
            if (focused is UI.InputField f && f.isActiveAndEnabled) f.text += text;
            else if (focused is TMPro.TMP_InputField t && t.isActiveAndEnabled) t.text += text;
        }

        static GameObject Handler<T>(GameObject go) where T : class
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                if (t.gameObject.Live.Any(c => c is T && c is Behaviour b && b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            var target = Handler<T>(go);
            if (target != null) foreach (var c in target.Live.ToArray()) if (c is T h && c is Behaviour b && b.isActiveAndEnabled) call(h);
        }
    }
}
