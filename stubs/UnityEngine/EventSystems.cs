// Stand-in for the Unity engine: the uGUI EventSystem pointer interfaces and PointerEventData, and the
// dispatch of the host's mouse input (EngineHost.MouseDown/MouseMove/MouseUp) at the start of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
    }
}

namespace UnityEngine
{
    /// <summary>The host's mouse input, queued between frames and handled at the start of the next one. A press or
    /// release ends that frame's share of the queue, so each is seen by its own frame.</summary>
    internal static class PointerInput
    {
        internal enum Kind { Down, Move, Up }
        internal static readonly Queue<(Kind kind, Vector3 pos, GameObject target)> queue = new Queue<(Kind, Vector3, GameObject)>();
        static GameObject target;
        static PointerEventData data;

        internal static void Reset() { queue.Clear(); target = null; data = null; }

        internal static void Process()
        {
            while (queue.Count > 0)
            {
                var (kind, pos, t) = queue.Dequeue();
                if (kind == Kind.Down) Down(pos, t);
                else if (kind == Kind.Move) Move(pos);
                else Up();
                if (kind != Kind.Move) break;
            }
        }

        static void Down(Vector3 pos, GameObject t)
        {
            Input.mousePos = pos;
            Input.mouseHeld = true;
            target = t ? t : null;
            data = new PointerEventData { position = pos, delta = Vector2.zero };
            if (target == null) return;
            Execute<IPointerDownHandler>(h => h.OnPointerDown(data));
            if (target) Engine.SendMessage(target, "OnMouseDown", null);
        }

        static void Move(Vector3 pos)
        {
            Vector2 delta = (Vector2)pos - (Vector2)Input.mousePos;
            Input.mousePos = pos;
            if (!Input.mouseHeld || target == null || delta == Vector2.zero) return;
            data.position = pos;
            data.delta = delta;
            data.dragging = true;
            Execute<IDragHandler>(h => h.OnDrag(data));
        }

        static void Up()
        {
            Input.mouseHeld = false;
            if (target == null || data == null) { target = null; return; }
            data.position = Input.mousePos;
            data.delta = Vector2.zero;
            Execute<IPointerUpHandler>(h => h.OnPointerUp(data));
            if (!data.dragging) Execute<IPointerClickHandler>(h => h.OnPointerClick(data));
            if (target) Engine.SendMessage(target, "OnMouseUp", null);
            target = null;
        }

        /// <summary>As ExecuteEvents.ExecuteHierarchy: the nearest object from the target upwards with an active
        /// handler gets the event on each of its handlers.</summary>
        static void Execute<T>(Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform tr = target ? target.transform : null; tr != null; tr = tr.parentT)
            {
                if (!tr.go.activeInHierarchy) continue;
                T[] handlers = tr.go.components.Where(c => !c.destroyed && c is T)
                                 .Cast<T>().ToArray();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers)
                {
                    try { call(h); } catch (Exception e) { Debug.LogException(e); }
                }
                return;
            }
        }
    }
}
