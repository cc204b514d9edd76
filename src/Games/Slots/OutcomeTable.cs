/*
 * Decides the result of a slot spin and everything derived from it. Per machine tier, a weight
 * table drives Roll, which draws one outcome in proportion to its weight. Multiplier and Payout
 * turn that outcome into winnings, ReturnToPlayer averages the multipliers over the weights, and
 * MessageKey maps the outcome to a display text key. SymbolsFor runs after Roll and only picks
 * reel symbols that fit the outcome already drawn, so the reel picture never changes the result.
 * Each of the five tier tables sums to WeightTotal, but Roll and ReturnToPlayer divide by the
 * actual sum rather than by that constant.
 */
using System;
using System.Collections.Generic;

namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Gewichte, Multiplikatoren und Walzenbilder der Serien je Maschinenstufe.
    /// </summary>
    public static class OutcomeTable
    {
        /// <summary>Sollsumme der Gewichte je Tabelle.</summary>
        public const int WeightTotal = 10000;

        /// <summary>Die Gewichte der Serien je Stufe.</summary>
        private static readonly Dictionary<MachineTier, (SlotOutcome, int)[]> Tables = new()
        {
            [MachineTier.Rusty] = new (SlotOutcome, int)[]
            {
                (SlotOutcome.Blank,        5867),
                (SlotOutcome.SmallWin,     1595),
                (SlotOutcome.Win,           300),
                (SlotOutcome.BigWin,         50),
                (SlotOutcome.Jackpot,        18),
                (SlotOutcome.Heal,          300),
                (SlotOutcome.BuffStamina,    40),
                (SlotOutcome.BuffSpeed,      40),
                (SlotOutcome.BuffLowGravity, 40),
                (SlotOutcome.BuffBonusStamina,   500),
                (SlotOutcome.Curse,        700),
                (SlotOutcome.BigCurse,     150),
                (SlotOutcome.Poison,       150),
                (SlotOutcome.Drowsy,       150),
                (SlotOutcome.Blind,        100),
                (SlotOutcome.Chaos,          0),
                (SlotOutcome.Skeleton,       0),
                (SlotOutcome.Death,          0),
            },
            [MachineTier.Bronze] = new (SlotOutcome, int)[]
            {
                (SlotOutcome.Blank,        5976),
                (SlotOutcome.SmallWin,     1415),
                (SlotOutcome.Win,           320),
                (SlotOutcome.BigWin,         60),
                (SlotOutcome.Jackpot,        14),
                (SlotOutcome.Heal,          280),
                (SlotOutcome.BuffStamina,    45),
                (SlotOutcome.BuffSpeed,      45),
                (SlotOutcome.BuffLowGravity, 45),
                (SlotOutcome.BuffBonusStamina,   450),
                (SlotOutcome.Curse,        700),
                (SlotOutcome.BigCurse,     200),
                (SlotOutcome.Poison,       150),
                (SlotOutcome.Drowsy,       150),
                (SlotOutcome.Blind,        100),
                (SlotOutcome.Chaos,         50),
                (SlotOutcome.Skeleton,       0),
                (SlotOutcome.Death,          0),
            },
            [MachineTier.Silver] = new (SlotOutcome, int)[]
            {
                (SlotOutcome.Blank,        6029),
                (SlotOutcome.SmallWin,     1310),
                (SlotOutcome.Win,           330),
                (SlotOutcome.BigWin,         70),
                (SlotOutcome.Jackpot,        11),
                (SlotOutcome.Heal,          260),
                (SlotOutcome.BuffStamina,    50),
                (SlotOutcome.BuffSpeed,      50),
                (SlotOutcome.BuffLowGravity, 50),
                (SlotOutcome.BuffBonusStamina,   400),
                (SlotOutcome.Curse,        650),
                (SlotOutcome.BigCurse,     250),
                (SlotOutcome.Poison,       150),
                (SlotOutcome.Drowsy,       150),
                (SlotOutcome.Blind,        100),
                (SlotOutcome.Chaos,         80),
                (SlotOutcome.Skeleton,      30),
                (SlotOutcome.Death,         30),
            },
            [MachineTier.Gold] = new (SlotOutcome, int)[]
            {
                (SlotOutcome.Blank,        6137),
                (SlotOutcome.SmallWin,     1180),
                (SlotOutcome.Win,           340),
                (SlotOutcome.BigWin,         80),
                (SlotOutcome.Jackpot,         8),
                (SlotOutcome.Heal,          240),
                (SlotOutcome.BuffStamina,    55),
                (SlotOutcome.BuffSpeed,      55),
                (SlotOutcome.BuffLowGravity, 55),
                (SlotOutcome.BuffBonusStamina,   350),
                (SlotOutcome.Curse,        600),
                (SlotOutcome.BigCurse,     300),
                (SlotOutcome.Poison,       150),
                (SlotOutcome.Drowsy,       150),
                (SlotOutcome.Blind,        100),
                (SlotOutcome.Chaos,        100),
                (SlotOutcome.Skeleton,      40),
                (SlotOutcome.Death,         60),
            },
            [MachineTier.Diamond] = new (SlotOutcome, int)[]
            {
                (SlotOutcome.Blank,        6303),
                (SlotOutcome.SmallWin,     1000),
                (SlotOutcome.Win,           350),
                (SlotOutcome.BigWin,         90),
                (SlotOutcome.Jackpot,         7),
                (SlotOutcome.Heal,          220),
                (SlotOutcome.BuffStamina,    60),
                (SlotOutcome.BuffSpeed,      60),
                (SlotOutcome.BuffLowGravity, 60),
                (SlotOutcome.BuffBonusStamina,   300),
                (SlotOutcome.Curse,        550),
                (SlotOutcome.BigCurse,     350),
                (SlotOutcome.Poison,       150),
                (SlotOutcome.Drowsy,       150),
                (SlotOutcome.Blind,        100),
                (SlotOutcome.Chaos,        120),
                (SlotOutcome.Skeleton,      50),
                (SlotOutcome.Death,         80),
            },
        };

        /// <summary>Der Multiplikator des Jackpots je Stufe (Einsatz × Zahl = Gewinn):
        /// Rostiger 50, Bronzener 75, Silberner 100, Goldener 150, Diamantener 200.</summary>
        public static int JackpotMultiplier(MachineTier tier) => tier switch
        {
            MachineTier.Rusty   => 50,
            MachineTier.Bronze  => 75,
            MachineTier.Silver  => 100,
            MachineTier.Gold    => 150,
            _                   => 200,     // Diamant
        };

        /// <summary>Der Gewinn in Vielfachen des Einsatzes.</summary>
        public static int Multiplier(MachineTier tier, SlotOutcome outcome) => outcome switch
        {
            SlotOutcome.SmallWin     => 2,
            SlotOutcome.BuffBonusStamina    => 2,
            SlotOutcome.Heal         => 3,
            SlotOutcome.Win          => 5,
            SlotOutcome.BuffStamina
            or SlotOutcome.BuffSpeed
            or SlotOutcome.BuffLowGravity  => 8,
            SlotOutcome.BigWin       => 15,
            SlotOutcome.Jackpot      => JackpotMultiplier(tier),          // 50-200
            _                        => 0,                                // alle Verlustserien
        };

        /// <summary>Die Auszahlung einer Serie: Preis der Stufe × Multiplikator.</summary>
        public static int Payout(MachineTier tier, SlotOutcome outcome)
            => TierInfo.Price(tier) * Multiplier(tier, outcome);

        /// <summary>Die Auszahlquote je Stufe: gewichteter Mittelwert der Multiplikatoren.</summary>
        public static double ReturnToPlayer(MachineTier tier)
        {
            // Looking up a tier that has no entry in Tables throws KeyNotFoundException.
            var table = Tables[tier];
            double weightSum = 0, payoutSum = 0;
            // Example for Rusty: the paying weights give 1595×2 + 500×2 + 300×3 + 300×5 + 120×8 +
            // 50×15 + 18×50 = 9200. Divided by the weight sum of 10000, that yields 0.92.
            foreach (var (o, w) in table)
            {
                weightSum += w;
                // Blank and every loss outcome add their weight to the divisor but nothing to
                // payoutSum, which pulls the average down.
                payoutSum += (double)w * Multiplier(tier, o);
            }
            // A table whose weights sum to zero returns 0 instead of dividing by zero. The result
            // is a multiple of the stake, not a percentage.
            return weightSum > 0 ? payoutSum / weightSum : 0;
        }
        /// <summary>Verlost eine Serie - jede nach ihrem Gewicht in der Tabelle der Stufe.</summary>
        public static SlotOutcome Roll(MachineTier tier, Random rng)
        {
            // The weights are summed on every call, so the draw stays proportional even if a table
            // does not add up to WeightTotal.
            var table = Tables[tier];
            int total = 0;
            foreach (var (_, w) in table)
            {
                total += w;
            }
            // A negative sum would make rng.Next throw, and a zero sum leaves nothing to draw, so
            // both cases return Blank.
            if (total <= 0)
            {
                return SlotOutcome.Blank;
            }
            // pick is uniform in 0..total-1, and walking the table while subtracting weights stops
            // at the entry whose cumulative range contains it. Example for Rusty with pick 7000:
            // Blank leaves 1133, then SmallWin leaves -462, so SmallWin is returned.
            int pick = rng.Next(total);
            foreach (var (outcome, weight) in table)
            {
                // An entry with weight 0, such as Death on Rusty, subtracts nothing and cannot
                // turn a non-negative pick negative, so it is never drawn.
                pick -= weight;
                if (pick < 0)
                {
                    return outcome;
                }
            }
            // Because pick is below total, the loop always returns before this point; this line is
            // only a fallback return.
            return SlotOutcome.Blank;
        }

        /// <summary>
        /// Lists exactly the nine outcomes for which Multiplier returns a nonzero value. Blank is
        /// neither good nor bad.
        /// </summary>
        public static bool IsGood(SlotOutcome outcome)
            => outcome is SlotOutcome.SmallWin or SlotOutcome.BuffBonusStamina or SlotOutcome.Win or SlotOutcome.BigWin or SlotOutcome.Jackpot
            or SlotOutcome.Heal or SlotOutcome.BuffStamina or SlotOutcome.BuffSpeed or SlotOutcome.BuffLowGravity;

        /// <summary>
        /// Covers the eight outcomes other than Blank that Multiplier pays 0 for.
        /// </summary>
        public static bool IsBad(SlotOutcome outcome)
            => outcome is SlotOutcome.Curse or SlotOutcome.BigCurse or SlotOutcome.Poison or SlotOutcome.Drowsy
            or SlotOutcome.Blind or SlotOutcome.Chaos or SlotOutcome.Skeleton or SlotOutcome.Death;

        /// <summary>Schlüssel des Anzeigetexts zur Serie.</summary>
        public static string MessageKey(SlotOutcome outcome) => outcome switch
        {
            SlotOutcome.Blank       => "result.blank",
            SlotOutcome.SmallWin    => "result.smallwin",
            SlotOutcome.Win         => "result.win",
            SlotOutcome.BigWin      => "result.bigwin",
            SlotOutcome.Jackpot     => "result.jackpot",
            SlotOutcome.Heal        => "result.hearts",
            SlotOutcome.BuffStamina
            or SlotOutcome.BuffSpeed
            or SlotOutcome.BuffLowGravity => "result.stars",
            SlotOutcome.BuffBonusStamina  => "result.twostars",
            SlotOutcome.Curse       => "result.curse",
            SlotOutcome.BigCurse    => "result.bigcurse",
            SlotOutcome.Poison      => "result.poison",
            SlotOutcome.Drowsy      => "result.drowsy",
            SlotOutcome.Blind       => "result.blind",
            SlotOutcome.Chaos       => "result.chaos",
            SlotOutcome.Skeleton    => "result.skeleton",
            SlotOutcome.Death       => "result.death",
            _                       => "result.blank",
        };

        /// <summary>Würfelt die drei Walzenstände zu einer bereits verlosten Serie aus.
        /// Das Bild passt zur Serie, die genaue Kombination ist Zufall.</summary>
        public static SlotSymbol[] SymbolsFor(SlotOutcome outcome, Random rng)
        {
            // Every branch returns a new array of exactly three symbols. The outcome fixes the
            // kind of picture, and rng only chooses among the allowed symbols.
            switch (outcome)
            {
                case SlotOutcome.SmallWin:     // zwei gleiche Früchte
                {
                    // rng.Next(2) can only reach the first two entries of Fruits, so SmallWin
                    // never uses Bell or Bar.
                    SlotSymbol fruit = Fruits[rng.Next(2)];                        // Kirsche oder Zitrone
                    // The third reel is neither the chosen fruit nor Skull, Seven, Star or Heart,
                    // so it cannot complete a triple or add a special symbol.
                    SlotSymbol other = OtherThan(fruit, rng, SlotSymbol.Skull,
                                                 SlotSymbol.Seven, SlotSymbol.Star, SlotSymbol.Heart);
                    // The result is either fruit, fruit, other or other, fruit, fruit, so the
                    // matching pair always sits on adjacent reels.
                    return Shuffle(new[] { fruit, fruit, other }, rng, keepFirstTwoTogether: true);
                }
                // The third reel can be neither Star nor Skull, so the picture stays at exactly
                // two stars, unlike the triple-star buffs.
                case SlotOutcome.BuffBonusStamina: // zwei Sterne, der dritte beliebig außer Totenkopf
                    return new[] { SlotSymbol.Star, SlotSymbol.Star,
                                   OtherThan(SlotSymbol.Star, rng, SlotSymbol.Skull) };

                case SlotOutcome.Win:
                    // Bell and Cherry each appear half the time.
                    return Triple(rng.Next(2) == 0 ? SlotSymbol.Bell : SlotSymbol.Cherry);
                case SlotOutcome.BigWin:
                    return Triple(SlotSymbol.Bar);
                case SlotOutcome.Jackpot:
                    // Diamond appears in 1 of 3 cases and Seven in 2 of 3.
                    return Triple(rng.Next(3) == 0 ? SlotSymbol.Diamond : SlotSymbol.Seven);

                case SlotOutcome.Heal:
                    return Triple(SlotSymbol.Heart);
                case SlotOutcome.BuffStamina:
                case SlotOutcome.BuffSpeed:
                case SlotOutcome.BuffLowGravity:
                    // All three buffs show the same triple Star, so the reels alone do not tell
                    // which buff was drawn.
                    return Triple(SlotSymbol.Star);

                case SlotOutcome.Curse:     // zwei Totenköpfe außen
                    // The middle reel is never Skull, Seven or Star, so the picture stays at two
                    // outer skulls.
                    return new[] { SlotSymbol.Skull,
                                   OtherThan(SlotSymbol.Skull, rng, SlotSymbol.Seven, SlotSymbol.Star),
                                   SlotSymbol.Skull };
                case SlotOutcome.BigCurse:
                case SlotOutcome.Skeleton:
                case SlotOutcome.Death:
                    // BigCurse, Skeleton and Death share the triple-skull picture.
                    return Triple(SlotSymbol.Skull);
                case SlotOutcome.Poison:    // ein Totenkopf plus zwei verschiedene andere Symbole
                case SlotOutcome.Drowsy:
                case SlotOutcome.Blind:
                {
                    // Excludes Skull, Seven, Star and Heart, so the skull is the only special
                    // symbol on the reels.
                    SlotSymbol a = OtherThan(SlotSymbol.Skull, rng, SlotSymbol.Seven,
                                             SlotSymbol.Star, SlotSymbol.Heart);
                    // b also has to differ from a, which makes all three reels distinct.
                    SlotSymbol b = OtherThan(a, rng, SlotSymbol.Skull, SlotSymbol.Seven,
                                             SlotSymbol.Star, SlotSymbol.Heart);
                    // A full shuffle, so the skull can land on any reel.
                    return Shuffle(new[] { SlotSymbol.Skull, a, b }, rng, keepFirstTwoTogether: false);
                }
                case SlotOutcome.Chaos:     // Diamant, Totenkopf und Sieben gemischt
                    // A new array is built on every call because Shuffle reorders the array it is
                    // given in place.
                    SlotSymbol[] trio = { SlotSymbol.Diamond, SlotSymbol.Skull, SlotSymbol.Seven };
                    return Shuffle(trio, rng, keepFirstTwoTogether: false);

                default:                    // Blank: drei verschiedene Symbole ohne Sonderbild
                    // The first symbol is taken from all four Fruits. x and y differ from it and
                    // from every special symbol.
                    SlotSymbol f = Fruits[rng.Next(Fruits.Length)];
                    SlotSymbol x = OtherThan(f, rng, SlotSymbol.Skull, SlotSymbol.Seven,
                                             SlotSymbol.Star, SlotSymbol.Heart, SlotSymbol.Diamond);
                    SlotSymbol y;
                    // Redraws y until it differs from x, so the Blank picture has three different
                    // symbols.
                    do
                    {
                        y = OtherThan(f, rng, SlotSymbol.Skull, SlotSymbol.Seven,
                                      SlotSymbol.Star, SlotSymbol.Heart, SlotSymbol.Diamond);
                    } while (y == x);
                    return new[] { f, x, y };
            }
        }

        /// <summary>
        /// Returns a fresh array each time, so callers may modify the result.
        /// </summary>
        private static SlotSymbol[] Triple(SlotSymbol s) => new[] { s, s, s };

        /// <summary>Ein Symbol, das weder dem ersten noch den ausgeschlossenen entspricht.</summary>
        private static SlotSymbol OtherThan(SlotSymbol not, Random rng, params SlotSymbol[] exclude)
        {
            // Candidates are cast from 0..8, so SlotSymbol values outside that range are never
            // produced. SlotNet.HandleSpin uses the same bound of 9.
            const int symbolCount = 9;

            // Limited to 32 attempts so the search cannot loop forever. If every attempt hits an
            // excluded symbol, Lemon is returned, without checking it against not or exclude.
            for (int i = 0; i < 32; i++)
            {
                var cand = (SlotSymbol)(byte)rng.Next(symbolCount);
                if (cand != not && Array.IndexOf(exclude, cand) < 0)
                {
                    return cand;
                }
            }
            return SlotSymbol.Lemon;
        }

        /// <summary>Mischt die drei Walzenstände durcheinander. Bei <paramref name="keepFirstTwoTogether"/>
        /// bleiben die ersten beiden Walzen als Block zusammen, nur ihre Lage wechselt.
        /// Sonst ein echter Zufall.</summary>
        private static SlotSymbol[] Shuffle(SlotSymbol[] symbols, Random rng, bool keepFirstTwoTogether)
        {
            if (keepFirstTwoTogether)
            {
                // The two layouts are chosen with equal chance: either the pair moves behind the
                // single symbol or the order stays as given.
                if (rng.Next(2) != 0)                    // Block an Platz 2-3
                {
                    return new[] { symbols[2], symbols[0], symbols[1] };
                }
                return new[] { symbols[0], symbols[1], symbols[2] };
            }
            // This is a Fisher–Yates shuffle, so each of the six orders of three symbols is
            // equally likely. It reorders the passed array and returns that same array.
            for (int i = symbols.Length - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (symbols[i], symbols[j]) = (symbols[j], symbols[i]);
            }
            return symbols;
        }

        // Die gewöhnlichen Symbole für Gewinn- und Leerbilder.
        private static readonly SlotSymbol[] Fruits = { SlotSymbol.Cherry, SlotSymbol.Lemon, SlotSymbol.Bell, SlotSymbol.Bar };
    }
}
