/*
 * Plays the casino's economy the way a player would. Tests walk onto coins, open the cashier
 * dialog at the cage or at its second attendant, and pick options by number key or by clicking the
 * middle of a drawn row. They then check Wallet, the labels drawn this frame, spawned items and
 * the captured log. Every test starts from a freshly built Airport casino through Casino, and some
 * first fix the chip balance with ChipsTo. Row and Click find options by their labels, so they
 * rely on every option row's text starting with a digit.
 */
using System;
using System.Linq;
using PeakCasino.Economy;
using PeakCasino.Npcs;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>Coins, the cashier's dialog, exchange, shop, removal of bought items and the leaderboard.</summary>
    public class EconomyTests
    {
        /// <summary>
        /// Values paid by Coin_0, Coin_1 and Coin_2 in that order, and the coin test indexes both
        /// with the same i. They add up to 9, which is the lower bound the exchange test asserts
        /// after collecting all three.
        /// </summary>
        private static readonly int[] CoinValues = { 1, 3, 5 };

        /// <summary>The built casino at the Airport, in English, with no dialog left open.</summary>
        private static void Casino()
        {
            World.Airport();
            // Fails early if a dialog is still open after the rebuild, because later checks read
            // every label drawn on screen.
            Assert.False(NpcDialog.IsOpen);
        }

        /// <summary>
        /// Joins the text of every label drawn this frame, one per line, so Contains checks match
        /// any visible text, toasts included.
        /// </summary>
        private static string Screen() => string.Join("\n", GUI.Labels.Select(l => l.Text));

        /// <summary>The option row whose label contains the text (the row's label starts with its number).</summary>
        private static GUI.DrawnLabel Row(string text)
            => GUI.Labels.Single(l => char.IsDigit(l.Text[0]) && l.Text.Contains(text, StringComparison.Ordinal));

        private static void Click(string text)
        {
            // Clicks the centre of the row's rectangle: for a row at x 100 with width 200, the
            // click lands at x 200.
            Rect r = Row(text).Position;
            GameWorld.Click(r.x + r.width / 2f, r.y + r.height / 2f);
        }

        /// <summary>
        /// Uses transform.Find under CoinField rather than GameObject.Find, because GameObject.Find
        /// only returns active objects and a collected coin is hidden.
        /// </summary>
        private static GameObject Coin(int i) => GameObject.Find("PeakCasino/CoinField").transform.Find("Coin_" + i).gameObject;

        private static Cashier Desk() => UnityEngine.Object.FindFirstObjectByType<Cashier>();

        private static void OpenDesk()
        {
            // The player walks to the cage before using it, because Use only reaches objects
            // within interaction range.
            GameWorld.Goto("CashierCage");
            GameWorld.Use("CashierCage");
            Assert.True(NpcDialog.IsOpen);
        }

        /// <summary>Buys the shop's first offer at the desk and walks off from the dialog.</summary>
        private static void BuyFirstOffer()
        {
            OpenDesk();
            // Key 2 opens the shop, key 1 buys its first offer and Escape closes the dialog. The
            // shop test shows that first offer is the Marshmallow at 20 chips.
            GameWorld.Key(KeyCode.Alpha2);
            GameWorld.Key(KeyCode.Alpha1);
            GameWorld.Key(KeyCode.Escape);
        }

        /// <summary>Sets the chip balance as a win or a loss at a game would.</summary>
        private static void ChipsTo(int chips)
        {
            // Subtracting the current balance and then adding the target sets it exactly: with 37
            // chips and a target of 100, it adds -37 and then 100.
            Wallet.AddChips(-Wallet.Chips);
            Wallet.AddChips(chips);
        }

        /// <summary>
        /// Counts carried items whose description ends with the item name in parentheses, such as
        /// "(Marshmallow)", compared case-sensitively.
        /// </summary>
        private static int Count(string itemName) => GameWorld.Items().Count(s => s.EndsWith($"({itemName})", StringComparison.Ordinal));

        [Fact]
        public void CoinsPayTheirValueWithAToastHideAndReturnAfterSixToFourteenSeconds()
        {
            Casino();
            for (int i = 0; i < CoinValues.Length; i++)
            {
                int before = Wallet.Coins;
                GameWorld.Goto("Coin_" + i);
                // Walking onto a coin is enough to collect it; no Use is needed, and each coin
                // adds its value from CoinValues.
                Assert.Equal(before + CoinValues[i], Wallet.Coins);
                Assert.Contains($"+{CoinValues[i]} COINS  ({Wallet.Coins})", Screen());
                Assert.False(Coin(i).activeSelf);
            }
            // Moves the player away from the coin field, so a returning coin is not collected
            // again the moment it reappears.
            GameWorld.Goto(new Vector3(0f, 0f, 100f));
            // 5.9 s is under the six-second minimum, so all three coins must still be hidden.
            // After 5.9 + 8.3 = 14.2 s, past the fourteen-second maximum, all must be back.
            GameWorld.Wait(5.9f);
            Assert.All(CoinValues.Select((_, i) => Coin(i)), c => Assert.False(c.activeSelf));
            GameWorld.Wait(8.3f);
            Assert.All(CoinValues.Select((_, i) => Coin(i)), c => Assert.True(c.activeSelf));
        }

        [Fact]
        public void CashierDialogOpensAtTheCageOrItsNpcWithTheBalanceAndChoosesByKeyAndClick()
        {
            Casino();
            OpenDesk();
            Assert.Contains("Welcome to the PEAK CASINO!", Screen());
            Assert.Contains($"You have {Wallet.Coins} coins and {Wallet.Chips} chips.", Screen());
            // Key 3 is the help option, which explains the exchange rate.
            GameWorld.Key(KeyCode.Alpha3);
            Assert.Contains("I'll give you 10 chips per coin", Screen());
            GameWorld.Key(KeyCode.Escape);
            Assert.False(NpcDialog.IsOpen);
            // Closing the dialog removes every label it drew.
            Assert.Empty(GUI.Labels);

            // The desk's second cashier serves the same desk.
            string attendant = UnityEngine.Object.FindObjectsByType<NpcTalk>(FindObjectsSortMode.InstanceID).First(t => t.Desk != null && t.gameObject != t.Desk.Attendant.gameObject).name;
            GameWorld.Goto(attendant);
            GameWorld.Use(attendant);
            Assert.Contains("Welcome to the PEAK CASINO!", Screen());
            Click("How does this work?");
            Assert.Contains("I'll give you 10 chips per coin", Screen());
            Click("Bye!");
            Assert.False(NpcDialog.IsOpen);
        }

        [Fact]
        public void CashierDialogClosesBeyondFiveMetresAndWhenThePlayerDies()
        {
            Casino();
            Vector3 anchor = Desk().transform.position;
            OpenDesk();
            // The character's centre is 1 m above its feet: 4.8 m aside is 4.9 m, 5.2 m aside 5.3 m.
            GameWorld.Goto(anchor + new Vector3(4.8f, 0f, 0f));
            Assert.True(NpcDialog.IsOpen);
            GameWorld.Goto(anchor + new Vector3(5.2f, 0f, 0f));
            Assert.False(NpcDialog.IsOpen);

            OpenDesk();
            // Dying closes the dialog, and the cage then refuses to be used. Revive restores the
            // player for the tests that follow.
            GameWorld.Die();
            Assert.False(NpcDialog.IsOpen);
            Assert.EndsWith("(not interactible now)", GameWorld.Use("CashierCage"));
            GameWorld.Revive();
        }

        [Fact]
        public void ExchangeTurnsAllCoinsIntoTenChipsEachAndIsDisabledWithoutCoins()
        {
            Casino();
            for (int i = 0; i < CoinValues.Length; i++) GameWorld.Goto("Coin_" + i);
            int coins = Wallet.Coins, chips = Wallet.Chips;
            // The three coins alone give 1 + 3 + 5 = 9, so the bound holds even with no coins left
            // over from earlier.
            Assert.True(coins >= 9);
            OpenDesk();
            // With 9 coins and 0 chips, key 1 exchanges everything for 90 chips and empties the
            // coin balance.
            GameWorld.Key(KeyCode.Alpha1);
            Assert.Equal(0, Wallet.Coins);
            Assert.Equal(chips + coins * 10, Wallet.Chips);
            Assert.Contains($"+{coins * 10} CHIPS", Screen());
            Assert.Contains($"There you go: {coins * 10} chips.", Screen());

            // With no coins left, the exchange row reads NO COINS and is drawn at under half
            // alpha. Pressing 1 again changes nothing, and the previous reply stays on screen.
            GUI.DrawnLabel none = Row("NO COINS");
            Assert.True(none.Color.a < 0.5f);
            GameWorld.Key(KeyCode.Alpha1);
            Assert.Equal(chips + coins * 10, Wallet.Chips);
            Assert.Contains($"There you go: {coins * 10} chips.", Screen());
        }

        [Fact]
        public void ShopPagesSellAffordableItemsAndThrowThemOutBesideTheCounter()
        {
            Casino();
            ChipsTo(100);
            OpenDesk();
            GameWorld.Key(KeyCode.Alpha2);
            Assert.Contains("(page 1/3)", Screen());
            // Page 1 shows eight numbered rows, offers and navigation together.
            Assert.Equal(8, GUI.Labels.Count(l => char.IsDigit(l.Text[0])));
            Assert.Contains("Big Lollipop  -  40 chips", Screen());
            Click("More items...");
            Assert.Contains("(page 2/3)", Screen());
            // At exactly 100 chips, the 200-chip offer is dimmed and the 100-chip Lantern is drawn
            // at full alpha, so a balance equal to the price counts as affordable.
            GUI.DrawnLabel poor = Row("Balloon Bunch  -  200 chips  - NOT ENOUGH CHIPS");
            Assert.True(poor.Color.a < 0.5f);
            Assert.True(Row("Lantern  -  100 chips").Color.a > 0.9f);
            // Key 5 leaves the balance at 100, so the row it picks is not sold.
            GameWorld.Key(KeyCode.Alpha5);
            Assert.Equal(100, Wallet.Chips);
            // Key 7 leads from page 2 to page 3, the last page, which has no "More items..." row.
            GameWorld.Key(KeyCode.Alpha7);
            Assert.Contains("(page 3/3)", Screen());
            Assert.DoesNotContain("More items...", Screen());
            Click("Previous items...");
            Click("Previous items...");
            Assert.Contains("(page 1/3)", Screen());

            GameWorld.Key(KeyCode.Alpha1);
            // Buying the first offer takes 100 - 20 = 80 chips.
            Assert.Equal(80, Wallet.Chips);
            Assert.Contains("One Marshmallow, coming right up!", Screen());
            Assert.Contains("Marshmallow - HAVE FUN!", Screen());
            Item item = GameObject.Find("Marshmallow(Clone)").GetComponent<Item>();
            Transform desk = Desk().transform;
            // The bought item appears within 0.2 m of the desk's local point (-0.7, 1.3, 0.8) and
            // is pushed with the desk's forward times 1.2 plus one unit up, in world space.
            Assert.True(Vector3.Distance(item.transform.position, desk.TransformPoint(new Vector3(-0.7f, 1.3f, 0.8f))) < 0.2f);
            Assert.Equal(desk.forward * 1.2f + Vector3.up, item.lastForce);
            Click("Back");
            Assert.Contains("Anything else?", Screen());
            GameWorld.Key(KeyCode.Escape);
        }

        [Fact]
        public void BuyingChecksTheBalanceAgainWhenChipsWentElsewhere()
        {
            Casino();
            ChipsTo(20);
            OpenDesk();
            GameWorld.Key(KeyCode.Alpha2);
            Assert.True(Row("Marshmallow").Color.a > 0.9f);
            // Spending 5 chips after the page was drawn leaves 15, below the 20-chip price. Key 1
            // must check the balance again rather than trust the bright row, so nothing is spawned
            // and nothing is charged.
            Assert.True(Wallet.TrySpend(5));
            GameWorld.Key(KeyCode.Alpha1);
            Assert.Equal(15, Wallet.Chips);
            Assert.Contains("Sorry, not enough chips for that one.", Screen());
            Assert.Null(GameObject.Find("Marshmallow(Clone)"));
            GameWorld.Key(KeyCode.Escape);
        }

        [Fact]
        public void AnIslandTakesBackOneCarriedItemPerPurchaseAfterItsWait()
        {
            Casino();
            ChipsTo(100);
            BuyFirstOffer();
            GameWorld.Pickup("Marshmallow(Clone)");
            // One more marshmallow, found at the airport rather than bought.
            PhotonNetwork.InstantiateItemRoom("Marshmallow", GameWorld.Me.Center, Quaternion.identity, true);
            GameWorld.Pickup("Marshmallow(Clone)");
            Assert.Equal(2, Count("Marshmallow"));

            string log = World.Capture(() =>
            {
                GameWorld.LoadScene("Shore");
                // At 1.8 s after the island loads both marshmallows are still carried; by 2.2 s
                // one is gone. Only one is removed because only one was bought.
                GameWorld.Wait(1.8f);
                Assert.Equal(2, Count("Marshmallow"));
                GameWorld.Wait(0.4f);
            });
            Assert.Equal(1, Count("Marshmallow"));
            Assert.Contains("[Shop] 1 Casino-Item(s) beim Inselstart entfernt.", log);
            Assert.Contains("Casino items stay at the airport (1 returned)", Screen());
        }

        [Fact]
        public void TheTitleSceneForgetsPurchases()
        {
            Casino();
            ChipsTo(100);
            BuyFirstOffer();
            // Passing through Title clears the record of purchases. The marshmallow picked up
            // afterwards is kept, and no [Shop] line is logged.
            GameWorld.LoadScene("Title");
            GameWorld.LoadScene("Airport");
            PhotonNetwork.InstantiateItemRoom("Marshmallow", GameWorld.Me.Center, Quaternion.identity, true);
            GameWorld.Pickup("Marshmallow(Clone)");
            string log = World.Capture(() =>
            {
                GameWorld.LoadScene("Shore");
                GameWorld.Wait(3f);
            });
            Assert.Equal(1, Count("Marshmallow"));
            Assert.DoesNotContain("[Shop]", log);
        }

        [Fact]
        public void LeaderboardShowsYourChipsWithinASecondOfAChange()
        {
            Casino();
            string Board() => GameWorld.Texts().Single(t => t.StartsWith("PeakCasino/Leaderboard/", StringComparison.Ordinal));
            // The board's entry is the rank, the player name, a TextMeshPro pos tag at 72 % and
            // the chips with N0 grouping in the current culture, for example 1234 shown as 1,234
            // under en-US.
            Assert.Contains($"1. Tester<pos=72%>{Wallet.Chips:N0}", Board());
            Wallet.AddChips(7);
            // After AddChips, the board must show the new total within one second.
            GameWorld.Wait(1f);
            Assert.Contains($"1. Tester<pos=72%>{Wallet.Chips:N0}", Board());
        }
    }
}
