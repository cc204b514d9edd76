/*
 * Supplies the English text table. Build returns a dictionary that maps dotted keys to display
 * strings, grouped by prefix: cashier prompts and menu entries, cashier dialogue, toasts, wheel
 * prompts, board text and numbered lines for each NPC role. Placeholders use composite-format
 * syntax, with {0} first; cashier.exchange formatted with 3 and 30 reads "EXCHANGE 3 COINS FOR 30
 * CHIPS". Numbered lines run from 0 to 3 for each role, except guests, which run from 0 to 5.
 */
using System.Collections.Generic;

namespace PeakCasino.Localization;

/// <summary>
/// Lookups into this table are case-sensitive, because the dictionary uses the default string
/// comparer, so keys must match exactly.
/// </summary>
internal static class StringsEn
{
    /// <summary>
    /// Each call allocates a new dictionary, so a caller can change its copy without affecting
    /// later calls. Entries use indexer initializers, so a repeated key would overwrite the earlier
    /// value instead of throwing. In board.row, &lt;pos=72%&gt; is a rich-text position tag that
    /// starts {2} at 72% of the line width; formatted with 1, a name and 12, it reads "1. " and the
    /// name, followed by 12 at that mark.
    /// </summary>
    public static Dictionary<string, string> Build() => new()
    {
        ["cashier.name"] = "CASHIER",
        ["cashier.exchange"] = "EXCHANGE {0} COINS FOR {1} CHIPS",
        ["cashier.exchange.none"] = "NO COINS - LOOK FOR THEM ON THE CARPET",
        ["cashier.buy"] = "BUY {0}  ({1} CHIPS)",
        ["cashier.hint"] = "TAP: NEXT  |  HOLD: CONFIRM  |  {0} COINS, {1} CHIPS",
        ["cashier.poor"] = "NOT ENOUGH CHIPS",
        ["cashier.talk"] = "TALK",
        ["cashier.balance"] = "You have {0} coins and {1} chips.",
        ["cashier.shop"] = "I'd like to buy something...",
        ["cashier.howto"] = "How does this work?",
        ["cashier.bye"] = "Bye!",
        ["cashier.item"] = "{0}  -  {1} chips",
        ["cashier.more"] = "More items...",
        ["cashier.prev"] = "Previous items...",
        ["cashier.back"] = "Back",
        ["cashier.shop.more"] = "Something else from the shop",
        ["npc.cashier.hello"] = "Welcome to the PEAK CASINO! What can I do for you?",
        ["npc.cashier.howto"] = "Coins lie around on the carpet - in here and right outside. Bring them to me and I'll give you {0} chips per coin. Play with the chips at the machines, the tables and the wheel. And whatever you win, you can spend here on fun stuff for the airport!",
        ["npc.cashier.else"] = "Anything else?",
        ["npc.cashier.shop"] = "Here's what we have (page {0}/{1}). Fun stuff for the airport - it stays here when you fly.",
        ["npc.cashier.bye"] = "Good luck out there!",
        ["toast.coin"] = "+{0} COINS  ({1})",
        ["toast.exchanged"] = "+{0} CHIPS",
        ["toast.bought"] = "{0} - HAVE FUN!",
        ["toast.poor"] = "Not enough chips ({0} needed)",
        ["toast.removed"] = "Casino items stay at the airport ({0} returned)",
        ["wheel.name"] = "WHEEL OF FORTUNE",
        ["wheel.spin"] = "SPIN THE WHEEL  ({0} CHIPS)  |  YOU HAVE {1}",
        ["wheel.busy"] = "SPINNING...",
        ["wheel.win"] = "+{0} CHIPS!",
        ["wheel.lose"] = "X - NO LUCK THIS TIME",
        ["npc.talk"] = "TALK",
        ["npc.cashier.0"] = "Coins on the carpet? Bring them here, I'll turn them into chips.",
        ["npc.cashier.1"] = "Ten chips per coin. Fair and square. Mostly.",
        ["npc.cashier.2"] = "The balloons are very popular. Don't ask why.",
        ["npc.cashier.3"] = "Big winners shop here. Small winners too.",
        ["npc.cashier.exchange"] = "There you go: {0} chips. Good luck!",
        ["npc.cashier.bought"] = "One {0}, coming right up!",
        ["npc.cashier.poor"] = "Sorry, not enough chips for that one.",
        ["npc.bartender.0"] = "What'll it be? Mountain water on the rocks?",
        ["npc.bartender.1"] = "I've seen people lose everything at the wheel. Then win it back.",
        ["npc.bartender.2"] = "The VIP tables? Fifty chips a pop. Bring friends.",
        ["npc.bartender.3"] = "No climbing on the bar, please.",
        ["npc.bouncer.0"] = "Welcome to the PEAK CASINO. Behave.",
        ["npc.bouncer.1"] = "Coins lie around in here. Finders keepers.",
        ["npc.bouncer.2"] = "The cashier is on the left side. Can't miss it.",
        ["npc.bouncer.3"] = "I'm watching you, scout.",
        ["npc.dealer.0"] = "Place your bets!",
        ["npc.dealer.1"] = "The house always wins. Usually.",
        ["npc.dealer.2"] = "Take a seat, there's always room for one more.",
        ["npc.dealer.3"] = "No more bets... just kidding, go ahead.",
        ["npc.blackjack.0"] = "Hit me! ...wait, not literally.",
        ["npc.blackjack.1"] = "I always stand on seventeen. Always.",
        ["npc.blackjack.2"] = "Want my seat? Just step up, I'll watch.",
        ["npc.blackjack.3"] = "The dealer is on a hot streak tonight.",
        ["npc.roulette.0"] = "Seventeen. It's always seventeen.",
        ["npc.roulette.1"] = "Red, red, red... come on, red!",
        ["npc.roulette.2"] = "I put everything on zero once. Once.",
        ["npc.roulette.3"] = "Room for one more, step right up.",
        ["npc.slots.0"] = "Shh, this machine is about to pay out. I can feel it.",
        ["npc.slots.1"] = "Three sevens. That's all I ask.",
        ["npc.slots.2"] = "Want this machine? Go ahead, I'll take a break.",
        ["npc.slots.3"] = "Skulls again?!",
        ["npc.guest.0"] = "Have you tried the wheel of fortune?",
        ["npc.guest.1"] = "I came for the mountain. I stayed for the slots.",
        ["npc.guest.2"] = "Check the BAGHOLDERS board - I'm almost on it!",
        ["npc.guest.3"] = "Nice view up there? I wouldn't know.",
        ["npc.guest.4"] = "The VIP lounge is in the back. Fancy!",
        ["npc.guest.5"] = "Found three coins under a palm. Lucky day.",
        ["npc.performer.0"] = "Thank you, PEAK!",
        ["npc.performer.1"] = "This one's for the high rollers!",
        ["npc.performer.2"] = "Don't stop spinning!",
        ["npc.performer.3"] = "Encore? Okay!",
        ["board.empty"] = "NO BAGHOLDERS YET",
        ["board.row"] = "{0}. {1}<pos=72%>{2}"
    };
}
