// Stand-in for Unity's UnityEngine.Event and EventType (the game's engine): the IMGUI events of a frame,
// a Layout, the mouse-downs the host program raised, then a Repaint.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, Repaint = 7, Layout = 8, Used = 12 }

    public sealed class Event
    {
        private static readonly List<Event> Queued = new List<Event>();
        /// <summary>Where the mouse last was, in GUI coordinates (top-left origin).</summary>
        private static Vector2 _mouse;

        /// <summary>The event being processed; set by the frame loop around each OnGUI pass.</summary>
        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }

        /// <summary>Marks the event handled; later OnGUI code sees it as Used.</summary>
        public void Use() => type = EventType.Used;

        /// <summary>Raises a mouse-down at a GUI point (top-left origin) for the next frame (host-facing).</summary>
        public static void QueueMouseDown(Vector2 position, int button = 0)
            => Queued.Add(new Event { type = EventType.MouseDown, mousePosition = position, button = button });

        /// <summary>This frame's events: Layout, the queued ones in order, Repaint. Empties the queue.</summary>
        internal static List<Event> TakeFrameEvents()
        {
            var events = new List<Event> { new Event { type = EventType.Layout, mousePosition = _mouse } };
            foreach (Event e in Queued)
            {
                _mouse = e.mousePosition;
                events.Add(e);
            }
            Queued.Clear();
            events.Add(new Event { type = EventType.Repaint, mousePosition = _mouse });
            return events;
        }
    }
}
