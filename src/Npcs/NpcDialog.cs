/*
 * Keeps a single static dialog that the game drives by calling Update and OnGUI each frame. Show
 * fills the shared speaker, anchor, text and option list and marks the box open. Update closes it
 * on Escape, when the local character is gone or dead, or when it is farther than MaxDistance from
 * the anchor, and otherwise maps number keys to options. OnGUI lays out and draws the box and
 * handles left clicks. Both input paths go through Choose, and a chosen callback may call Close or
 * Show again to replace the contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A modal IMGUI box in the bottom band of the screen: a dark backing with an amber top stripe, the
    /// speaker's name, a body text and every option on its own numbered row at a fixed height.
    /// It closes on Escape, when the local character dies, or when it moves away from the anchor.
    /// </summary>
    public static class NpcDialog
    {
        /// <summary>
        /// One row of the dialog; a disabled option is drawn faded and ignores both keys and
        /// clicks.
        /// </summary>
        public sealed class Option
        {
            public string Text;
            public Action Choose;
            public bool Enabled = true;

            public Option(string text, Action choose, bool enabled = true)
            {
                Text = text;
                Choose = choose;
                Enabled = enabled;
            }
        }

        public static bool IsOpen { get; private set; }
        private const float MaxDistance = 5f;

        private static readonly List<Option> Options = new List<Option>();
        private static NpcBody _speaker;
        private static Vector3 _anchor;
        private static string _title;
        private static string _body;
        /// <summary>
        /// Frame on which the box went from closed to open, used to swallow the key press that
        /// opened it.
        /// </summary>
        private static int _openedFrame;

        private static Texture2D _white;
        private static GUIStyle _nameStyle;
        private static GUIStyle _textStyle;
        private static GUIStyle _optionStyle;

        public static void Show(NpcBody speaker, Vector3 anchor, string title, string body, IEnumerable<Option> options)
        {
            _speaker = speaker;
            _anchor = anchor;
            _title = title;
            _body = body;
            Options.Clear();
            Options.AddRange(options);
            // Calling Show while already open keeps the first frame, so replacing the options from
            // inside a callback does not block input for another frame.
            if (!IsOpen) _openedFrame = Time.frameCount;
            IsOpen = true;
            var character = Character.localCharacter;
            // The long duration keeps the speaker facing the player for as long as the box stays
            // open; Close cancels it.
            if (speaker != null && character != null)
                speaker.LookAt(character.transform, 3600f);
        }

        public static void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            if (_speaker != null) _speaker.LookAt(null, 0f);
            _speaker = null;
            Options.Clear();
        }

        /// <summary>
        /// A callback that throws still closes the box, so the player is never left in front of a dead prompt.
        /// </summary>
        private static void Choose(int index)
        {
            // Out-of-range indices and disabled options are ignored, so a stale key or click does
            // nothing.
            if (index < 0 || index >= Options.Count || !Options[index].Enabled) return;
            try { Options[index].Choose?.Invoke(); }
            catch (Exception ex) { CasinoLog.Error($"[Dialog] {ex}"); Close(); }
        }

        public static void Update()
        {
            if (!IsOpen) return;

            var character = Character.localCharacter;
            var localData = character != null ? character.data : null;
            // The distance is measured to the anchor given to Show, not to the speaker, so a
            // walking speaker does not close the box.
            if (character == null || localData == null || localData.dead
                || Vector3.Distance(character.Center, _anchor) > MaxDistance)
            {
                Close();
                return;
            }

            // Same frame as the key that opened the box: ignore it, or that press would immediately act on it.
            if (Time.frameCount == _openedFrame) return;

            // The legacy Input class throws InvalidOperationException when it is not the active
            // input handling; swallowing it leaves the mouse as the only way to choose.
            try
            {
                if (Input.GetKeyDown(KeyCode.Escape)) { Close(); return; }
                // Only the first nine options get a key; a tenth or later option can be picked by
                // clicking alone.
                for (var i = 0; i < Mathf.Min(9, Options.Count); i++)
                    if (Input.GetKeyDown(KeyCode.Alpha1 + i) || Input.GetKeyDown(KeyCode.Keypad1 + i))
                    { Choose(i); return; }
            }
            catch (InvalidOperationException) { }
        }

        private static void Fill(Rect r, Color c)
        {
            // A 1x1 white texture is made once and tinted through GUI.color, which is restored
            // afterwards.
            if (_white == null)
            {
                _white = new Texture2D(1, 1);
                _white.SetPixel(0, 0, Color.white);
                _white.Apply();
            }
            var old = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, _white);
            GUI.color = old;
        }

        public static void OnGUI()
        {
            if (!IsOpen) return;

            // Scales every size by screen height against 1080: 720 gives 0.667, clamped to 0.75;
            // 2160 gives 2.
            var ui = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2f);
            // Styles are built lazily here because GUI.skin can only be read inside OnGUI; font
            // sizes are then reset every call to follow the resolution.
            _nameStyle = _nameStyle ?? new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            _textStyle = _textStyle ?? new GUIStyle(GUI.skin.label) { wordWrap = true, alignment = TextAnchor.UpperLeft, richText = true };
            _optionStyle = _optionStyle ?? new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft, richText = true };

            _nameStyle.fontSize = Mathf.RoundToInt(22 * ui);
            _nameStyle.normal.textColor = new Color(1f, 0.82f, 0.40f);
            _textStyle.fontSize = Mathf.RoundToInt(18 * ui);
            _textStyle.normal.textColor = Color.white;
            _optionStyle.fontSize = Mathf.RoundToInt(17 * ui);

            var width = Mathf.Min(780f * ui, Screen.width - 40f);
            var bodyHeight = _textStyle.CalcHeight(new GUIContent(_body), width - 48f * ui);
            var rowHeight = 38f * ui;
            // Top pad, title row, body, gap, one 44-unit step per option, bottom pad: at ui 1 with
            // a 40-high body and three options that is 18+32+40+16+132+14 = 252.
            var height = 18f * ui + 32f * ui + bodyHeight + 16f * ui + Options.Count * (rowHeight + 6f * ui) + 14f * ui;
            var r = new Rect((Screen.width - width) * 0.5f, Screen.height - height - 40f * ui, width, height);

            // Backgrounds are drawn only on Repaint, while labels and the click check run for
            // every event.
            if (Event.current.type == EventType.Repaint)
            {
                Fill(r, new Color(0.08f, 0.05f, 0.06f, 0.92f));
                Fill(new Rect(r.x, r.y, r.width, 4f * ui), new Color(1f, 0.72f, 0.25f));
            }

            var y = r.y + 16f * ui;
            GUI.Label(new Rect(r.x + 24f * ui, y, width - 48f * ui, 30f * ui), _title, _nameStyle);
            y += 34f * ui;
            GUI.Label(new Rect(r.x + 24f * ui, y, width - 48f * ui, bodyHeight), _body, _textStyle);
            y += bodyHeight + 16f * ui;

            for (var i = 0; i < Options.Count; i++)
            {
                var opt = Options[i];
                var row = new Rect(r.x + 24f * ui, y, width - 48f * ui, rowHeight);
                var hover = opt.Enabled && row.Contains(Event.current.mousePosition);

                if (Event.current.type == EventType.Repaint)
                    Fill(row, hover
                        ? new Color(1f, 0.72f, 0.25f, 0.90f)
                        : new Color(1f, 1f, 1f, opt.Enabled ? 0.09f : 0.03f));
                // The shared option style gets its colour per row: faded when disabled, black on
                // the amber hover fill, white otherwise.
                _optionStyle.normal.textColor = !opt.Enabled ? new Color(1f, 1f, 1f, 0.35f)
                    : hover ? Color.black : Color.white;

                GUI.Label(new Rect(row.x + 14f * ui, row.y, row.width - 20f * ui, row.height),
                    $"{i + 1}   {opt.Text}", _optionStyle);

                // The event is consumed and drawing stops here, because the callback may have
                // cleared or replaced the option list being looped over.
                if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && hover)
                {
                    Event.current.Use();
                    Choose(i);
                    return;
                }
                y += rowHeight + 6f * ui;
            }
        }
    }
}
