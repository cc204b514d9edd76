/*
 * Defines roulette bet keys as bytes and answers every question keyed on them: the table spot
 * anchor names, localized labels, payout multiples, whether a key wins for a spun number, and the
 * colours for numbers and for each actor's chips. Several checks rely on the key order: numbers
 * first, then even-money chances, then dozens and columns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Roulette
{
    /* Europaeisches Roulette: 37 Zahlen (0 gruen, 1-36 rot/schwarz) plus 12 Aussenchancen.
     * Schluessel 0-36 sind Zahlen, 37-48 Aussenchancen; Auszahlung voll plus Einsatz. */
    public static class RouletteRules
    {
        public const byte Red = 37, Black = 38, Even = 39, Odd = 40, Low = 41, High = 42;
        public const byte Dozen1 = 43, Dozen2 = 44, Dozen3 = 45, Column1 = 46, Column2 = 47, Column3 = 48;
        /// <summary>
        /// One past the highest key, so it can size an array indexed by key.
        /// </summary>
        public const byte KeyCount = 49;

        public static bool IsRed(int n) { return Reds.Contains(n); }
        public static bool IsNumber(byte key) { return key <= 36; }

        // Spot-Name auf der Tischplatte, eine Quelle fuer Trefferzuordnung und Fallback-Layout
        public static string AnchorName(byte key)
        {
            // Numbers map by value, for example key 17 to "Bet_17".
            if (key <= 36) return "Bet_" + key;
            switch (key)
            {
                case Red: return "Bet_Red";
                case Black: return "Bet_Black";
                case Even: return "Bet_Even";
                case Odd: return "Bet_Odd";
                case Low: return "Bet_Low";
                case High: return "Bet_High";
                case Dozen1: return "Bet_Dozen1";
                case Dozen2: return "Bet_Dozen2";
                case Dozen3: return "Bet_Dozen3";
                case Column1: return "Bet_Column1";
                case Column2: return "Bet_Column2";
                // Any key above Column2, including out-of-range ones such as 49, falls through to
                // Column3.
                default: return "Bet_Column3";
            }
        }

        public static string Name(byte key)
        {
            if (key == 0) return Localization.Loc.T("bet.zero");
            if (key <= 36) return key.ToString();
            switch (key)
            {
                case Red: return Localization.Loc.T("bet.red");
                case Black: return Localization.Loc.T("bet.black");
                case Even: return Localization.Loc.T("bet.even");
                case Odd: return Localization.Loc.T("bet.odd");
                case Low: return Localization.Loc.T("bet.low");
                case High: return Localization.Loc.T("bet.high");
                case Dozen1: return Localization.Loc.T("bet.dozen1");
                case Dozen2: return Localization.Loc.T("bet.dozen2");
                case Dozen3: return Localization.Loc.T("bet.dozen3");
                case Column1: return Localization.Loc.T("bet.column1");
                case Column2: return Localization.Loc.T("bet.column2");
                // As in AnchorName, any key above Column2 falls through to the Column3 label.
                default: return Localization.Loc.T("bet.column3");
            }
        }

        // Auszahlung voll (ohne Einsatz): Zahl 35:1, Einfachchance 1:1, Dutzend/Kolonne 2:1
        public static int Payout(byte key)
        {
            if (key <= 36) return 35;
            // Relies on the key order: keys 43 to 48 pay 2, and 37 to 42 pay 1.
            if (key >= Dozen1) return 2;
            return 1;
        }

        // Bei der Null verlieren alle Aussenchancen
        public static bool Wins(byte key, int number)
        {
            if (key <= 36) return key == number;
            // Key 0 is handled by the line above, so a straight bet on zero still wins.
            if (number == 0) return false;
            switch (key)
            {
                case Red: return IsRed(number);
                // Plain "not red" is exact here because zero has already returned.
                case Black: return !IsRed(number);
                case Even: return number % 2 == 0;
                case Odd: return number % 2 == 1;
                case Low: return number <= 18;
                case High: return number >= 19;
                case Dozen1: return number <= 12;
                case Dozen2: return number >= 13 && number <= 24;
                case Dozen3: return number >= 25;
                // Column1 holds 1, 4, 7 and so on up to 34; Column3 holds the multiples of 3.
                case Column1: return number % 3 == 1;
                case Column2: return number % 3 == 2;
                case Column3: return number % 3 == 0;
                default: return false;
            }
        }

        public static string ColorName(int number)
        {
            if (number == 0) return Localization.Loc.T("color.green");
            return Localization.Loc.T(IsRed(number) ? "color.red" : "color.black");
        }

        public static Color NumberColor(int number)
        {
            if (number == 0) return new Color(0.20f, 0.9f, 0.35f);
            return IsRed(number) ? new Color(1f, 0.25f, 0.20f) : new Color(0.75f, 0.75f, 0.8f);
        }

        // Chipfarbe: NPC nach Sitz, sonst nach Actornummer
        public static Color ChipColor(int actorNumber)
        {
            var palette = new[] {
                new Color(0.85f, 0.12f, 0.12f), new Color(0.15f, 0.35f, 0.85f),
                new Color(0.15f, 0.60f, 0.22f), new Color(0.10f, 0.10f, 0.12f),
                new Color(0.95f, 0.75f, 0.20f), new Color(0.60f, 0.20f, 0.75f),
                new Color(0.95f, 0.50f, 0.15f), new Color(0.20f, 0.75f, 0.80f)
            };
            if (RoulettePatronPlay.IsPatronActor(actorNumber))
                return palette[(5 + RoulettePatronPlay.IndexOf(actorNumber) * 2) % palette.Length];
            // A player actor 10 gets index 10 % 8 = 2.
            int i = actorNumber < 0 ? 0 : actorNumber % palette.Length;  // negative Actors bekommen die erste Farbe
            return palette[i];
        }

        /// <summary>
        /// The 18 red numbers; every other number from 1 to 36 counts as black.
        /// </summary>
        private static readonly HashSet<int> Reds = new HashSet<int>
            { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };
    }
}
