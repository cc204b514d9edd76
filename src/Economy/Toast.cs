/*
 * Shows one timed message in the lower middle of the screen with IMGUI. Show replaces any current
 * message and its end time. OnGUI must run in a Unity GUI pass. It draws a dark shadow, then the
 * text, and fades both out during the last half second. Unscaled time keeps the duration the same
 * when the game's time scale changes.
 */
using UnityEngine;

namespace PeakCasino.Economy
{
    /// <summary>Small centred notification (for example "You won 250 chips.").</summary>
    public static class Toast
    {
        static string _text;
        static float _until;
        static GUIStyle _style;

        public static void Show(string text, float seconds = 2.5f)
        {
            _text = text;
            _until = Time.unscaledTime + seconds;
        }

        public static void OnGUI()
        {
            if (string.IsNullOrEmpty(_text) || Time.unscaledTime > _until) return;
            // The style is created lazily because GUI.skin can only be read during a GUI pass.
            if (_style == null)
            {
                _style = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 22,
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold
                };
                _style.normal.textColor = new Color(1f, 0.85f, 0.35f);
            }
            // Alpha for the fade: with 0.25 seconds left, 0.25 / 0.5 gives 0.5. From half a second
            // left and above it stays at 1.
            float left = Mathf.Clamp01((_until - Time.unscaledTime) / 0.5f);
            var r = new Rect(0, Screen.height * 0.72f, Screen.width, 40);
            GUI.color = new Color(0f, 0f, 0f, 0.7f * left);
            // The shadow is offset by 2 pixels and drawn in black at up to 70% opacity.
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), _text, _style);
            GUI.color = new Color(1f, 1f, 1f, left);
            GUI.Label(r, _text, _style);
            // The colour is reset so later GUI drawing is not tinted.
            GUI.color = Color.white;
        }
    }
}
