/*
 * Attaches to a board a text under its child named "DigitsAnchor" and shows JackpotPot.Current
 * there. The pot is read at most every half second, and the text is rewritten only when the value
 * has changed.
 */
using TMPro;
using UnityEngine;
using PeakCasino.Games.Slots;

namespace PeakCasino.Layout
{
    /// <summary>
    /// Zeigt den aktuellen Jackpot (JackpotPot.Current) als Text am Anker "DigitsAnchor"
    /// der Anzeigetafel.
    /// </summary>
    public sealed class JackpotBoardDisplay : MonoBehaviour
    {
        private TextMeshPro _text;
        /// <summary>
        /// Starts at -1, so the first read writes the text for any pot other than -1.
        /// </summary>
        private int _shown = -1;
        private float _next;

        public static void Attach(GameObject board)
        {
            Transform digits = null;
            foreach (Transform t in board.GetComponentsInChildren<Transform>(true))
                if (t.name == "DigitsAnchor") digits = t;
            if (digits == null) return;   // ohne Anker keine Anzeige

            var host = board.AddComponent<JackpotBoardDisplay>();
            host._text = Fonts.CreateText(digits, 280f, 42f, new Color(1f, 0.25f, 0.15f), 120f, 380f);
        }

        private void Update()
        {
            if (_text == null || Time.time < _next) return;
            _next = Time.time + 0.5f;
            int pot = JackpotPot.Current;
            if (pot == _shown) return;
            _shown = pot;
            _text.text = string.Format("{0:N0} CHIPS", pot);
        }
    }
}
