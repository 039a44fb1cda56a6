/*
 * Each test starts a fresh process, logs in as a guest, pays for cards and then rigs the draw. It
 * does this by rewriting ballSpawner.shuffledBalls while the countdown still runs, so chosen balls
 * come out first. The helpers advance one frame at a time until those balls are spawned, tap cells
 * by their object path and claim through BingoChecker. The backend's record is read back from
 * playfab.json to check what was kept. Several tests instead set card, AI or game-over state by
 * hand and call GameManager, AICard, Card or uiGameOverScreen methods directly to check scoring
 * and reward rules. Draw only works if it runs before the countdown ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>Rounds: the online and offline round, daubing, claims, game over, wild cards, AI opponents, and their rules.</summary>
public class RoundTests
{
    /// <summary>
    /// Read from GameManager.instance on every use, so after a reload (Retry, abandon) it returns
    /// the new instance, not the one the test started with.
    /// </summary>
    static GameManager Gm { get { return GameManager.instance; } }

    /// <summary>A guest pays for the cards; the room is joined and the cards dealt, the countdown runs.</summary>
    static void Pay(int cards, params string[] options)
    {
        // Options go through Run.Start to Program.Start, so flags such as --offline apply to this
        // launch.
        Run.Start(options);
        Run.LoginAsGuest();
        Run.Do("GameManager SelectNumberOfCards " + cards);
        // Three seconds is enough for the room to be joined and the cards dealt while the
        // countdown is still running, which leaves time for Draw.
        Run.Wait(3);
    }

    /// <summary>Puts these balls first in the draw (before the countdown ends).</summary>
    static void Draw(IEnumerable<int> first)
    {
        // Distinct keeps the rebuilt draw a permutation of 1–75 with no repeats. For example, {7,
        // 52} gives 7, 52, 1, 2 … 6, 8 … 51, 53 … 75, which is still 75 balls.
        int[] balls = first.Distinct().ToArray();
        Gm.ballSpawner.shuffledBalls = balls.Concat(Enumerable.Range(1, 75).Except(balls)).ToArray();
    }

    /// <summary>
    /// Time is counted at 1/30 s per frame. The check runs before each frame, so a condition that
    /// already holds returns without a frame, and passing the limit fails the test (60 s is 1800
    /// frames).
    /// </summary>
    static void WaitFor(Func<bool> done, float seconds = 60)
    {
        for (float t = 0; !done(); t += 1f / 30)
        {
            Assert.True(t < seconds, "timed out");
            EngineHost.Frame();
        }
    }

    static void WaitForBalls(IEnumerable<int> balls)
    {
        // spawnedBalls is indexed from zero, so ball 1 is entry 0 and ball 75 is entry 74.
        WaitFor(() => balls.All(b => Gm.spawnedBalls[b - 1]));
    }

    static void Tap(int card, int ball)
    {
        // Cards are numbered from 1 in object paths (Card_1 is Gm.cards[0]), and each cell object
        // is named by the number it holds.
        Run.Do("Card_" + card + "/Cell_" + ball + " OnCellTap");
    }

    /// <summary>The card's middle row: with the free centre, four balls make a line.</summary>
    static int[] Line(Card card)
    {
        // Judging by the checks in the FindMyLocation test, myCells is laid out column by column:
        // index / 5 is the column and index % 5 the row. So 2, 7, 17 and 22 share row 2 with the
        // centre, index 12. Because the centre is already daubed, these four numbers complete the
        // line.
        return new[] { 2, 7, 17, 22 }.Select(i => card.myCells[i]).ToArray();
    }

    static void Claim(int card, int[] line)
    {
        // Waiting for the balls comes first, because a tap on a number not yet drawn only marks
        // the cell and leaves its myCells entry in place, so the claim would be a bad bingo.
        WaitForBalls(line);
        foreach (int b in line) Tap(card, b);
        Run.Do("Card_" + card + " BingoChecker");
    }

    /// <summary>The first row of the opponent's first card: one number of each column.</summary>
    static int[] AIRow(Player ai)
    {
        // Indexes 0, 5, 10, 15 and 20 take the first entry of each column, so AICard scores these
        // five as its row1 pattern. No free centre is involved.
        return new[] { 0, 5, 10, 15, 20 }.Select(i => ai.GetComponent<AICard>().cardCells[i]).ToArray();
    }

    static List<Player> Opponents()
    {
        // FindAll keeps the order of Gm.players, so ai[0], ai[1] and so on refer to the same
        // opponents for the whole test.
        return Gm.players.FindAll(p => p.playerType == PlayerType.AI);
    }

    static string Data(string key)
    {
        // Backend data values are kept as strings, so numbers come back as text, such as "2".
        return Run.Account().GetProperty("Data").GetProperty(key).GetProperty("Value").GetString();
    }

    static int Stock(WildCardType type)
    {
        // The boostersData value is itself JSON text, so it is parsed a second time. First throws
        // if no booster has this type.
        return JsonDocument.Parse(Data("boostersData")).RootElement.GetProperty("boosters").EnumerateArray()
            .First(b => b.GetProperty("type").GetInt32() == (int)type).GetProperty("count").GetInt32();
    }

    [Fact]
    public void OnlineRoundHostsARoomWithLeaderboardOpponentsCountsDownLocksTheRoomAndLightsDrawnBalls()
    {
        Pay(2);
        // This must run while the countdown is still going, so 7 and 52 are the first two balls
        // drawn.
        Draw(new[] { 7, 52 });
        // The only client both creates the room and hosts it.
        Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
        Assert.StartsWith("Game starts in ", Run.Text("Dialog/loadingText"));
        // There are five leaderboard names plus the guest. Sorting makes the check independent of
        // seat order.
        Assert.Equal(new[] { "Alice", "Bob", "Carmen", "Dmitri", "Eva", "Sam" }, Gm.players.Select(p => p.nameLabel.text).OrderBy(n => n));
        Player me = Gm.players.Single(p => p.nameLabel.text == "Sam");
        Assert.Equal(PlayerType.Player, me.playerType);
        Assert.Equal("2 Cards", me.cardsCountLabel.text);
        Assert.Equal(5, Opponents().Count(p => p.selectedCardsCount >= 1 && p.selectedCardsCount <= 4));

        // The room is still open at 3 and closed by 2, so the lock happens between those two
        // ticks.
        WaitFor(() => Run.Text("Dialog/loadingText") == "Game starts in 3");
        Assert.True(PhotonNetwork.room.IsOpen);
        WaitFor(() => Run.Text("Dialog/loadingText") == "Game starts in 2");
        Assert.False(PhotonNetwork.room.IsOpen);

        WaitForBalls(new[] { 7, 52 });
        Assert.Null(Run.Text("Dialog/loadingText"));
        Assert.Equal("6", Run.Text("totalPlayersText"));
        Assert.Equal("6 BINGOS REMAINING", Run.Text("remainingBingosText"));
        Assert.Equal("52", Run.Text("NumberPanel/currentBallLabel"));
        NumberPanel board = Gm.ballSpawner.numberPanel;
        // Only the two drawn balls are lit. Board cells are indexed by ball minus one.
        Assert.Equal(new[] { 7, 52 }, Enumerable.Range(1, 75).Where(n => board.cellSprite[n - 1].enabled));
        // Colours follow the column of 15 numbers. Ball 7 gives (7 − 1) / 15 = 0, the first
        // colour, and ball 52 gives (52 − 1) / 15 = 3.
        Assert.Equal(board.highlightColors[0], board.cellSprite[6].color);
        Assert.Equal(board.highlightColors[3], board.cellSprite[51].color);
        Run.NoExceptions();
    }

    [Fact]
    public void DaubingADrawnBallGivesXPAndAStarAnUndrawnOneOnlyMarksASecondTapUntapsAndTheCentreIsFree()
    {
        Pay(2);
        Card card = Gm.cards[0];
        int drawn = card.myCells[0], undrawn = card.myCells[1];
        CardCell centre = card.cells.Single(c => c.myIndex == 12);
        // The free centre holds −1 from the deal, which is the same mark a daub leaves, and its
        // label is empty.
        Assert.Equal(-1, card.myCells[12]);
        Assert.Equal("", Run.Text("Card_1/Cell_" + centre.cellValue + "/ballNumberLabel"));
        Draw(new[] { drawn });
        WaitForBalls(new[] { drawn });

        Tap(1, drawn);
        // A daub replaces the cell's number in myCells with −1, and IsBingo reads these marks.
        Assert.Equal(-1, card.myCells[0]);
        Assert.Equal("+2XP", Run.Text("Card_1/Cell_" + drawn + "/xpText"));
        Assert.True(Gm.star1Clip.activeSelf && Gm.star1Clip.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Run.Shown("Card_1/Cell_" + drawn + "/selectedSprite"));

        // A tap on a number that has not been drawn only shows the selected sprite. myCells keeps
        // the number, so the cell does not count towards a line.
        Tap(1, undrawn);
        Assert.True(Run.Shown("Card_1/Cell_" + undrawn + "/selectedSprite"));
        Assert.Equal(undrawn, card.myCells[1]);

        // A second tap undoes the daub and puts the number back.
        Tap(1, drawn);
        Assert.Equal(drawn, card.myCells[0]);
        Assert.False(Run.Shown("Card_1/Cell_" + drawn + "/selectedSprite"));
        // After the wait the backend holds 2 XP, so undoing the daub did not take the award back.
        Run.Wait(2);
        Assert.Equal("2", Data("playerXP"));
        Run.NoExceptions();
    }

    [Fact]
    public void AGoodBingoTakesAStandingAndABadBingoCostsAPenaltyUntilRetry()
    {
        Pay(2);
        int[] line = Line(Gm.cards[0]);
        Draw(line);
        // The four middle-row balls are drawn first, daubed and claimed on card 1.
        Claim(1, line);
        Assert.Equal("BINGO!", Run.Text("Card_1/goodBingo/label"));
        // Once claimed, the winning card's grid is hidden behind the BINGO! banner.
        Assert.False(Run.Shown("Card_1/grid"));
        Run.Wait(0.5f);
        Assert.Equal("1st", Gm.localPlayer.standingLabel.text);
        // One winner lowers the remaining count from 6 to 5.
        Assert.Equal("5 BINGOS REMAINING", Run.Text("remainingBingosText"));

        // Card 2 has nothing daubed, so its claim is a bad bingo.
        Run.Do("Card_2 BingoChecker");
        Assert.Equal("Bad Bingo penalty ends in 5", Run.Text("Card_2/badBingoStatusText"));
        Assert.False(Run.Shown("Card_2/grid") || Run.Shown("Card_2/bingoButton") || Run.Shown("Card_2/badBingoOkayButton"));
        // The penalty counts down from 5. After 3.5 s it shows 2, and only at about 4.7 s does the
        // OK button appear.
        Run.Wait(3.5f);
        Assert.Equal("Bad Bingo penalty ends in 2", Run.Text("Card_2/badBingoStatusText"));
        Assert.False(Run.Shown("Card_2/badBingoOkayButton"));
        Run.Wait(1.2f);
        Assert.Equal("OK", Run.Text("Card_2/badBingoOkayButton/label"));
        Assert.Equal("Tap on OK button to continue", Run.Text("Card_2/badBingoStatusText"));
        // RetryCard restores the card, and the bad claim added no winner.
        Run.Do("Card_2 RetryCard");
        Assert.True(Run.Shown("Card_2/grid") && Run.Shown("Card_2/bingoButton"));
        Assert.False(Run.Shown("Card_2/badBingo"));
        Assert.Single(Gm.winners);
        Run.NoExceptions();
    }

    [Fact]
    public void AWinPaysCoinsAndCreditsDoubledByADoublePayoutStoresTheWinThenDisconnectsAndShowsAnAd()
    {
        Pay(1);
        int[] line = Line(Gm.cards[0]);
        Draw(line);
        WaitForBalls(line);
        // The wild card is given after the line is drawn but before the claim, so the double
        // payout applies to this win.
        Run.Do("Card_1 GiveRandomWildCard DoublePayout");
        Assert.Equal("DOUBLEPAYOUT", Run.Text("Card_1/wildCardTextLabel"));
        Claim(1, line);
        // Console output is captured while waiting, to show that no ad plays before the game-over
        // screen.
        string log = Run.Printed(() => WaitFor(() => Run.Shown("gameOverScreen")));
        Assert.True(Run.Shown("wonObject"));
        Assert.False(Run.Shown("lostObject"));
        Assert.Equal("1", Run.Text("uiGameOverScreen/standingLabel"));
        Assert.Equal("st", Run.Text("standingOrdinalLabel"));
        Assert.Equal("100 Coins", Run.Text("coinsEarnedLabel"));
        Assert.Equal("5 Credits", Run.Text("creditsEarnedLabel"));
        Assert.Equal("1 Card", Run.Text("cardsPlayedLabel"));
        Assert.True(Run.Shown("twoXCoinRewardIcon"));
        // The double-payout flag is cleared once it has been spent on this win.
        Assert.False(Run.Shown("twoXCreditRewardIcon") || Game.giveWildCardDoublePayout);
        Assert.True(PhotonNetwork.connected);
        Assert.DoesNotContain("showing video ad", log);

        // Within 2.1 s of game over the client disconnects from Photon and the video ad is shown.
        log = Run.Printed(() => Run.Wait(2.1f));
        Assert.False(PhotonNetwork.connected);
        Assert.Contains("Unity Ads: showing video ad", log);
        // 600 = the 500 starting coins + the 100 won.
        Assert.Equal("600", Run.Text("topPanel/coinsLabel"));
        // 23 = the 20 starting credits − 2 for the one card + 5 earned.
        Assert.Equal("23", Run.Text("topPanel/creditsLabel"));
        JsonElement currency = Run.Account().GetProperty("Currency");
        Assert.Equal(600, currency.GetProperty("CH").GetInt32());
        Assert.Equal(23, currency.GetProperty("CR").GetInt32());
        Assert.Equal("1", Data("wins"));
        Run.NoExceptions();
    }

    [Fact]
    public void ResultsScreenInvitesSharesTweetsAndRetryReloadsTheGame()
    {
        Run.Start();
        Run.Do("PlayFabManager LoginToFacebook");
        // The Facebook login is given six seconds before play.
        Run.Wait(6);
        Run.Do("GameManager SelectNumberOfCards 1");
        Run.Wait(3);
        int[] line = Line(Gm.cards[0]);
        Draw(line);
        Claim(1, line);
        WaitFor(() => Run.Shown("gameOverScreen"));
        // The results buttons are used 2.5 s after the game-over screen first shows.
        Run.Wait(2.5f);
        string log = Run.Printed(() =>
        {
            Run.Do("uiGameOverScreen Invite");
            Run.Do("uiGameOverScreen Share");
            Run.Do("uiGameOverScreen Tweet");
            Run.Wait(1);
        });
        Assert.Contains("Facebook app request \"Come Play Bingo with me\" to ", log);
        Assert.Contains("Facebook share ", log);
        Assert.Contains("Twitter: @bingo_player tweets \"Hey check this Bingo out https://example.com/bingo #Bingo\"", log);

        GameManager before = Gm;
        Run.Do("uiGameOverScreen Retry");
        Run.Wait(5);
        // Retry reloads the game, so GameManager.instance is a new object and the menu asks for
        // cards again.
        Assert.NotSame(before, Gm);
        Assert.Equal(InGameState.CardSelection, Gm.currentGameState);
        Assert.Equal("HOW MANY CARDS?", Run.Text("mainMenu/title"));
        Assert.False(Run.Shown("gameOverScreen"));
        Run.NoExceptions();
    }

    [Fact]
    public void ThreeStarsOfferABoosterInStockWhichIsSpentAppliedAndCooledDown()
    {
        Pay(1);
        Card card = Gm.cards[0];
        // Every dealt number (the centre's −1 is filtered out) is drawn first, so any cell can be
        // daubed.
        Draw(card.myCells.Where(n => n > 0));
        // Cells 0–2 are the first three of the first column, so none of them is the free centre.
        WaitForBalls(card.myCells.Take(3));
        GameObject[] stars = { Gm.star1Clip, Gm.star2Clip, Gm.star3Clip };
        // Each daub of a drawn ball lights the next star, and the third star leads to a booster
        // offer.
        for (int i = 0; i < 3; i++)
        {
            Tap(1, card.myCells[i]);
            Assert.True(stars[i].activeSelf);
        }
        Assert.False(Run.Shown("useWildCardSprite"));
        // The offer sprite appears only about a second after the third star.
        Run.Wait(1.1f);
        Assert.True(Run.Shown("useWildCardSprite"));
        // The offered type comes from the sprite's name with "Sprite" removed, which gives the
        // enum member name.
        WildCardType type = (WildCardType)Enum.Parse(typeof(WildCardType), Gm.useWildCardSprite.sprite2D.name.Replace("Sprite", ""));
        int stock = Stock(type);
        Assert.True(stock > 0);

        Run.Do("GameManager UseWildCard");
        Run.Wait(0.5f);
        // Using the booster takes one from this type's stock in the backend.
        Assert.Equal("24", Run.Text("boostersLabel"));
        Assert.Equal(stock - 1, Stock(type));
        Assert.False(Run.Shown("useWildCardSprite"));
        CardCell[] boosted = card.cells.Where(c => c.hasBooster && c.myIndex != 12).ToArray();
        // DoublePayout only sets the session flag. DoubleDaub marks two cells with its sprite, and
        // the other types mark one.
        if (type == WildCardType.DoublePayout)
            Assert.True(Game.giveWildCardDoublePayout);
        else
            Assert.Equal(type == WildCardType.DoubleDaub ? 2 : 1, boosted.Count(c => c.wildCardSprite.gameObject.activeSelf && c.wildCardSprite.sprite2D.name == type + "CellSprite"));

        // This finds the first drawn cell that is neither daubed nor holding a booster, so each
        // tap is a fresh daub.
        Func<int> next = () => card.cells.First(c => Gm.spawnedBalls[c.cellValue - 1] && !c.ticked && !c.hasBooster).cellValue;
        Run.Wait(5);
        // Five seconds into the cooldown the loader is about half full. At ten seconds it is empty
        // but still hidden, and the booster objects come back a second later.
        Assert.InRange(Gm.wildCardLoader.fillAmount, 0.4f, 0.6f);
        Assert.False(Run.Shown("wildCardObjectsParent"));
        WaitFor(() => card.cells.Any(c => Gm.spawnedBalls[c.cellValue - 1] && !c.ticked && !c.hasBooster));
        Tap(1, next());
        // A daub during the cooldown does not light a star.
        Assert.False(Gm.star1Clip.activeSelf);
        Run.Wait(5);
        Assert.Equal(0, Gm.wildCardLoader.fillAmount);
        Assert.False(Run.Shown("wildCardObjectsParent"));
        Run.Wait(1);
        Assert.True(Run.Shown("wildCardObjectsParent"));
        Tap(1, next());
        // After the cooldown, star counting starts again from the first star.
        Assert.True(Gm.star1Clip.activeSelf);
        Run.NoExceptions();
    }

    [Fact]
    public void AIOpponentsMarkBallsShowProgressReportBingosAndFullWinnersEndTheRoundAsALoss()
    {
        Pay(1);
        List<Player> ai = Opponents();
        int[] first = AIRow(ai[0]), second = AIRow(ai[1]);
        Draw(first.Concat(second));
        // Setting this after the deal means two AI winners fill every place, which ends the round.
        Gm.maxWinners = 2;
        WaitForBalls(first.Take(2));
        // 0.4 is two of the five cells in the AI's best pattern.
        Assert.Equal(0.4f, ai[0].progressBar.value);
        Assert.Equal("2 BINGOS REMAINING", Run.Text("remainingBingosText"));

        WaitFor(() => Gm.winners.Count == 1);
        Assert.Same(ai[0], Gm.winners[0]);
        Assert.Equal(1f, ai[0].progressBar.value);
        Assert.Equal("1st", ai[0].standingLabel.text);
        Assert.Equal("1 BINGO REMAINING", Run.Text("remainingBingosText"));

        WaitFor(() => Gm.winners.Count == 2);
        Assert.Same(ai[1], Gm.winners[1]);
        Assert.Equal("2nd", ai[1].standingLabel.text);
        // The local player never claimed, so the full winners list ends the round as a loss with
        // no coins.
        Run.Wait(2.1f);
        Assert.True(Run.Shown("lostObject"));
        Assert.False(Run.Shown("wonObject"));
        Assert.Equal("0 Coins", Run.Text("coinsEarnedLabel"));
        Run.NoExceptions();
    }

    [Fact]
    public void TheSeventyFifthBallEndsTheRoundAsALossWithoutABingo()
    {
        Pay(1);
        // Up to 400 s is allowed for 74 balls, and the round is still in play at that point.
        WaitFor(() => Gm.spawnedBalls.Count(b => b) == 74, 400);
        Assert.Equal(InGameState.GameScene, Gm.currentGameState);
        WaitFor(() => Gm.spawnedBalls.All(b => b), 10);
        // The board label shows the 75th ball of the rigged order, shuffledBalls[74].
        Assert.Equal(Gm.ballSpawner.shuffledBalls[74].ToString(), Run.Text("currentBallLabel"));
        // With no bingo after the last ball, the loss screen comes within seven seconds and pays
        // nothing.
        WaitFor(() => Run.Shown("gameOverScreen"), 7);
        Assert.True(Run.Shown("lostObject"));
        Assert.Equal("0 Coins", Run.Text("coinsEarnedLabel"));
        Assert.Equal("0 Credits", Run.Text("creditsEarnedLabel"));
        Assert.Equal(InGameState.ResultScreen, Gm.currentGameState);
        Run.NoExceptions();
    }

    [Fact]
    public void OfflineRoundPlaysLeaderboardOpponentsLocallyAndALocalBingoWins()
    {
        // With --offline there is no Photon connection, and the same leaderboard opponents are
        // played locally.
        Pay(1, "--offline");
        Assert.False(PhotonNetwork.connected);
        Assert.StartsWith("Game starts in ", Run.Text("Dialog/loadingText"));
        List<Player> ai = Opponents();
        Assert.Equal(new[] { "Alice", "Bob", "Carmen", "Dmitri", "Eva" }, ai.Select(p => p.nameLabel.text).OrderBy(n => n));
        Assert.Equal(PlayerType.Player, Gm.players.Single(p => p.nameLabel.text == "Sam").playerType);
        int[] aiLine = AIRow(ai[0]);
        int[] line = Line(Gm.cards[0]);
        // The AI row is drawn before the local line, so the AI wins first and the local claim
        // takes second place.
        Draw(aiLine.Concat(line));

        WaitFor(() => Gm.winners.Count == 1);
        Assert.Equal("1st", ai[0].standingLabel.text);
        Assert.Equal("5 BINGOS REMAINING", Run.Text("remainingBingosText"));
        // The balls drawn locally in offline play are lit on the board.
        Assert.Equal(aiLine.Length, aiLine.Count(b => Gm.ballSpawner.numberPanel.cellSprite[b - 1].enabled));
        Claim(1, line);
        Run.Wait(2.5f);
        Assert.True(Run.Shown("gameOverScreen") && Run.Shown("wonObject"));
        Run.NoExceptions();
    }

    [Fact]
    public void AICardProgressFindsTheBestPatternBreaksTiesByPriorityAndBingoNeedsAFullLine()
    {
        Pay(1);
        AICard card = Opponents()[0].GetComponent<AICard>();
        Func<int[], string> score = marked =>
        {
            // The marked indexes become −1 and every other index becomes 0. The result is the
            // count in the best pattern, the pattern's name and whether it is a bingo.
            card.tickedCells = Enumerable.Range(0, 25).Select(i => marked.Contains(i) ? -1 : 0).ToList();
            BingoType type;
            int n = card.BingoProgress(out type);
            return n + " " + type + " " + card.isBingo();
        };
        // With nothing marked every pattern scores 0, and the tie goes to row1, the first in
        // priority.
        Assert.Equal("0 row1 False", score(new int[0]));
        Assert.Equal("5 row1 True", score(new[] { 0, 5, 10, 15, 20 }));
        Assert.Equal("5 row5 True", score(new[] { 4, 9, 14, 19, 24 }));
        Assert.Equal("5 column2 True", score(new[] { 5, 6, 7, 8, 9 }));
        Assert.Equal("5 diagLeft True", score(new[] { 0, 6, 12, 18, 24 }));
        Assert.Equal("5 diagRight True", score(new[] { 4, 8, 12, 16, 20 }));
        Assert.Equal("5 corners True", score(new[] { 0, 4, 12, 20, 24 }));
        // Row2 (1, 6, 11, 16) and column5 (20, 22, 23, 24) both have four, and row2 wins the tie.
        Assert.Equal("4 row2 False", score(new[] { 1, 6, 11, 16, 20, 22, 23, 24 }));
        // DiagLeft (0, 6, 12, 18) and column3 (10, 11, 12, 13) both have four, and column3 wins.
        Assert.Equal("4 column3 False", score(new[] { 0, 6, 12, 18, 10, 11, 13 }));
        // DiagRight (4, 8, 12, 16) and corners (0, 4, 12, 24) both have four, and diagRight wins.
        // Four out of five is never a bingo.
        Assert.Equal("4 diagRight False", score(new[] { 4, 8, 12, 16, 0, 24 }));
        // An empty tickedCells list scores 0, gives BingoType.None and is not a bingo.
        card.tickedCells = new List<int>();
        BingoType none;
        Assert.Equal(0, card.BingoProgress(out none));
        Assert.Equal(BingoType.None, none);
        Assert.False(card.isBingo());
    }

    [Fact]
    public void CardIsBingoOnRowsColumnsDiagonalsThroughTheFreeCentreAndCornersOnly()
    {
        Pay(1);
        Card card = Gm.cards[0];
        // A copy of the deal lets each check restore myCells before daubing its own cells.
        int[] dealt = (int[])card.myCells.Clone();
        Func<int[], bool> bingo = daubed =>
        {
            Array.Copy(dealt, card.myCells, 25);
            foreach (int i in daubed) card.myCells[i] = -1;
            return card.IsBingo();
        };
        Assert.True(bingo(new[] { 0, 1, 2, 3, 4 }));
        Assert.True(bingo(new[] { 3, 8, 13, 18, 23 }));
        // The diagonal 0, 6, 18, 24 needs only four daubs because the centre, 12, is already −1.
        Assert.True(bingo(new[] { 0, 6, 18, 24 }));
        Assert.True(bingo(new[] { 4, 8, 16, 20 }));
        // The four corners win without the centre.
        Assert.True(bingo(new[] { 0, 4, 20, 24 }));
        // This covers four of 0–4, four of 0/5/10/15, and the diagonal 0, 6, 12, 18 without 24.
        // None is a full line, so there is no bingo.
        Assert.False(bingo(new[] { 0, 1, 2, 3, 5, 10, 15, 6, 18 }));
        Assert.False(bingo(new int[0]));
    }

    [Fact]
    public void CardCellsFindTheirColumnByRangeAndDaubOnlyWhenTappedAfterTheDrawWithXPOnce()
    {
        Pay(1);
        Card card = Gm.cards[0];
        foreach (CardCell c in card.cells.Where(c => c.myIndex != 12))
        {
            // FindMyLocation gives the cell's index in myCells. Its column is (number − 1) / 15,
            // so 52 gives 3, which means indexes 15–19.
            int at = c.FindMyLocation();
            Assert.Equal(c.cellValue, card.myCells[at]);
            Assert.Equal((c.cellValue - 1) / 15, at / 5);
        }
        // All five cells of the last column hold numbers from 61 to 75.
        Assert.Equal(5, card.cells.Count(c => c.cellValue > 60 && c.myIndex >= 20));

        int ball = card.myCells[0], coin = card.myCells[1];
        CardCell centre = card.cells.Single(c => c.myIndex == 12);
        Draw(new[] { ball, coin });
        WaitFor(() => Gm.currentGameState == InGameState.GameScene);
        // Tapping the free centre leaves it daubed.
        Tap(1, centre.cellValue);
        Assert.Equal(-1, card.myCells[12]);
        // This tap comes before the ball is drawn, so the number stays in myCells.
        Tap(1, ball);
        WaitForBalls(new[] { ball });
        Assert.Equal(ball, card.myCells[0]);
        // The first tap clears the earlier undrawn mark and the second tap daubs.
        Tap(1, ball);
        Tap(1, ball);
        Assert.Equal(-1, card.myCells[0]);
        Tap(1, ball);
        Tap(1, ball);
        Assert.Equal(-1, card.myCells[0]);
        // After a daub, an undo and a second daub the backend holds 1 XP, so the XP is counted
        // once.
        Run.Wait(2.5f);
        Assert.Equal("1", Data("playerXP"));
        // Daubing the same cell again does not advance the stars.
        Assert.False(Gm.star2Clip.activeSelf);

        // A booster placed without its animation keeps the number, so the tap still applies it.
        Run.Do("Card_1/Cell_" + coin + " SetWildCard CoinReward");
        Assert.Equal(coin.ToString(), Run.Text("Card_1/Cell_" + coin + "/ballNumberLabel"));
        WaitForBalls(new[] { coin });
        Tap(1, coin);
        // Tapping the drawn cell applies the coin-reward booster to the card.
        Assert.True(card.canClaimWildCardCoinReward);
        Run.NoExceptions();
    }

    [Fact]
    public void NumberBoardLightsEachColumnInItsColour()
    {
        Pay(1);
        WaitFor(() => Gm.currentGameState == InGameState.GameScene);
        Run.Wait(0.1f);
        NumberPanel board = Gm.ballSpawner.numberPanel;
        int[] balls = { 1, 15, 16, 30, 31, 45, 46, 60, 61, 75 };
        for (int i = 0; i < balls.Length; i++)
        {
            // MarkBallSpawned takes the ball minus one. The first and last numbers of each column
            // share a colour index, i / 2, for example 61 and 75 both use colour 4.
            board.MarkBallSpawned(balls[i] - 1);
            Assert.True(board.cellSprite[balls[i] - 1].enabled);
            Assert.Equal(board.highlightColors[i / 2], board.cellSprite[balls[i] - 1].color);
        }
    }

    [Fact]
    public void GameOverRewardsDependOnStandingBingosAndTheOneGameBonuses()
    {
        Pay(1);
        WaitFor(() => Gm.currentGameState == InGameState.GameScene);
        Func<bool, int, int, string> result = (won, standing, bingos) =>
        {
            // Before each Init the game goes back to GameScene, so the game-over screen can be
            // shown again, and the bingo count feeds into the rewards.
            Gm.localPlayer.totalBingos = bingos;
            Gm.currentGameState = InGameState.GameScene;
            Gm.uiGameOverScreen.Init(won, standing);
            Run.Wait(2.1f);
            return Run.Text("coinsEarnedLabel") + ", " + Run.Text("creditsEarnedLabel");
        };
        Assert.Equal("150 Coins, 12 Credits", result(true, 2, 3));
        Assert.Equal("50 Coins, 1 Credit", result(true, 5, 1));
        Assert.Equal("25 Coins, 1 Credit", result(true, 6, 1));
        Assert.False(Run.Shown("twoXCoinRewardIcon") || Run.Shown("twoXCreditRewardIcon"));

        // Both doubling flags and a 25-coin wild payout are set. One game over spends all three.
        Game.giveWildCardDoublePayout = Game.giveRewardAdDoubleCredits = true;
        Game.WildCardCoinPayout = 25;
        Assert.Equal("125 Coins, 4 Credits", result(true, 6, 2));
        Assert.True(Run.Shown("twoXCoinRewardIcon") && Run.Shown("twoXCreditRewardIcon"));
        Assert.False(Game.giveWildCardDoublePayout || Game.giveRewardAdDoubleCredits);
        Assert.Equal(0, Game.WildCardCoinPayout);

        Game.giveWildCardDoublePayout = Game.giveRewardAdDoubleCredits = true;
        Game.WildCardCoinPayout = 25;
        // A loss pays nothing and still clears every bonus.
        Assert.Equal("0 Coins, 0 Credits", result(false, 0, 1));
        Assert.True(Run.Shown("lostObject"));
        Assert.False(Run.Shown("twoXCoinRewardIcon") || Run.Shown("twoXCreditRewardIcon") || Game.giveWildCardDoublePayout || Game.giveRewardAdDoubleCredits);
        Assert.Equal(0, Game.WildCardCoinPayout);
        // The starting 500 coins plus each of the four wins' coins. The loss adds nothing.
        Assert.Equal(500 + 150 + 50 + 25 + 125, CurrencyManager.instance.Coins);
        // The starting 20 credits − 2 for the card + the credits from each win.
        Assert.Equal(20 - 2 + 12 + 1 + 1 + 4, CurrencyManager.instance.Credits);
    }

    [Fact]
    public void ReportWinCountsEachWinnerOnceUpToMaxWinnersAndALocalBingoInTheLastPlaceWins()
    {
        Pay(2);
        // Three places are set for this test after the deal.
        Gm.maxWinners = 3;
        WaitFor(() => Gm.currentGameState == InGameState.GameScene);
        Assert.Equal("3 BINGOS REMAINING", Run.Text("remainingBingosText"));
        List<Player> ai = Opponents();
        Player me = Gm.localPlayer;

        Gm.ReportWin(ai[0]);
        // A second report for the same player is ignored.
        Gm.ReportWin(ai[0]);
        Assert.Single(Gm.winners);
        Assert.Equal("1st", ai[0].standingLabel.text);
        Assert.Equal("2 BINGOS REMAINING", Run.Text("remainingBingosText"));
        Gm.ReportWin(ai[1]);
        Assert.Equal("2nd", ai[1].standingLabel.text);
        Assert.Equal("1 BINGO REMAINING", Run.Text("remainingBingosText"));
        Gm.ReportWin(me);
        Assert.Equal("3rd", me.standingLabel.text);
        // Once all places are filled, the label reads "0 BINGO REMAINING".
        Assert.Equal("0 BINGO REMAINING", Run.Text("remainingBingosText"));
        // A fourth winner after all three places are taken is not added, and the local player's
        // third place ends the round as a win.
        Gm.ReportWin(ai[2]);
        Run.Wait(2.1f);
        Assert.True(Run.Shown("wonObject"));
        Assert.Equal("3", Run.Text("uiGameOverScreen/standingLabel"));
        Assert.Equal("50 Coins, 3 Credits", Run.Text("coinsEarnedLabel") + ", " + Run.Text("creditsEarnedLabel"));

        // A report after game over adds no winner, leaves the opponent's standing at "0" and pays
        // nothing more: 550 = 500 + 50.
        Gm.ReportWin(ai[2]);
        Run.Wait(2.1f);
        Assert.Equal(3, Gm.winners.Count);
        Assert.Equal("0", ai[2].standingLabel.text);
        Assert.Equal(550, CurrencyManager.instance.Coins);
    }
}
