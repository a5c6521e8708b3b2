/*
 * Plays the coin store, purchases, piggy bank, promos, VIP levels and the hourly, daily and gift
 * bonuses through the host's typed commands (tap, wait, key, pause, resume), then checks the
 * rendered screen text, the saved data and live singletons. Each fact hands its static body to
 * Domain.Run. The bodies start from shared setups that build on one another: WithWelcomeGift, then
 * InLobby, then BackFromMachine, then BackFromMachineWithTheGiftPromo. Some tests switch purchase
 * approval, receipt verification, the culture, the time zone or the server clock, and each switch
 * is made before the action that reads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The coin store, piggy bank, promos, VIP, bonuses and gifts, played through the host's typed commands.</summary>
    public class StoreTests
    {
        /// <summary>
        /// The screen line showing the welcome gift on offer; InLobby's 125,000 coins include these
        /// 25,000.
        /// </summary>
        const string WELCOME_GIFT = "GiftBox(Clone)/Gifts/GiftItem(Clone)/Amount: 25,000";

        /// <summary>A new player in the lobby, the welcome gift collected (125,000 coins).</summary>
        static Game InLobby()
        {
            Game game = WithWelcomeGift();
            // The one-second wait lets the collect play out before callers read Coins or the
            // meter.
            game.Run("tap GiftBox(Clone)/Collect", "wait 1");
            return game;
        }

        /// <summary>
        /// A new player in the lobby with the welcome gift showing. The gift comes from the server in
        /// real time, which the boot's game time can outrun; then the lobby shows it at its next check
        /// for windows to show.
        /// </summary>
        static Game WithWelcomeGift()
        {
            var game = new Game();
            // WaitFor reports whether the line showed up; when it did not, the lobby is asked to
            // check its pop-ups again, and Until then waits for the line.
            if (!game.WaitFor(WELCOME_GIFT))
            {
                PromoManager.instance.TryShowingLobbyPopUps();
            }
            game.Until(WELCOME_GIFT);
            return game;
        }

        /// <summary>A new player back in the lobby after a first visit to the built-in machine.</summary>
        static Game BackFromMachine()
        {
            Game game = InLobby();
            // The lobby this returns to shows the daily bonus, which later helpers and tests
            // either spin or close with Escape.
            game.Run("tap ChinaSun", "wait 3", "key Escape", "wait 3");
            return game;
        }

        /// <summary>
        /// Reads the saved coin count, not the meter; tests check the meter separately through its
        /// screen text.
        /// </summary>
        static double Coins => DataPersister.instance._data.numCoins;

        /// <summary>
        /// Keeps the screen lines that start with path and returns each one's text after the first
        /// ": ", in screen order. For example,
        /// "CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy/Price: $99.99" gives "$99.99".
        /// </summary>
        static string[] Lines(Game game, string path) => game.Screen.Split('\n').Where(l => l.StartsWith(path)).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToArray();

        [Fact]
        public void StoreListsPackagesAndAPurchaseEndsUnpaid() => Domain.Run(StoreListsPackagesAndAPurchaseEndsUnpaidBody);

        static void StoreListsPackagesAndAPurchaseEndsUnpaidBody()
        {
            using var game = InLobby();
            game.Run("tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy", "wait 2");
            // The store opens on its coins page, so none of the VIP page's lines are on screen.
            Assert.DoesNotContain("CoinStore(Clone)/Vip/", game.Screen);
            // Counting the Coins lines shows that six packages are listed.
            Assert.Equal(6, Lines(game, "CoinStore(Clone)/Packages/CoinPackage(Clone)/Coins").Length);
            // The $99.99 package's total, bonus and VIP lines are checked on the same screen as
            // its price.
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Total: 75,000,000 coins", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Symbol: +", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Bonus: 400%", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Vip: +1,500 VIP POINTS", game.Screen);
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy/Price: $99.99", game.Screen);

            // the spinner turns, in the settings' style, until the store answers
            Assert.True(Host.GameHost.Tap("CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy"));
            Assert.NotNull(UnityEngine.GameObject.Find("CoinStore(Clone)/Spinner/Default"));
            game.Run("wait 1");
            Assert.Null(UnityEngine.GameObject.Find("CoinStore(Clone)/Spinner"));
            // Purchase approval is not switched on in this test, so the store reports that no
            // payment was made.
            Assert.Contains("CoinStore(Clone)/Error: Purchase not completed: no payment was made.", game.Screen);
            // The balance and meter stay at the lobby's 125,000, and no owed sku is left for a
            // later restore.
            Assert.Equal(125000, Coins);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 125,000", game.Screen);
            Assert.False(IAPManager.instance.HasOwedSku("coin99_99"));
        }

        [Fact]
        public void StoreOpensFromTheMachine() => Domain.Run(StoreOpensFromTheMachineBody);

        static void StoreOpensFromTheMachineBody()
        {
            using var game = InLobby();
            // BuyCredits is the machine's way into the store; the store's banner confirms that it
            // opened.
            game.Run("tap ChinaSun", "wait 3", "tap BuyCredits", "wait 2");
            Assert.Contains("CoinStore(Clone)/Banner: COIN STORE", game.Screen);
            game.Run("tap CoinStore(Clone)/Close", "wait 1");
            Assert.DoesNotContain("CoinStore(Clone)", game.Screen);
        }

        [Fact]
        public void RestoreFindsNothingOwed() => Domain.Run(RestoreFindsNothingOwedBody);

        static void RestoreFindsNothingOwedBody()
        {
            using var game = InLobby();
            // With nothing bought, Restore ends in the failure dialog.
            game.Run("wait 30", "tap TopBar(Clone)/slot-options-lobby/Options", "wait 1", "tap Options(Clone)/Restore", "wait 1");
            Assert.Contains("GenericDialog(Clone)/Title: Restore Purchases Failed", game.Screen);
            Assert.Contains("GenericDialog(Clone)/Body: We couldn't find any purchases to be restored.", game.Screen);
        }

        [Fact]
        public void APaidAndVerifiedPurchaseGivesItsCoinsAndVipPoints() => Domain.Run(APaidAndVerifiedPurchaseGivesItsCoinsAndVipPointsBody);

        static void APaidAndVerifiedPurchaseGivesItsCoinsAndVipPointsBody()
        {
            using var game = InLobby();
            // Both switches are on: the store approves the payment and the server accepts the
            // receipt. The shady-player test turns on only the first.
            Prime31.GoogleIAB.TestApprovePurchases(true);
            game.Host.Server.SetReceiptsVerified(true);
            game.Run("tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy", "wait 2", "tap CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy");
            game.Until("CoinStorePostPurchase(Clone)/Coins: 75,000,000");
            // Worked: 125,000 + 75,000,000 = 75,125,000 coins in the save.
            Assert.Equal(125000 + 75000000, Coins);
            Assert.Contains("CoinStorePostPurchase(Clone)/Vip/Awarded: +1,500 VIP POINTS", game.Screen);
            // The 1,500 awarded points pass the 1,000 that Bronze needs for the next level, so the
            // top bar moves to Silver.
            Assert.Contains("TopBar(Clone)/Vip/Level: SILVER", game.Screen);
            Assert.Equal(1, DataPersister.instance._data.numPurchases);
            Assert.False(IAPManager.instance.HasOwedSku("coin99_99"));
            // The coin fountain plays while the post-purchase window is up; collecting the coins
            // removes it.
            Assert.NotNull(UnityEngine.GameObject.Find("CoinFountain(Clone)"));
            game.Run("wait 2", "tap CoinStorePostPurchase(Clone)/Collect", "wait 2");
            Assert.DoesNotContain("CoinStorePostPurchase(Clone)", game.Screen);
            Assert.Null(UnityEngine.GameObject.Find("CoinFountain(Clone)"));
        }

        [Fact]
        public void AShadyPlayersPaidPurchaseIsNotGivenWithoutAVerifiedReceipt() => Domain.Run(AShadyPlayersPaidPurchaseIsNotGivenWithoutAVerifiedReceiptBody);

        static void AShadyPlayersPaidPurchaseIsNotGivenWithoutAVerifiedReceiptBody()
        {
            using var game = InLobby();
            Prime31.GoogleIAB.TestApprovePurchases(true);
            // Receipt verification is not switched on in this test; with the shady flag set, the
            // approved payment is not turned into coins.
            DataPersister.instance._data.shady = true;
            game.Run("tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy", "wait 2", "tap CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy");
            // Until is given only the start of the error line.
            game.Until("CoinStore(Clone)/Error: receipt not verified:");
            Assert.Equal(125000, Coins);
            Assert.Equal(0, DataPersister.instance._data.numPurchases);
        }

        [Fact]
        public void PiggyBankFillsWithBetsAndItsPurchaseEndsUnpaid() => Domain.Run(PiggyBankFillsWithBetsAndItsPurchaseEndsUnpaidBody);

        static void PiggyBankFillsWithBetsAndItsPurchaseEndsUnpaidBody()
        {
            using var game = InLobby();
            game.Run("tap ChinaSun", "wait 3");
            // small wins only: free spins would leave a spin unpaid
            Game.StopReelsAt(Game.THREE_TENS);
            // Worked: two spins at a bet of 100 keep 5% each, 5 + 5 = 10, so the first level's
            // 10,000 becomes 10,010.
            game.SpinAndSettle();
            game.SpinAndSettle();
            game.Run("tap TopBar(Clone)/Piggy", "wait 2");
            // The first level starts at 10,000 coins and keeps 5% of each bet of 100.
            Assert.Contains("PiggyBank(Clone)/Coins: 10,010", game.Screen);
            Assert.Contains("PiggyBank(Clone)/Break/Text: BREAK NOW FOR $4.99", game.Screen);
            Assert.Contains("PiggyBank(Clone)/Vip: +30 VIP POINTS", game.Screen);

            double coins = Coins;
            // Without approval the break is not paid: the bank keeps 10,010, the balance is
            // unchanged and no break is counted.
            game.Run("tap PiggyBank(Clone)/Break", "wait 2");
            Assert.Contains("PiggyBank(Clone)/Coins: 10,010", game.Screen);
            Assert.Equal(coins, Coins);
            Assert.Equal(0, DataPersister.instance._data.piggyBankBreaks);
        }

        [Fact]
        public void APaidPiggyBankGivesItsCoinsAndMovesToTheNextLevel() => Domain.Run(APaidPiggyBankGivesItsCoinsAndMovesToTheNextLevelBody);

        static void APaidPiggyBankGivesItsCoinsAndMovesToTheNextLevelBody()
        {
            using var game = InLobby();
            Prime31.GoogleIAB.TestApprovePurchases(true);
            game.Host.Server.SetReceiptsVerified(true);
            game.Run("tap TopBar(Clone)/Piggy", "wait 2", "tap PiggyBank(Clone)/Break");
            // No spins were made, so the first level pays its bare 10,000: 125,000 + 10,000 =
            // 135,000.
            game.Until("CoinStorePostPurchase(Clone)/Coins: 10,000");
            Assert.Equal(125000 + 10000, Coins);
            Assert.Equal(1, DataPersister.instance._data.piggyBankBreaks);
            game.Run("wait 1", "tap CoinStorePostPurchase(Clone)/Collect", "wait 1", "tap TopBar(Clone)/Piggy", "wait 2");
            // After a paid break the bank moves to the next level, which starts at 25,000 coins
            // and costs $9.99.
            Assert.Contains("PiggyBank(Clone)/Coins: 25,000", game.Screen);
            Assert.Contains("PiggyBank(Clone)/Break/Text: BREAK NOW FOR $9.99", game.Screen);
        }

        [Fact]
        public void ThePlayersPromoShowsAndItsBuffRaisesWinsWhileItLasts() => Domain.Run(ThePlayersPromoShowsAndItsBuffRaisesWinsWhileItLastsBody);

        static void ThePlayersPromoShowsAndItsBuffRaisesWinsWhileItLastsBody()
        {
            using var game = BackFromMachineWithTheGiftPromo();
            double coins = Coins;
            game.Run("tap Window(Clone)/CollectButton", "wait 1");
            // Collecting the gift promo adds 10,000 coins and, for this new player, brings the VIP
            // total to 10 points.
            Assert.Equal(coins + 10000, Coins);
            Assert.Equal(10, Brain.instance._vipManagerModel.GetTotalPoints());
            Assert.DoesNotContain("Window(Clone)/CollectButton", game.Screen);
            StartTheStreakPromo(game);

            game.Run("tap ChinaSun", "wait 3");
            // A ratio of 1.2 is the promo's +20% on coin wins.
            Assert.Equal(1.2, WinOfAForcedWinSpin(game), 6);
            // An hour later, by the server's clock, the buff is over (the server stand-in's clock moves on too, so a time
            // check still on its way does not take the game back).
            Func<DateTime> clock = game.Host.Server.Clock;
            game.Host.Server.Clock = () => clock().AddMinutes(61);
            ServerTimeManager.instance.SetServerTime(ServerTimeManager.instance.GetServerTimeUtcNow().AddMinutes(61));
            // With the hour over, a forced win pays exactly its paylines again.
            Assert.Equal(1.0, WinOfAForcedWinSpin(game), 6);
        }

        /// <summary>Back from a first visit to the machine, the daily wheel collected: the server's promo for the player shows.</summary>
        static Game BackFromMachineWithTheGiftPromo()
        {
            Game game = BackFromMachine();
            // Spinning and collecting the daily wheel clears the way for the lobby's promo window.
            game.Run("tap DailyBonus(Clone)/Wheel/Spin", "wait 5", "tap DailyBonus(Clone)/Wheel/Popup/PopUp/Collect");
            // The Gold players' gift is not for a Bronze player; the gift for all is.
            game.Until("Window(Clone)/Title: A GIFT FOR YOU: 10,000 COINS AND +20% ON COIN WINS FOR AN HOUR!");
            game.Run("wait 1");
            return game;
        }

        /// <summary>The server's daily streak promo, which shows once the gift promo is closed, started.</summary>
        static void StartTheStreakPromo(Game game)
        {
            // The streak promo opens only after the gift promo's window closes, so this waits for
            // its button before tapping it.
            game.Until("Window(Clone)/StartButton");
            game.Run("wait 1", "tap Window(Clone)/StartButton", "wait 1");
        }

        /// <summary>A forced win's payout over what its paylines pay at the bet.</summary>
        static double WinOfAForcedWinSpin(Game game)
        {
            SlotMachineModel model = SlotMachine.instance._model;
            // The override makes the next spin a win, so the paylines have something to pay.
            model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Win };
            game.SpinAndSettle();
            // Each payline result's payout is a multiple of the bet, so the sum of payout times
            // the last bet is what the lines pay before any buff.
            double paylines = model._currentPaylineResults.Sum(r => r._payOut * model._lastBetAmount);
            // This guards the division below against a zero total.
            Assert.True(paylines > 0);
            // Example: lines paying 500 with a total payout of 600 give 1.2.
            return model._currentSpinResultSummary._totalPayout / paylines;
        }

        [Fact]
        public void SalePricesShowInTheStore() => Domain.Run(SalePricesShowInTheStoreBody);

        static void SalePricesShowInTheStoreBody()
        {
            using var game = BackFromMachineWithTheGiftPromo();
            game.Run("tap Window(Clone)/CollectButton", "wait 1");
            StartTheStreakPromo(game);
            game.Run("tap TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy");
            // Opening the store after the streak promo has started brings up the sale promo first.
            game.Until("Window(Clone)/Title: COIN SALE: UP TO 60% OFF EVERY COIN PACKAGE!");
            game.Run("wait 1", "tap Window(Clone)/ShopNow");
            game.Until("CoinStore(Clone)/Sale/Percent: 50%");
            Assert.Contains("CoinStore(Clone)/Sale/Type: discount", game.Screen);
            // Assert.Equal compares in order, so the expected prices follow the order of the lines
            // on the screen, not the price order.
            Assert.Equal(new[] { "$0.99", "$1.99", "$19.99", "$4.99", "$49.99", "$9.99" }, Lines(game, "CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy/Price"));
            // Each of the six discounted packages also shows its old price.
            Assert.Equal(6, Lines(game, "CoinStore(Clone)/Packages/CoinPackage(Clone)/Buy/OldPrice").Length);
            // The discount changes prices only; the package's coin total stays at 75,000,000.
            Assert.Contains("CoinStore(Clone)/Packages/CoinPackage(Clone)/Total: 75,000,000 coins", game.Screen);
        }

        [Fact]
        public void VipLevelAndPointsShowInTheTopBarAndTheVipWindow() => Domain.Run(VipLevelAndPointsShowInTheTopBarAndTheVipWindowBody);

        static void VipLevelAndPointsShowInTheTopBarAndTheVipWindowBody()
        {
            using var game = InLobby();
            // A new player starts at Bronze, 1,000 points short of the next level.
            Assert.Contains("TopBar(Clone)/Vip/Level: BRONZE", game.Screen);
            game.Run("tap TopBar(Clone)/Vip", "wait 1");
            Assert.Contains("VipMain(Clone)/ToNext: 1,000 to next VIP level", game.Screen);
            Assert.Contains("VipMain(Clone)/Levels/VipLevelInfo(Clone)/Status: Current VIP Level", game.Screen);
            // Four VIP level entries are listed.
            Assert.Equal(4, Lines(game, "VipMain(Clone)/Levels/VipLevelInfo(Clone)/Name").Length);
            game.Run("tap VipMain(Clone)/Close", "wait 1");

            // Worked: 1,200 points pass Silver's 1,000. The 3,800 left below means the next level
            // starts at 5,000 (5,000 - 1,200).
            Brain.instance._vipManagerModel.AddPointsNoMult(1200, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow());
            game.Run("wait 1");
            Assert.Contains("TopBar(Clone)/Vip/Level: SILVER", game.Screen);
            game.Run("tap TopBar(Clone)/Vip", "wait 1");
            Assert.Contains("VipMain(Clone)/Badge/Level: SILVER", game.Screen);
            Assert.Contains("VipMain(Clone)/ToNext: 3,800 to next VIP level", game.Screen);
        }

        [Fact]
        public void TheStoreClosedOutOfCoinsOffersTheDueHourlyBonus() => Domain.Run(TheStoreClosedOutOfCoinsOffersTheDueHourlyBonusBody);

        static void TheStoreClosedOutOfCoinsOffersTheDueHourlyBonusBody()
        {
            using var game = InLobby();
            // 900 seconds is the fifteen minutes that the first hourly timer counts down (00:14:xx
            // shortly after boot).
            game.Run("wait 900", "tap ChinaSun", "wait 3");
            // Adds the difference, possibly negative, so the balance ends at exactly 50 coins.
            Brain.instance._credits.AddCredits(50 - Coins, true);
            // Closing the store while short of coins brings up the due hourly bonus.
            game.Run("tap BuyCredits", "wait 2", "tap CoinStore(Clone)/Close", "wait 2");
            Assert.Contains("HourlyBonus(Clone)/Bonus/Title: YOUR HOURLY BONUS IS READY!", game.Screen);
            game.Run("tap HourlyBonus(Clone)/Bonus/Collect", "wait 3");
            // The first hourly bonus pays 2,000: 50 + 2,000 = 2,050.
            Assert.Equal(50 + 2000, Coins);
            Assert.DoesNotContain("HourlyBonus(Clone)", game.Screen);
        }

        [Fact]
        public void ARateButtonTakesTheHourlyTimersPlaceOnceAskedUntilRated() => Domain.Run(RateButtonBody);

        static void RateButtonBody()
        {
            // a player not asked yet sees the timer (HourlyBonusCountsDownThenPaysOnce); this one is asked, as after a big win, and puts it off
            using var game = InLobby();
            // Opens the rate window directly, as the game does when it asks; choosing Later keeps
            // the RATE US button in the timer's place.
            UiManager.instance.ShowReviewScreen(true);
            game.Run("wait 1", "tap RateUs(Clone)/Later", "wait 2");
            Assert.Contains("BottomBar(Clone)/Bonus/Review/Text: RATE US", game.Screen);
            Assert.DoesNotContain("BottomBar(Clone)/Bonus/Store/Timer", game.Screen);
            game.Run("tap BottomBar(Clone)/Bonus/Review", "wait 1");
            Assert.Contains("RateUs(Clone)/Message: Enjoying the game? Please rate us!", game.Screen);
            // Never removes the rate button, and the bonus timer comes back still inside its first
            // fifteen minutes.
            game.Run("tap RateUs(Clone)/Never", "wait 2");
            WhileConnectShows(game);
            Assert.DoesNotContain("BottomBar(Clone)/Bonus/Review", game.Screen);
            Assert.Matches("BottomBar\\(Clone\\)/Bonus/Store/Timer: 00:1\\d:\\d\\d", game.Screen);
        }

        [Fact]
        public void HourlyBonusCountsDownThenPaysOnce() => Domain.Run(HourlyBonusCountsDownThenPaysOnceBody);

        static void HourlyBonusCountsDownThenPaysOnceBody()
        {
            using var game = InLobby();
            WhileConnectShows(game);
            // The first timer reads 00:14:4x or 00:14:5x, the fifteen minutes less the time since
            // boot.
            Assert.Matches("BottomBar\\(Clone\\)/Bonus/Store/Timer: 00:14:[45]\\d", game.Screen);
            game.Run("tap BottomBar(Clone)/Bonus/Store", "wait 2");
            Assert.Contains("CoinStore(Clone)/Banner: COIN STORE", game.Screen);
            game.Run("tap CoinStore(Clone)/Close", "wait 900");
            Assert.Contains("BottomBar(Clone)/Bonus/Collect/Text: COLLECT HOURLY BONUS!", game.Screen);
            // the server's time, fetched again, has moved on with the game's
            game.Run("pause", "resume");
            for (int i = 0; i < 100 && !ServerTimeManager.instance._hasServerTime; i++) game.Run("wait 0.1");
            game.Run("wait 2");
            Assert.Contains("BottomBar(Clone)/Bonus/Collect/Text: COLLECT HOURLY BONUS!", game.Screen);
            // Collect is tapped twice, but the balance gains only one 2,000 bonus: 125,000 + 2,000
            // = 127,000.
            game.Run("tap BottomBar(Clone)/Bonus/Collect", "wait 3", "tap BottomBar(Clone)/Bonus/Collect", "wait 3");
            Assert.Equal(125000 + 2000, Coins);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 127,000", game.Screen);
            WhileConnectShows(game);
            // After a collect the timer restarts from the hour, so it reads 00:59:4x or 00:59:5x.
            Assert.Matches("BottomBar\\(Clone\\)/Bonus/Store/Timer: 00:59:[45]\\d", game.Screen);
        }

        /// <summary>The bonus's connect button takes turns with its timer and store button.</summary>
        static void WhileConnectShows(Game game)
        {
            // Waits at most twelve seconds for the connect button to give way.
            for (int i = 0; i < 12 && game.Screen.Contains("BottomBar(Clone)/Bonus/Facebook"); i++) game.Run("wait 1");
        }

        [Fact]
        public void DailyWheelPaysTheDrawnSliceOnce() => Domain.Run(DailyWheelPaysTheDrawnSliceOnceBody);

        static void DailyWheelPaysTheDrawnSliceOnceBody()
        {
            using var game = InLobby();
            // A phone that writes decimals with a comma, and the wheel's data written with dots.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            TuningDataManager._data._dailyWheelData = "0.5,2,3,5,10,20\n30,25,20,13,8,4\n5,2";
            game.Run("tap ChinaSun", "wait 3", "key Escape", "wait 3");
            Assert.Equal(new[] { "2,5K", "10K", "15K", "25K", "50K", "100K" }, Lines(game, "DailyBonus(Clone)/Wheel/Wheel/Slice"));
            // The winning slice is already chosen before the spin, so the prize can be read from
            // the controller.
            double prize = DailyGiftController.instance._prizes[DailyGiftController.instance._winningIndex];
            game.Run("tap DailyBonus(Clone)/Wheel/Spin", "wait 5");
            // prize.ToString("N0") uses the de-DE culture set above, so the expected text carries
            // the same separators as the game's.
            Assert.Contains("DailyBonus(Clone)/Wheel/Popup/PopUp/Coins: <sprite=0>" + prize.ToString("N0"), game.Screen);
            game.Run("tap DailyBonus(Clone)/Wheel/Popup/PopUp/Collect", "wait 3");
            Assert.Equal(125000 + prize, Coins);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: " + (125000 + prize).ToString("N0"), game.Screen);
            // Once collected the gift is no longer ready, and the bottom bar counts down to the
            // next one.
            Assert.False(DailyGiftController.instance._IsGiftReady);
            Assert.Matches("BottomBar\\(Clone\\)/Daily/Text: \\d\\d:\\d\\d:\\d\\d", game.Screen);
        }

        [Fact]
        public void DailyWheelClosedByBackShowsItsPrizeOnTheMeter() => Domain.Run(DailyWheelClosedByBackShowsItsPrizeOnTheMeterBody);

        static void DailyWheelClosedByBackShowsItsPrizeOnTheMeterBody()
        {
            using var game = BackFromMachine();
            // BackFromMachine leaves the wheel up, and its prize is read before the Escape that
            // closes it.
            double prize = DailyGiftController.instance._totalBonus;
            game.Run("key Escape", "wait 3");
            Assert.DoesNotContain("DailyBonus(Clone)", game.Screen);
            // Closing the wheel with Escape still pays its prize onto the meter.
            Assert.Equal(125000 + prize, Coins);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: " + (125000 + prize).ToString("N0"), game.Screen);
        }

        [Fact]
        public void DailyGiftPaysItsTableOnce() => Domain.Run(DailyGiftPaysItsTableOnceBody);

        static void DailyGiftPaysItsTableOnceBody()
        {
            // On a device east of UTC (TimeZoneInfo reads TZ again once its cache is cleared).
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Tokyo is ahead of UTC, so the device's midnight differs from UTC's. The finally
            // block restores the old TZ and clears the cache again so later tests see the original
            // zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                using var game = InLobby();
                // With the wheel switched off, the plain daily bonus of 5,000 shows instead.
                GameSettings.instance._asset._useDailyWheel._value = false;
                game.Run("tap ChinaSun", "wait 3", "key Escape", "wait 3");
                Assert.Contains("DailyBonus(Clone)/Bonus/Title: DAILY BONUS", game.Screen);
                Assert.Contains("DailyBonus(Clone)/Bonus/Total: 5,000", game.Screen);
                // The bottom bar's Daily collect after the window's collect pays nothing more: the
                // balance ends at 130,000.
                game.Run("tap DailyBonus(Clone)/Bonus/Collect", "wait 3", "tap BottomBar(Clone)/Daily/Collect", "wait 3");
                Assert.Equal(125000 + 5000, Coins);
                Assert.DoesNotContain("DailyBonus(Clone)", game.Screen);
                // The next gift is due at the device's midnight.
                DateTime now = ServerTimeManager.instance.GetServerTimeUtcNow().ToLocalTime();
                // The countdown text parses as a TimeSpan, hh:mm:ss.
                TimeSpan shown = TimeSpan.Parse(Lines(game, "BottomBar(Clone)/Daily/Text").Single());
                // The time left until the next local midnight, less the shown countdown, must be
                // within two seconds either way.
                Assert.InRange((now.Date.AddDays(1) - now - shown).TotalSeconds, -2, 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void DailyStreakRewardPaysItsDayOnce() => Domain.Run(DailyStreakRewardPaysItsDayOnceBody);

        static void DailyStreakRewardPaysItsDayOnceBody()
        {
            // The streak is written to the save before the welcome gift is collected; collecting
            // it then brings up the streak window.
            using var game = WithWelcomeGift();
            // A three-day streak promo bought yesterday (its days as the promo validated them): today is its second day.
            PromoInfo.ComboInfo[] days = new[] { 1000d, 2000d, 3000d }.Select(c => new PromoInfo.ComboInfo { _coinAmount = c, _actions = string.Empty }).ToArray();
            // Each day, with empty actions, validates for the "streak" promo.
            Assert.All(days, day => Assert.True(day.ValidateActions("streak")));
            // Yesterday is taken from the real UTC date.
            DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1);
            // Before it, a streak that ended last week.
            ConsecPromoInfo ended = new ConsecPromoInfo("old streak", days) { startDate = yesterday.AddDays(-7), lastClaimedDate = yesterday.AddDays(-5) };
            // A streak started and claimed yesterday makes today its second day, paying the 2,000
            // of the middle entry.
            DataPersister.instance._data.consecPromoInfo = new[] { ended, new ConsecPromoInfo("streak", days) { startDate = yesterday, lastClaimedDate = yesterday } };
            game.Run("tap GiftBox(Clone)/Collect");
            game.Until("DailyStreakReward(Clone)/Progress: 2/3 Days");
            Assert.Contains("DailyStreakReward(Clone)/Prizes/GiftItem(Clone)/Amount: 2,000", game.Screen);
            game.Run("wait 1", "tap DailyStreakReward(Clone)/Claim", "wait 2");
            Assert.Equal(125000 + 2000, Coins);

            // A second pop-up check shows no streak window, since today's day is claimed; the
            // ended streak has been dropped from the save, and the balance is unchanged.
            PromoManager.instance.TryShowingLobbyPopUps();
            game.Run("wait 1");
            Assert.DoesNotContain("DailyStreakReward(Clone)", game.Screen);
            Assert.DoesNotContain(ended, DataPersister.instance._data.consecPromoInfo);
            Assert.Equal(125000 + 2000, Coins);
        }

        [Fact]
        public void FreeGiftsAreClaimedOnce() => Domain.Run(FreeGiftsAreClaimedOnceBody);

        static void FreeGiftsAreClaimedOnceBody()
        {
            using var game = WithWelcomeGift();
            // The gift is taken from the manager's table before collecting, so it can be offered
            // again afterward.
            FreeGifts gift = FreeGiftManager.instance._freeGifts["welcome-gift-1"];
            game.Run("tap GiftBox(Clone)/Collect", "wait 3");
            Assert.Equal(125000, Coins);
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Text: 125,000", game.Screen);

            // GiveGift refuses a gift already claimed.
            Assert.False(FreeGiftManager.instance.GiveGift(gift));
            UiManager.instance.ShowGiftBoxWindow();
            game.Run("wait 1");
            // The reopened gift box lists no gifts, and collecting it adds nothing.
            Assert.DoesNotContain("GiftBox(Clone)/Gifts/GiftItem(Clone)", game.Screen);
            game.Run("tap GiftBox(Clone)/Collect", "wait 1");
            Assert.Equal(125000, Coins);
        }

        [Fact]
        public void MysteryGiftIsCollectedOntoTheMeter() => Domain.Run(MysteryGiftIsCollectedOntoTheMeterBody);

        static void MysteryGiftIsCollectedOntoTheMeterBody()
        {
            using var game = InLobby();
            // the server's mystery gift is not the gift box's: it waits for a level-up in the machine
            game.Run("tap ChinaSun", "wait 3");
            ExpManagerModel xp = Brain.instance._xp;
            // Tops experience up to GetExpForLevel of the current level, so the spin that follows
            // brings the level-up the mystery gift waits for.
            xp.AddExperienceRaw(xp.GetExpForLevel(xp._expLevel) - xp._expAmount, false);
            // The small-win stops keep the spin from starting free spins.
            Game.StopReelsAt(Game.THREE_TENS);
            game.Run("key Space");
            game.Until("MysteryGift(Clone)/Prize/Amount: 50,000");
            double coins = Coins;
            game.Run("wait 1", "tap MysteryGift(Clone)/Collect", "wait 3");
            Assert.Equal(coins + 50000, Coins);
            // The machine's meter shows the new balance formatted with N0.
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: " + Coins.ToString("N0"), game.Screen);
        }
    }
}
