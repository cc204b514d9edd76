/*
 * Shows a leaderboard of chip counts on a board in the hall. Attach finds the board's RowsAnchor
 * child and creates the text there. Without that anchor, no display component is added. Once a
 * second Update rebuilds the text, and it writes the text only when it has changed. Rows come from
 * every player in the room, with the local player as "SCOUT" when offline. They are sorted by
 * chips and cut to eight.
 */
using System;
using System.Collections.Generic;
using PeakCasino.Localization;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace PeakCasino.Economy
{
    /// <summary>Hallenspiegel: zeigt die Chips aller Anwesenden.</summary>
    public sealed class LeaderboardDisplay : MonoBehaviour
    {
        const int MaxRows = 8;

        TextMeshPro _text;
        float _next;
        string _last;

        public static void Attach(GameObject board)
        {
            // Depth-first search through the whole hierarchy, starting with the board itself.
            Transform anchor = FindDeep(board.transform, "RowsAnchor");
            if (anchor == null)
            {
                CasinoLog.Warning("[Board] " + board.name + " ohne RowsAnchor.");
                return;
            }

            var display = board.AddComponent<LeaderboardDisplay>();
            display._text = Fonts.CreateText(anchor, 280f, 150f, new Color(1f, 0.55f, 0.2f), 60f, 140f);
            if (display._text != null)
            {
                display._text.alignment = TextAlignmentOptions.TopLeft;
                display._text.textWrappingMode = TextWrappingModes.NoWrap;
            }
        }

        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform r = FindDeep(c, name);
                if (r != null) return r;
            }
            return null;
        }

        void Update()
        {
            // Rebuilds at most once per second.
            if (_text == null || Time.time < _next) return;
            _next = Time.time + 1f;
            try
            {
                string text = Compose();
                // Identical text is not reassigned, which skips an unneeded TextMeshPro rebuild.
                if (text == _last) return;
                _last = text;
                _text.text = text;
            }
            catch (Exception e)
            {
                CasinoLog.Warning("[Board] " + e.Message);
            }
        }

        static string Compose()
        {
            var rows = new List<(string name, int chips)>();
            if (PhotonNetwork.InRoom)
            {
                foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerList)
                    rows.Add((Clean(p.NickName), Wallet.ChipsOf(p)));
            }
            else
                rows.Add(("SCOUT", Wallet.Chips));

            // Most chips first. Ties are sorted by name, ignoring case, so 500 for "amy" comes
            // before 500 for "Bob".
            rows.Sort((a, b) => b.chips != a.chips
                ? b.chips.CompareTo(a.chips)
                : string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));

            // Only reached when a room's player list is empty.
            if (rows.Count == 0) return Loc.T("board.empty");

            var b = new System.Text.StringBuilder();
            for (int i = 0; i < rows.Count && i < MaxRows; i++)
            {
                if (i > 0) b.Append('\n');
                // Ranks start at 1. Chips use the "N0" format with group separators and no
                // decimals.
                b.Append(Loc.T("board.row", i + 1, rows[i].name, rows[i].chips.ToString("N0")));
            }
            return b.ToString();
        }

        static string Clean(string name)
        {
            if (string.IsNullOrEmpty(name)) return "SCOUT";
            // Angle brackets are removed so names cannot insert rich-text tags. The result is cut
            // to 16 characters.
            name = name.Replace("<", "").Replace(">", "");
            return name.Length <= 16 ? name : name.Substring(0, 16);
        }
    }
}
